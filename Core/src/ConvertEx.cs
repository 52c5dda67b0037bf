using System.ComponentModel;
using System.Globalization;

namespace Core;

public static class ConvertEx
{
    /// <summary>
    /// Converts a value to T with invariant culture: a stored string to a typed setting, or a typed
    /// value to its string. A null or unconvertible value gives def.
    /// </summary>
    public static T From<T>(this object? value, T def)
    {
        if (value == null)
            return def;
        if (value is T same)
            return same;
        try
        {
            if (typeof(T) == typeof(string))
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture)!;

            string text = Convert.ToString(value, CultureInfo.InvariantCulture)!.Trim();
            if (text.Length == 0)
                return def;
            var converter = TypeDescriptor.GetConverter(typeof(T));
            return (T)converter.ConvertFromInvariantString(text)!;
        }
        catch (Exception ex) when (ex is FormatException || ex is NotSupportedException
            || ex is ArgumentException || ex is InvalidCastException || ex is OverflowException)
        {
            return def;
        }
    }
}
