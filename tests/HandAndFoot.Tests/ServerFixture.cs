/*
 * Starts the mail relay and waits for it to write relay.cer. Then starts the game server, pointed
 * at that relay's port and certificate and at a data folder under a fresh temp directory, and
 * waits until a ping answers. Both servers run as dotnet child processes, and each one's output
 * goes to its own log file in that directory. GameServiceProxy clients are built from the client's
 * appsettings.json with BaseUrl set to this run's address. Dispose kills the processes and deletes
 * the directory; the "server" collection shares one instance among all its test classes.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Core.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace HandAndFoot.Tests;

/// <summary>
/// Starts the built stand-in game server and mail relay on free loopback ports with fresh data
/// folders, and builds GameServiceProxy clients from 001's appsettings.json pointed at them.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    /// <summary>
    /// Computed once per test run by walking up from the test assembly's folder to the one holding
    /// HandAndFoot.sln; the appsettings and built-project paths are taken relative to it.
    /// </summary>
    public static readonly string Root = FindRoot();
    private readonly List<Process> _processes = new();
    /// <summary>
    /// The GUID keeps the folders of separate runs apart.
    /// </summary>
    public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "hf-server-" + Guid.NewGuid().ToString("N"));
    public string MailDir => Path.Combine(DataDir, "mail");
    public string BaseUrl { get; }

    public ServerFixture()
    {
        // Each port comes from FreePort, which asks the OS for an unused loopback port and
        // releases it so a server can bind it.
        int mailPort = FreePort(), port = FreePort();
        Directory.CreateDirectory(DataDir);
        BaseUrl = $"http://127.0.0.1:{port}/";
        // The relay starts first because the game server's arguments name relay.cer, which exists
        // only once the relay is up.
        Start("MailRelay", "--port", mailPort.ToString(), "--dir", MailDir);
        WaitFor(() => File.Exists(Path.Combine(MailDir, "relay.cer")));
        // Each --Section:key=value argument overrides that key in the server's configuration;
        // --urls gets BaseUrl without its trailing slash.
        Start("GameServer", "--urls", BaseUrl.TrimEnd('/'), "--GameServer:DataPath=" + Path.Combine(DataDir, "data"),
            "--Email:smtpPort=" + mailPort, "--Email:relayCertificate=" + Path.Combine(MailDir, "relay.cer"));
        // Retried every 100 ms for up to 90 s; each ping waits at most 1 s, and an exception
        // counts as not ready.
        WaitFor(() => { try { return Proxy().Ping().Wait(1000); } catch { return false; } });
    }

    /// <summary>The configuration Program.cs reads, with the server address of this run.</summary>
    public IConfigurationRoot Configuration() => ConfigurationFor(BaseUrl);

    /// <summary>
    /// The client's appsettings.json must exist; the in-memory source is added last, so its BaseUrl
    /// wins over the file's.
    /// </summary>
    public static IConfigurationRoot ConfigurationFor(string baseUrl) => new ConfigurationBuilder()
        .AddJsonFile(Path.Combine(Root, "Handandfoot", "appsettings.json"), optional: false)
        .AddInMemoryCollection(new Dictionary<string, string> { ["GameServiceProxy:BaseUrl"] = baseUrl })
        .Build();

    /// <summary>
    /// Each call builds a new proxy with its own session, so clients signed in through separate
    /// proxies act as separate users.
    /// </summary>
    public GameServiceProxy Proxy() => new(Configuration(), NullLogger<GameServiceProxy>.Instance);

    /// <summary>A new user registered and logged in on its own proxy (hub connected).</summary>
    public async Task<(GameServiceProxy gsp, string email)> SignedInAsync(string name = null)
    {
        var gsp = Proxy();
        // A unique address such as "Dealer" plus eight hex digits at test.local, so registration
        // succeeds on the shared server every time.
        string email = (name ?? "u") + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.local";
        // Registration and login are asserted, so a failing sign-in stops the calling test at this
        // point.
        Assert.True(await gsp.UserRegisterAsync(email, name ?? "Player", "secret1"));
        Assert.True(await gsp.TokenCreateAsync(email, "secret1"));
        return (gsp, email);
    }

    private void Start(string project, params string[] args)
    {
        // Expects the Debug build output of the named project under the solution root.
        string dll = Path.Combine(Root, "stubs", project, "bin", "Debug", "net10.0", project + ".dll");
        var info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(dll) };
        // Each argument is wrapped in double quotes so that paths with spaces stay single
        // arguments.
        info.Arguments = "\"" + dll + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""));
        var process = Process.Start(info);
        // Synchronized because output and error lines arrive on different threads; AutoFlush keeps
        // the log complete when the process is killed.
        var log = TextWriter.Synchronized(new StreamWriter(Path.Combine(DataDir, project + ".log")) { AutoFlush = true });
        process.OutputDataReceived += (_, e) => log.WriteLine(e.Data);
        process.ErrorDataReceived += (_, e) => log.WriteLine(e.Data);
        // Reading starts only after both handlers are attached, so no early line is lost.
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        _processes.Add(process);
    }

    /// <summary>
    /// Polls every 100 ms and throws TimeoutException once the deadline has passed; the condition
    /// is evaluated at least once.
    /// </summary>
    public static void WaitFor(Func<bool> condition, int seconds = 90)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until) throw new TimeoutException("Waited " + seconds + " s in vain.");
            Thread.Sleep(100);
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRoot()
    {
        // Starts from the folder of the test assembly's CodeBase and climbs one parent at a time.
        var dir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(ServerFixture).Assembly.CodeBase).LocalPath));
        while (!File.Exists(Path.Combine(dir.FullName, "HandAndFoot.sln"))) dir = dir.Parent;
        return dir.FullName;
    }

    public void Dispose()
    {
        foreach (var p in _processes)
        {
            // A process that has already exited makes Kill throw, and that is ignored; waiting up
            // to 5 s lets the files close before the folder is deleted.
            try { p.Kill(); p.WaitForExit(5000); } catch { }
        }
        try { Directory.Delete(DataDir, true); } catch { }
    }
}

/// <summary>
/// Ties the name "server" to ServerFixture, so classes marked [Collection("server")] share one
/// instance and do not run in parallel with each other.
/// </summary>
[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }
