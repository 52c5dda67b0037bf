namespace Core.Extensions;

public static class StringExtension
{
    public static bool IsNullOrEmpty(this string? s) => string.IsNullOrEmpty(s);

    public static bool IsNotNullOrEmpty(this string? s) => !string.IsNullOrEmpty(s);

    public static bool IsNullOrWhiteSpace(this string? s) => string.IsNullOrWhiteSpace(s);

    public static bool IsNotNullOrWhiteSpace(this string? s) => !string.IsNullOrWhiteSpace(s);

    /// <summary>
    /// Appends the character unless the text already ends with it.
    /// </summary>
    public static string EnsureEnding(this string? s, char ending)
    {
        s ??= string.Empty;
        return s.EndsWith(ending.ToString(), StringComparison.Ordinal) ? s : s + ending;
    }

    /// <summary>
    /// How many sections the separator splits the text into ("a.b.c" has 3).
    /// </summary>
    public static int SectionCount(this string? s, char separator)
        => s == null ? 0 : s.Split(separator).Length;

    /// <summary>
    /// The section with the 1-based number n ("1.2.3".Section(3, '.') is "3"); "" when there is none.
    /// </summary>
    public static string Section(this string? s, int n, char separator)
    {
        if (s == null || n < 1)
            return string.Empty;
        var parts = s.Split(separator);
        return n <= parts.Length ? parts[n - 1] : string.Empty;
    }

    /// <summary>
    /// The text as an int; 0 when it is not a number.
    /// </summary>
    public static int ToInt(this string? s)
        => int.TryParse(s?.Trim(), System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0;
}
