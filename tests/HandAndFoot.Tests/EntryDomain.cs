namespace HandAndFoot.Tests;

/// <summary>
/// Runs code in a new app domain whose entry assembly is this test exe, as the program's code
/// expects (it finds its art beside Assembly.GetEntryAssembly()).
/// </summary>
public static class EntryDomain
{
    public static int Main(string[] args) => 0;

    /// <summary>The args handed to Run, read inside the domain.</summary>
    public static string[] Args => (string[])AppDomain.CurrentDomain.GetData("args");

    /// <summary>Runs f, storing what it returns, or the exception, as the domain's result.</summary>
    public static void Result(Func<string> f)
    {
        string result;
        try { result = f(); }
        catch (Exception ex) { result = ex.ToString(); }
        AppDomain.CurrentDomain.SetData("result", result);
    }

    public static string Run(CrossAppDomainDelegate action, params string[] args)
    {
        var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
        var domain = AppDomain.CreateDomain("entry", null, setup);
        try
        {
            // CodeBase, not Location: xunit runs a shadow copy kept away from the art.
            domain.ExecuteAssembly(new Uri(typeof(EntryDomain).Assembly.CodeBase).LocalPath);
            domain.SetData("args", args);
            domain.DoCallBack(action);
            return (string)domain.GetData("result");
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }
}
