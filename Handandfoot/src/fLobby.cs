/*
 * Runs the game lobby window. It lists Hand and Foot tables from the game service and lets the
 * user create, join, delete and refresh them, change password or profile, and clean up older
 * installs. The list is rebuilt by GameListLoad on load, on Refresh and whenever the server raises
 * LOBBYCHANGED, which OnLoad subscribes to and OnFormClosing disposes. Creating or joining reads
 * the full table through get_table, which counts reads, failures and retries into the status bar.
 * It then shows the seat dialog and opens the game window, disabling the lobby until that window
 * closes.
 */
using Core;
using Core.Forms;
using Core.Extensions;
using Core.Forms.Extensions;
using Core.Invoke;
using Core.Web;
using Domain;
using Models;
using Models.Contracts;
using Models.DTO;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace Hand_and_foot
{
    public partial class fLobby : Form
    {
        public Point spot;
        /// <summary>
        /// Last table list fetched by GameListLoad; the rebuild reads its Metas inside the
        /// UI-thread delegate.
        /// </summary>
        TablesAndGames alltables;
        public bool autologin;
        /// <summary>
        /// Subscription handle from NotifyCallbackAdd; disposing it stops LOBBYCHANGED from
        /// reloading the list.
        /// </summary>
        private IDisposable CallbackLobbyChangedDisp;
        const int RoundsPerGame = 4;
        const int SeatsPerTable = 4;

        /// <summary>
        /// Status-bar counters. They are changed through Interlocked because a LOBBYCHANGED
        /// callback can drive work from another thread.
        /// </summary>
        long Total_reads;
        long failed_reads;
        long retries;
        /// <summary>
        /// Start position applied in OnShown and passed on to the game window, together with
        /// fscale.
        /// </summary>
        public int x_loc = 1200;
        public int y_loc = 100;
        public float fscale = 1f;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TableHandAndFoot mytable { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SeatAssignments SeatAssignments { get; set; } = new SeatAssignments();

        /// <summary>
        /// Index of the Seats subitem: name is 0, then players, count, seats, status, matching the
        /// order GameListLoad adds them.
        /// </summary>
        const int SeatsColumnIndex = 3;

        private static readonly Color RowAltColor = Color.FromArgb(245, 248, 255);
        private static readonly Color RowJoinableColor = Color.FromArgb(34, 139, 34);
        private static readonly Color RowFullColor = Color.FromArgb(160, 160, 160);
        private static readonly Color RowRejoinColor = Color.FromArgb(21, 101, 192);

        /// <summary>
        /// Kept in the Seats subitem's Tag so the owner-draw handler can colour that cell without
        /// parsing its text.
        /// </summary>
        private enum SeatAvailability { Open, Full, Rejoin, Watch }
        /// <summary>
        /// Toolbar image of the Cleanup button, saved the first time CleanupBusy swaps in the busy
        /// glyph so it can be restored.
        /// </summary>
        Image _cleanupIconNormal;

        /// <summary>
        /// base.Text here is the designer's "Lobby"; the two-argument constructor later replaces
        /// the whole title with TitleBuild once the service proxy is known.
        /// </summary>
        public fLobby()
        {
            InitializeComponent();
            ToolStripIconsApply();
            AssemblyInfoReader Info = AssemblyInfoReader.ForEntryAssembly();
            this.Text = $"{Info.Product} {base.Text} ver {Info.AssemblyVersion} - {Factory.Resolve<DemiGod>().DisplayName}";
            // Sets the outer window size, which overrides the designer's client size.
            this.Size = new Size(726, 500);
            // The designer wires only the toolbar buttons, so the context-menu items are hooked to
            // the same handlers here.
            tsmCreate.Click += new EventHandler(button_create_game_Click);
            tsmDelete.Click += new EventHandler(button_delete_game_Click);
            tsmJoin.Click += new EventHandler(button_join_Click);
            tsmRefresh.Click += new EventHandler(button_refresh_list_Click);
        }
        /// <summary>
        /// Renders a glyph bitmap for each toolbar button, then switches every button from
        /// text-only to image and text.
        /// </summary>
        void ToolStripIconsApply()
        {
            using Font icons = new Font("Segoe MDL2 Assets", 13f, FontStyle.Regular, GraphicsUnit.Point);
            tsbCreate.Image = GlyphRender(icons, "\uE710"); // ADD
            tsbJoin.Image = GlyphRender(icons, "\uE768");   // PLAY
            tsbDelete.Image = GlyphRender(icons, "\uE74D");   // DELETE
            tsbRefresh.Image = GlyphRender(icons, "\uE72C");   // REFRESH
            tsbChangePassword.Image = GlyphRender(icons, "\uE72E");   // LOCK
            tsbUserEdit.Image = GlyphRender(icons, "\uE77B");   // CONTACT
            tsbCleanup.Image = GlyphRender(icons, "\uE74D");   // DELETE
            tsbAbout.Image = GlyphRender(icons, "\uE946");   // INFO
            foreach (ToolStripItem item in toolStrip1.Items)
                if (item is ToolStripButton tsb) tsb.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;

        }
        /// <summary>
        /// Draws one glyph centred in a 20x20 bitmap that the caller owns. If the glyph measures
        /// 18x22, x = 1 and y = -1, so a glyph taller than the bitmap is drawn starting slightly
        /// above its top edge.
        /// </summary>
        static Bitmap GlyphRender(Font font, string glyph)
        {
            const int size = 20;
            var bmp = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                var sz = g.MeasureString(glyph, font);
                float x = (size - sz.Width) / 2f;
                float y = (size - sz.Height) / 2f;
                g.DrawString(glyph, font, Brushes.Black, x, y);
            }
            return bmp;
        }
        /// <summary>
        /// Build the form through this constructor: OnLoad and GameListLoad use gsp without a null
        /// check, so it must be set before the form loads.
        /// </summary>
        public fLobby(GameServiceProxy gspInstance, Settings settings)
            : this()           // 👈 runs full designer setup first
        {
            gsp = gspInstance;
            Settings = settings;
            Text = TitleBuild();
        }

        /// <summary>
        /// Resolves DemiGod afresh on every call, so rebuilding the title picks up whatever display
        /// name it holds now.
        /// </summary>
        string TitleBuild()
        {
            AssemblyInfoReader Info = AssemblyInfoReader.ForEntryAssembly();
            string host = gsp?.BaseAddress?.Authority ?? "not connected"; // e.g. "127.0.0.1:5252"
            return $"{Info.Product} Lobby ver {Info.AssemblyVersion} - {Factory.Resolve<DemiGod>().DisplayName} @ {host}";
        }
        // Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            // components holds the context menu; the controls themselves are disposed by
            // base.Dispose.
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Raised from base.OnLoad, so the LOBBYCHANGED subscription already exists when the first
        /// list load runs.
        /// </summary>
        private async void fLobby_Load(object sender, EventArgs e)
        {
            // Warm up the connection in the background unless suppressed.
            // This pays the first-request tax (connection + TLS + route JIT)
            // so the user's first list/callback/disconnect call doesn't.
            if (!Factory.Resolve<CommandLineArgs>().Get<bool>("noWarmup"))
                gsp.WarmUpConnectionAsync(); // fire-and-forget; errors are just logged

            await GameListLoad();
        }
        protected override void OnLoad(EventArgs e)
        {
            // Subscribes before base.OnLoad raises Load, so a lobby change during the first load
            // still triggers a reload.
            CallbackLobbyChangedDisp = gsp.NotifyCallbackAdd(EnumCallbackMessage.LOBBYCHANGED, LobbyChangedCallback);
            base.OnLoad(e);
            this.BringToFront();        // makes it the active window
            this.TopMost = true;        // ensures it stays on top
            this.TopMost = false;       // allow normal behavior afterward
            // The designer leaves Cleanup disabled; this enables it only when there is something
            // to remove.
            CleanupButtonRefresh();
        }

        /// <summary>
        /// The returned task is not awaited; GameListLoad catches and reports its own exceptions.
        /// </summary>
        void LobbyChangedCallback()
        {
            // no cross-thread problems: GameListLoad does base.Invoke for UI work.
            GameListLoad();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The subscription is dropped so a late LOBBYCHANGED can no longer reload a list on a
            // closing form; nulling it makes a second close do nothing.
            base.OnFormClosing(e);
            CallbackLobbyChangedDisp?.Dispose();
            CallbackLobbyChangedDisp = null;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // With the defaults 1200 and 100 the window always moves there; only when both are
            // negative does it keep the designer's centre-screen position.
            if (x_loc >= 0 || y_loc >= 0)
            {
                Location = new Point(x_loc, y_loc);
                return;
            }
        }
        /// <summary>
        /// Joins non-empty names with commas, e.g. ["Ann", "", "Bo"] gives "Ann,Bo". Entries equal
        /// to "Empty" are kept here, unlike in the counts.
        /// </summary>
        private string PlayersNameFormat(string[] names)
        {
            var sb = new StringBuilder();
            foreach (var name in names ?? System.Array.Empty<string>())
            {
                if (!name.IsNotNullOrEmpty()) continue;
                if (sb.Length > 0) sb.Append(',');
                sb.Append(name);
            }
            return sb.ToString();
        }

        /// <summary>
        /// roundNumber is zero-based: a started game at round 2 shows "Round 3 of 4".
        /// </summary>
        private static string GameStateFormat(bool gameStarted, int roundNumber)
        {
            if (!gameStarted) return "Not Started";
            return $"Round {roundNumber + 1} of {RoundsPerGame}";
        }

        /// <summary>Seats Available column: what I can do with the table (Open/Full/Rejoin/Watch).</summary>
        private static (SeatAvailability State, string Text) SeatsFormat(TableMeta meta, string myDisplayName)
        {
            // Seats holding "Empty" or an empty name count as free. For ["Ann", "Bo", "Empty"],
            // filled is 2 and open is 2, so a game not yet started shows "2 open".
            var names = meta.PlayerNames ?? System.Array.Empty<string>();
            int filled = names.Where(name => name.IsNotNullOrEmpty() && name != "Empty").Count();
            int open = Math.Max(0, SeatsPerTable - filled);
            // Once started, seat counts no longer matter: the table is Rejoin if my display name
            // is among the players, compared ignoring case, otherwise Watch.
            if (meta.GameStarted)
            {
                bool mine = names.Any(name => name.IsNotNullOrEmpty()
                                              && name.Equals(myDisplayName, StringComparison.OrdinalIgnoreCase));
                return mine ? (SeatAvailability.Rejoin, "Rejoin") : (SeatAvailability.Watch, "Watch");
            }
            if (open <= 0) return (SeatAvailability.Full, "Full");
            if (open == 1) return (SeatAvailability.Open, "1 open");
            return (SeatAvailability.Open, $"{open} open");
        }

        /// <summary>
        /// Fetches tables, then rebuilds the list on the UI thread, since LobbyChangedCallback can
        /// call this from another thread.
        /// </summary>
        async Task GameListLoad()
        {
            try
            {
                var guts = await gsp.TablesGetAsync();

                alltables = guts;
                string myDisplayName = Factory.Resolve<DemiGod>().DisplayName;

                this.InvokeIfNeeded(() =>
                {
                    // BeginUpdate and EndUpdate bracket the clear and refill so the list repaints
                    // once rather than once per row.
                    using (new Using(
                        () => listView1.BeginUpdate(),
                        () => listView1.EndUpdate()))
                    {
                        // The selection is remembered by table Guid, not by row index, because the
                        // rows are recreated and their order can change.
                        var selectedId = Guid.Empty;
                        if (listView1.SelectedItems.Count > 0)
                            selectedId = (Guid)(listView1.SelectedItems[0].Tag ?? Guid.Empty);

                        listView1.Items.Clear();

                        foreach (var item in alltables.Metas)
                        {
                            // The service returns tables of several game kinds; only Hand and Foot
                            // tables are listed.
                            if (item.GameKind != GameKind.HandAndFoot)
                                continue;

                            var li = new ListViewItem(item.Name);
                            li.SubItems.Add(PlayersNameFormat(item.PlayerNames));
                            li.SubItems.Add((item.PlayerNames?.Count(name => name.IsNotNullOrEmpty() && name != "Empty") ?? 0).ToString());
                            var seats = SeatsFormat(item, myDisplayName);
                            // Tags the Seats subitem with its SeatAvailability for
                            // listView1_DrawSubItem.
                            li.SubItems.Add(seats.Text).Tag = seats.State; // Tag drives SeatsColorGet
                            li.SubItems.Add(GameStateFormat(item.GameStarted, item.RoundNumber));

                            // The row Tag holds the table's Guid; join, delete and the selection
                            // restore below all read it back.
                            li.Tag = item.TableRef.Id;
                            listView1.Items.Add(li);
                        }

                        ListViewItem target = null;
                        if (selectedId != Guid.Empty)
                            target = listView1.Items.OfType<ListViewItem>()
                                .FirstOrDefault(ITEM => (Guid)(ITEM.Tag ?? Guid.Empty) == selectedId);
                        // If the old table is gone, or nothing was selected, the first row is
                        // selected instead, so Join has a target whenever the list is not empty.
                        if (target == null && listView1.Items.Count > 0)
                            target = listView1.Items[0];

                        if (target != null)
                        {
                            target.Selected = true;
                            target.Focused = true;
                            listView1.EnsureVisible(target.Index);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                this.ErrorDisplay(ex);
            }
        }



        /// <summary>
        /// Same counting rule as the Count column: null gives 0 and "Empty" seats are not counted.
        /// </summary>
        private int count_players(string[] names)
        {
            if (names == null)
                return 0;
            return names.Where(n => n.IsNotNullOrEmpty() && n != "Empty").Count();
        }
        /// <summary>
        /// Sort state: clicking a new column sorts it ascending, and clicking the same column again
        /// flips the direction.
        /// </summary>
        int lastColumn = -1;
        bool lastAscending = true;
        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Toggle direction only if the same column is clicked twice
            if (e.Column == lastColumn)
                lastAscending = !lastAscending;
            else
                lastAscending = true;

            lastColumn = e.Column;

            // Assign a fresh comparer instance
            listView1.ListViewItemSorter = new ListViewItemComparer(e.Column, lastAscending);
            listView1.Sort();
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Settings Settings
        {
            get;
            set;
        }

        string my_name = "Null";

        private GameServiceProxy gsp { get; set; }
        /// <summary>
        /// Reads the selected table through get_table, then opens its seat dialog. Any read
        /// failure, including the rethrow after three failed tries, shows "error2" and stops before
        /// TableOpen.
        /// </summary>
        async void button_join_Click(object sender, EventArgs e)
        {
            try
            {
                if (listView1.SelectedItems.Count > 0)
                {
                    try
                    {
                        var id = (Guid)(listView1.SelectedItems[0].Tag ?? Guid.Empty);
                        if (id == Guid.Empty) return;
                        await get_table(id);
                    }
                    catch
                    {
                        MessageBox.Show(this, "error2");
                        return;
                    }
                    await TableOpen();
                }
            }
            catch (Exception ex)
            {
                this.ErrorDisplay(ex);
            }
        }

        /// <summary>
        /// Runs only after mytable has been read. When the seat dialog returns OK and
        /// SeatAssignments.Seat is 1, it sends the chosen seats to the server and tells all clients
        /// the lobby changed.
        /// </summary>
        async Task TableOpen()
        {
            this.InvokeIfNeeded(TableSeatShow);
            if (DialogResult == DialogResult.OK && SeatAssignments.Seat == 1)
            {
                await gsp.TableMetaUpdateAsync(new TableMetaUpdateRequest(mytable.Id, false, SeatAssignments.Seats.ToArray()));
                await gsp.NotifyClients(EnumCallbackMessage.LOBBYCHANGED, null);
            }
        }

        /// <summary>
        /// SeatAssignments is cleared and one instance is handed to both the seat dialog and the
        /// game window, so both work on the same assignments.
        /// </summary>
        void TableSeatShow()
        {
            using (var fts = Factory.Resolve<fTableSeat>())
            {
                SeatAssignments.Clear();
                fts.SeatAssignments = SeatAssignments;
                fts.mytable = mytable;
                if (fts.ShowDialog(this) == DialogResult.OK)
                {
                    // The lobby leaves the taskbar and is disabled while the non-modal game window
                    // is open; GameWindowClosed undoes both.
                    ShowInTaskbar = false;
                    DialogResult = DialogResult.OK;
                    // Takes the table from the dialog before the using block disposes the dialog.
                    mytable = fts.mytable;
                    var game = Factory.Resolve<fui>();
                    game.Owner = this;
                    game.x_loc = x_loc;
                    game.y_loc = y_loc;
                    game.fscale = fscale;
                    game.SeatAssignments = SeatAssignments;
                    game.mytable = fts.mytable;
                    game.FormClosed += GameWindowClosed;
                    game.Show();
                    Enabled = false;
                }
            }
        }

        void GameWindowClosed(object s, FormClosedEventArgs e)
        {
            Enabled = true;
            ShowInTaskbar = true;
            Show();
            Activate();
        }

        /// <summary>
        /// Each attempt counts one read, so a chain of three failed attempts adds 3 to reads and 3
        /// to fails.
        /// </summary>
        async Task get_table(Guid tableref)
        {
            Exception failure = null;
            try
            {
                Interlocked.Increment(ref Total_reads);
                mytable = await gsp.TableGetAsync(tableref);
                retries = 0;
            }
            catch (Exception ex)
            {
                Interlocked.Increment(ref retries);
                Interlocked.Increment(ref failed_reads);
                // A failed read retries itself recursively. Because a success resets retries to 0,
                // the third consecutive failure stops the chain: that makes one first try plus two
                // retries, after which the message is shown and the failure goes to the caller.
                if (Interlocked.Read(ref retries) < 3) await get_table(tableref);
                else
                {
                    MessageBox.Show(this, "3 retries failed back to back on tableget");
                    failure = ex;
                }
            }
            // In a failed chain only the innermost call reaches this update, because its rethrow
            // leaves the outer calls' catch blocks before they get here. The Retries label then
            // still shows 3, since retries is reset only afterwards.
            base.Invoke(() =>
            {
                // use above calls instead of race conditions this will inadvertently trigger!
                lblReadsValue.Text = Interlocked.Read(ref Total_reads).ToString();
                lblFailsValue.Text = Interlocked.Read(ref failed_reads).ToString();
                lblRetriesValue.Text = Interlocked.Read(ref retries).ToString();

            });
            if (failure != null)
            {
                // The chain is over, so the next read gets its retries again.
                Interlocked.Exchange(ref retries, 0);
                // Rethrows with the original stack trace preserved.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }

        private void btnChangePasswordHandler(object sender, EventArgs e)
        {
            var fup = Factory.Resolve< fUserPasswordChange>();
            fup.UserName = Factory.Resolve<DemiGod>().EMail;
            fup.ShowDialog(this);
        }
        /// <summary>
        /// The dialog's result is returned through InvokeIfNeeded, and ftc is captured so its
        /// TableName and Options can be read afterwards.
        /// </summary>
        async void button_create_game_Click(object sender, EventArgs e)
        {
            fTableCreate ftc = null;

            if (this.InvokeIfNeeded(() =>
            {
                ftc = Factory.Resolve<fTableCreate>();
                return ftc.ShowDialog(this);
            }) == DialogResult.OK)
            {
                try
                {
                    // create on server -> get TableRef
                    var meta = await gsp.TableCreateAsync(new TableCreateRequest(ftc.TableName, Factory.Resolve<DemiGod>().DisplayName, ftc.Options, GameKind.HandAndFoot, 0));

                    // Reads the new table fully so TableOpen has mytable, and tells the other
                    // clients before this client sits down.
                    await get_table(meta.TableRef.Id);
                    await gsp.NotifyClients(EnumCallbackMessage.LOBBYCHANGED, null);
                    await TableOpen(); // Modal!
                }
                catch (Exception ex)
                {
                    this.ErrorDisplay(ex);
                }
            }
        }

        private void button_refresh_list_Click(object sender, EventArgs e)
        {
            GameListLoad();
        }

        async void button_delete_game_Click(object sender, EventArgs e)
        {
            try
            {
                if (listView1.SelectedItems.Count > 0)
                {
                    // Works on a copy of the selection, because the awaits let a LOBBYCHANGED
                    // reload clear and refill the list mid-loop.
                    foreach (ListViewItem item in listView1.SelectedItems.OfType<ListViewItem>().ToArray())
                    {
                        var id = (Guid)(item?.Tag ?? Guid.Empty);
                        if (id != Guid.Empty)
                        {
                            // The full table is fetched first because TableDeleteAsync takes the
                            // table object, not just its id.
                            var meta = await gsp.TableGetAsync(id);
                            await gsp.TableDeleteAsync(meta);
                        }
                    }
                    // Sends one LOBBYCHANGED after all the deletes rather than one per table.
                    await gsp.NotifyClients(EnumCallbackMessage.LOBBYCHANGED, null);
                }
            }
            catch (Exception ex)
            {
                this.ErrorDisplay(ex);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string email { get; set; }

        void listView1_DoubleClick(object sender, EventArgs e)
        { 
            // does the same thing as pressing the join button
            button_join_Click(sender, e);
        }

        /// <summary>
        /// Full, Watch and an untagged cell all fall through to grey.
        /// </summary>
        private static Color SeatsColorGet(SeatAvailability? state) => state switch
        {
            SeatAvailability.Open => RowJoinableColor,
            SeatAvailability.Rejoin => RowRejoinColor,
            _ => RowFullColor,
        };

        /// <summary>
        /// Headers keep the system drawing; only the cells are owner-drawn.
        /// </summary>
        private void listView1_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e) => e.DrawDefault = true;

        private void listView1_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Even rows use the list's back colour and odd rows the pale alternate colour; a
            // selected row overrides both with the highlight colour.
            Color background = (e.ItemIndex % 2 == 0) ? listView1.BackColor : RowAltColor;
            if (e.Item.Selected) background = SystemColors.Highlight;
            using (var bgBrush = new SolidBrush(background))
            {
                e.Graphics.FillRectangle(bgBrush, e.Bounds);
            }

            Color textColor = e.Item.Selected ? SystemColors.HighlightText : Color.Black;
            // The seat colour applies only to unselected rows, so selected text stays readable on
            // the highlight colour.
            if (e.ColumnIndex == SeatsColumnIndex && !e.Item.Selected)
                textColor = SeatsColorGet(e.SubItem?.Tag as SeatAvailability?);

            // Text is inset by 4 pixels and cut with an ellipsis when it does not fit the cell.
            var textRect = new Rectangle(e.Bounds.X + 4, e.Bounds.Y, e.Bounds.Width - 4, e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, e.SubItem?.Text ?? "", e.SubItem?.Font ?? listView1.Font,
                textRect, textColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        async void btnUserEdit_Click(object sender, EventArgs e)
        {
            var ue = Factory.Resolve<fUserEdit>();
            var user = Factory.Resolve<DemiGod>();
            ue.UserId = user.UserId;
            ue.UserName = user.EMail;
            ue.DisplayName = user.DisplayName;

            // On OK the title is rebuilt, since it shows the display name.
            if (ue.ShowDialog(this) == DialogResult.OK)
                Text = TitleBuild();
        }

        // ----------------------------------------------------------
        //  Update and Cleanup handlers
        // ----------------------------------------------------------
        void CleanupBusy(bool busy)
        {
            // When busy, the normal icon is saved once and replaced by a newly rendered glyph.
            // When not busy, the saved icon comes back and the rendered bitmap is disposed unless
            // it is that same saved image.
            if (busy)
            {
                if (_cleanupIconNormal == null) _cleanupIconNormal = tsbCleanup.Image;
                using (var icons = new Font("Segoe MDL2 Assets", 13f, FontStyle.Regular, GraphicsUnit.Point))
                {
                    tsbCleanup.Image = GlyphRender(icons, "\uE895");   // 'Sync' hourglass-ish glyph
                    tsbCleanup.Text = "Cleaning…";
                    Application.UseWaitCursor = true;
                }
            }
            else
            {
                var running = tsbCleanup.Image;    // the generated bitmap we just set
                if (_cleanupIconNormal != null)
                {
                    tsbCleanup.Image = _cleanupIconNormal;
                    if (!ReferenceEquals(running, _cleanupIconNormal)) running?.Dispose();
                }
                tsbCleanup.Text = "Cleanup";
                Application.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Enables Cleanup only when at least one older installed product or old shortcut exists
        /// for a version below the running one; with no readable version the button stays disabled.
        /// </summary>
        void CleanupButtonRefresh()
        {
            var current = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            if (current == null) { tsbCleanup.Enabled = false; return; }

            var installed = InstallerCleanup.OlderInstalledProductsFind("d3b8f6e2-5c4e-4f3a-9f2e-1c2b3a4d5e6f", current);
            var shortcuts = InstallerCleanup.OldShortcutsFind(current);
            int found = installed.Count + shortcuts.Count;
            tsbCleanup.Enabled = found > 0;
            tsbCleanup.ToolTipText = found > 0
                ? $"Remove {installed.Count} old version(s) and {shortcuts.Count} stale shortcut(s)"
                : "Nothing to clean up";
        }

        async void btnCleanup_Click(object sender, EventArgs e)
        {
            var current = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version;
            if (current == null)
            {
                MessageBox.Show(this, "Unable to determine the current version.", "Cleanup",
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var installed = InstallerCleanup.OlderInstalledProductsFind("d3b8f6e2-5c4e-4f3a-9f2e-1c2b3a4d5e6f", current);
            var shortcuts = InstallerCleanup.OldShortcutsFind(current);
            // Checks again on click, since the state may have changed since the button was last
            // refreshed.
            if (installed.Count == 0 && shortcuts.Count == 0)
            {
                MessageBox.Show(this, "No older versions or stale shortcuts found. You're all clean!", "Cleanup",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            var msg = new System.Text.StringBuilder();
            if (installed.Count > 0)
            {
                msg.AppendLine($"{installed.Count} older installed version(s):");
                foreach (var (_, name, _) in installed) msg.AppendLine($"  • {name}");
                msg.AppendLine();
            }
            if (shortcuts.Count > 0) { msg.AppendLine($"{shortcuts.Count} stale Start-Menu shortcut(s)."); msg.AppendLine(); }
            msg.Append("Remove them now? Windows will ask for administrator permission.");

            // The default button is No, so pressing Enter does not start the removal.
            if (MessageBox.Show(this, msg.ToString(), "Cleanup Old Versions",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
                return;

            // Run the tool elevated (UAC).
            tsbCleanup.Enabled = false;
            CleanupBusy(true);
            var launchUtc = DateTime.UtcNow;        // started before the process, so it can't be missed

            try
            {
                // Spawn the SAME running exe in cleanup mode (no separate tool to ship).
                string self = Environment.ProcessPath ?? Application.ExecutablePath;
                // The runas verb only takes effect with UseShellExecute set to true; it asks
                // Windows for elevation before the process starts.
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = self,
                    Arguments = "--cleanup",
                    UseShellExecute = true,
                    Verb = "runas"      // <-- UAC prompt
                };

                // The wait is awaited, so the lobby stays responsive while the elevated process
                // runs; the button stays disabled until CleanupButtonRefresh.
                using (var proc = System.Diagnostics.Process.Start(psi))
                    if (proc != null) await proc.WaitForExitAsync();
            }
            catch (System.ComponentModel.Win32Exception wx) when (wx.NativeErrorCode == 1223)
            {
                // This native error code shows the "permission was not granted" message instead of
                // the general failure message below.
                CleanupBusy(false);
                MessageBox.Show(this, "Cleanup cancelled — administrator permission was not granted.",
                                "Cleanup", MessageBoxButtons.OK, MessageBoxIcon.Information);
                CleanupButtonRefresh();
                return;
            }
            catch (Exception ex)
            {
                CleanupBusy(false);
                MessageBox.Show(this, $"Cleanup could not be started.\n\n{ex.Message}",
                                "Cleanup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                CleanupButtonRefresh();
                return;
            }

            CleanupBusy(false);
            // Reads the result the cleanup process left behind, looking only at results no older
            // than launchUtc; when none is found, a plain "Cleanup finished." is shown.
            var result = InstallerCleanup.ResultRead(launchUtc);
            if (result != null)
            {
                var appendLine = new System.Text.StringBuilder();
                appendLine.AppendLine($"Removed {result.Removed} version(s).");
                if (result.Failed > 0) appendLine.AppendLine($"{result.Failed} version(s) could not be removed.");
                if (result.ShortcutsRemoved > 0) appendLine.AppendLine($"Removed {result.ShortcutsRemoved} stale shortcut(s).");
                if (result.BytesReclaimed > 0) appendLine.AppendLine($"Reclaimed {result.BytesReclaimed / (1024 * 1024):N0} MB of old installers.");
                MessageBox.Show(this, appendLine.ToString().TrimEnd(), "Cleanup Complete",
                                MessageBoxButtons.OK, result.Failed > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show(this, "Cleanup finished.", "Cleanup Complete",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            // Re-checks what remains, so the button turns off once everything has been removed.
            CleanupButtonRefresh();
        }

        void btnAbout_Click(object sender, EventArgs e)
        {
            using (var dlg = new fAboutEnhanced())
                dlg.ShowDialog(this);
        }
    }

}
