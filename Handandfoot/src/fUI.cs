/*
 * Runs the game window of a four-seat card game client. It hosts a Direct2D canvas, forwards
 * server hub messages to the game logic object on the UI thread, and drives drawing, sound and
 * scoreboard updates from a 15 ms timer. OnLoad builds the canvas and the logic object, then calls
 * base.OnLoad, which raises Load. Load registers the callbacks, applies saved settings, and then
 * either rebuilds a running game or goes through the ready/subscribe handshake with a 5 s recovery
 * check. Off-thread events only set flags or post work; the timer does the heavy work on the UI
 * thread. FormClosed drops the subscriptions and leaves the table.
 */
using Core;
using Core.Extensions;
using Core.Forms;
using Core.Forms.Extensions;
using Core.Invoke;
using Core.Web;
using Domain;
using hfLogic;
using hfLogic.Properties;
using hfLogic.V2;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Models;
using Models.DTO;
using NAudio.Wave;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using unvell.D2DLib.WinForm;
using TrackBar = System.Windows.Forms.TrackBar;

namespace Hand_and_foot
{
    public class fui : Form
    {
        /// <summary>
        /// Direct2D surface created in OnLoad. Its Draw_scale, d2dbitmap_list and gameObjects are
        /// set by this form: Draw_scale on each resize, the bitmaps at load and on reload, and the
        /// game objects every frame.
        /// </summary>
        public MyCanvas canvas;
        /// <summary>
        /// Game logic, resolved in OnLoad before base.OnLoad raises Load. Almost every handler here
        /// dereferences it, so nothing that uses it may run before OnLoad.
        /// </summary>
        public IGameLogic glogic;
        /// <summary>
        /// Static defaults for the canvas and window size. OnLoad lowers canvasy to the monitor's
        /// working height when needed, and because the field is static that change also holds for
        /// any later instance.
        /// </summary>
        public static int canvasx = 2560;
        public static int canvasy = 1440;
        /// <summary>
        /// The window's DPI, read from its Graphics (Mono's Windows Forms has no Control.DeviceDpi).
        /// </summary>
        private new int DeviceDpi
        {
            get { using (var g = CreateGraphics()) return (int)g.DpiX; }
        }
        /// <summary>
        /// Divisor-free mouse mapping: the inverse of the width-based draw scale, taken before the
        /// DPI correction. Client pixels times gscale give canvas coordinates.
        /// </summary>
        public float gscale = 1;

        private static readonly AssemblyInfoReader AssemblyInfo = AssemblyInfoReader.ForExecutingAssembly();

        // Window title set at login, so diagnostic mode can append the
        // X/Y mouse readout to the title bar.
        private string _baseTitle = "";

        /// <summary>
        /// Multiplier for the window size. OnLoad uses it in the height check and eq uses it when
        /// the form is first shown; at 1 it changes nothing.
        /// </summary>
        public float fscale = 1; //quick scale for specific monitor used to be 1.26956f at 1440 x1080 dpi  96

        /// <summary>
        /// Start position applied in eq. When both values are negative the window is centred in the
        /// working area instead.
        /// </summary>
        public int x_loc = 1200;
        public int y_loc = 100;

        /// <summary>
        /// One registration handle per hub message type. Disposing a handle unregisters that
        /// callback; FormClosed and Dispose both do this and null the field, so the second pass
        /// does nothing.
        /// </summary>
        private System.IDisposable? CallbackDispNewTurn;
        private System.IDisposable? CallbackDispDeal;
        private System.IDisposable? CallbackDispPlayerClick;
        private System.IDisposable? CallbackDispChat;
        private System.IDisposable? CallbackDispSound;
        private System.IDisposable? CallbackDispPlayerLeft;
        private System.IDisposable? CallbackDispGameReady;
        private System.IDisposable? CallbackDispVoteRound;
        private System.IDisposable? CallbackDispPlayerRejoin;
        /// <summary>
        /// Local copy of the table. fUI_Load replaces it with the results of TableReadyAsync and
        /// TableGetAsync, while glogic.mytable is assigned from it once in OnLoad.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]

        public TableHandAndFoot mytable { get; set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]

        public SeatAssignments players { get; set; }
        /// <summary>
        /// Log store shared with other parts of the client; FormClosed clears it.
        /// </summary>
        private readonly LogBuffer _logBuffer;
        private readonly ILogger<fui> _logger;
        /// <summary>
        /// Its DiagnosticMode flag decides whether mouse moves write coordinates to the title bar.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IDemiGod God { get; protected set; }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IConfigProvider Config { get; protected set; }
        /// <summary>
        /// Command-line values read from the process environment; OnLoad reads the "ai" key to
        /// override the logic's AI mode.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private CommandLineArgs _CmdLine = CommandLineArgs.FromEnvironment();

        /// <summary>
        /// Resolved from Config on each access, so every read and write here goes to the
        /// user-settings section.
        /// </summary>
        public ISettingsProvider UserSettings => Config.ForSection(SettingsKeys.SectionUserSettings);
        // Round whose hand the recovery backstop has already rebuilt.
        private int _lastDealtHandNumber = -1;
        private ManualResetEvent CallbacksReady = new ManualResetEvent(false);

        /// <summary>
        /// Last scaled capture of the scoreboard panel, replaced on every rebuild and handed to the
        /// logic for drawing.
        /// </summary>
        public Bitmap bmp_scoreboard;
        /// <summary>
        /// Set by score_changed from any thread and cleared by the FPS timer on the UI thread.
        /// Volatile makes the timer see the write without a lock, and several changes within one
        /// frame collapse into a single rebuild.
        /// </summary>
        private volatile bool scoreboardDirty;
        /// <summary>
        /// Re-entry guard for fUI_Resize: setting ClientSize inside the handler raises Resize
        /// again.
        /// </summary>
        private bool resizing;
        /// <summary>
        /// Hub client used for table calls, notifications, heartbeats and callback registration.
        /// </summary>
        private GameServiceProxy gsp;
        private Stats? _fStats;

        /// <summary>
        /// Client-area shape enforced by fUI_Resize; whichever side is too long for 16:9 is shrunk.
        /// </summary>
        private const double AspectRatio = 16.0 / 9.0;
        private const double c_AspectRatio = 1.934959349593496;

        /// <summary>
        /// Designer constructor: builds the controls only, leaving the services null.
        /// </summary>
        public fui()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runtime constructor. The services must be set here before OnLoad, because OnLoad
        /// subscribes to gsp and reads Config.
        /// </summary>
        public fui(GameServiceProxy proxy, LogBuffer logBuffer, IConfigProvider config, IDemiGod god, ILogger<fui> logger)
            : this()
        {
            God = god;
            gsp = proxy;
            _logBuffer = logBuffer;
            _logger = logger;
            Config = config;
        }

        /// <summary>
        /// Raised from base.OnLoad. It loads the logic, joins the table's notification group,
        /// registers the hub callbacks, applies settings, and then takes either the rejoin path or
        /// the ready path. As an async void handler it returns to OnLoad at its first incomplete
        /// await, and the rest continues on the UI thread later.
        /// </summary>
        private async void fUI_Load(object sender, System.EventArgs e)
        {
            _logger.Debug("fUI_Load called");
            // Awaited before joining the group and registering callbacks, so hub messages never
            // reach a logic object that has not finished loading.
            await glogic.glogic_load();
            await gsp.NotifyGroupsAdd(glogic.mytable.Id);
            try
            {
                // Hub callbacks arrive off the UI thread. Each one is marshalled through
                // BeginInvoke, which queues the work and returns, or Invoke, which blocks the hub
                // thread until the UI thread has run it.
                CallbackDispGameReady = gsp.NotifyCallbackAdd(EnumCallbackMessage.GAMEREADY, () =>
                {
                    _logger.Debug("Game Ready callback in fUI called");
                    // The async lambda becomes an async void Action. BeginInvoke returns as soon
                    // as it is queued, and the await inside resumes on the UI thread.
                    BeginInvoke(new Action(async () =>
                    {
                        if (glogic != null)
                        {
                            await glogic.GameReady();
                        }
                    }));
                });

                // The int payload is handed to turn_change unchanged; no null check on glogic
                // here, unlike the ready and chat callbacks.
                CallbackDispNewTurn = gsp.NotifyCallbackAdd<int>(EnumCallbackMessage.NEWTURN, NUM =>
                {
                    BeginInvoke(new Action(async () => {
                        await glogic.turn_change(NUM);
                    }));
                });

                // Only this callback wraps its work in try/catch, so a failed deal is logged
                // instead of escaping from an async void lambda.
                CallbackDispDeal = gsp.NotifyCallbackAdd(EnumCallbackMessage.DEALROUND, () =>
                {
                    BeginInvoke(new Action(async () => {
                        try
                        {
                            _logger.Info("DEALROUND callback fired");
                            if (glogic == null)
                            {
                                _logger.Error("DEALROUND: glogic is NULL!");
                            }
                            else
                            {
                                await glogic.deal_a_round();
                                _logger.Info("DEALROUND callback completed OK");
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, "DEALROUND callback exception");
                        }
                    }));
                });

                // Invoke is synchronous here, so the hub thread waits until player_clicking has
                // run on the UI thread.
                CallbackDispPlayerClick = gsp.NotifyCallbackAdd<int>(EnumCallbackMessage.PLAYER_CLICK, NUM =>
                {
                    Invoke(new Action(() =>
                    {
                        glogic?.player_clicking(NUM);
                    }));
                });

                // The bot flag is received but not passed on; only the name and message reach
                // show_chat.
                CallbackDispChat = gsp.NotifyCallbackAdd<string, string, bool>(EnumCallbackMessage.CHAT, (NAME, MSG, FROMBOT) =>
                {
                    BeginInvoke(new Action(async () =>
                    {
                        if (glogic != null)
                        {
                            await glogic.show_chat(NAME, MSG);
                        }
                    }));
                });

                // Both ints go straight to the logic's SoundHandler, synchronously on the UI
                // thread.
                CallbackDispSound = gsp.NotifyCallbackAdd<int, int>(EnumCallbackMessage.SENDINT, (NUM, NUM2) =>
                {
                    Invoke(new Action(() =>
                    {
                        glogic?.SoundHandler(NUM, NUM2);
                    }));
                });

                CallbackDispVoteRound = gsp.NotifyCallbackAdd<int>(EnumCallbackMessage.VOTEROUND, (PNUM) =>
                {
                    BeginInvoke(new Action(async () =>
                    {
                        if (glogic != null)
                        {
                            await glogic.VoteRoundHandlerAsync(PNUM);
                        }
                    }));
                });
                // Rejoin notices for this client's own seat are ignored. For any other seat the
                // names are refreshed and a system chat line is shown.
                CallbackDispPlayerRejoin = gsp.NotifyCallbackAdd<int>(EnumCallbackMessage.PLAYER_REJOIN, (PNUM) =>
                {
                    Invoke(new Action(() =>
                    {
                        if (PNUM == glogic?.player_num) return;
                        // When the seat has no table entry or no display name, the text falls back
                        // to "Player N", for example "Player 2".
                        var name = glogic?.player_num_to_player_table(PNUM)?.DisplayName ?? $"Player {PNUM}";
                        _logger.Info($"PLAYER_REJOIN: {name} (P{PNUM}) has rejoined the game");
                        if (glogic != null)
                        {
                            glogic.refresh_player_names();
                            // Already on the UI thread inside Invoke. The async chat is queued
                            // with BeginInvoke so this Invoke returns without waiting for it.
                            BeginInvoke(new Action(async () =>
                            {
                                await glogic.show_chat("System", name + " has rejoined the game");
                            }));
                        }
                    }));
                });

                // Unlike the other callbacks, this one checks IsClosing before marshalling.
                // InvokeIfNeeded is used because the thread the hub calls from can vary.
                CallbackDispPlayerLeft = gsp.NotifyCallbackAdd<string>(EnumCallbackMessage.PLAYER_LEFT, (string str) =>
                {
                    // An empty name or a closing form drops the message without calling the logic.
                    if (str.IsNullOrEmpty() || IsClosing) return;
                    _logger.Info("PLAYER_LEFT: " + str);
                    this.InvokeIfNeeded(new Action(() =>
                    {
                        glogic?.elvis_left(str);
                    }));
                });
                _logger.Debug("All Callbacks configured");
            }
            catch
            {
                // Any throw stops registration at that point, so the callbacks after the failing
                // one are never registered.
                AddrtbLine("callback filed likely player left while program was closing", 3);
                _logger.Warn("Callback failed — likely player left while program was closing");
            }

            // Restoring the controls fires their change handlers. Card styles are applied through
            // the logic and several values are written straight back to settings.
            this.InvokeIfNeeded(new Action(() =>
            {
                try
                {
                    var settings = UserSettings;
                    // SelectedIndex throws when the stored index is outside the item list. For
                    // example, 11 with the eleven card backs (0 to 10) jumps to the catch, and
                    // every later setting in the block is skipped.
                    comboBox_cardback.SelectedIndex = settings.Get<int>(SettingsKeys.CardBackStyleIndex, 0);
                    comboBox_cardstyle.SelectedIndex = settings.Get<int>(SettingsKeys.CardStyleIndex, 0);
                    checkbox_sounds.Checked = true;
                    // The chained assignment sets the logic flag and the checkbox from one stored
                    // value. The checkbox handler then saves it again.
                    checkBox_pecking1.Checked = glogic.pecking = settings.Get<bool>(SettingsKeys.Pecking1, true);
                    checkBox_pecking2.Checked = glogic.pecking2 = settings.Get<bool>(SettingsKeys.Pecking2, true);
                    trackBar_volume.Value = settings.Get<int>(SettingsKeys.SoundVolume, 50);
                    checkBox_fps.Checked = settings.Get<bool>(SettingsKeys.FPSVisible, false);
                    // CheckedChanged fires only on a real change, so the handler is called
                    // directly to make the label visibility match even when the stored value
                    // equals the default.
                    checkBox_fps_CheckedChanged(this, EventArgs.Empty);
                    checkBox_math_helper.Checked = settings.Get<bool>(SettingsKeys.MathHelper, true);
                    checkBox_math_helper_CheckedChanged(this, EventArgs.Empty);
                    comboBox_cursor.Text = settings.Get<string>(SettingsKeys.CursorSize, "Small Black");
                    comboBox_background.Text = settings.Get<string>(SettingsKeys.BackgroundStyle, "Smooth Green");
                    comboBox_background_SelectedIndexChanged(this, EventArgs.Empty);
                    glogic.diagnostic_mode = settings.Get<bool>(SettingsKeys.DiagnosticMode, false);
                    // These three checkboxes have AutoCheck off and only show table options. They
                    // are checked when a flag is set and never cleared here.
                    if (mytable.Options.HasFlag(HandAndFootGameOptions.Seven_red_3s)) { checkBox_red_3.Checked = true; }
                    if (mytable.Options.HasFlag(HandAndFootGameOptions.melds_30_60_90_120)) { checkBox_open_meld.Checked = true; }
                    if (mytable.Options.HasFlag(HandAndFootGameOptions.Black_3s_500_points)) { checkBox_black3.Checked = true; }

                    // Shows the logic's current AI mode, which OnLoad may already have taken from
                    // the command line.
                    checkBox1.Checked = glogic.ai_mode;
                }
                catch
                {
                    // Reached when a stored index or value is rejected by a control. The settings
                    // applied before the failure stay in place.
                    AddrtbLine("Default value was likely out of range", 2);
                }
        }));
            // Rejoin fast-path: if the server already has a started game for us (state
            // Running and deck still populated), skip the ready/subscribe
            // handshake, the 5s wait and the refetch, and rebuild through the rejoin path.
            if ((mytable.state == GameStateHandAndFoot.Running) && mytable.GameStarted && (mytable.the_deck?.Count ?? 0) > 0)
            {
                // Rejoin path: the server already reports a running, started game with cards left
                // in the deck, so the state is rebuilt directly.
                _logger.Info($"Rejoin detected — game already {mytable.state}, deck={mytable.the_deck?.Count}, rebuilding state");
                AddrtbLine($"Rejoin: game is alive (state={mytable.state} deck={mytable.the_deck?.Count}), rebuilding...", 3);
                await glogic.RejoinGameAsync();
            }
            else
            {
                // Reports this client ready and replaces the local table with the server's copy,
                // whose PlayersReady drives the branch below.
                mytable = await gsp.TableReadyAsync(mytable.Id);
                _logger.Debug($"Ready to go with {mytable.PlayersReady}");

                // For Enhanced tables the server tracks subscriptions and starts the game itself.
                // Other tables rely on a client broadcasting GAMEREADY.
                if (mytable.Options.Has(HandAndFootGameOptions.Enhanced))
                {
                    // Reconnect path: the server records the subscription and starts
                    // the game itself, so no NotifyClients here.
                    var sub = await gsp.PlayerSubscribedAsync(mytable.Id, glogic.player_num);
                    // The mask is shown as four binary digits; for example, a mask of 5 gives
                    // "101", which PadLeft turns into "0101".
                    _logger.Info($"Subscribed by #{glogic.player_num}. Mask=0b{System.Convert.ToString(sub.SubscribedMask, 2).PadLeft(4, '0')} all={sub.AllSubscribed} broadcast={sub.Broadcast} gameStarted={sub.GameStarted}");
                }
                else if (mytable.PlayersReady >= 4)
                {
                    // Any client that sees four or more ready players broadcasts GAMEREADY, so
                    // more than one client can send it.
                    _logger.Info($"Notifying players to play by #{glogic.player_num}");
                    await gsp.NotifyClients(EnumCallbackMessage.GAMEREADY, mytable.Id);
                }

                // Recovery backstop: 5s after join, if the table is still in PlayerReady
                // but has a deck and our hand is empty (we missed the initial cards),
                // pull state and rebuild through the rejoin path.
                if (IsClosing)
                {
                    _logger.Info("Recovery backstop skipped — form is closing.");
                }
                else
                {
                    // Fixed 5 s grace period for the initial deal to arrive before state is
                    // re-read.
                    await Task.Delay(5000);
                    if (IsClosing)
                    {
                        _logger.Info("Recovery backstop bailed — form closed during 5s wait.");
                    }
                    else
                    {
                        // Fresh server state. The recovery decision below depends on this copy,
                        // not on the one from TableReadyAsync.
                        mytable = await gsp.TableGetAsync(mytable.Id);
                        if (mytable.state == GameStateHandAndFoot.Running && mytable.GameStarted)
                        {
                            // Recovery runs only when the deck is dealt, this client holds no
                            // cards, and this round has not already been recovered.
                            if ((mytable.the_deck?.Count ?? 0) > 0 && glogic != null &&
                                glogic.my_hand_go.Count == 0 && _lastDealtHandNumber != mytable.RoundNumber)
                            {
                                _logger.Warn($"RECOVERY: fUI missed initial cards (round={mytable.RoundNumber}, deck={mytable.the_deck?.Count ?? 0}) — rebuilding/drawing via rejoin path");
                                await glogic.RejoinGameAsync();
                                // The round is recorded only when cards actually arrived. After a
                                // failure the guard keeps its old value, so the same round still
                                // qualifies for recovery.
                                if (glogic.my_hand_go.Count > 0)
                                {
                                    _lastDealtHandNumber = mytable.RoundNumber;
                                    _logger.Warn($"RECOVERY: fUI rejoin path succeeded — hand={glogic.my_hand_go.Count}");
                                }
                                else
                                {
                                    _logger.Warn($"RECOVERY: fUI rejoin path did not produce a hand (round={mytable.RoundNumber}) — leaving recovery guard open");
                                }
                            }
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Builds the canvas and the logic before calling base.OnLoad. Load handlers, including
        /// fUI_Load, depend on glogic and mytable already being set.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            Color mcolor = Color.FromArgb(2, 200, 63);
            // can't use anchor yet causes crash D2DDevice not defined.

            canvas = new MyCanvas()
            {
                Location = new Point(0, 0),
                Size = new Size(canvasx, canvasy),
                Dock = DockStyle.None,
                BackColor = mcolor
            };
            BackColor = mcolor;
            Controls.Add(canvas);

            //trigger native D2D device creation and resources building
            canvas.Device.Resize();
            // Height the window would need at the current fscale. For example, 1440 against a
            // 1392-pixel working area lowers canvasy to 1392.
            int myy = (int)(canvasy * fscale);
            int monitorHeight = Screen.FromControl(this).WorkingArea.Height;
            if (monitorHeight < myy)
            {
                canvasy = monitorHeight;
            }
            // The window starts at the canvas size; fUI_Resize later trims it to 16:9.
            Size = new Size(canvasx, canvasy);
            // GameLogicV2 runs every table. fUI_Load uses the Enhanced table option to choose the
            // subscribe path.
            glogic = Factory.Resolve<GameLogicV2>();

            // Logic events can be raised off the UI thread. Each handler here either marshals
            // itself or only sets a flag.
            glogic.Message += Glogic_MessageHandler;
            glogic.Error += Glogic_ErrorHandler;
            glogic.math_changed += math_helper;
            glogic.ScoreChanged += score_changed;
            glogic.toggle_settings += button_close_settings_Click;
            Factory.Resolve<GameLoggerProvider>().MessageLogged += LogProvider_MessageLoggedHandler;
            gsp.ConnectionStateChanged += Gsp_ConnectionStateChangedHandler;

            // When joining fails the timer is stopped and Shown unhooked, so eq never runs on a
            // form that is closing.
            if (!login_and_join_game())
            {
                timer_display_fps.Stop();
                Shown -= fUI_ShownHandler;
                Close();
                return;
            }
            {
                // The logic shares the same table object that fUI_Load later replaces in mytable.
                glogic.mytable = mytable;
                glogic.background_style = UserSettings.Get(SettingsKeys.BackgroundStyle, "Smooth Green");

                // Window DPI for the logic, read through the Graphics-based DeviceDpi.
                glogic.dpi = (float)DeviceDpi;

                // The "ai" argument overrides the AI mode; without it the current value is kept.
                glogic.ai_mode = _CmdLine.Get("ai", glogic.ai_mode);



                // Raises Load. fUI_Load runs up to its first await inside this call and continues
                // afterwards.
                base.OnLoad(e);

                // Must follow canvas.Device.Resize above, because conversion needs the native
                // device.
                build_d2d_bmps();
                            // Sound IDs used by the sound queue are the positions in the list
                            // loaded here.
                            preload_sounds_naudio();


                canvas.MouseDown += mouse_click;
                canvas.MouseMove += canvas_MouseMove;

                Color smcolor = Color.FromArgb(2, 200, 63);
                panel_scoreboard.BackColor = smcolor;

                // Provisional mapping; the fUI_Resize call below recomputes it from the final
                // client width.
                gscale = 1f / canvas.Draw_scale;
                fUI_Resize(this, EventArgs.Empty);
                AddrtbLine("< ------------------Start or Debugging----------------->");
                AddrtbLine("Window Resized", 1);

            }
        }
        private bool IsClosing { get; set; }
        private bool IsClosed { get; set; }

        /// <summary>
        /// IsClosing is set before base runs, so FormClosing subscribers and pending async paths
        /// see it. It is cleared again if any handler cancelled the close.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            IsClosing = true;
            base.OnFormClosing(e);
            if (!e.Cancel)
            {
                IsClosed = true;
                return;
            }

            // Closing was cancelled.
            IsClosing = false;
        }

        /// <summary>
        /// Maps hub state to a number for the logic's status display: Disconnected gives 1,
        /// Connected gives 0, and any other state, such as connecting or reconnecting, gives 0.5.
        /// </summary>
        private void Gsp_ConnectionStateChangedHandler(object? sender, SignalRConnectionStateEventArgs e)
        {
            this.InvokeIfNeeded(new Action(() =>
            {
                if (glogic == null) return;
                if(e.State == HubConnectionState.Disconnected)
                   glogic.update_signal_r_status(1);
                else if(e.State == HubConnectionState.Connected)
                    glogic.update_signal_r_status(0);
                else
                    glogic.update_signal_r_status(0.5f);

            }));
        }
        /// <summary>
        /// Wraps a raw window handle as IWin32Window, so a native window can be passed where
        /// Windows Forms expects an owner.
        /// </summary>
        public class Win32Window : IWin32Window
        {
            private readonly IntPtr _handle;
            public Win32Window(IntPtr handle) => _handle = handle;
            public IntPtr Handle => _handle;
        }
        /// <summary>
        /// Turns a bitmap into a Windows cursor with the given hotspot. The same HBITMAP serves as
        /// colour and mask, and fIcon false asks CreateIconIndirect for a cursor rather than an
        /// icon.
        /// </summary>
        public static Cursor ConvertToCursorFromPng(Bitmap bmp, int xHotSpot, int yHotSpot)
        {
            var ptr = bmp.GetHbitmap();
            var tmp = new Win32.ICONINFO();
            tmp.fIcon = false;               
            tmp.xHotspot = xHotSpot;               
            tmp.yHotspot = yHotSpot;               
            tmp.hbmColor = ptr;              
            tmp.hbmMask= ptr;
            var icon = Win32.User32.CreateIconIndirect(ref tmp);
            // The icon holds its own copy of the bitmap, so the HBITMAP is deleted here.
            Win32.Gdi32.DeleteObject(ptr);
            // A zero handle means CreateIconIndirect failed, and no Cursor is built.
            if (icon == IntPtr.Zero) throw new Win32Exception();
            return new Cursor(icon);
        }

        /// <summary>
        /// Calls from other threads re-post themselves with BeginInvoke, so the modal box always
        /// opens on the UI thread, owned by this form.
        /// </summary>
        private void Glogic_ErrorHandler(object? sender, ExceptionEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() =>
                {
                    Glogic_ErrorHandler(sender, e);
                }));
                return;
            }
            System.Windows.Forms.MessageBox.Show(this, e.Msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void Glogic_MessageHandler(object? sender, MsgEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() =>
                {
                    Glogic_MessageHandler(sender, e);
                }));
                return;
            }
            System.Windows.Forms.MessageBox.Show(this, e.Msg, "Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SeatAssignments SeatAssignments { get; set; }
        /// <summary>
        /// Sets the seat, window title and timers for this session. The shown body only returns
        /// true, so OnLoad's close path is not taken from here.
        /// </summary>
        bool login_and_join_game()
        {


            // Turning the timer off and on restarts its interval from this moment.
            timer_display_fps.Enabled = false;
            timer_display_fps.Enabled = true;
            // The seat comes from the server's assignment and becomes the logic's player number.
            glogic.player_num = this.SeatAssignments.Seat;  //SeatAssignments is the seat provided from server based on our UID
            var god = Factory.Resolve<DemiGod>();
            var v2Tag = god.UseV2 ? " [V2]" : "";
            // With UseV2 false the tag is empty and two spaces remain, for example "Product 1.0  -
            // Name". The title is kept so the mouse readout can add to it.
            _baseTitle = $"{AssemblyInfo.Product} {AssemblyInfo.FileVersion} {v2Tag} - {god.DisplayName}";
            this.Text = _baseTitle;
            _logger.Info($"═══ Seat {glogic.player_num}  Name: {god.DisplayName}  UserId: {god.UserId} ═══");

            // The heartbeat runs from login; its tick handler stops and restarts it around each
            // server call.
            timer_heart_beat.Start();

            return true;
        }
        /// <summary>
        /// Fills the books and count labels from both teams. Off-thread calls use Invoke, so the
        /// caller waits until the labels are written.
        /// </summary>
        private void show_the_scores()
        {
            if (InvokeRequired)
            {

                Invoke(new Action(() =>
                {
                    show_the_scores();

                }));
                return;
            }

            // The count shown adds the red-3 value; for example, a count of 350 and a red-3 value
            // of 100 show "450".
            label_count_x.Text = (glogic.mytable.Team1.count + glogic.mytable.Team1.red_3_value).ToString();
            label_clean_points_1.Text = glogic.mytable.Team1.clean_books_value.ToString();
            label_dirty_points_1.Text = glogic.mytable.Team1.dirty_books_value.ToString();

            label_count_x.Text = (glogic.mytable.Team1.count + glogic.mytable.Team1.red_3_value).ToString();
            label_clean_points_2.Text = glogic.mytable.Team2.clean_books_value.ToString();
            label_dirty_points_2.Text = glogic.mytable.Team2.dirty_books_value.ToString();
            label_count_2.Text = (glogic.mytable.Team2.count + glogic.mytable.Team2.red_3_value).ToString();


        }
        private void math_helper(object? sender, EventArgs e)
        {
            if (InvokeRequired)
            {

                Invoke(new Action(() =>
                {
                    math_helper(sender, e);

                }));
                return;
            }
            label_math_helper.Text = glogic.math_value.ToString();


        }

        // Fired (possibly off the UI thread) on card movement / deal points. Just
        // raise a flag — the expensive GDI+ bitmap render runs once per UI
        // frame in the FPS timer instead of synchronously on every event.
        private void score_changed(object sender, EventArgs e)
        {
            // Only a flag is set here. The timer tick performs at most one rebuild per frame,
            // however many events arrived.
            scoreboardDirty = true;
        }

        // Runs the heavy scoreboard rebuild (panel capture + two bitmap renders).
        // Invoked only from the UI thread by timer_display_fps_Tick.
        private void ScoreboardRebuild()
        {
            show_the_scores();

            // Reads round_score indexes 0 to 3, so each team's array must hold at least four
            // rounds.
            label_Round1_1.Text = glogic.mytable.Team1.round_score[0].ToString();
            label_Round2_1.Text = glogic.mytable.Team1.round_score[1].ToString();
            label_Round3_1.Text = glogic.mytable.Team1.round_score[2].ToString();
            label_Round4_1.Text = glogic.mytable.Team1.round_score[3].ToString();
            label_Grand_total_1.Text = glogic.mytable.Team1.Grand_total.ToString();

            label_Round1_2.Text = glogic.mytable.Team2.round_score[0].ToString();
            label_Round2_2.Text = glogic.mytable.Team2.round_score[1].ToString();
            label_Round3_2.Text = glogic.mytable.Team2.round_score[2].ToString();
            label_Round4_2.Text = glogic.mytable.Team2.round_score[3].ToString();
            label_Grand_total_2.Text = glogic.mytable.Team2.Grand_total.ToString();

            // Sidebar gets a compact summary; the full scoreboard panel is
            // rendered as well.
            glogic.update_score_summary_bmp(CreateScoreSummaryBitmap(
                glogic.mytable.Team1.Grand_total, glogic.mytable.Team2.Grand_total));

            // Scales the 341 x 385 panel to 310 x 385, narrowing it by about 0.91 and keeping its
            // height.
            bmp_scoreboard = CapturePanelScaled(panel_scoreboard, 310, 385);
            glogic.update_score_bmp(bmp_scoreboard);
        }

        /// <summary>
        /// Draws the two grand totals as blue and pink boxes on a transparent 190 x 42 image for
        /// the sidebar. The bitmap is returned undisposed for the logic to use.
        /// </summary>
        private Bitmap CreateScoreSummaryBitmap(int blueTotal, int redTotal)
        {
            const int width = 190;
            const int height = 42;
            const int topbot = 2;

            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            bmp.SetResolution(96, 96);

            using (Graphics g = Graphics.FromImage(bmp))
            using (StringFormat center = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            })
            using (Brush blueBrush = new SolidBrush(Color.DeepSkyBlue))
            using (Brush redBrush = new SolidBrush(Color.HotPink))
            using (Brush textBrush = new SolidBrush(Color.Black))
            using (Pen borderPen = new Pen(Color.Black, 2))
            {
                // Box height is 42 - 2 x 3 = 36. With the top margin of 2, each box spans y 2 to
                // 38.
                const int sidebarBoxHeight = height - (topbot * 3);
                //clear transparent
                g.Clear(Color.Transparent);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

                // Both boxes are 91 wide, the red one starting at 190 - 91 = 99, which leaves an
                // 8-pixel gap.
                Rectangle blueCell = new Rectangle(0, topbot, 91, sidebarBoxHeight);
                Rectangle redCell = new Rectangle(width - 91, topbot, 91, sidebarBoxHeight);

                g.FillRectangle(blueBrush, blueCell);
                g.FillRectangle(redBrush, redCell);
                g.DrawRectangle(borderPen, blueCell);
                g.DrawRectangle(borderPen, redCell);

                DrawScoreFitted(g, blueTotal.ToString(), blueCell, textBrush, center);
                DrawScoreFitted(g, redTotal.ToString(), redCell, textBrush, center);

                // Returning inside the using blocks disposes the Graphics and brushes but not the
                // bitmap.
                return bmp;
            }
        }

        /// <summary>
        /// Shrinks the font from 18 pt in 1.5 pt steps until the text fits the cell with 4 px of
        /// width and 2 px of height to spare.
        /// </summary>
        private static void DrawScoreFitted(Graphics g, string text, Rectangle cell, Brush brush, StringFormat format)
        {
            float fontSize = 18f;
            while (true)
            {
                using (Font font = new Font("Segoe UI", fontSize, FontStyle.Bold, GraphicsUnit.Point, 0))
                {
                    SizeF measured = g.MeasureString(text, font);
                    // && binds tighter than ||, so text that fits both ways, or a size of 9 pt or
                    // less, ends the loop. The steps run 18, 16.5, 15, 13.5, 12, 10.5 and 9, and
                    // at 9 pt the text is drawn even if it overflows.
                    if (measured.Width <= cell.Width - 4 && measured.Height <= cell.Height - 2 || fontSize <= 9f)
                    {
                        g.DrawString(text, font, brush, cell, format);
                        break;
                    }
                }
                // Each too-large font is disposed by its using block before the next size is
                // tried.
                fontSize -= 1.5f;
            }
        }

        /// <summary>
        /// Renders the panel at its own size into a new bitmap, which the caller receives.
        /// </summary>
        private Bitmap CapturePanel(System.Windows.Forms.Panel panel)
        {
            // Method 1: Simple capture at current resolution
            Bitmap bmp = new Bitmap(panel.Width, panel.Height);


            panel.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }
        /// <summary>
        /// Captures the panel at full size, then resamples it into a premultiplied-alpha bitmap of
        /// the requested size. The intermediate capture is disposed here.
        /// </summary>
        public Bitmap CapturePanelScaled(Panel panel, int w1, int h1)
        {
            Bitmap capture = new Bitmap(panel.Width, panel.Height);
            panel.DrawToBitmap(capture, new System.Drawing.Rectangle(0, 0, capture.Width, capture.Height));

            Bitmap bmp = new Bitmap(w1, h1, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Draw the panel image (scaled to target size)
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                // SourceCopy replaces pixels instead of blending them, so transparent parts of the
                // capture stay as captured.
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.DrawImage(capture, new Rectangle(0, 0, w1, h1), new Rectangle(0, 0, capture.Width, capture.Height), GraphicsUnit.Pixel);
            }
            capture.Dispose();
            return bmp;
        }
        /// <summary>
        /// Rebuilds the Direct2D copies of the bitmaps whose indexes the logic queued, all under
        /// the logic's bitmap lock. The queue is cleared only when every entry went through without
        /// an exception.
        /// </summary>
        public void replace_d2d_bitmaps()
        {
            // Convert_bmp_to_D2DBitmap takes this same lock again. Monitor locks are re-entrant on
            // one thread, so the nested lock does not block.
            lock (glogic._lock_bitmaps)
            {
                try
                {
                    unvell.D2DLib.D2DBitmap? d2dbmp = null;
                    for (int i = 0; i < glogic.replacement_bitmaps.Count; i++)
                    {
                        stage = 0;
                        int index = glogic.replacement_bitmaps[i];
                        stage = 1;
                        // Up to MaxRetries attempts, 10 ms apart. The filter lets the fifth
                        // failure escape to the outer catch, which reports the current stage.
                        for (int attempt = 1; attempt <= MaxRetries; attempt++)
                        {
                            try
                            {
                       // Conversion runs on the UI thread through Invoke. Called from the timer,
                       // which is already on that thread, Invoke runs the delegate immediately.
                       d2dbmp = (unvell.D2DLib.D2DBitmap)this.Invoke(() => d2dbmp = Convert_bmp_to_D2DBitmap(canvas.Device, glogic.bitmap_list[index]));
                                break;

                            }
                            catch (Exception ex) when (attempt < MaxRetries)
                            {
                                _logger.Warn($"Retry {attempt} failed: {ex.Message}");
                                Thread.Sleep(10);
                            }
                        }


                        // stage records progress for the error box: 0 before reading the index, 1
                        // during conversion, 2 while swapping.
                        stage = 2;

                        _index = index;
                        _size = canvas.d2dbitmap_list.Count;
                        // The old Direct2D bitmap is disposed before its slot is reused. An index
                        // beyond the canvas list is passed over, and its converted bitmap is not
                        // stored.
                        if (index < canvas.d2dbitmap_list.Count)
                        {
                            canvas.d2dbitmap_list[index]?.Dispose();
                            canvas.d2dbitmap_list[index] = d2dbmp;
                        }
                    }
                    // A failure skips this line, so the same indexes are retried on the next
                    // reload.
                    glogic.replacement_bitmaps.Clear();

                }
                catch (Exception ex)
                {
                    // Shows the bitmap count and the stage reached, with the full exception text.
                    MessageBox.Show($"Error replacing d2dbitmap   count  {glogic.bitmap_list.Count}\r\n  stage {stage}\r\n {ex.ToStringFull()}");
                }

            }
        }
        /// <summary>
        /// Progress marker written by replace_d2d_bitmaps and shown in its error message.
        /// </summary>
        int stage = 0;
        /// <summary>
        /// The last index processed and the canvas list size at that moment, kept as diagnostic
        /// values.
        /// </summary>
        int _index;
        int _size;
        /// <summary>
        /// Total conversion attempts per bitmap in replace_d2d_bitmaps.
        /// </summary>
        const int MaxRetries = 5;


        // Build ALL d2d_bmps
        private void build_d2d_bmps()
        {
            // Appends in bitmap_list order, so d2dbitmap_list[i] matches bitmap_list[i]. A failed
            // entry is added as null, which the canvas skips, so every later entry keeps its index.
            for (int i = 0; i < glogic.bitmap_list.Count; i++)
            {
                // A failure shows one message box per bitmap, and the loop continues with the next
                // one.
                try
                {
                    unvell.D2DLib.D2DBitmap d2dbmp_gf;
                    d2dbmp_gf = Convert_bmp_to_D2DBitmap(canvas.Device, glogic.bitmap_list[i]);
                    canvas.d2dbitmap_list.Add(d2dbmp_gf);



                }
                catch (Exception ex)
                {
                    canvas.d2dbitmap_list.Add(null);
                    MessageBox.Show("Error building d2dbitmap " + i.ToString() + "  count" + glogic.bitmap_list.Count.ToString() + "   " + ex.ToStringFull());
                }
            }
        }



        /// <summary>
        /// Loads the sound files into the sound manager under IDs 0 to 17, in list order, then
        /// plays ID 12. Reordering the list changes what each queued sound ID plays.
        /// </summary>
        private void preload_sounds_naudio()
        {
            List<(string, float)> wavFiles = new List<(string, float)>
        {
            ("bounce.wav", 1.0f),
            ("chord.wav", 1.0f),
            ("land.wav", 1.0f),
            ("pop.wav", 1.0f),
            ("ringout.wav", 1.0f),
            ("tada.wav", 1.0f),
            ("Windows Default.wav", 1.0f),
            ("you there.wav", 1.0f),
            ("msgSend.wav", 1.0f),
            ("msgReceive.wav", 1.0f),
            ("Roundover.wav", 1.0f),
            ("Gameover.wav", 0.5f),
            ("Lets play.wav", 0.5f),
            ("makebook_clean1.wav", 1.0f),
            ("makebook_dirty1.wav", 0.6f),
            ("discard error.wav", 1.0f),
            ("clap4.wav", 1.0f),
            ("your turn.mp3", .5f)

        };

            // Sounds are read from a Sounds folder beside the entry assembly.
            string myfolder = System.Reflection.Assembly.GetEntryAssembly().Location;
            myfolder = Path.GetDirectoryName(myfolder);
            myfolder += "\\Sounds\\";
            // Each file's second value is passed to Load along with its ID and full path.
            for (int i = 0; i < wavFiles.Count; i++)
            {
                // ID 12 is "Lets play.wav", the sound played once loading ends.
                audio.Load(i, myfolder + wavFiles[i].Item1, wavFiles[i].Item2);
            }



            // Set the master volume for all sounds (0.0 to 1.0); the setting holds the trackbar's 0-100
            audio.MasterVolume = UserSettings.Get<int>(SettingsKeys.SoundVolume, 100) / 100.0f;

            // Play sounds by ID
            audio.Play(12);

        }
        /// <summary>
        /// Runs eq on the UI thread once the form is first shown, after OnLoad and Load.
        /// </summary>
        private async void fUI_ShownHandler (object? sender, EventArgs e)
        {
            this.InvokeIfNeeded(new Action(eq));
        }

        /// <summary>
        /// In diagnostic mode the canvas coordinates under the mouse go into the title. For
        /// example, with gscale 2 a mouse at (100, 50) shows X:200 Y:100.
        /// </summary>
        private void canvas_MouseMove(object? sender, MouseEventArgs e)
        {
            if (!God.DiagnosticMode) return;
            int mx = (int)(e.X * gscale);
            int my = (int)(e.Y * gscale);
            this.Text = $"{_baseTitle}   X:{mx}  Y:{my}";
        }

        /// <summary>
        /// Converts a click from client pixels to canvas coordinates before the logic sees it. For
        /// example, a 965-pixel-wide client gives Draw_scale 0.5 and gscale 2, so a click at (300,
        /// 200) reaches the logic as (600, 400).
        /// </summary>
        private void mouse_click(object sender, MouseEventArgs e)
        {
            System.Drawing.Point screenMouse = e.Location;
            screenMouse.X = (int)(e.X * gscale);
            screenMouse.Y = (int)(e.Y * gscale);

           glogic.mouse_was_clicked(screenMouse);
        }

        /// <summary>
        /// Advances the animations by one step, then gives the canvas the current object list and
        /// asks it to repaint.
        /// </summary>
        private void draw_all_GO()
        {
            // Step V2 animations once per frame before handing the objects to the canvas.
            glogic.BehaviorsTick();
            canvas.gameObjects = glogic.gameObjects;
            canvas.Invalidate();
        }

        // FPS/UPS counters for the FPS timer.
        private int frameCount = 0;
        /// <summary>
        /// Stopwatch time in seconds at the last UPS/FPS sample.
        /// </summary>
        private double elapsed = 0;
        /// <summary>
        /// Timer ticks per second over the last sample window.
        /// </summary>
        private float UPS = 0;
        /// <summary>
        /// Canvas renders per second, measured from the change in RenderCount.
        /// </summary>
        private float FPS = 0;
        /// <summary>
        /// RenderCount at the last sample, the baseline for the next FPS figure.
        /// </summary>
        private long lastRenderCount = 0;
        /// <summary>
        /// Runs every 15 ms on the UI thread. It updates the FPS readout, rebuilds a dirty
        /// scoreboard, draws when RenderLock is free, and plays at most one queued sound.
        /// </summary>
        private void timer_display_fps_Tick(object? sender, EventArgs e)
        {
            try
            {
                frameCount++;

                // Rates are taken once at least a second has passed. For example, 64 ticks over
                // 1.02 s give UPS 62.7, and renders rising from 1000 to 1061 give FPS 59.8.
                var current = sw.Elapsed.TotalSeconds;
                if (current - elapsed >= 1.0)
                {

                    float dt = (float)(current - elapsed);
                    UPS = frameCount / dt;
                    frameCount = 0;
                    long curr = canvas.RenderCount;
                    FPS = ((curr - lastRenderCount)) / dt;
                    lastRenderCount = curr;
                    elapsed = current;



                    label_FPS.Text = $"FPS {FPS:0}\nUPS {UPS:0}";

                }

                // Scoreboard bitmap rebuild — flagged by score_changed, run once per
                // UI frame on the UI thread instead of synchronously on every event.
                if (scoreboardDirty)
                {
                    // The flag is cleared before rebuilding, so a change raised during the rebuild
                    // marks the next frame dirty again.
                    scoreboardDirty = false;
                    ScoreboardRebuild();
                }

                AsyncLock.Releaser rl = default;
                // TryLock skips drawing on this tick when the logic holds RenderLock, instead of
                // blocking the UI thread.
                if (glogic.RenderLock.TryLock(out rl))
                {
                    using (rl)
                    {
                        // Pending bitmap swaps run under the same lock as drawing, so the canvas
                        // never paints from a half-replaced list.
                        if (glogic.reload_graphics)
                        {
                            replace_d2d_bitmaps();
                            glogic.reload_graphics = false;
                        }
                        draw_all_GO();
                        canvas.Invalidate();
                    }
                }
                 // Sounds play outside the render lock, so one is dequeued even on ticks that skip
                 // drawing.
                 play_sound_que();
            }
            catch (Exception ex)
            {
                this.ErrorDisplay(ex, "Error in fps timer");
            }
        }
        /// <summary>
        /// Takes the oldest queued sound under the queue lock and plays it after the lock is
        /// released. One sound plays per tick, in order.
        /// </summary>
        private void play_sound_que()
        {
            hfLogic.snd? a = null;
            lock (glogic._lock_sound_que)
            {
                if (glogic.sound_que.Count > 0)
                {
                    a = glogic.sound_que[0];
                    glogic.sound_que.RemoveAt(0);
                }
            }
            // The sound is dequeued even when sound is off, so a muted queue empties instead of
            // piling up.
            if(a != null && checkbox_sounds.Checked)
            {
                // The master volume follows the trackbar at each play. For example, a value of 40
                // gives 0.4.
                audio.MasterVolume = (((float)trackBar_volume.Value) / 100.0f);
                audio.Play((int)a);
            }
        }
        /// <summary>
        /// Makes a Direct2D bitmap from a GDI+ bitmap. A clone taken under the bitmap lock is
        /// redrawn into 32-bit premultiplied ARGB before the device converts it.
        /// </summary>
        public unvell.D2DLib.D2DBitmap Convert_bmp_to_D2DBitmap(unvell.D2DLib.D2DDevice device, System.Drawing.Bitmap srcBmpx)
        {
       
            try
            {
           lock (glogic._lock_bitmaps)
                {
                    using var srcBmp = (Bitmap)srcBmpx.Clone();
                    if (srcBmp == null) throw new ArgumentNullException(nameof(srcBmp));

                    int width = srcBmp.Width;
                    int height = srcBmp.Height;
                  

                    // Create normalized 32ppp premultiplied ARGB bitmap
                    using Bitmap normalized = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                    // The redraw normalises any source pixel format to the single format passed to
                    // CreateBitmapFromGDIBitmap.
                    using (Graphics g = Graphics.FromImage(normalized))
                    {
                        g.Clear(Color.Transparent);
                        // SourceCopy keeps the source alpha as it is instead of blending it onto
                        // the cleared background.
                        g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        g.DrawImage(srcBmp, 0, 0, width, height);
                    }
                    return device.CreateBitmapFromGDIBitmap(normalized);
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying only the original message.
                throw new Exception("Error converting Bitmap to D2DBitmap: " + ex.Message);
            }

        }
        /// <summary>
        /// Unregisters the hub callbacks and the connection-state handler first, so nothing reaches
        /// a closed form. Then it leaves the table and its group.
        /// </summary>
        private async void fUI_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unregister before the connection closes.
            CallbackDispNewTurn?.Dispose(); CallbackDispNewTurn = null;
            CallbackDispDeal?.Dispose(); CallbackDispDeal = null;
            CallbackDispPlayerClick?.Dispose(); CallbackDispPlayerClick = null;
            CallbackDispChat?.Dispose(); CallbackDispChat = null;
            CallbackDispSound?.Dispose(); CallbackDispSound = null;
            CallbackDispPlayerLeft?.Dispose(); CallbackDispPlayerLeft = null;
            CallbackDispGameReady?.Dispose(); CallbackDispGameReady = null;
            CallbackDispVoteRound?.Dispose(); CallbackDispVoteRound = null;
            CallbackDispPlayerRejoin?.Dispose(); CallbackDispPlayerRejoin = null;
            gsp.ConnectionStateChanged -= Gsp_ConnectionStateChangedHandler;
            // Clears the shared log buffer when the window closes.
            _logBuffer.Clear();

            // Leave the table and its notification group.
            var glogicLocal = glogic;
            // Local copies keep the references used for leaving fixed for the rest of this
            // handler.
            var tableLocal = glogicLocal?.mytable;
            if (glogicLocal != null && tableLocal != null && gsp != null)
            {
                try
                {
                    // Returns the count of players still active. If it throws, the group removal
                    // below is skipped as well.
                    int remaining = await gsp.PlayerLeaveAsync(tableLocal.Id, glogicLocal.player_num);
                    _logger.Info($"PlayerLeave — {remaining} active players remain");
                        await gsp.NotifyGroupsRemove(tableLocal.Id);
                }
                catch (Exception ex)
                {
                    // Failures are only logged, since the window is already closed.
                    _logger.Warn("FormClosed cleanup failed (expected during shutdown): " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Sound manager shared by preload_sounds_naudio and play_sound_que.
        /// </summary>
        private Sound_manager audio = new Sound_manager();


        /// <summary>
        /// Started when the form is constructed; its elapsed time is the clock for the FPS
        /// sampling.
        /// </summary>
        private readonly Stopwatch sw = Stopwatch.StartNew();

        /// <summary>
        /// Guards _fStats when the stats window is opened or focused.
        /// </summary>
        private Object _fStatsLock = new Object();

        //keeps track of window changes
        private void fUI_Resize(object sender, EventArgs e)
        {
            // Skipped before the canvas exists and while a resize is already running.
            if (canvas == null || resizing) return;

            resizing = true;

            // A maximised window is switched back to Normal and sized to the working area, so the
            // aspect rule below still applies.
            bool wasMaximized = false;
            int screenLeft = 0;
            int screenTop = 0;
            int width = 0;

            // If maximized, just set the size to the maximized size
            if (WindowState == System.Windows.Forms.FormWindowState.Maximized)
            {
                WindowState = System.Windows.Forms.FormWindowState.Normal;
                var screen = Screen.FromControl(this);

                // Get the screen width minus any taskbars or system elements
                var workingArea = screen.WorkingArea;
                width = workingArea.Width;
                // The window is kept 30 pixels shorter than the working area.
                int heightAdjustment = 30;
                int height = workingArea.Height - heightAdjustment;

                // Update the variables for use after changing the size
                screenLeft = screen.Bounds.X;
                screenTop = screen.Bounds.Y;
                wasMaximized = true;

                // Setting ClientSize raises Resize again; the resizing flag turns that nested call
                // away.
                ClientSize = new Size(width, height);
            }
            else
            {
                width = this.ClientSize.Width;
            }

            // Get the new width and height of the client size
            int width1 = this.ClientSize.Width;
            int height1 = this.ClientSize.Height;

            // Prevent resizing if width or height is 0 (invalid size)
            if (width1 <= 0 || height1 <= 0)
            {
                resizing = false;
                return; // Avoid any invalid resize
            }

            // Check the aspect ratio and shrink accordingly
            double aspectRatio = (double)width1 / height1;

            // Only adjust the size if it violates the required aspect ratio
            if (aspectRatio > AspectRatio)
            {
                // For example, 1920 x 1050 has ratio 1.829, which is above 16:9, so the width
                // becomes round(1050 x 16 / 9) = 1867.
                width1 = (int)Math.Round(height1 * AspectRatio); // Shrink width if too wide
            }
            else
            {
                // Taller shapes keep their width. For example, 1600 x 1000 becomes 1600 x 900.
                height1 = (int)Math.Round(width1 / AspectRatio); // Shrink height if too tall
            }

            // Set the size to the new dimensions, without recursion
            ClientSize = new Size(width1, height1);

            // Update the canvas size based on the scaling factors
            float dpiScale = this.DeviceDpi / 96f; // Get the scaling factor for DPI

            //push image to fit width
             canvas.Draw_scale = (((float)width1) / 1930);
            // Taken before the DPI division, so mouse mapping depends only on client width. For
            // example, 1867 / 1930 gives Draw_scale 0.967 and gscale 1.034.
            gscale = 1f / canvas.Draw_scale;
            // At 144 DPI, dpiScale is 1.5 and the 0.967 from the example above becomes 0.645 for
            // drawing.
            canvas.Draw_scale = canvas.Draw_scale / dpiScale;

            //Step 3: Adjust settings panel  location based on window size
            adjust_settings_panel_postion();
            adjust_math_panal_position();
            adjust_heck_box_position();
            // Optionally center the window again if it was maximized
            if (wasMaximized)
            {
                // Recalculate the center position with the new size
                int centeredLeft = screenLeft + (width - width1) / 2;
                // For example, a 1920-pixel working area and a 1867-pixel client give a left edge
                // 26 pixels in from the screen's left.
                Location = new Point(centeredLeft, screenTop);
            }

            // Cleared on every exit path, so later Resize events are handled again.
            resizing = false;
        }



        /// <summary>
        /// Runs once when the form is shown. It applies fscale, prepares the scoreboard panel,
        /// starts the frame timer and places the window.
        /// </summary>
        private void eq()
        {
            Size = new Size((int)(fscale * Size.Width), (int)(fscale * Size.Height));

            // The panel is moved beyond the largest window size (2560 x 1440) but left Visible, so
            // it exists for capture without appearing on screen.
            panel_scoreboard.Location = new Point(3000, 2000);
            panel_scoreboard.Visible = true;


            // Drawing, scoreboard rebuilds and sounds start only from this point.
            timer_display_fps.Start();


            Location = new Point(x_loc, y_loc);
            // Only both coordinates negative trigger centring. For example, (-1, 100) places the
            // window at x -1.
            if (x_loc < 0 && y_loc < 0)
            {
                var screen = Screen.FromControl(this);
                var workingArea = screen.WorkingArea; // excludes taskbar
                Location = new Point(
                    workingArea.Left + (workingArea.Width - this.Width) / 2,
                    workingArea.Top + (workingArea.Height - this.Height) / 2
                );
            }
            else
            {
                Location = new Point(x_loc, y_loc);
            }
        }


        /// <summary>
        /// Sends a keep-alive every three minutes. The timer is stopped during the call so ticks
        /// cannot overlap.
        /// </summary>
        private async void timer_heart_beat_Tick(object? sender, EventArgs e)
        {
            // Stopping first means a slow call delays the next tick instead of stacking another
            // one.
            timer_heart_beat.Stop();
            try
            {
                if (glogic?.mytable != null)
                {
                    var alive = await gsp.HeartbeatAsync(glogic.mytable.Id, Factory.Resolve<DemiGod>().UserId);
                    // When the server no longer knows the table or player, the method returns
                    // without restarting the timer, so heartbeats stop for the rest of the
                    // session.
                    if (!alive)
                    {
                        _logger.Warn("Heartbeat: table or player no longer exists on server — stopping heartbeat");
                        AddrtbLine("Table or player no longer exists on server — stopping heartbeat", 3);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the timer restarts, so a failed call is retried on the
                // next tick.
                AddrtbLine("Heart beat error", 3);
            }
            timer_heart_beat.Start();
        }

        /// <summary>
        /// Centres the settings panel in the form, lifted 20 pixels. For example, a 1920 x 1080
        /// form and the 388 x 420 panel give (766, 310).
        /// </summary>
        private void adjust_settings_panel_postion()
        {
            int ww = Width; //set the size of the form;
            int hh = Height;
            int x = (ww - panel_settings.Width) / 2;
            int y = (hh - panel_settings.Height) / 2 - 20;
            panel_settings.Location = new Point(x, y);
            // The debug panel sits 44 pixels left of and 10 pixels above the settings panel.
            panel_debug.Location = new Point(x - 44, y - 10);
        }
        /// <summary>
        /// Places the chat box at a fixed canvas point scaled to the window. Draw_scale already
        /// carries a division by dpiScale, which the multiplication here cancels, so the position
        /// follows the client width and the pixel offsets grow with DPI.
        /// </summary>
        private void adjust_heck_box_position()
        {
            float dpiScale = this.DeviceDpi / 96f; // Get the scaling factor for DPI
            float el = 850; // estimeted left
            float et = 1054; // estimated top
            int xx = (int)(Math.Round((el * canvas.Draw_scale)));
            int yy = (int)(Math.Round((et * canvas.Draw_scale)));
            // At Draw_scale 0.5 and 96 DPI: 850 x 0.5 - 109 = 316 and 1054 x 0.5 - 16 = 511.
            xx -= 109; // pad for a little spacing
            xx = (int)(dpiScale * xx);
            yy -= 16;
            yy = (int)(dpiScale * yy);
            textBox_heckle.Location = new Point(xx, yy);
        }
        /// <summary>
        /// Same placement rule as the chat box, using its own canvas point (850, 945) and smaller
        /// offsets.
        /// </summary>
        private void adjust_math_panal_position()
        {
            float dpiScale = this.DeviceDpi / 96f; // Get the scaling factor for DPI
            float el = 850; // estimeted left
            float et = 945; // estimated top
            int xx = (int)(Math.Round((el * canvas.Draw_scale)));
            int yy = (int)(Math.Round((et * canvas.Draw_scale)));
            // At Draw_scale 0.5 and 96 DPI: 425 - 27 = 398 and 472.5 rounds to 472, minus 11 gives
            // 461.
            xx -= 27; // pad for a little spacing
            xx = (int)(dpiScale * xx);
            yy -= 11;
            yy = (int)(dpiScale * yy);
            label_math_helper.Location = new Point(xx, yy);
        }
        //all the debugging
        protected override bool ProcessCmdKey(ref Message msg,Keys keyData)
        {
            // Escape only hides the settings panel when it is showing, which also saves its
            // values. Otherwise the key passes on.
            if (keyData == Keys.Escape && panel_settings.Visible)
            {
                button_close_settings_Click(null, null);
                return true;
            }

            // Alt+digit keys start the V2 test animations. Returning true consumes the key so the
            // form and its controls never see it.
            if (glogic is GameLogicV2 v2)
            {
                // Alt+1..9 and Alt+0 fire specific V2 animations.
                if (keyData == (Keys.Alt | Keys.D1)) { v2.AnimationTestDancer(); return true; }
                if (keyData == (Keys.Alt | Keys.D2)) { v2.AnimationTestMooner(); return true; }
                if (keyData == (Keys.Alt | Keys.D3)) { v2.AnimationTestIdle(); return true; }
                if (keyData == (Keys.Alt | Keys.D4)) { v2.AnimationTestIdleBubble(); return true; }
                if (keyData == (Keys.Alt | Keys.D5)) { v2.AnimationTestIdleWave(); return true; }
                if (keyData == (Keys.Alt | Keys.D6)) { v2.AnimationTestIdleCardDrop(); return true; }
                if (keyData == (Keys.Alt | Keys.D7)) { v2.AnimationTestIdleGlasses(); return true; }
                if (keyData == (Keys.Alt | Keys.D8)) { v2.AnimationTestIdleHandAndFoot(); return true; }
                if (keyData == (Keys.Alt | Keys.D9)) { v2.AnimationTestIdleShuffle(); return true; }
                if (keyData == (Keys.Alt | Keys.D0)) { v2.AnimationTestIdleSleep(); return true; }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Toggles the settings panel. The logic's toggle_settings event also calls it. Values are
        /// saved on hiding; pecking, FPS and math-helper settings are saved by their own handlers
        /// when changed.
        /// </summary>
        private void button_close_settings_Click(object? sender, EventArgs e)
        {
            adjust_settings_panel_postion();

            // Re-centred before toggling so it appears in the right place after any resize.
            panel_settings.Visible = !panel_settings.Visible;
            if (!panel_settings.Visible)
            {
                var store = UserSettings;
                store.Set(SettingsKeys.CardBackStyleIndex, comboBox_cardback.SelectedIndex);
                store.Set(SettingsKeys.CardStyleIndex, comboBox_cardstyle.SelectedIndex);
                store.Set(SettingsKeys.CursorSize, comboBox_cursor.Text);
                store.Set(SettingsKeys.BackgroundStyle, comboBox_background.Text);
                store.Set(SettingsKeys.SoundEnabled, checkbox_sounds.Checked);
                store.Set(SettingsKeys.SoundVolume, trackBar_volume.Value);
            }
        }

        /// <summary>
        /// The index is passed to the logic as the card-back choice, so it matches the order of the
        /// item list.
        /// </summary>
        private void comboBox_cardback_SelectedIndexChanged(object sender, EventArgs e)
        {
            glogic.change_cardback(comboBox_cardback.SelectedIndex);
        }

        private void comboBox_cardstyle_SelectedIndexChanged(object sender, EventArgs e)
        {
            glogic.change_cardfronts(comboBox_cardstyle.SelectedIndex);

        }


        /// <summary>
        /// Stores the new state in both the logic flag and the user settings.
        /// </summary>
        private void checkBox_pecking_CheckStateChanged(object sender, EventArgs e)
        {
            UserSettings.Set(SettingsKeys.Pecking1, glogic.pecking = checkBox_pecking1.Checked);
        }

        private void checkBox_pecking2_CheckedChanged(object sender, EventArgs e)
        {
            UserSettings.Set(SettingsKeys.Pecking2, glogic.pecking2 = checkBox_pecking2.Checked);
        }

        /// <summary>
        /// Saves the choice and shows or hides the FPS label to match.
        /// </summary>
        private void checkBox_fps_CheckedChanged(object sender, EventArgs e)
        {
            bool cb = checkBox_fps.Checked;
             UserSettings.Set(SettingsKeys.FPSVisible, cb);
            if (cb)
                label_FPS.Visible = true;
            else
                label_FPS.Visible = false;

        }
        /// <summary>
        /// The label stays in place; it is only shown or hidden.
        /// </summary>
        private void checkBox_math_helper_CheckedChanged(object sender, EventArgs e)
        {
            UserSettings.Set(SettingsKeys.MathHelper, checkBox_math_helper.Checked);
            label_math_helper.Visible = checkBox_math_helper.Checked;

        }

        /// <summary>
        /// Passes the style name to the logic and picks colours for the overlay controls. A name
        /// not listed keeps the lime-green and black defaults.
        /// </summary>
        private void comboBox_background_SelectedIndexChanged(object sender, EventArgs e)
        {
            glogic.background_style = comboBox_background.Text;
            // Called after background_style is set, since the logic reads the new name.
            glogic.background_style_changed();

            Color uicolor = Color.LimeGreen;
            Color uicolor2 = Color.Black;
            switch (comboBox_background.Text)
            {
                case "Smooth Green":
                    uicolor = Color.LimeGreen;
                    uicolor2 = Color.Black;
                    break;
                case "Textured Green":
                    uicolor = Color.LimeGreen;
                    uicolor2 = Color.Black;
                    break;
                case "Cloth Cream":
                    uicolor = Color.FromArgb(232, 204, 176);
                    uicolor2 = Color.Black;
                    break;
                case "Cloth Blue":
                    uicolor = Color.FromArgb(204, 212, 240);
                    uicolor2 = Color.Navy;
                    break;
                case "Textured Cream":
                    uicolor = Color.FromArgb(232, 204, 176);
                    uicolor2 = Color.Black;
                    break;
                case "Textured Deep Green":
                    uicolor = Color.FromArgb(142, 153, 85);
                    uicolor2 = Color.White;
                    break;
                case "Textured Wood":
                    uicolor = Color.FromArgb(192, 104, 46);
                    uicolor2 = Color.White;
                    break;
                case "White Marble":
                    uicolor = Color.FromArgb(251, 251, 251);
                    uicolor2 = Color.Black;
                    break;
            }

            // The text colour goes to the logic as well, for text drawn on the canvas.
            glogic.textColor = uicolor2;


            label_math_helper.ForeColor = uicolor2;
            textBox_heckle.ForeColor = uicolor2;
            label_FPS.ForeColor = uicolor2;
            label_math_helper.BackColor = uicolor;
            textBox_heckle.BackColor = uicolor;
            label_FPS.BackColor = uicolor;


        }

        /// <summary>
        /// Applies the chosen cursor and saves its name. With no selection the first item is
        /// chosen, which re-enters this handler before the rest of this call runs.
        /// </summary>
        private void comboBox_cursor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(comboBox_cursor.Text) || comboBox_cursor.SelectedIndex == -1)
            {
                if(comboBox_cursor.Items.Count > 0)
                comboBox_cursor.SelectedIndex = 0; // Default selection
            }
            // Read after the default may have been set, so the value is "Small Black" in that
            // case.
            string mcs = comboBox_cursor.Text;
            if (mcs == "Small Red")
            {
                // Each custom cursor is built from an embedded image with its hotspot 8 pixels
                // right and 8 down from the top left.
                this.Cursor = ConvertToCursorFromPng(hfLogic.Properties.Resources.Small_Red, 8, 8);
            }
            if (mcs == "Medium Red")
            {
                this.Cursor = ConvertToCursorFromPng(hfLogic.Properties.Resources.Medium_Red, 8, 8);
            }
            if (mcs == "Large Red")
            {
                this.Cursor = ConvertToCursorFromPng(hfLogic.Properties.Resources.Large_Red, 8, 8);
            }
            if (mcs == "Jumbo Red")
            {
                this.Cursor = ConvertToCursorFromPng(hfLogic.Properties.Resources.Jumbo_Red, 8, 8);
            }
            if (mcs == "Small Black")
            {
                // The smallest black choice uses the system default cursor instead of an image.
                this.Cursor = Cursors.Default;
            }
            if (mcs == "Medium Black")
            {
                this.Cursor = ConvertToCursorFromPng(hfLogic.Properties.Resources.Medium_Black, 8, 8);
            }
            if (mcs == "Large Black")
            {
                this.Cursor = ConvertToCursorFromPng(hfLogic.Properties.Resources.Large_Black, 8, 8);
            }
            if (mcs == "Jumbo Black")
            {
                this.Cursor = ConvertToCursorFromPng(hfLogic.Properties.Resources.Jumbo_Black, 8, 8);
            }
            // A name matching no branch leaves the cursor as it was but is still saved.
            UserSettings.Set(SettingsKeys.CursorSize, mcs);
        }

        /// <summary>
        /// Sends the chat box text to the table over the hub under this player's display name. The
        /// call is not awaited.
        /// </summary>
        private void button_heckle_Click(object sender, EventArgs e)
        {
            var name = glogic.player_num_to_player_table(glogic.player_num).DisplayName;
            // The bot flag is false for messages typed here.
            gsp.NotifyClients(EnumCallbackMessage.CHAT, mytable.Id, name, textBox_heckle.Text, false);
        }

        /// <summary>
        /// Enter sends and clears the box; other keys type normally.
        /// </summary>
        private void textBox_heckle_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                button_heckle_Click(this, EventArgs.Empty);
                e.Handled = true;
                e.SuppressKeyPress = true; // Prevents the "ding" sound
                textBox_heckle.Text = "";
            }
        }

        /// <summary>
        /// The debug panel follows the checkbox.
        /// </summary>
        private void checkBox_debug_display_CheckStateChanged(object sender, EventArgs e)
        {
            if (checkBox_debug_display.Checked)
                panel_debug.Visible = true;
            else panel_debug.Visible = false;
        }

        /// <summary>
        /// Unchecking the box raises its change handler, which also hides the panel.
        /// </summary>
        private void button_close_debug_view_clicked(object sender, EventArgs e)
        {
            checkBox_debug_display.Checked = false;
            panel_debug.Visible = false;
        }

        /// <summary>
        /// The separate diagnostics window is toggled through its host, not this form's panel.
        /// </summary>
        private void button_popout_debug_Click(object sender, EventArgs e)
        {
            ToggleDebugWindow();
        }

        private void button_clear_debug_view_Click(object sender, EventArgs e)
        {
            richTextBox_debug.Clear();
            AddrtbLine("< ------------------Start or Debugging----------------->");
        }

        /// <summary>
        /// The host comes from the service factory, so every call reaches the same window only if
        /// the factory hands out one shared instance.
        /// </summary>
        private void ToggleDebugWindow()
        {
            Factory.Resolve<DebugWindowHost>().Toggle();
        }

        /// <summary>
        /// Maps each log level to a colour code for the debug box: 3 for errors, 2 for warnings, 1
        /// for information, 0 otherwise.
        /// </summary>
        private void LogProvider_MessageLoggedHandler(object? sender, LogMessageEventArgs e)
        {
            // Debug, Trace and None share the default colour.
            int color = e.Level switch
            {
                LogLevel.Error or LogLevel.Critical => 3,
                LogLevel.Warning => 2,
                LogLevel.Information => 1,
                _ => 0 // Debug, Trace, None
            };

            // The logger may raise this from any thread; RichTextBox must only
            // be written on the UI thread, so marshal here.
            if (InvokeRequired)
            {
                // Queued, not awaited, so logging never waits on the UI thread.
                BeginInvoke(new Action(() => AddrtbLine(e.Message, color)));
                return;
            }
            AddrtbLine(e.Message, color);
        }

        /// <summary>
        /// Appends one coloured line to the debug box. It must run on the UI thread; other callers
        /// go through the marshalling in the log handler.
        /// </summary>
        private void AddrtbLine(string text, int color = 0)
        {
            // color 0 = default, 1 = info, 2 = warning, 3 = error.

            switch (color)
            {
                case 1:
                    richTextBox_debug.SelectionColor = Color.Black;
                    richTextBox_debug.SelectionBackColor = Color.LightGreen;
                    break;
                case 2:
                    richTextBox_debug.SelectionColor = Color.Black;
                    richTextBox_debug.SelectionBackColor = Color.Yellow;
                    break;
                case 3:
                    richTextBox_debug.SelectionColor = Color.White;
                    richTextBox_debug.SelectionBackColor = Color.Red;
                    break;
                default:
                    richTextBox_debug.SelectionColor = Color.Black;
                    richTextBox_debug.SelectionBackColor = Color.White;
                    break;
            }

            // The caret is moved to the end with an empty selection, so the selection colours set
            // above apply only to the appended text.
            richTextBox_debug.SelectionStart = richTextBox_debug.TextLength;
            richTextBox_debug.SelectionLength = 0;

            // AppendText adds a line break, so every call ends on a new line.
            richTextBox_debug.AppendText(text + Environment.NewLine);

            // Reset the selection colors
            richTextBox_debug.SelectionColor = richTextBox_debug.ForeColor;
            richTextBox_debug.SelectionBackColor = richTextBox_debug.SelectionBackColor;
        }

        /// <summary>
        /// Hands the request to the logic's redeal method with fixed arguments.
        /// </summary>
        private void button_new_round_Click(object sender, EventArgs e)
        {
            glogic.button_redeal_Click(true, false);
        }

        /// <summary>
        /// The AI toggle goes to the logic at once and is not saved.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            glogic.ai_mode = checkBox1.Checked;
        }

        /// <summary>
        /// Opens one stats window owned by this form, or brings the open one forward.
        /// </summary>
        private void button_player_stats_Click(object sender, EventArgs e)
        {
            // Local handler that clears the field when the window closes, so the next click opens
            // a new one.
            void closed(object? sender, EventArgs e)
            {
                _fStats.FormClosed -= closed;
                _fStats = null;
            }

            // The lock covers both the null check and the assignment.
            lock (_fStatsLock)
            {
                if (_fStats == null)
                {
                    var stats = new Stats
                    {
                        pid = glogic.pid,
                        gsp = gsp
                    };

                    // Subscribed before Show, so even a window closed right away clears the field.
                    stats.FormClosed += closed;
                    stats.disp_name = glogic.mydisplay_name;
                    stats.Show(this);
                    _fStats = stats;
                }
                else
                {
                    // An open window is only raised and focused; its data is not reloaded.
                    _fStats.BringToFront();
                    _fStats.Focus();
                }
            }
        }

        private void textBox_heckle_TextChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// When components exist, this unregisters all callbacks and events and disposes the logic
        /// before the base class releases the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Nothing here is released when the form has no components container, and none of it
            // on the finalizer path.
            if (disposing && components != null)
            {
                CallbackDispDeal?.Dispose(); CallbackDispDeal = null;
                CallbackDispChat?.Dispose(); CallbackDispChat = null;
                CallbackDispNewTurn?.Dispose(); CallbackDispNewTurn = null;
                CallbackDispPlayerClick?.Dispose(); CallbackDispPlayerClick = null;
                CallbackDispSound?.Dispose(); CallbackDispSound = null;
                CallbackDispGameReady?.Dispose(); CallbackDispGameReady = null;
                CallbackDispVoteRound?.Dispose(); CallbackDispVoteRound = null;
                CallbackDispPlayerLeft?.Dispose(); CallbackDispPlayerLeft = null;
                CallbackDispPlayerRejoin?.Dispose(); CallbackDispPlayerRejoin = null;
                // The logger subscription made in OnLoad is removed here only; FormClosed does not
                // touch it.
                Factory.Resolve<GameLoggerProvider>().MessageLogged -= LogProvider_MessageLoggedHandler;
                Shown -= fUI_ShownHandler;
                // Logic handlers are removed before the logic is disposed, if it implements
                // IDisposable.
                glogic.Message -= Glogic_MessageHandler;
                glogic.Error -= Glogic_ErrorHandler;
                glogic.math_changed -= math_helper;
                glogic.ScoreChanged -= score_changed;
                glogic.toggle_settings -= button_close_settings_Click;
                (glogic as IDisposable)?.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
            // Set after base disposal finishes, whichever branch ran.
            _Disposed = true;
        }

        /// <summary>
        /// Designer layout. It sets the 15 ms frame timer and the 3-minute heartbeat, hides the
        /// scoreboard, settings and debug panels, and fills the combo lists whose indexes and names
        /// are saved as settings. It also wires the Load, Shown, Resize and FormClosed handlers and
        /// caps the window at 2560 x 1440.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(fui));
            timer_display_fps = new System.Windows.Forms.Timer(components);
            label17 = new Label();
            panel3 = new Panel();
            label_dirty_points_2 = new customLabel();
            label_clean_points_2 = new customLabel();
            label_dirty_points_1 = new customLabel();
            label_clean_points_1 = new customLabel();
            label_count_2 = new customLabel();
            label_count_x = new customLabel();
            label11 = new Label();
            label12 = new Label();
            panel_scoreboard = new Panel();
            panel1 = new Panel();
            label_Grand_total_2 = new customLabel();
            label_Round4_2 = new customLabel();
            label_Round3_2 = new customLabel();
            label_Round2_2 = new customLabel();
            label_Round1_2 = new customLabel();
            label_Round1_1 = new customLabel();
            label_Round2_1 = new customLabel();
            label_Round3_1 = new customLabel();
            label_Round4_1 = new customLabel();
            label_Grand_total_1 = new customLabel();
            label15 = new Label();
            label3 = new Label();
            label8 = new Label();
            label1 = new Label();
            label5 = new Label();
            label7 = new Label();
            label6 = new Label();
            label_FPS = new Label();
            timer_heart_beat = new System.Windows.Forms.Timer(components);
            panel_settings = new Panel();
            checkBox_black3 = new CheckBox();
            label25 = new Label();
            checkBox_open_meld = new CheckBox();
            label13 = new Label();
            button_player_stats = new Button();
            button_popout_debug = new Button();
            checkBox1 = new CheckBox();
            label23 = new Label();
            button_new_round = new Button();
            panel2 = new Panel();
            label24 = new Label();
            trackBar_volume = new TrackBar();
            checkBox_debug_display = new CheckBox();
            label22 = new Label();
            comboBox_background = new ComboBox();
            label21 = new Label();
            comboBox_cursor = new ComboBox();
            label20 = new Label();
            checkBox_pecking2 = new CheckBox();
            label19 = new Label();
            checkBox_math_helper = new CheckBox();
            label18 = new Label();
            checkBox_fps = new CheckBox();
            checkBox_pecking1 = new CheckBox();
            label16 = new Label();
            comboBox_cardback = new ComboBox();
            label14 = new Label();
            button_close_settings = new Button();
            comboBox_cardstyle = new ComboBox();
            checkBox_red_3 = new CheckBox();
            checkbox_sounds = new CheckBox();
            label10 = new Label();
            label9 = new Label();
            label4 = new Label();
            label2 = new Label();
            textBox_heckle = new TextBox();
            label_math_helper = new customLabel();
            panel_debug = new Panel();
            richTextBox_debug = new RichTextBox();
            button_clear_debug_view = new Button();
            button_closea_debug_view = new Button();
            panel3.SuspendLayout();
            panel_scoreboard.SuspendLayout();
            panel1.SuspendLayout();
            panel_settings.SuspendLayout();
            panel2.SuspendLayout();
            ((ISupportInitialize)trackBar_volume).BeginInit();
            panel_debug.SuspendLayout();
            SuspendLayout();
            // 
            // timer_display_fps
            // 
            timer_display_fps.Interval = 15;
            timer_display_fps.Tick += timer_display_fps_Tick;
            // 
            // label17
            // 
            label17.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label17.BorderStyle = BorderStyle.FixedSingle;
            label17.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            label17.Location = new Point(7, 86);
            label17.Margin = new Padding(4, 0, 4, 0);
            label17.Name = "label17";
            label17.Size = new Size(101, 30);
            label17.TabIndex = 28;
            label17.Text = "Dirty Books";
            label17.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // panel3
            // 
            panel3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            panel3.BorderStyle = BorderStyle.Fixed3D;
            panel3.Controls.Add(label_dirty_points_2);
            panel3.Controls.Add(label_clean_points_2);
            panel3.Controls.Add(label_dirty_points_1);
            panel3.Controls.Add(label_clean_points_1);
            panel3.Controls.Add(label_count_2);
            panel3.Controls.Add(label_count_x);
            panel3.Location = new Point(113, 36);
            panel3.Margin = new Padding(4, 3, 4, 3);
            panel3.Name = "panel3";
            panel3.Size = new Size(219, 127);
            panel3.TabIndex = 25;
            // 
            // label_dirty_points_2
            // 
            label_dirty_points_2.BackColor = Color.HotPink;
            label_dirty_points_2.BorderStyle = BorderStyle.FixedSingle;
            label_dirty_points_2.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_dirty_points_2.Location = new Point(113, 44);
            label_dirty_points_2.Name = "label_dirty_points_2";
            label_dirty_points_2.Size = new Size(96, 34);
            label_dirty_points_2.TabIndex = 43;
            label_dirty_points_2.Text = "Books";
            label_dirty_points_2.TextAlign = ContentAlignment.MiddleCenter;
            label_dirty_points_2.VerticalOffset = 0;
            // 
            // label_clean_points_2
            // 
            label_clean_points_2.BackColor = Color.HotPink;
            label_clean_points_2.BorderStyle = BorderStyle.FixedSingle;
            label_clean_points_2.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_clean_points_2.Location = new Point(113, 5);
            label_clean_points_2.Name = "label_clean_points_2";
            label_clean_points_2.Size = new Size(96, 34);
            label_clean_points_2.TabIndex = 44;
            label_clean_points_2.Text = "Books";
            label_clean_points_2.TextAlign = ContentAlignment.MiddleCenter;
            label_clean_points_2.VerticalOffset = 0;
            // 
            // label_dirty_points_1
            // 
            label_dirty_points_1.BackColor = Color.DeepSkyBlue;
            label_dirty_points_1.BorderStyle = BorderStyle.FixedSingle;
            label_dirty_points_1.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_dirty_points_1.Location = new Point(8, 43);
            label_dirty_points_1.Name = "label_dirty_points_1";
            label_dirty_points_1.Size = new Size(96, 34);
            label_dirty_points_1.TabIndex = 42;
            label_dirty_points_1.Text = "Books";
            label_dirty_points_1.TextAlign = ContentAlignment.MiddleCenter;
            label_dirty_points_1.VerticalOffset = 0;
            // 
            // label_clean_points_1
            // 
            label_clean_points_1.BackColor = Color.DeepSkyBlue;
            label_clean_points_1.BorderStyle = BorderStyle.FixedSingle;
            label_clean_points_1.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_clean_points_1.Location = new Point(8, 4);
            label_clean_points_1.Name = "label_clean_points_1";
            label_clean_points_1.Size = new Size(96, 34);
            label_clean_points_1.TabIndex = 43;
            label_clean_points_1.Text = "Books";
            label_clean_points_1.TextAlign = ContentAlignment.MiddleCenter;
            label_clean_points_1.VerticalOffset = 0;
            // 
            // label_count_2
            // 
            label_count_2.BackColor = Color.HotPink;
            label_count_2.BorderStyle = BorderStyle.FixedSingle;
            label_count_2.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_count_2.Location = new Point(113, 83);
            label_count_2.Name = "label_count_2";
            label_count_2.Size = new Size(96, 34);
            label_count_2.TabIndex = 42;
            label_count_2.Text = "Books";
            label_count_2.TextAlign = ContentAlignment.MiddleCenter;
            label_count_2.VerticalOffset = 0;
            // 
            // label_count_x
            // 
            label_count_x.BackColor = Color.DeepSkyBlue;
            label_count_x.BorderStyle = BorderStyle.FixedSingle;
            label_count_x.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_count_x.Location = new Point(8, 83);
            label_count_x.Name = "label_count_x";
            label_count_x.Size = new Size(96, 34);
            label_count_x.TabIndex = 41;
            label_count_x.Text = "Books";
            label_count_x.TextAlign = ContentAlignment.MiddleCenter;
            label_count_x.VerticalOffset = 0;
            // 
            // label11
            // 
            label11.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label11.BorderStyle = BorderStyle.FixedSingle;
            label11.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            label11.Location = new Point(7, 51);
            label11.Margin = new Padding(4, 0, 4, 0);
            label11.Name = "label11";
            label11.Size = new Size(101, 30);
            label11.TabIndex = 22;
            label11.Text = "Clean Books";
            label11.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label12
            // 
            label12.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label12.BorderStyle = BorderStyle.FixedSingle;
            label12.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            label12.Location = new Point(7, 125);
            label12.Margin = new Padding(4, 0, 4, 0);
            label12.Name = "label12";
            label12.Size = new Size(101, 30);
            label12.TabIndex = 23;
            label12.Text = "Count";
            label12.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // panel_scoreboard
            // 
            panel_scoreboard.BackColor = Color.Cyan;
            panel_scoreboard.Controls.Add(panel1);
            panel_scoreboard.Controls.Add(label15);
            panel_scoreboard.Controls.Add(label3);
            panel_scoreboard.Controls.Add(label8);
            panel_scoreboard.Controls.Add(label1);
            panel_scoreboard.Controls.Add(label5);
            panel_scoreboard.Controls.Add(label17);
            panel_scoreboard.Controls.Add(label7);
            panel_scoreboard.Controls.Add(panel3);
            panel_scoreboard.Controls.Add(label6);
            panel_scoreboard.Controls.Add(label11);
            panel_scoreboard.Controls.Add(label12);
            panel_scoreboard.Location = new Point(1154, 85);
            panel_scoreboard.Margin = new Padding(4, 3, 4, 3);
            panel_scoreboard.Name = "panel_scoreboard";
            panel_scoreboard.Size = new Size(341, 385);
            panel_scoreboard.TabIndex = 29;
            panel_scoreboard.Visible = false;
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            panel1.BorderStyle = BorderStyle.Fixed3D;
            panel1.Controls.Add(label_Grand_total_2);
            panel1.Controls.Add(label_Round4_2);
            panel1.Controls.Add(label_Round3_2);
            panel1.Controls.Add(label_Round2_2);
            panel1.Controls.Add(label_Round1_2);
            panel1.Controls.Add(label_Round1_1);
            panel1.Controls.Add(label_Round2_1);
            panel1.Controls.Add(label_Round3_1);
            panel1.Controls.Add(label_Round4_1);
            panel1.Controls.Add(label_Grand_total_1);
            panel1.Location = new Point(113, 169);
            panel1.Margin = new Padding(4, 3, 4, 3);
            panel1.Name = "panel1";
            panel1.Size = new Size(219, 207);
            panel1.TabIndex = 14;
            // 
            // label_Grand_total_2
            // 
            label_Grand_total_2.BackColor = Color.HotPink;
            label_Grand_total_2.BorderStyle = BorderStyle.FixedSingle;
            label_Grand_total_2.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Grand_total_2.Location = new Point(114, 163);
            label_Grand_total_2.Name = "label_Grand_total_2";
            label_Grand_total_2.Size = new Size(96, 34);
            label_Grand_total_2.TabIndex = 43;
            label_Grand_total_2.Text = "Round";
            label_Grand_total_2.TextAlign = ContentAlignment.MiddleCenter;
            label_Grand_total_2.VerticalOffset = 0;
            // 
            // label_Round4_2
            // 
            label_Round4_2.BackColor = Color.HotPink;
            label_Round4_2.BorderStyle = BorderStyle.FixedSingle;
            label_Round4_2.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Round4_2.Location = new Point(113, 123);
            label_Round4_2.Name = "label_Round4_2";
            label_Round4_2.Size = new Size(96, 34);
            label_Round4_2.TabIndex = 44;
            label_Round4_2.Text = "Round";
            label_Round4_2.TextAlign = ContentAlignment.MiddleCenter;
            label_Round4_2.VerticalOffset = 0;
            // 
            // label_Round3_2
            // 
            label_Round3_2.BackColor = Color.HotPink;
            label_Round3_2.BorderStyle = BorderStyle.FixedSingle;
            label_Round3_2.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Round3_2.Location = new Point(113, 82);
            label_Round3_2.Name = "label_Round3_2";
            label_Round3_2.Size = new Size(96, 34);
            label_Round3_2.TabIndex = 45;
            label_Round3_2.Text = "Round";
            label_Round3_2.TextAlign = ContentAlignment.MiddleCenter;
            label_Round3_2.VerticalOffset = 0;
            // 
            // label_Round2_2
            // 
            label_Round2_2.BackColor = Color.HotPink;
            label_Round2_2.BorderStyle = BorderStyle.FixedSingle;
            label_Round2_2.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Round2_2.Location = new Point(113, 42);
            label_Round2_2.Name = "label_Round2_2";
            label_Round2_2.Size = new Size(96, 34);
            label_Round2_2.TabIndex = 46;
            label_Round2_2.Text = "Round";
            label_Round2_2.TextAlign = ContentAlignment.MiddleCenter;
            label_Round2_2.VerticalOffset = 0;
            // 
            // label_Round1_2
            // 
            label_Round1_2.BackColor = Color.HotPink;
            label_Round1_2.BorderStyle = BorderStyle.FixedSingle;
            label_Round1_2.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Round1_2.Location = new Point(113, 3);
            label_Round1_2.Name = "label_Round1_2";
            label_Round1_2.Size = new Size(96, 34);
            label_Round1_2.TabIndex = 47;
            label_Round1_2.Text = "Round";
            label_Round1_2.TextAlign = ContentAlignment.MiddleCenter;
            label_Round1_2.VerticalOffset = 0;
            // 
            // label_Round1_1
            // 
            label_Round1_1.BackColor = Color.DeepSkyBlue;
            label_Round1_1.BorderStyle = BorderStyle.FixedSingle;
            label_Round1_1.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Round1_1.Location = new Point(7, 3);
            label_Round1_1.Name = "label_Round1_1";
            label_Round1_1.Size = new Size(96, 34);
            label_Round1_1.TabIndex = 42;
            label_Round1_1.Text = "Round";
            label_Round1_1.TextAlign = ContentAlignment.MiddleCenter;
            label_Round1_1.VerticalOffset = 0;
            // 
            // label_Round2_1
            // 
            label_Round2_1.BackColor = Color.DeepSkyBlue;
            label_Round2_1.BorderStyle = BorderStyle.FixedSingle;
            label_Round2_1.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Round2_1.Location = new Point(7, 42);
            label_Round2_1.Name = "label_Round2_1";
            label_Round2_1.Size = new Size(96, 34);
            label_Round2_1.TabIndex = 43;
            label_Round2_1.Text = "Round";
            label_Round2_1.TextAlign = ContentAlignment.MiddleCenter;
            label_Round2_1.VerticalOffset = 0;
            // 
            // label_Round3_1
            // 
            label_Round3_1.BackColor = Color.DeepSkyBlue;
            label_Round3_1.BorderStyle = BorderStyle.FixedSingle;
            label_Round3_1.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Round3_1.Location = new Point(7, 82);
            label_Round3_1.Name = "label_Round3_1";
            label_Round3_1.Size = new Size(96, 34);
            label_Round3_1.TabIndex = 44;
            label_Round3_1.Text = "Round";
            label_Round3_1.TextAlign = ContentAlignment.MiddleCenter;
            label_Round3_1.VerticalOffset = 0;
            // 
            // label_Round4_1
            // 
            label_Round4_1.BackColor = Color.DeepSkyBlue;
            label_Round4_1.BorderStyle = BorderStyle.FixedSingle;
            label_Round4_1.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Round4_1.Location = new Point(8, 122);
            label_Round4_1.Name = "label_Round4_1";
            label_Round4_1.Size = new Size(96, 34);
            label_Round4_1.TabIndex = 45;
            label_Round4_1.Text = "Round";
            label_Round4_1.TextAlign = ContentAlignment.MiddleCenter;
            label_Round4_1.VerticalOffset = 0;
            // 
            // label_Grand_total_1
            // 
            label_Grand_total_1.BackColor = Color.DeepSkyBlue;
            label_Grand_total_1.BorderStyle = BorderStyle.FixedSingle;
            label_Grand_total_1.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_Grand_total_1.Location = new Point(8, 163);
            label_Grand_total_1.Name = "label_Grand_total_1";
            label_Grand_total_1.Size = new Size(96, 34);
            label_Grand_total_1.TabIndex = 46;
            label_Grand_total_1.Text = "Round";
            label_Grand_total_1.TextAlign = ContentAlignment.MiddleCenter;
            label_Grand_total_1.VerticalOffset = 0;
            // 
            // label15
            // 
            label15.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label15.BorderStyle = BorderStyle.FixedSingle;
            label15.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label15.Location = new Point(6, 337);
            label15.Margin = new Padding(4, 0, 4, 0);
            label15.Name = "label15";
            label15.Size = new Size(101, 29);
            label15.TabIndex = 22;
            label15.Text = "Totals";
            label15.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            label3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label3.Font = new Font("Segoe UI", 15.75F, FontStyle.Bold);
            label3.ForeColor = SystemColors.ControlText;
            label3.Location = new Point(228, 4);
            label3.Name = "label3";
            label3.Size = new Size(102, 30);
            label3.TabIndex = 30;
            label3.Text = "Red";
            label3.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label8
            // 
            label8.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label8.BorderStyle = BorderStyle.FixedSingle;
            label8.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            label8.Location = new Point(6, 297);
            label8.Margin = new Padding(4, 0, 4, 0);
            label8.Name = "label8";
            label8.Size = new Size(101, 30);
            label8.TabIndex = 19;
            label8.Text = "Round 4";
            label8.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            label1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label1.BackColor = Color.Transparent;
            label1.Font = new Font("Segoe UI", 15.75F, FontStyle.Bold);
            label1.ForeColor = SystemColors.ControlText;
            label1.Location = new Point(113, 4);
            label1.Name = "label1";
            label1.Size = new Size(102, 30);
            label1.TabIndex = 29;
            label1.Text = "Blue";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label5
            // 
            label5.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label5.BorderStyle = BorderStyle.FixedSingle;
            label5.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            label5.Location = new Point(6, 178);
            label5.Margin = new Padding(4, 0, 4, 0);
            label5.Name = "label5";
            label5.Size = new Size(101, 30);
            label5.TabIndex = 16;
            label5.Text = "Round 1";
            label5.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label7
            // 
            label7.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label7.BorderStyle = BorderStyle.FixedSingle;
            label7.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            label7.Location = new Point(6, 256);
            label7.Margin = new Padding(4, 0, 4, 0);
            label7.Name = "label7";
            label7.Size = new Size(101, 30);
            label7.TabIndex = 18;
            label7.Text = "Round 3";
            label7.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label6
            // 
            label6.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label6.BorderStyle = BorderStyle.FixedSingle;
            label6.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            label6.Location = new Point(6, 217);
            label6.Margin = new Padding(4, 0, 4, 0);
            label6.Name = "label6";
            label6.Size = new Size(101, 30);
            label6.TabIndex = 17;
            label6.Text = "Round 2";
            label6.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label_FPS
            // 
            label_FPS.AutoSize = true;
            label_FPS.BorderStyle = BorderStyle.Fixed3D;
            label_FPS.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label_FPS.Location = new Point(50, 12);
            label_FPS.Name = "label_FPS";
            label_FPS.Size = new Size(73, 30);
            label_FPS.TabIndex = 37;
            label_FPS.Text = "FPS";
            label_FPS.TextAlign = ContentAlignment.MiddleCenter;
            label_FPS.Visible = false;
            // 
            // timer_heart_beat
            // 
            timer_heart_beat.Interval = 180000;
            timer_heart_beat.Tick += timer_heart_beat_Tick;
            // 
            // panel_settings
            // 
            panel_settings.BackColor = Color.LightGray;
            panel_settings.BorderStyle = BorderStyle.Fixed3D;
            panel_settings.Controls.Add(checkBox_black3);
            panel_settings.Controls.Add(label25);
            panel_settings.Controls.Add(checkBox_open_meld);
            panel_settings.Controls.Add(label13);
            panel_settings.Controls.Add(button_player_stats);
            panel_settings.Controls.Add(button_popout_debug);
            panel_settings.Controls.Add(checkBox1);
            panel_settings.Controls.Add(label23);
            panel_settings.Controls.Add(button_new_round);
            panel_settings.Controls.Add(panel2);
            panel_settings.Controls.Add(checkBox_debug_display);
            panel_settings.Controls.Add(label22);
            panel_settings.Controls.Add(comboBox_background);
            panel_settings.Controls.Add(label21);
            panel_settings.Controls.Add(comboBox_cursor);
            panel_settings.Controls.Add(label20);
            panel_settings.Controls.Add(checkBox_pecking2);
            panel_settings.Controls.Add(label19);
            panel_settings.Controls.Add(checkBox_math_helper);
            panel_settings.Controls.Add(label18);
            panel_settings.Controls.Add(checkBox_fps);
            panel_settings.Controls.Add(checkBox_pecking1);
            panel_settings.Controls.Add(label16);
            panel_settings.Controls.Add(comboBox_cardback);
            panel_settings.Controls.Add(label14);
            panel_settings.Controls.Add(button_close_settings);
            panel_settings.Controls.Add(comboBox_cardstyle);
            panel_settings.Controls.Add(checkBox_red_3);
            panel_settings.Controls.Add(checkbox_sounds);
            panel_settings.Controls.Add(label10);
            panel_settings.Controls.Add(label9);
            panel_settings.Controls.Add(label4);
            panel_settings.Controls.Add(label2);
            panel_settings.Location = new Point(644, 12);
            panel_settings.Name = "panel_settings";
            panel_settings.Size = new Size(388, 420);
            panel_settings.TabIndex = 39;
            panel_settings.Visible = false;
            // 
            // checkBox_black3
            // 
            checkBox_black3.AutoCheck = false;
            checkBox_black3.Location = new Point(324, 119);
            checkBox_black3.Name = "checkBox_black3";
            checkBox_black3.Size = new Size(15, 18);
            checkBox_black3.TabIndex = 50;
            checkBox_black3.UseVisualStyleBackColor = true;
            // 
            // label25
            // 
            label25.BorderStyle = BorderStyle.Fixed3D;
            label25.Location = new Point(186, 114);
            label25.Name = "label25";
            label25.Size = new Size(131, 23);
            label25.TabIndex = 49;
            label25.Text = "Black3's  500 pts";
            label25.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // checkBox_open_meld
            // 
            checkBox_open_meld.AutoCheck = false;
            checkBox_open_meld.Location = new Point(324, 88);
            checkBox_open_meld.Name = "checkBox_open_meld";
            checkBox_open_meld.Size = new Size(15, 18);
            checkBox_open_meld.TabIndex = 48;
            checkBox_open_meld.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            label13.BorderStyle = BorderStyle.Fixed3D;
            label13.Location = new Point(186, 83);
            label13.Name = "label13";
            label13.Size = new Size(131, 23);
            label13.TabIndex = 47;
            label13.Text = "Open 30/60/90/120";
            label13.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // button_player_stats
            // 
            button_player_stats.Location = new Point(9, 199);
            button_player_stats.Name = "button_player_stats";
            button_player_stats.Size = new Size(106, 35);
            button_player_stats.TabIndex = 46;
            button_player_stats.Text = "Show stats";
            button_player_stats.UseVisualStyleBackColor = true;
            button_player_stats.Click += button_player_stats_Click;
            // 
            // button_popout_debug
            // 
            button_popout_debug.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            button_popout_debug.Location = new Point(128, 371);
            button_popout_debug.Name = "button_popout_debug";
            button_popout_debug.Size = new Size(139, 35);
            button_popout_debug.TabIndex = 4;
            button_popout_debug.Text = "Show diagnostics";
            button_popout_debug.UseVisualStyleBackColor = true;
            button_popout_debug.Click += button_popout_debug_Click;
            // 
            // checkBox1
            // 
            checkBox1.Location = new Point(324, 178);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new Size(15, 18);
            checkBox1.TabIndex = 45;
            checkBox1.UseVisualStyleBackColor = true;
            checkBox1.CheckedChanged += checkBox1_CheckedChanged;
            // 
            // label23
            // 
            label23.BorderStyle = BorderStyle.Fixed3D;
            label23.Location = new Point(186, 178);
            label23.Name = "label23";
            label23.Size = new Size(131, 23);
            label23.TabIndex = 44;
            label23.Text = "AI Player";
            label23.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // button_new_round
            // 
            button_new_round.Location = new Point(8, 11);
            button_new_round.Name = "button_new_round";
            button_new_round.Size = new Size(107, 32);
            button_new_round.TabIndex = 43;
            button_new_round.Text = "Start new round";
            button_new_round.UseVisualStyleBackColor = true;
            button_new_round.Click += button_new_round_Click;
            // 
            // panel2
            // 
            panel2.BackColor = Color.DarkGray;
            panel2.BorderStyle = BorderStyle.Fixed3D;
            panel2.Controls.Add(label24);
            panel2.Controls.Add(trackBar_volume);
            panel2.Location = new Point(303, 243);
            panel2.Name = "panel2";
            panel2.Size = new Size(68, 164);
            panel2.TabIndex = 42;
            // 
            // label24
            // 
            label24.Location = new Point(0, 135);
            label24.Name = "label24";
            label24.Size = new Size(62, 23);
            label24.TabIndex = 30;
            label24.Text = "Volume";
            label24.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // trackBar_volume
            // 
            trackBar_volume.BackColor = Color.Gray;
            trackBar_volume.Location = new Point(9, 13);
            trackBar_volume.Maximum = 100;
            trackBar_volume.Name = "trackBar_volume";
            trackBar_volume.Orientation = Orientation.Vertical;
            trackBar_volume.Size = new Size(45, 119);
            trackBar_volume.TabIndex = 28;
            trackBar_volume.TickFrequency = 10;
            trackBar_volume.Value = 100;
            // 
            // checkBox_debug_display
            // 
            checkBox_debug_display.Location = new Point(122, 151);
            checkBox_debug_display.Name = "checkBox_debug_display";
            checkBox_debug_display.Size = new Size(15, 18);
            checkBox_debug_display.TabIndex = 27;
            checkBox_debug_display.UseVisualStyleBackColor = true;
            checkBox_debug_display.CheckStateChanged += checkBox_debug_display_CheckStateChanged;
            // 
            // label22
            // 
            label22.BorderStyle = BorderStyle.Fixed3D;
            label22.Location = new Point(8, 148);
            label22.Name = "label22";
            label22.Size = new Size(105, 23);
            label22.TabIndex = 26;
            label22.Text = "Debug Info";
            label22.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // comboBox_background
            // 
            comboBox_background.FormattingEnabled = true;
            comboBox_background.Items.AddRange(new object[] { "Smooth Green", "Textured Green", "Cloth Cream", "Cloth Blue", "Textured Cream", "Textured Deep Green", "Textured Wood", "White Marble" });
            comboBox_background.Location = new Point(128, 280);
            comboBox_background.Name = "comboBox_background";
            comboBox_background.Size = new Size(139, 23);
            comboBox_background.TabIndex = 25;
            comboBox_background.SelectedIndexChanged += comboBox_background_SelectedIndexChanged;
            // 
            // label21
            // 
            label21.BorderStyle = BorderStyle.Fixed3D;
            label21.Location = new Point(9, 280);
            label21.Name = "label21";
            label21.Size = new Size(102, 23);
            label21.TabIndex = 24;
            label21.Text = "Background";
            label21.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // comboBox_cursor
            // 
            comboBox_cursor.FormattingEnabled = true;
            comboBox_cursor.Items.AddRange(new object[] { "Small Black", "Medium Black", "Large Black", "Jumbo Black", "Small Red", "Medium Red", "Large Red", "Jumbo Red" });
            comboBox_cursor.Location = new Point(128, 247);
            comboBox_cursor.Name = "comboBox_cursor";
            comboBox_cursor.Size = new Size(139, 23);
            comboBox_cursor.TabIndex = 19;
            comboBox_cursor.SelectedIndexChanged += comboBox_cursor_SelectedIndexChanged;
            // 
            // label20
            // 
            label20.BorderStyle = BorderStyle.Fixed3D;
            label20.Location = new Point(8, 249);
            label20.Name = "label20";
            label20.Size = new Size(102, 23);
            label20.TabIndex = 18;
            label20.Text = "Cursor Size";
            label20.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // checkBox_pecking2
            // 
            checkBox_pecking2.Location = new Point(140, 92);
            checkBox_pecking2.Name = "checkBox_pecking2";
            checkBox_pecking2.Size = new Size(15, 18);
            checkBox_pecking2.TabIndex = 17;
            checkBox_pecking2.UseVisualStyleBackColor = true;
            checkBox_pecking2.CheckedChanged += checkBox_pecking2_CheckedChanged;
            // 
            // label19
            // 
            label19.BorderStyle = BorderStyle.Fixed3D;
            label19.Location = new Point(186, 146);
            label19.Name = "label19";
            label19.Size = new Size(131, 23);
            label19.TabIndex = 16;
            label19.Text = "FPS Display";
            label19.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // checkBox_math_helper
            // 
            checkBox_math_helper.Location = new Point(122, 122);
            checkBox_math_helper.Name = "checkBox_math_helper";
            checkBox_math_helper.Size = new Size(15, 18);
            checkBox_math_helper.TabIndex = 15;
            checkBox_math_helper.UseVisualStyleBackColor = true;
            checkBox_math_helper.CheckedChanged += checkBox_math_helper_CheckedChanged;
            // 
            // label18
            // 
            label18.BorderStyle = BorderStyle.Fixed3D;
            label18.Location = new Point(8, 119);
            label18.Name = "label18";
            label18.Size = new Size(105, 23);
            label18.TabIndex = 14;
            label18.Text = "Math Helper";
            label18.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // checkBox_fps
            // 
            checkBox_fps.Location = new Point(324, 148);
            checkBox_fps.Name = "checkBox_fps";
            checkBox_fps.Size = new Size(15, 18);
            checkBox_fps.TabIndex = 13;
            checkBox_fps.UseVisualStyleBackColor = true;
            checkBox_fps.CheckedChanged += checkBox_fps_CheckedChanged;
            // 
            // checkBox_pecking1
            // 
            checkBox_pecking1.Location = new Point(121, 92);
            checkBox_pecking1.Name = "checkBox_pecking1";
            checkBox_pecking1.Size = new Size(15, 18);
            checkBox_pecking1.TabIndex = 11;
            checkBox_pecking1.UseVisualStyleBackColor = true;
            checkBox_pecking1.CheckStateChanged += checkBox_pecking_CheckStateChanged;
            // 
            // label16
            // 
            label16.BorderStyle = BorderStyle.Fixed3D;
            label16.Location = new Point(8, 87);
            label16.Name = "label16";
            label16.Size = new Size(105, 23);
            label16.TabIndex = 10;
            label16.Text = "Mouse Pecking";
            label16.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // comboBox_cardback
            // 
            comboBox_cardback.FormattingEnabled = true;
            comboBox_cardback.Items.AddRange(new object[] { "Gold", "Red", "Blue", "Fancy Bluish", "Fancy Deep Red", "Spacey", "Blood red", "Purple", "Gray", "Fruity", "King" });
            comboBox_cardback.Location = new Point(128, 340);
            comboBox_cardback.Name = "comboBox_cardback";
            comboBox_cardback.Size = new Size(139, 23);
            comboBox_cardback.TabIndex = 9;
            comboBox_cardback.SelectedIndexChanged += comboBox_cardback_SelectedIndexChanged;
            // 
            // label14
            // 
            label14.BorderStyle = BorderStyle.Fixed3D;
            label14.Location = new Point(8, 343);
            label14.Name = "label14";
            label14.Size = new Size(102, 23);
            label14.TabIndex = 8;
            label14.Text = "Card Back";
            label14.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // button_close_settings
            // 
            button_close_settings.Location = new Point(8, 372);
            button_close_settings.Name = "button_close_settings";
            button_close_settings.Size = new Size(105, 35);
            button_close_settings.TabIndex = 7;
            button_close_settings.Text = "Save Settings";
            button_close_settings.UseVisualStyleBackColor = true;
            button_close_settings.Click += button_close_settings_Click;
            // 
            // comboBox_cardstyle
            // 
            comboBox_cardstyle.FormattingEnabled = true;
            comboBox_cardstyle.Items.AddRange(new object[] { "Traditional", "Simple", "Cartoon" });
            comboBox_cardstyle.Location = new Point(128, 311);
            comboBox_cardstyle.Name = "comboBox_cardstyle";
            comboBox_cardstyle.Size = new Size(139, 23);
            comboBox_cardstyle.TabIndex = 6;
            comboBox_cardstyle.SelectedIndexChanged += comboBox_cardstyle_SelectedIndexChanged;
            // 
            // checkBox_red_3
            // 
            checkBox_red_3.AutoCheck = false;
            checkBox_red_3.Location = new Point(324, 59);
            checkBox_red_3.Name = "checkBox_red_3";
            checkBox_red_3.Size = new Size(15, 18);
            checkBox_red_3.TabIndex = 5;
            checkBox_red_3.UseVisualStyleBackColor = true;
            // 
            // checkbox_sounds
            // 
            checkbox_sounds.AutoSize = true;
            checkbox_sounds.Checked = true;
            checkbox_sounds.CheckState = CheckState.Checked;
            checkbox_sounds.Location = new Point(122, 62);
            checkbox_sounds.Name = "checkbox_sounds";
            checkbox_sounds.Size = new Size(15, 14);
            checkbox_sounds.TabIndex = 4;
            checkbox_sounds.UseVisualStyleBackColor = true;
            checkbox_sounds.Visible = false;
            // 
            // label10
            // 
            label10.BorderStyle = BorderStyle.Fixed3D;
            label10.Location = new Point(186, 54);
            label10.Name = "label10";
            label10.Size = new Size(131, 23);
            label10.TabIndex = 3;
            label10.Text = "7 red 3's rule";
            label10.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label9
            // 
            label9.BorderStyle = BorderStyle.Fixed3D;
            label9.Location = new Point(8, 57);
            label9.Name = "label9";
            label9.Size = new Size(105, 23);
            label9.TabIndex = 2;
            label9.Text = "Sound";
            label9.TextAlign = ContentAlignment.MiddleCenter;
            label9.Visible = false;
            // 
            // label4
            // 
            label4.BorderStyle = BorderStyle.Fixed3D;
            label4.Location = new Point(8, 311);
            label4.Name = "label4";
            label4.Size = new Size(102, 23);
            label4.TabIndex = 1;
            label4.Text = "Card Style";
            label4.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            label2.BorderStyle = BorderStyle.Fixed3D;
            label2.Font = new Font("Segoe UI", 15.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            label2.Location = new Point(143, 11);
            label2.Name = "label2";
            label2.Size = new Size(100, 32);
            label2.TabIndex = 0;
            label2.Text = "Settings";
            label2.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // textBox_heckle
            // 
            textBox_heckle.BackColor = Color.LimeGreen;
            textBox_heckle.Font = new Font("Segoe UI", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            textBox_heckle.Location = new Point(720, 477);
            textBox_heckle.Name = "textBox_heckle";
            textBox_heckle.Size = new Size(219, 33);
            textBox_heckle.TabIndex = 20;
            textBox_heckle.TextChanged += textBox_heckle_TextChanged;
            textBox_heckle.KeyDown += textBox_heckle_KeyDown;
            // 
            // label_math_helper
            // 
            label_math_helper.Font = new Font("Segoe UI", 18F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label_math_helper.Location = new Point(1015, 538);
            label_math_helper.Name = "label_math_helper";
            label_math_helper.Size = new Size(64, 22);
            label_math_helper.TabIndex = 40;
            label_math_helper.Text = "0";
            label_math_helper.TextAlign = ContentAlignment.MiddleCenter;
            label_math_helper.VerticalOffset = 0;
            // 
            // panel_debug
            // 
            panel_debug.BackColor = SystemColors.GradientActiveCaption;
            panel_debug.Controls.Add(richTextBox_debug);
            panel_debug.Controls.Add(button_clear_debug_view);
            panel_debug.Controls.Add(button_closea_debug_view);
            panel_debug.Location = new Point(151, 12);
            panel_debug.Name = "panel_debug";
            panel_debug.Size = new Size(470, 457);
            panel_debug.TabIndex = 41;
            panel_debug.Visible = false;
            // 
            // richTextBox_debug
            // 
            richTextBox_debug.Font = new Font("Segoe UI", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            richTextBox_debug.Location = new Point(3, 3);
            richTextBox_debug.Name = "richTextBox_debug";
            richTextBox_debug.Size = new Size(464, 411);
            richTextBox_debug.TabIndex = 3;
            richTextBox_debug.Text = "";
            // 
            // button_clear_debug_view
            // 
            button_clear_debug_view.Anchor = AnchorStyles.Bottom;
            button_clear_debug_view.Location = new Point(181, 420);
            button_clear_debug_view.Name = "button_clear_debug_view";
            button_clear_debug_view.Size = new Size(75, 33);
            button_clear_debug_view.TabIndex = 2;
            button_clear_debug_view.Text = "Clear";
            button_clear_debug_view.UseVisualStyleBackColor = true;
            button_clear_debug_view.Click += button_clear_debug_view_Click;
            // 
            // button_closea_debug_view
            // 
            button_closea_debug_view.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button_closea_debug_view.Location = new Point(382, 420);
            button_closea_debug_view.Name = "button_closea_debug_view";
            button_closea_debug_view.Size = new Size(75, 33);
            button_closea_debug_view.TabIndex = 1;
            button_closea_debug_view.Text = "Close";
            button_closea_debug_view.UseVisualStyleBackColor = true;
            button_closea_debug_view.Click += button_close_debug_view_clicked;
            // 
            // fui
            // 
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1888, 903);
            Controls.Add(panel_debug);
            Controls.Add(label_math_helper);
            Controls.Add(panel_settings);
            Controls.Add(textBox_heckle);
            Controls.Add(label_FPS);
            Controls.Add(panel_scoreboard);
            Icon = (Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            MaximumSize = new Size(2560, 1440);
            Name = "fui";
            Text = "UI stuff";
            FormClosed += fUI_FormClosed;
            Load += fUI_Load;
            Shown += fUI_ShownHandler;
            Resize += fUI_Resize;
            panel3.ResumeLayout(false);
            panel_scoreboard.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panel_settings.ResumeLayout(false);
            panel_settings.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            ((ISupportInitialize)trackBar_volume).EndInit();
            panel_debug.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Owns the two timers; Dispose frees it along with the form.
        /// </summary>
        private IContainer? components;
        /// <summary>
        /// Set at the end of Dispose.
        /// </summary>
        private bool _Disposed;
        /// <summary>
        /// 15 ms interval. eq starts it; login_and_join_game restarts it.
        /// </summary>
        private System.Windows.Forms.Timer timer_display_fps;
        private Label label17;
        private Panel panel3;
        private Label label11;
        private Label label12;
        private Label label15;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Panel panel1;
        private Label label1;
        private Label label3;
        /// <summary>
        /// Source of the scoreboard capture. It is kept off-screen by eq and never shown directly.
        /// </summary>
        private Panel panel_scoreboard;
        private Label label_FPS;
        /// <summary>
        /// 180000 ms (three minutes) between heartbeats.
        /// </summary>
        private System.Windows.Forms.Timer timer_heart_beat;
        private Panel panel_settings;
        /// <summary>
        /// Option indicators with AutoCheck off, so only fUI_Load can check them.
        /// </summary>
        private CheckBox checkBox_red_3;
        /// <summary>
        /// Hidden and checked from the start, so queued sounds play unless code unchecks it.
        /// </summary>
        private CheckBox checkbox_sounds;
        private Label label10;
        private Label label9;
        private Label label4;
        private Label label2;
        /// <summary>
        /// Three card styles (indexes 0 to 2) passed to the logic.
        /// </summary>
        private ComboBox comboBox_cardstyle;
        private Button button_close_settings;
        /// <summary>
        /// Eleven card backs (indexes 0 to 10); a stored index outside that range throws when
        /// restored.
        /// </summary>
        private ComboBox comboBox_cardback;
        private Label label14;
        private Label label16;
        private CheckBox checkBox_math_helper;
        private Label label18;
        private CheckBox checkBox_fps;
        private CheckBox checkBox_pecking1;
        private Label label19;
        private CheckBox checkBox_pecking2;
        /// <summary>
        /// Item names must match the strings checked in the cursor handler.
        /// </summary>
        private ComboBox comboBox_cursor;
        private Label label20;
        private TextBox textBox_heckle;
        /// <summary>
        /// Shows the logic's math value; its place is set by adjust_math_panal_position.
        /// </summary>
        private customLabel label_math_helper;
        private customLabel label_count_x;
        private customLabel label_count_2;
        private customLabel label_dirty_points_1;
        private customLabel label_clean_points_1;
        private customLabel label_dirty_points_2;
        private customLabel label_clean_points_2;
        private customLabel label_Round2_1;
        private customLabel label_Round3_1;
        private customLabel label_Round4_1;
        private customLabel label_Grand_total_1;
        private customLabel label_Round1_1;
        private customLabel label_Round2_2;
        private customLabel label_Round1_2;
        private customLabel label_Grand_total_2;
        private customLabel label_Round4_2;
        private customLabel label_Round3_2;
        /// <summary>
        /// Item names must match the cases in the background handler, or the default colours are
        /// used.
        /// </summary>
        private ComboBox comboBox_background;
        private Label label21;
        private Panel panel_debug;
        private Button button_clear_debug_view;
        private Button button_closea_debug_view;
        private Button button_popout_debug;
        private CheckBox checkBox_debug_display;
        private Label label22;
        /// <summary>
        /// Range 0 to 100, divided by 100 to get the master volume.
        /// </summary>
        private TrackBar trackBar_volume;
        private Label label24;
        private Panel panel2;
        private Button button_new_round;
        /// <summary>
        /// Written only through AddrtbLine, which needs the UI thread.
        /// </summary>
        private RichTextBox richTextBox_debug;
        /// <summary>
        /// The AI Player checkbox.
        /// </summary>
        private CheckBox checkBox1;
        private Label label23;
        private Button button_player_stats;
        private CheckBox checkBox_open_meld;
        private Label label13;
        /// <summary>
        /// Shows whether the table option for 500-point black threes is set.
        /// </summary>
        private CheckBox checkBox_black3;
        private Label label25;
    }
}
