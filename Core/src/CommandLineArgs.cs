namespace Core;

/// <summary>
/// The program's switches: "-name value", or a bare "-flag" that means true. Names are
/// case-insensitive and start with '-' or '--'.
/// </summary>
public class CommandLineArgs
{
    private readonly Dictionary<string, string> _values = new(StringComparer.OrdinalIgnoreCase);

    public CommandLineArgs(string[] args)
    {
        args ??= Array.Empty<string>();
        for (int i = 0; i < args.Length; i++)
        {
            if (!IsSwitch(args[i]))
                continue;
            string name = args[i].TrimStart('-');
            if (i + 1 < args.Length && !IsSwitch(args[i + 1]))
                _values[name] = args[++i];
            else
                _values[name] = "true";
        }
    }

    public static CommandLineArgs FromEnvironment()
        => new CommandLineArgs(Environment.GetCommandLineArgs().Skip(1).ToArray());

    /// <summary>
    /// The switch's value as T; def when it is absent or does not convert.
    /// </summary>
    public T Get<T>(string name, T def = default!)
        => _values.TryGetValue(name, out var value) ? value.From(def) : def;

    // A negative number is a value, not a switch.
    private static bool IsSwitch(string arg)
        => arg.Length > 1 && arg[0] == '-' && !double.TryParse(arg, out _);
}
