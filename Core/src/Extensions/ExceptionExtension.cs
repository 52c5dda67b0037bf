namespace Core.Extensions;

public static class ExceptionExtension
{
    /// <summary>
    /// The exception's type, message and stack, with those of every inner exception.
    /// </summary>
    public static string ToStringFull(this Exception? ex) => ex?.ToString() ?? string.Empty;
}
