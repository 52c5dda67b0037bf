/*
 * Parses strings into values of the enum type T. An exact, case-sensitive match on a declared name
 * is looked up in a frozen dictionary that is built once for each T; any other string goes to
 * Enum.TryParse.
 */
using System.Collections.Frozen;

namespace Core;

public static class EnumParserFast<T> where T : struct, Enum
{
    private static readonly System.Collections.Frozen.FrozenDictionary<string, T> Names =
        System.Enum.GetNames<T>().ToFrozenDictionary(name => name, System.Enum.Parse<T>);

    public static object ParseBoxed(string val)
    {
        if (TryParse(val, out var result))
            return result;

        throw new System.FormatException($"'{val}' is not a valid {typeof(T).Name}.");
    }

    public static bool TryParse(string val, out T result)
    {
        if (string.IsNullOrEmpty(val))
        {
            result = default;
            return false;
        }

        if (Names.TryGetValue(val, out result))
            return true;

        // This fallback handles input that is not one of the declared names, such as numeric
        // values or comma-separated flag combinations.
        return System.Enum.TryParse(val, out result);
    }
}
