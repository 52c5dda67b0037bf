/*
 * Entry point of the WinForms client. Main handles an installer cleanup mode, installs global
 * exception handlers and registers services in a container through Factory. It then checks the
 * game server and offers an update download when the client's version section is lower than the
 * server's. After that it runs login, the lobby and an ordered shutdown. Connection failures reach
 * GameServiceProxy.Retry.ShouldRetry, which RetryPromptShow answers with a Retry/Cancel box tied
 * to the best available owner form. The log buffer and spool are connected before any server call
 * and disconnected only after the lobby closes; the log shipper starts after login.
 */
using System.Diagnostics;
using Core;
using Core.Extensions;
using Core.Forms;
using Core.Invoke;
using Core.IO;
using Core.Web;
using Domain;
using hfLogic;
using hfLogic.V2;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Hand_and_foot
{
    internal static class Program
    {
        /// <summary>
        /// Shows the connection retry prompt. It is owned by the active form when one
        /// exists, otherwise by the last open game window (on that window's thread),
        /// otherwise it is shown without an owner.
        /// </summary>
        private static bool RetryPromptShow(string message)
        {
            // Under Mono a message box is a Form and leaves a WinForms context on the calling
            // (pool) thread; later awaits there would post to a queue nobody pumps.
            var context = SynchronizationContext.Current;
            // Every failure inside the block falls back to an ownerless box, so the caller always
            // gets a yes/no answer: true only for Retry.
            try
            {
                var active = Form.ActiveForm;
                if (active is not null && !active.IsDisposed)
                {
                    return PromptOwned(active, message);
                }

                // No active form: use an open game window (not the debug console)
                // and read ActiveForm on its own thread. If none exists, show a plain box.
                var ui = ApplicationWindowFind();
                if (ui is null || ui.IsDisposed)
                {
                    return PromptPlain(message);
                }

                // Invoke runs the lambda on the window's own thread and blocks this caller until
                // the box closes. The result comes back as an object, so it is cast to bool.
                return (bool)ui.Invoke(() =>
                {
                    var fromOwnThread = Form.ActiveForm;
                    var owner = fromOwnThread is not null && !fromOwnThread.IsDisposed ? fromOwnThread : ui;
                    return PromptOwned(owner, message);
                });
            }
            catch
            {
                return PromptPlain(message);
            }
            finally
            {
                // Restores the context captured at entry on every path, including the catch, so
                // showing a box never leaves a different context on this thread.
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        private static bool PromptOwned(Form owner, string message)
        {
            // Activating the owner first brings it forward so the modal box appears over it.
            // Cancel or closing the box returns false.
            owner.Activate();
            return MessageBox.Show(owner, message, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry;
        }

        private static bool PromptPlain(string message)
            => MessageBox.Show(message, "Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) == DialogResult.Retry;

        /// <summary>
        /// The last form in Application.OpenForms that is not disposed and is not the
        /// debug console, or null when there is none.
        /// </summary>
        private static Form? ApplicationWindowFind()
        {
            // Any exception while walking the open forms yields null, which RetryPromptShow treats
            // as no window and answers with a plain box.
            try
            {
                Form? found = null;
                foreach (Form f in Application.OpenForms)
                {
                    if (f is null || f.IsDisposed) continue;
                    // Forms are matched by type name, ignoring case. The loop overwrites found on
                    // each match, so the last qualifying form wins.
                    if (string.Equals(f.GetType().Name, "fDebugOutput", StringComparison.OrdinalIgnoreCase)) continue;
                    found = f;
                }
                return found;
            }
            catch
            {
                return null;
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Cleanup-only mode for the installer: run the cleanup and exit before any
            // UI or service setup.
            if (args.Length > 0 && string.Equals(args[0], "--cleanup", StringComparison.OrdinalIgnoreCase))
            {
                // The cleanup result becomes the process exit code, and nothing after this line
                // runs in cleanup mode.
                Environment.Exit(InstallerCleanup.RunElevatedCleanup());
            }

            // Limits the protocols allowed by the ServicePointManager networking stack to TLS 1.2
            // and TLS 1.3.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;

            // With CatchException, exceptions on the UI thread raise ThreadException and the app
            // keeps running after the box. Exceptions on other threads reach UnhandledException,
            // which only shows a box before the process ends.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (s, ex) =>
            {
                MessageBox.Show(ex.Exception.ToStringFull(), "UI Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };
            AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
            {
                MessageBox.Show(ex.ExceptionObject?.ToString() ?? "Exception", "Unhandled Exception", MessageBoxButtons.OK, MessageBoxIcon.Error);
            };

            // The same parsed instance is captured by the container registration and read directly
            // by Main, so both see the same arguments.
            var cmdLine = new CommandLineArgs(args);

            Factory.Register(() =>
            {
                var services = new ServiceCollection();
                // Register CommandLineArgs singleton
                _ = services.AddSingleton((A) => cmdLine);
                _ = services.AddSingleton<GameServiceProxy>();

                _ = services.AddSingleton<ConfigProvider>();
                // Forwarding the interface to the concrete registration makes both resolve to one
                // shared instance. The IDemiGod registration below works the same way.
                _ = services.AddSingleton<IConfigProvider>(sp => sp.GetRequiredService<ConfigProvider>());
                // Later sources override earlier ones, so keys in appsettings.Local.json win.
                // Because appsettings.json is required, building fails if it is absent. That
                // failure happens when IConfigurationRoot is first resolved and lands in Main's
                // outer catch.
                _ = services.AddSingleton(_ => new ConfigurationBuilder()
                    .SetBasePath(AppContext.BaseDirectory)
                    // Base config plus an optional per-copy local override.
                    .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                    .AddJsonFile("appsettings.Local.json", optional: true, reloadOnChange: true)
                    .Build());
                _ = services.AddSingleton<DemiGod>();
                _ = services.AddSingleton<IDemiGod>(sp => sp.GetRequiredService<DemiGod>());
                // The settings name comes from "settings", else "settingsName", else "prename",
                // else an empty string. For example, if only prename is given, its value is
                // loaded.
                _ = services.AddSingleton<Settings>((THING) => HandAndFootSettings.Load(cmdLine.Get("settings", cmdLine.Get("settingsName", cmdLine.Get("prename", "")))));

                // Created outside the container so one instance is both a resolvable singleton and
                // the logging provider. The log buffer and spool later connect to that same
                // instance.
                var gameLoggerProvider = new GameLoggerProvider();
                _ = services.AddSingleton(gameLoggerProvider);
                // In-memory log buffer, local log spool and the remote log shipper.
                _ = services.AddSingleton<LogBuffer>();
                _ = services.AddSingleton<ClientLogSpool>();
                // The base address is read once, when the shipper is built. The JWT and the
                // shipping switch are passed as lambdas and read each time they are called, so a
                // token or setting that changes later is still seen. The shipper is first resolved
                // after login.
                _ = services.AddSingleton(sp => new ClientLogShipper(
                    sp.GetRequiredService<GameServiceProxy>().GameBaseAddress.ToString(),
                    () => sp.GetRequiredService<GameServiceProxy>().JWT,
                    () => sp.GetRequiredService<IConfigProvider>()
                        .ForSection(SettingsKeys.SectionUserSettings)
                        .Get(SettingsKeys.LogShippingEnabled, false),
                    ClientLogSpool.DirectoryPath));

                // Only the game provider receives log output, at Debug level and above.
                _ = services.AddLogging(builder =>
                {
                    builder.ClearProviders();
                    builder.AddProvider(gameLoggerProvider);
                    builder.SetMinimumLevel(LogLevel.Debug);
                });

                // Forms and GameLogicV2 are transient, so each Resolve creates a new instance. The
                // managers are singletons shared by everything that resolves them.
                _ = services.AddTransient<fDebugOutput>();
                _ = services.AddSingleton<DebugWindowHost>();

                _ = services.AddTransient<fLobby>();
                _ = services.AddTransient<fUserLogin>();
                _ = services.AddTransient<fTableSeat>();
                _ = services.AddTransient<fTableCreate>();
                _ = services.AddTransient<fui>();
                _ = services.AddTransient<fCommandLineHelp>();
                _ = services.AddTransient<fImage>();
                _ = services.AddTransient<fUserEdit>();
                _ = services.AddTransient<fUserRegister>();
                _ = services.AddTransient<fUserPasswordReset>();
                _ = services.AddTransient<fUserPasswordChange>();

                _ = services.AddSingleton<GameStateManager>();
                _ = services.AddSingleton<RenderingManager>();
                _ = services.AddSingleton<ServerSyncManager>();
                _ = services.AddSingleton<InputManager>();
                _ = services.AddSingleton<AiManager>();
                _ = services.AddTransient<GameLogicV2>();

                return services.BuildServiceProvider();
            });

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);



            try
            {
                // This is the first resolve of the configuration, so a missing appsettings.json
                // surfaces here and is reported by the outer catch.
                var config = Factory.Resolve<IConfigurationRoot>();
                var info = AssemblyInfoReader.ForExecutingAssembly();
                // Connect the log buffer and spool now; they are disconnected after Application.Run.
                var logBuffer = Factory.Resolve<LogBuffer>();
                var loggerProvider = Factory.Resolve<GameLoggerProvider>();
                logBuffer.Connect(loggerProvider);
                var spool = Factory.Resolve<ClientLogSpool>();
                spool.Connect(loggerProvider);

                // Mono's WinForms posts every UI continuation through one control, made on the
                // thread that first creates a WinForms context: make that the UI thread, before a
                // retry prompt can come up on a pool thread.
                _ = new WindowsFormsSynchronizationContext();
                // The prompt's answer is passed back to the proxy's retry logic. The handler is
                // stored on a static member, so it applies to every proxy use.
                GameServiceProxy.Retry.ShouldRetry = ex =>
                    RetryPromptShow($"Error connecting to game server!\r\n\r\n{ex.Message}\r\n\r\nDo you want to retry?");

                var gameServiceProxy = Factory.Resolve<GameServiceProxy>();
                // Both server calls block the main thread before any main window runs. An
                // exception that escapes the retry handling ends startup through the outer catch.
                gameServiceProxy.Ping().GetAwaiter().GetResult();
                var server_version = gameServiceProxy.Version().GetAwaiter().GetResult();
                // Compares the integer values of Section(3, '.') from both version strings. An
                // update is offered only when the client's value is lower; if the user declines,
                // startup continues with this client.
                if (info.AssemblyVersion.ToString().Section(3, '.').ToInt() < server_version.Section(3, '.').ToInt())
                {
                    if (MessageBox.Show($"Client version {info.AssemblyVersion} does not match server version {server_version}.\r\nDownload New Game?", "Version Mismatch", MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                    {
                        _ = MessageBox.Show("The game will now download the latest version.\r\nAfter downloading, the installer will automatically launch.\r\n\r\nOnce the new version is installed, Windows will ask for permission to install the update.\r\n\r\nIf you don’t see the prompt, click the flashing icon on the taskbar, or look for the secure desktop dimming.", "Download Update", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        logBuffer.AddDirect($"Downloading {server_version}", LogLevel.Information, "");
                        var prog = new fProgress();
                        var progress = new Progress<DownloadProgress>(p =>
                        {
                            string percentText = p.Percent.HasValue ? $"{p.Percent.Value:F1}%" : "??%";
                            string speed = p.BytesPerSecond.HasValue ? p.BytesPerSecond.Value.ToTransferRate() : "";
                            // Unknown totals, percentages or speeds are passed to the progress
                            // form as 0.
                            prog.Update(p.BytesReceived, p.TotalBytes ?? 0, p.Percent ?? 0.0, p.BytesPerSecond ?? 0.0);
                            logBuffer.AddDirect($"{percentText}  {p.BytesReceived.ToComputerSize()}  {speed}", LogLevel.Information, "");
                        });
                        var fileName = string.Empty;
                        // fileName is captured by the lambda. After the download finishes and a
                        // one-second pause passes, the installer is launched through the shell and
                        // the progress form closes.
                        prog.Perform = async () =>
                        {
                            fileName = await DownloadLatestGame(progress);
                            await Task.Delay(1000);

                            _ = Process.Start(new ProcessStartInfo
                            {
                                FileName = fileName,        // the downloaded MSI path
                                UseShellExecute = true,     // required for .msi
                                Verb = "open",
                                WorkingDirectory = Path.GetDirectoryName(fileName)
                            });
                            prog.Close();
                        };
                        _ = prog.ShowDialog();
                        // After an update the program returns without login or lobby, leaving the
                        // launched installer to replace the client.
                        return;
                    }
                }
                // Any of help, h or ? shows the help dialog; startup then carries on normally.
                if (cmdLine.Get("help", false) || cmdLine.Get("h", false) || cmdLine.Get("?", false))
                {
                    var fcmdLine = Factory.Resolve<fCommandLineHelp>();
                    _ = fcmdLine.ShowDialog();
                }



                if (!cmdLine.Get("SplashDisabled", false))
                    new fImage(Properties.Resources.HandAndFoot, true).Show();
                // Position uses xpos, else xloc, else -1. The y position uses ypos, else yloc,
                // else -1 in the same way.
                var xpos = cmdLine.Get("xpos", cmdLine.Get("xloc", -1));
                var ypos = cmdLine.Get("ypos", cmdLine.Get("yloc", -1));
                var fscale = cmdLine.Get("scale", 1.0f);
                var settingsName = cmdLine.Get("settings", cmdLine.Get("settingsName", ""));
                var auto_login = cmdLine.Get("AutoLogin", false);

                var demiGod = Factory.Resolve<DemiGod>();
                var settings = Factory.Resolve<Settings>();
                var ffrm_login = Factory.Resolve<fUserLogin>();
                ffrm_login.x_loc = xpos;
                ffrm_login.y_loc = ypos;
                ffrm_login.AutoLogin = auto_login;
                // Only an OK result continues. Any other result skips the whole block, so Main
                // ends without opening the lobby.
                if (ffrm_login.ShowDialog() == DialogResult.OK)
                {
                    demiGod.EMail = ffrm_login.EMail;
                    demiGod.DisplayName = ffrm_login.DisplayName;
                    demiGod.UserId = ffrm_login.UserId;
                    // V2 selection comes from configuration, falling back to --v2; diagnostic
                    // mode comes from --diagnostic, falling back to the user setting.
                    demiGod.UseV2 = config.GetValue<bool>("GameLogic:UseV2", cmdLine.Get("v2", false));
                    demiGod.DiagnosticMode = cmdLine.Get("diagnostic",
                        Factory.Resolve<IConfigProvider>().ForSection(SettingsKeys.SectionUserSettings)
                            .Get(SettingsKeys.DiagnosticMode, false));
                    // A failed configuration hydrate is only logged, and the game starts with
                    // whatever the provider already holds.
                    try
                    {
                        var configProvider = Factory.Resolve<ConfigProvider>();
                        // The token from login is set before hydrating.
                        configProvider.JwtSet(gameServiceProxy.JWT);
                        configProvider.HydrateAsync().GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        logBuffer.AddDirect($"ConfigProvider hydrate failed: {ex.Message}", LogLevel.Information, nameof(Program));
                    }

                    // Start client-log shipping; a failure here must not abort startup.
                    ClientLogShipper? clientLogShipper = null;
                    try
                    {
                        clientLogShipper = Factory.Resolve<ClientLogShipper>();
                        clientLogShipper.Start();
                    }
                    catch (Exception ex)
                    {
                        logBuffer.AddDirect($"ClientLogShipper start failed: {ex.Message}", LogLevel.Information, nameof(Program));
                    }

                    var frm_lobby = Factory.Resolve<fLobby>();

                    frm_lobby.x_loc = xpos;
                    frm_lobby.y_loc = ypos;
                    frm_lobby.fscale = fscale;

                    logBuffer.AddDirect($"═══ Debug started — {info.FileVersion} ═══", LogLevel.Information, nameof(Program));
                    logBuffer.AddDirect($"═══ Server: {gameServiceProxy.BaseAddress} ═══", LogLevel.Information, nameof(Program));
                    var debugForm = Factory.Resolve<DebugWindowHost>();
                    debugForm.Title = $"Debug [{demiGod.DisplayName}] {info.FileVersion}";
                    // Hotkey filter that toggles the debug window.
                    Application.AddMessageFilter(new DebugWindowHotkeyFilter(debugForm));
                    // Open the debug window at startup when configured.
                    if (Factory.Resolve<IConfigProvider>().ForSection(SettingsKeys.SectionUserSettings)
                        .Get(SettingsKeys.DebugWindowVisible, config.GetValue<bool>("Logger:Enabled", false)))
                        debugForm.Show();
                    // Blocks until the lobby closes. The steps after it then run in order: close
                    // the debug window, flush configuration, disconnect the log sinks and dispose
                    // the shipper. Flushing happens before disconnecting so a flush failure still
                    // reaches the buffer and spool.
                    Application.Run(frm_lobby);
                    debugForm.Close();
                    try
                    {
                        Factory.Resolve<ConfigProvider>().FlushAsync().GetAwaiter().GetResult();
                    }
                    catch (Exception ex)
                    {
                        logBuffer.AddDirect($"ConfigProvider flush-on-exit failed: {ex.Message}", LogLevel.Information, nameof(Program));
                    }
                    logBuffer.Disconnect();
                    spool.Disconnect();
                    clientLogShipper?.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Catches any startup exception from the block, including those from the update
                // path and the lobby run, and shows its full text.
                _ = MessageBox.Show(ex.ToStringFull(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Downloads the installer into the current updates folder using a new, disposed
        /// HttpClient. Progress is reported through the given IProgress. A GUID in the name makes
        /// each download a distinct file. On success the path is returned; if the download throws,
        /// the exception propagates and no stale files are removed.
        /// </summary>
        static async Task<string> DownloadLatestGame(IProgress<DownloadProgress>? progress, CancellationToken ct = default)
        {
            using var http = new HttpClient();

            // The installer is downloaded into the current updates folder.
            var downloads = InstallerCleanup.UpdatesFolderCurrent;
            PathEx.ValidateAndCreate(downloads);

            var fileName = Path.Combine(downloads, $"HandAndFoot.Setup.{Guid.NewGuid()}.msi");

            var url = new Uri("https://handandfoot.example/downloads/HandAndFoot.Setup.msi");

            await HttpDownloader.DownloadFileAsync(
                http,
                url,
                fileName,
                progress,
                bufferSize: 128 * 1024,
                cancellationToken: ct);

            // Best-effort removal of older .msi files in the folder; locked files stay.
            try
            {
                // Every other .msi in the folder is deleted. A file that cannot be deleted, or a
                // failure listing the folder, is ignored.
                foreach (var stale in Directory.GetFiles(downloads, "*.msi"))
                {
                    // Skips the file just downloaded; paths are compared ignoring case.
                    if (string.Equals(stale, fileName, StringComparison.OrdinalIgnoreCase)) continue;
                    try { File.Delete(stale); } catch { }
                }
            }
            catch { }

            return fileName;
        }
    }
}
