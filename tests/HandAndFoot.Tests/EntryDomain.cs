namespace HandAndFoot.Tests;

/// <summary>
/// Runs code in a new app domain whose entry assembly is this test exe, as the program's code
/// expects (it finds its art beside Assembly.GetEntryAssembly()).
/// </summary>
public static class EntryDomain
{
    public static int Main(string[] args) => 0;

    public static string Run(CrossAppDomainDelegate action)
    {
        var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory };
        var domain = AppDomain.CreateDomain("entry", null, setup);
        try
        {
            // CodeBase, not Location: xunit runs a shadow copy kept away from the art.
            domain.ExecuteAssembly(new Uri(typeof(EntryDomain).Assembly.CodeBase).LocalPath);
            domain.DoCallBack(action);
            return (string)domain.GetData("result");
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }
}
