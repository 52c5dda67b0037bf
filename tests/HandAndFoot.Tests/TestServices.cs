/*
 * Hands Core.Factory a delegate that builds the test dependency-injection container, with
 * configuration aimed at baseUrl. The lock makes concurrent callers check and register one at a
 * time, and calls return early once Factory reports it is initialized.
 */
using Core;
using Core.Web;
using Domain;
using Hand_and_foot;
using hfLogic.V2;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace HandAndFoot.Tests;

/// <summary>
/// Registers the program's services in Core.Factory once per app domain, as 001 Program.cs does
/// (the forms the tests open, the game logic), pointed at baseUrl.
/// </summary>
public static class TestServices
{
    private static readonly object Gate = new();

    /// <summary>
    /// baseUrl only takes effect on a call that registers; after Factory is initialized, a
    /// different URL is ignored.
    /// </summary>
    public static void Ensure(string baseUrl = "http://127.0.0.1:1/")
    {
        lock (Gate)
        {
            if (Factory.IsInitalized) return;
            Factory.Register(() =>
            {
                var services = new ServiceCollection();
                services.AddSingleton(new CommandLineArgs(new[] { "-noWarmup" }));
                services.AddSingleton<GameServiceProxy>();
                services.AddSingleton<ConfigProvider>();
                // Resolving the interface returns the same singleton instance as the concrete
                // registration, so both share one state.
                services.AddSingleton<IConfigProvider>(sp => sp.GetRequiredService<ConfigProvider>());
                services.AddSingleton(_ => ServerFixture.ConfigurationFor(baseUrl));
                services.AddSingleton<DemiGod>();
                services.AddSingleton<IDemiGod>(sp => sp.GetRequiredService<DemiGod>());
                // Each container loads Settings under a fresh name, because "N" formats the Guid
                // as 32 hex digits with no hyphens.
                services.AddSingleton<Settings>(_ => hfLogic.HandAndFootSettings.Load("test " + Guid.NewGuid().ToString("N")));
                // The provider is created here so that one instance is both resolvable as a
                // service and used as the logging provider.
                var gameLoggerProvider = new GameLoggerProvider();
                services.AddSingleton(gameLoggerProvider);
                services.AddLogging(builder =>
                {
                    // Clearing the default providers leaves the game provider as the only log
                    // output.
                    builder.ClearProviders();
                    builder.AddProvider(gameLoggerProvider);
                    builder.SetMinimumLevel(LogLevel.Debug);
                });
                // Forms are transient, so each resolution yields a new instance.
                services.AddTransient<fLobby>();
                services.AddTransient<fUserLogin>();
                services.AddTransient<fUserRegister>();
                services.AddTransient<fUserPasswordReset>();
                services.AddTransient<fTableSeat>();
                services.AddTransient<fTableCreate>();
                services.AddTransient<fUserEdit>();
                services.AddTransient<fui>();
                services.AddTransient<fDebugOutput>();
                services.AddSingleton<DebugWindowHost>();
                services.AddSingleton<LogBuffer>();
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
