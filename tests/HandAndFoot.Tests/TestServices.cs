using Core;
using Core.Web;
using hfLogic.V2;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace HandAndFoot.Tests;

/// <summary>
/// Registers the program's services in Core.Factory once per test run, as 001 Program.cs does
/// (the forms aside).
/// </summary>
public static class TestServices
{
    private static readonly object Gate = new();

    public static void Ensure(string baseUrl = "http://127.0.0.1:1/")
    {
        lock (Gate)
        {
            if (Factory.IsInitalized) return;
            Factory.Register(() =>
            {
                var services = new ServiceCollection();
                services.AddSingleton(new CommandLineArgs(new string[0]));
                services.AddSingleton<GameServiceProxy>();
                services.AddSingleton<ConfigProvider>();
                services.AddSingleton(_ => (IConfigurationRoot)new ConfigurationBuilder()
                    .AddInMemoryCollection(new Dictionary<string, string> { ["GameServiceProxy:BaseUrl"] = baseUrl })
                    .Build());
                var gameLoggerProvider = new GameLoggerProvider();
                services.AddSingleton(gameLoggerProvider);
                services.AddLogging(builder =>
                {
                    builder.ClearProviders();
                    builder.AddProvider(gameLoggerProvider);
                    builder.SetMinimumLevel(LogLevel.Debug);
                });
                services.AddSingleton<GameStateManager>();
                services.AddSingleton<RenderingManager>();
                services.AddSingleton<ServerSyncManager>();
                services.AddSingleton<InputManager>();
                services.AddSingleton<AiManager>();
                services.AddTransient<GameLogicV2>();
                return services.BuildServiceProvider();
            });
        }
    }
}
