using System.Diagnostics;
using System.Reflection;

namespace HandAndFoot.Tests;

/// <summary>
/// Runs code in a child Mono process whose entry assembly is this test exe, as the program's code
/// expects (it finds its art beside Assembly.GetEntryAssembly()). A process rather than an app
/// domain: the test host's own netstandard/ValueTuple facades would otherwise be bound.
/// </summary>
public static class EntryDomain
{
    private const char Marker = '\u0001';

    /// <summary>With "Type:Method" and its args, runs that static method and prints its result.</summary>
    public static int Main(string[] args)
    {
        if (args.Length == 0) return 0;
        int colon = args[0].LastIndexOf(':');
        AppDomain.CurrentDomain.SetData("args", args.Skip(1).ToArray());
        Type.GetType(args[0].Substring(0, colon), true)
            .GetMethod(args[0].Substring(colon + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Invoke(null, null);
        Console.Out.Write(Marker + (string)AppDomain.CurrentDomain.GetData("result"));
        Console.Out.Flush();
        return 0;
    }

    /// <summary>The args handed to Run, read inside the child.</summary>
    public static string[] Args => (string[])AppDomain.CurrentDomain.GetData("args");

    /// <summary>Runs f, storing what it returns, or the exception, as the child's result.</summary>
    public static void Result(Func<string> f)
    {
        string result;
        try { result = f(); }
        catch (Exception ex) { result = ex.ToString(); }
        AppDomain.CurrentDomain.SetData("result", result);
    }

    public static string Run(Action action, params string[] args)
    {
        // CodeBase, not Location: xunit runs a shadow copy kept away from the art.
        string exe = new Uri(typeof(EntryDomain).Assembly.CodeBase).LocalPath;
        var method = action.Method;
        var info = new ProcessStartInfo("mono") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = Path.GetDirectoryName(exe) };
        info.EnvironmentVariables["MONO_IOMAP"] = "all";   // as ./start runs the client: its paths use backslashes
        info.Arguments = string.Join(" ", new[] { exe, method.DeclaringType.FullName + ":" + method.Name }.Concat(args).Select(a => "\"" + a + "\""));
        using var process = Process.Start(info);
        var read = process.StandardOutput.ReadToEndAsync();
        // A child that hangs is ended, so one stuck window cannot stall the whole run.
        if (!process.WaitForExit(120000)) { process.Kill(); return "timed out: " + read.Result; }
        string output = read.Result;
        int at = output.LastIndexOf(Marker);
        return at < 0 ? "no result, exit " + process.ExitCode + ": " + output : output.Substring(at + 1);
    }
}
