using Domain;

namespace Core.Extensions;

public static class EnumExtension
{
    /// <summary>
    /// True when every bit of flag is set in value.
    /// </summary>
    public static bool Has<T>(this T value, T flag) where T : struct, Enum
        => value.HasFlag(flag);

    private static readonly string[] CallbackNames = Enum.GetNames(typeof(EnumCallbackMessage));

    /// <summary>
    /// The member's name, as ToString() gives it (the SignalR method name), without reflection.
    /// </summary>
    public static string ToStringFast(this EnumCallbackMessage value)
    {
        int i = (int)value;
        return i >= 0 && i < CallbackNames.Length ? CallbackNames[i] : value.ToString();
    }
}
