/*
 * Displays the entries of a LogBuffer in a virtual-mode, owner-drawn ListView, with colours by
 * level and a live text filter. Subscribe takes a snapshot with GetEntries, builds the row mapping
 * and then attaches MessagesLogged; each notification is marshalled onto the UI thread, replaces
 * the snapshot and either grows the list or rebuilds the filtered index list. Row rendering,
 * drawing and both copy paths all turn a displayed row into an entry through EntryIndex. Closing
 * from the title bar only hides the form; the subscription is dropped only on owner, application
 * or Windows shutdown closes, or on Dispose. The toolbar also sends the log and edits the
 * auto-send setting through ClientLogSend.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Core;
using Microsoft.Extensions.Logging;

namespace Hand_and_foot;

/// <summary>
/// The instance survives hide/show cycles because OnFormClosing cancels ordinary closes, so the
/// filter text, selection and subscription persist between openings.
/// </summary>
public class fDebugOutput : Form
{
    /// <summary>
    /// Null while unsubscribed; in that state updates keep the last snapshot and Clear only
    /// re-filters it.
    /// </summary>
    private LogBuffer? _buffer;
    private const int MaxEntries = 10000;
    /// <summary>
    /// Snapshot from GetEntries, replaced as a whole on every update and clear; rendering,
    /// filtering and copying all index into it.
    /// </summary>
    private List<LogMessageEventArgs> _entries = [];

    // Filter state. _view maps virtual row → _entries index; null means no filter active.
    private string _find = "";
    /// <summary>
    /// Rebuilt from scratch by ViewRebuild, so its indices are always ascending.
    /// </summary>
    private List<int>? _view;

    /// <summary>
    /// True only while ShipCheckboxRefresh writes the checkbox, so the CheckedChanged handler skips
    /// saving a value that was just read.
    /// </summary>
    private bool _shipCheckboxLoading;

    public fDebugOutput()
    {
        InitializeComponent();

        // Enable virtual mode and custom drawing
        typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(listView_output, true);

        // RetrieveVirtualItem supplies rows on demand because VirtualMode is on, and the two Draw
        // handlers are required because OwnerDraw is on; both are set in InitializeComponent.
        listView_output.RetrieveVirtualItem += ListView_RetrieveVirtualItem;
        listView_output.DrawColumnHeader += ListView_DrawColumnHeader;
        listView_output.DrawSubItem += ListView_DrawSubItem;

        // Right-click context menu with Copy All option
        ContextMenuStrip contextMenu = new ContextMenuStrip();
        // The text after the tab is only a label; the keys themselves are handled in
        // ProcessCmdKey.
        contextMenu.Items.Add("Copy Selected\tCtrl+C", null, (s, e) => CopySelected());
        contextMenu.Items.Add("Copy All", null, (s, e) => CopyAll());
        contextMenu.Items.Add("Select All\tCtrl+A", null, (s, e) => SelectAll());
        contextMenu.Items.Add(new ToolStripSeparator());
        // Reuses the Clear button handler, so the menu and the button behave the same.
        contextMenu.Items.Add("Clear", null, (s, e) => button_clear_Click(s, e));
        listView_output.ContextMenuStrip = contextMenu;
    }

    /// <summary>
    /// Detaches from any previous buffer first, so calling it again does not attach a second
    /// handler. The snapshot and view are built before MessagesLogged is attached, so the first
    /// live notification extends an already filled list.
    /// </summary>
    public void Subscribe(LogBuffer buffer)
    {
        Unsubscribe();
        _buffer = buffer;
        _entries = _buffer.GetEntries();

        listView_output.BeginUpdate();
        ViewRebuild();
        ScrollToBottom();
        listView_output.EndUpdate();

        // Switch to live message updates
        _buffer.MessagesLogged += Buffer_MessagesLoggedHandler;
    }

    /// <summary>
    /// Does nothing when no buffer is attached, so Dispose and OnFormClosing may both call it.
    /// </summary>
    public void Unsubscribe()
    {
        if (_buffer != null)
        {
            _buffer.MessagesLogged -= Buffer_MessagesLoggedHandler;
            _buffer = null;
        }
    }

    /// <summary>
    /// Returns early after disposal or before the window handle exists, because BeginInvoke needs a
    /// handle.
    /// </summary>
    private void Buffer_MessagesLoggedHandler(object? sender, int newCount)
    {
        if (IsDisposed || !IsHandleCreated) return;
        // The two catches cover the form being torn down between the check above and BeginInvoke;
        // the notification is then dropped.
        try
        {
            if (InvokeRequired)
            {
                // Use BeginInvoke to avoid blocking the calling thread
                BeginInvoke(new Action(() => UpdateVirtualList(newCount)));
            }
            else
            {
                UpdateVirtualList(newCount);
            }
        }
        catch (ObjectDisposedException) { }
        catch (InvalidOperationException) { }
    }

    private void UpdateVirtualList(int newCount)
    {
        if (IsDisposed) return;
        // The buffer hands out copies, so the new messages are read in with a fresh one.
        if (_buffer != null) _entries = _buffer.GetEntries();
        listView_output.BeginUpdate();
        // Example: 100 rows shown, newCount 120, so the list grows to 120 and cached rows stay
        // valid. If newCount exceeds the snapshot's count, the extra rows are drawn by the '?'
        // fallback in ListView_RetrieveVirtualItem.
        if (_view == null)
        {
            // No filter: row i is _entries[i], so a straight extend suffices
            listView_output.VirtualListSize = newCount;
        }
        else
        {
            // Filter active: rebuild the view
            ViewRebuild();
        }
        listView_output.EndUpdate();

        // After EndUpdate, as in the Find handler: Mono's ListView drops a scroll made inside an update.
        if (checkBox_autoScroll.Checked && listView_output.VirtualListSize > 0)
            ScrollToBottom();
    }

    /// <summary>
    /// Reads the current VirtualListSize, so it must follow any resize; an empty list is skipped.
    /// </summary>
    private void ScrollToBottom()
    {
        int count = listView_output.VirtualListSize;
        if (count > 0)
            listView_output.EnsureVisible(count - 1);
    }

    /// <summary>
    /// Builds a new item for each request, with Time, Source and Message columns. The Tag carries
    /// the entry so ListView_DrawSubItem can pick colours by level.
    /// </summary>
    private void ListView_RetrieveVirtualItem(object? sender, RetrieveVirtualItemEventArgs e)
    {
        int entryIndex = EntryIndex(e.ItemIndex);
        if (entryIndex >= 0 && entryIndex < _entries.Count)
        {
            var entry = _entries[entryIndex];
            var item = new ListViewItem(entry.Timestamp.ToString("HH:mm:ss.fff"));
            item.SubItems.Add(FormatSource(entry.Category, entry.MemberName, entry.LineNumber));
            item.SubItems.Add(entry.Message);
            item.Tag = entry;  // Store the LogMessageEventArgs for ownerdraw
            e.Item = item;
        }
        else
        {
            // Fallback for invalid index - return empty item to prevent crash
            var item = new ListViewItem("?");
            item.SubItems.Add("");
            item.SubItems.Add("");
            e.Item = item;
        }
    }

    // Maps a virtual row to its _entries index. Null view = no filter = identity.
    private int EntryIndex(int displayIndex)
    {
        // Example: with _view = [3, 7, 12], display row 1 maps to entry 7 and row 3 returns -1,
        // which callers treat as no entry.
        if (_view == null) return displayIndex;
        if (displayIndex < 0 || displayIndex >= _view.Count) return -1;
        return _view[displayIndex];
    }

    // Filter: case-insensitive substring match against message, category, method,
    // and timestamp — everything shown on a row except the level.
    private void textBox_find_TextChanged(object? sender, EventArgs e)
    {
        // Trimming makes whitespace-only text count as no filter; each keystroke rescans every
        // entry.
        _find = textBox_find.Text.Trim();
        listView_output.BeginUpdate();
        ViewRebuild();
        listView_output.EndUpdate();
        // Runs after EndUpdate so the scroll applies to the new list size. Mono keeps the old offset
        // when the list shrinks below the view, so the first row is brought in before the last.
        if (listView_output.VirtualListSize > 0) listView_output.EnsureVisible(0);
        ScrollToBottom();
    }

    /// <summary>
    /// Callers must refresh _entries first, because the list size comes from it. Example: 500
    /// entries, 12 of which contain 'deal', leave _view holding those 12 indices, 12 rows and the
    /// label '12 / 500'.
    /// </summary>
    private void ViewRebuild()
    {
        if (_find.Length == 0)
        {
            _view = null;
            listView_output.VirtualListSize = _entries.Count;
            label_matches.Text = "";
        }
        else
        {
            var view = new List<int>();
            for (int i = 0; i < _entries.Count; i++)
            {
                try
                {
                    // On ArgumentOutOfRangeException the scan stops and keeps the matches found so
                    // far.
                    if (EntryMatches(_entries[i], _find)) view.Add(i);
                }
                catch (ArgumentOutOfRangeException) { break; }
            }
            _view = view;
            listView_output.VirtualListSize = view.Count;
            label_matches.Text = $"{view.Count} / {_entries.Count}";
        }
        // Virtual items are cached by the ListView and the control persists across
        // Show/Hide cycles, so after a filter change RetrieveVirtualItem only fires
        // for handles it has not cached yet — stale rows must be refreshed explicitly.
        listView_output.Invalidate();
    }

    /// <summary>
    /// Category is matched in full, so text from the namespace prefix that ShortCategory hides
    /// still matches. The timestamp uses the same format as the Time column, so partial times such
    /// as '12:3' work. The line number is not searched.
    /// </summary>
    private static bool EntryMatches(LogMessageEventArgs entry, string find) =>
        entry is not null &&
        (entry.Message?.Contains(find, StringComparison.OrdinalIgnoreCase) == true ||
         entry.Category?.Contains(find, StringComparison.OrdinalIgnoreCase) == true ||
         entry.MemberName?.Contains(find, StringComparison.OrdinalIgnoreCase) == true ||
         entry.Timestamp.ToString("HH:mm:ss.fff").Contains(find, StringComparison.OrdinalIgnoreCase));

    private void ListView_DrawColumnHeader(object? sender, DrawListViewColumnHeaderEventArgs e)
    {
        // Draw header with default style
        e.DrawDefault = true;
    }

    /// <summary>
    /// Called for each cell, and each cell fills its own bounds, so the whole row gets one colour;
    /// selection overrides level colouring.
    /// </summary>
    private void ListView_DrawSubItem(object? sender, DrawListViewSubItemEventArgs e)
    {
        // Get the log entry from the item's Tag to determine color
        var logEntry = e.Item?.Tag as LogMessageEventArgs;

        // Get color for this entry based on log level (or selection)
        Color foreColor, backColor;
        
        // Check if selected - use standard selection colors
        if (e.Item?.Selected == true)
        {
            foreColor = SystemColors.HighlightText;
            backColor = SystemColors.Highlight;
        }
        else
        {
            (foreColor, backColor) = GetColors(logEntry?.Level ?? LogLevel.Debug);
        }

        // Fill background
        using (var bgBrush = new SolidBrush(backColor))
        {
            e.Graphics.FillRectangle(bgBrush, e.Bounds);
        
            // Draw text
            string text = e.SubItem?.Text ?? "";
            // NoPrefix keeps an '&' in a message from being treated as a mnemonic, and EndEllipsis
            // cuts long text at the column edge.
            TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | 
                                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix;
        
            TextRenderer.DrawText(e.Graphics, text, listView_output.Font, e.Bounds, foreColor, flags);
        }
    }

    /// <summary>
    /// Any level other than the four listed, such as Debug or Trace, gets black on white.
    /// </summary>
    private static (Color foreColor, Color backColor) GetColors(LogLevel level)
    {
        // Windows Forms Color dialog "basic colors" (custom colors):
        // Red, Green, Blue, Yellow
        
        switch (level)
        {
            case LogLevel.Error:
            case LogLevel.Critical:
                // ErrorLog: Currently Red - keep that
                return (Color.White, Color.FromArgb(220, 40, 40));  // Red background
            case LogLevel.Warning:
                // WarningLog: Currently Yellow - make lighter
                return (Color.Black, Color.FromArgb(255, 255, 150));  // Light yellow background
            case LogLevel.Information:
                // Information: Currently Green - make lighter
                return (Color.Black, Color.FromArgb(180, 238, 180));  // Light green (mint) background
            default:
                return (Color.Black, Color.White);
        }
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
    }

    /// <summary>
    /// Shown is raised only on the first display, so later Show calls keep the user's placement and
    /// don't reload the auto-send setting.
    /// </summary>
    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Center over parent for debugging but allow independent placement
        CenterToParent();
        BringToFront();
        // Scroll to bottom to show latest entries
        ScrollToBottom();
        // Initialize auto-send checkbox
        ShipCheckboxRefresh();
    }

    /// <summary>
    /// Every other reason, including UserClosing from the X button, is cancelled and the form is
    /// hidden. It and its subscription stay ready for the next Show.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Unsubscribe when the form is really closing: the handler holds this
        // instance alive for the whole buffer lifetime.
        if (e.CloseReason == CloseReason.FormOwnerClosing ||
            e.CloseReason == CloseReason.ApplicationExitCall ||
            e.CloseReason == CloseReason.WindowsShutDown)
        {
            Unsubscribe();
            base.OnFormClosing(e);
            return;
        }
        // Cancel the close and just hide instead
        e.Cancel = true;
        Hide();
    }

    /// <summary>
    /// Example: client width 940 minus 100 and 140 minus 4 gives the Message column 696; if that
    /// would be 100 or less, the width is left unchanged.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // Resize the message column to fill remaining space, leaving a small buffer
        // so content and scrollbar don't overlap
        if (listView_output != null && listView_output.Columns.Count >= 3)
        {
            int totalWidth = listView_output.Columns[0].Width + listView_output.Columns[1].Width;
            int remainingWidth = listView_output.ClientSize.Width - totalWidth - 4;
            if (remainingWidth > 100)
                listView_output.Columns[2].Width = remainingWidth;
        }
    }

    /// <summary>
    /// Runs before the focused control sees the key, so returning true swallows it.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        if (keyData == (Keys.Control | Keys.F))
        {
            textBox_find.Focus();
            textBox_find.SelectAll();
            return true;
        }
        if (keyData == Keys.Escape)
        {
            // Escape first unwinds the filter; only when there is nothing to
            // clear does it close the panel like the X button.
            if (textBox_find.Text.Length > 0) { textBox_find.Clear(); return true; }
            Hide();
            return true;
        }
        // Ctrl+C / Ctrl+A while typing in Find belong to the textbox, not the list
        if (!textBox_find.Focused)
        {
            if (keyData == (Keys.Control | Keys.C)) { CopySelected(); return true; }
            if (keyData == (Keys.Control | Keys.A)) { SelectAll(); return true; }
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// Unsubscribing here covers disposal paths that never reach the shutdown branch of
    /// OnFormClosing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            Unsubscribe();
            components?.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// With no buffer attached, _entries stays as it was and Clear only re-filters it.
    /// </summary>
    private void button_clear_Click(object? sender, EventArgs e)
    {
        // ViewRebuild sizes the list from _entries, so the emptied buffer's entries are read in
        // first.
        _buffer?.Clear();
        if (_buffer != null) _entries = _buffer.GetEntries();
        ViewRebuild();
    }

    private void button_copy_Click(object? sender, EventArgs e)
    {
        CopyAll();
    }

    // ===== Copy Operations =====

    private void CopySelected()
    {
        // Walks the selection in display order through EntryIndex, so a filtered list copies only
        // the shown entries. Each line is '[time] source message' with the source padded to 30
        // characters.
        var selectedIndices = listView_output.SelectedIndices;
        if (selectedIndices.Count == 0) return;

        // Initial capacity only; the builder grows as needed.
        var sb = new StringBuilder(selectedIndices.Count * 80);

        foreach (int displayIdx in selectedIndices)
        {
            int entryIdx = EntryIndex(displayIdx);
            if (entryIdx >= 0 && entryIdx < _entries.Count)
            {
                var entry = _entries[entryIdx];
                string time = entry.Timestamp.ToString("HH:mm:ss.fff");
                string source = FormatSource(entry.Category, entry.MemberName, entry.LineNumber);
                string message = entry.Message;
                sb.AppendLine($"[{time}] {source,-30} {message}");
            }
        }

        if (sb.Length > 0)
        {
            SetClipboard(sb.ToString());
        }
    }

    /// <summary>
    /// Copies the rows currently in the list, so with a filter active only the matches are copied.
    /// </summary>
    private void CopyAll()
    {
        int count = listView_output.VirtualListSize;
        if (count == 0) return;

        var sb = new StringBuilder(count * 80);

        for (int i = 0; i < count; i++)
        {
            int entryIdx = EntryIndex(i);
            if (entryIdx >= 0 && entryIdx < _entries.Count)
            {
                var entry = _entries[entryIdx];
                string time = entry.Timestamp.ToString("HH:mm:ss.fff");
                string source = FormatSource(entry.Category, entry.MemberName, entry.LineNumber);
                string message = entry.Message;
                sb.AppendLine($"[{time}] {source,-30} {message}");
            }
        }

        if (sb.Length > 0)
        {
            SetClipboard(sb.ToString());
        }
    }

    /// <summary>
    /// On a non-STA thread it starts a short-lived STA thread and blocks until the text has been
    /// set.
    /// </summary>
    private static void SetClipboard(string text)
    {
        // Clipboard requires STA thread
        if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
        {
            Clipboard.SetText(text);
        }
        else
        {
            var thread = new System.Threading.Thread(() => Clipboard.SetText(text));
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            thread.Join();
        }
    }

    /// <summary>
    /// Adds indices one at a time; with a filter active it selects only the visible rows.
    /// </summary>
    private void SelectAll()
    {
        int count = listView_output.VirtualListSize;
        if (count == 0) return;

        for (int i = 0; i < count; i++)
        {
            listView_output.SelectedIndices.Add(i);
        }
    }

    // ===== Event Handlers =====

    private async void button_send_log_Click(object? sender, EventArgs e)
    {
        // The caption is saved so the finally block restores it even if RunAsync throws; while
        // disabled, the button can't start a second send.
        string caption = button_send_log.Text;
        button_send_log.Enabled = false;
        button_send_log.Text = "Sending…";
        try
        {
            await ClientLogSend.RunAsync(this);
        }
        finally
        {
            button_send_log.Text = caption;
            button_send_log.Enabled = true;
        }
    }

    /// <summary>Adopt the stored auto-send flag without firing the handler, which would
    /// write the value straight back.</summary>
    private void ShipCheckboxRefresh()
    {
        _shipCheckboxLoading = true;
        try
        {
            checkBox_ship_log.Checked = ClientLogSend.AutoSendGet();
        }
        catch { /* setting unavailable — leave the checkbox as designed */ }
        finally
        {
            _shipCheckboxLoading = false;
        }
    }

    private void checkBox_ship_log_CheckedChanged(object? sender, EventArgs e)
    {
        if (_shipCheckboxLoading) return;
        ClientLogSend.AutoSendSet(checkBox_ship_log.Checked);
    }

    private void checkBox_topmost_CheckedChanged(object? sender, EventArgs e)
    {
        TopMost = checkBox_topmost.Checked;
    }

    private static string FormatSource(string? category, string? memberName, int lineNumber)
    {
        if (string.IsNullOrEmpty(category)) return "";
        string shortCategory = ShortCategory(category);
        if (string.IsNullOrEmpty(memberName)) return shortCategory;
        return lineNumber <= 0 ? $"{shortCategory}.{memberName}" : $"{shortCategory}.{memberName}:{lineNumber}";
    }

    /// <summary>
    /// Keeps only the text after the last dot: 'A.B' becomes 'B', a name without a dot is returned
    /// whole, and a trailing dot yields ''.
    /// </summary>
    private static string ShortCategory(string category)
    {
        int dot = category.LastIndexOf('.');
        return dot < 0 ? category : category[(dot + 1)..];
    }

    // ===== Designer =====

    private IContainer? components = null;
    private ListView listView_output;
    private ColumnHeader colTime;
    private ColumnHeader colSource;
    private ColumnHeader colMessage;
    private Panel panel_toolbar;
    private Button button_clear;
    private Button button_copy;
    private Button button_send_log;
    private CheckBox checkBox_ship_log;
    private CheckBox checkBox_topmost;
    private CheckBox checkBox_autoScroll;
    private Label label_find;
    private TextBox textBox_find;
    private Label label_matches;

    /// <summary>
    /// VirtualMode and OwnerDraw set here are what the constructor's handlers rely on. The
    /// auto-scroll checkbox gets no handler and is only read by UpdateVirtualList.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(fDebugOutput));
        listView_output = new ListView();
        colTime = new ColumnHeader();
        colSource = new ColumnHeader();
        colMessage = new ColumnHeader();
        panel_toolbar = new Panel();
        checkBox_autoScroll = new CheckBox();
        checkBox_topmost = new CheckBox();
        button_copy = new Button();
        button_clear = new Button();
        button_send_log = new Button();
        checkBox_ship_log = new CheckBox();
        label_find = new Label();
        textBox_find = new TextBox();
        label_matches = new Label();
        panel_toolbar.SuspendLayout();
        SuspendLayout();
        // 
        // listView_output
        // 
        listView_output.BackColor = Color.White;
        listView_output.BorderStyle = BorderStyle.None;
        listView_output.Columns.AddRange(new ColumnHeader[] { colTime, colSource, colMessage });
        listView_output.Dock = DockStyle.Fill;
        listView_output.Font = new Font("Consolas", 11.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
        listView_output.FullRowSelect = true;
        listView_output.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        listView_output.Location = new Point(0, 35);
        listView_output.Name = "listView_output";
        listView_output.OwnerDraw = true;
        listView_output.Size = new Size(940, 415);
        listView_output.TabIndex = 0;
        listView_output.UseCompatibleStateImageBehavior = false;
        listView_output.View = View.Details;
        listView_output.VirtualMode = true;
        // 
        // colTime
        // 
        colTime.Text = "Time";
        colTime.Width = 100;
        // 
        // colSource
        // 
        colSource.Text = "Source";
        colSource.Width = 140;
        // 
        // colMessage
        // 
        colMessage.Text = "Message";
        colMessage.Width = 540;
        // 
        // panel_toolbar
        // 
        panel_toolbar.Controls.Add(label_matches);
        panel_toolbar.Controls.Add(textBox_find);
        panel_toolbar.Controls.Add(label_find);
        panel_toolbar.Controls.Add(checkBox_autoScroll);
        panel_toolbar.Controls.Add(checkBox_topmost);
        panel_toolbar.Controls.Add(checkBox_ship_log);
        panel_toolbar.Controls.Add(button_send_log);
        panel_toolbar.Controls.Add(button_copy);
        panel_toolbar.Controls.Add(button_clear);
        panel_toolbar.Dock = DockStyle.Top;
        panel_toolbar.Location = new Point(0, 0);
        panel_toolbar.Name = "panel_toolbar";
        panel_toolbar.Size = new Size(940, 35);
        panel_toolbar.TabIndex = 1;
        // 
        // checkBox_autoScroll
        // 
        checkBox_autoScroll.AutoSize = true;
        checkBox_autoScroll.Checked = true;
        checkBox_autoScroll.CheckState = CheckState.Checked;
        checkBox_autoScroll.Location = new Point(516, 8);
        checkBox_autoScroll.Name = "checkBox_autoScroll";
        checkBox_autoScroll.Size = new Size(86, 19);
        checkBox_autoScroll.TabIndex = 5;
        checkBox_autoScroll.Text = "Auto-Scroll";
        checkBox_autoScroll.UseVisualStyleBackColor = true;
        // 
        // checkBox_topmost
        // 
        checkBox_topmost.AutoSize = true;
        checkBox_topmost.Location = new Point(402, 8);
        checkBox_topmost.Name = "checkBox_topmost";
        checkBox_topmost.Size = new Size(104, 19);
        checkBox_topmost.TabIndex = 4;
        checkBox_topmost.Text = "Always On Top";
        checkBox_topmost.UseVisualStyleBackColor = true;
        checkBox_topmost.CheckedChanged += checkBox_topmost_CheckedChanged;
        // 
        // button_copy
        // 
        button_copy.Location = new Point(93, 5);
        button_copy.Name = "button_copy";
        button_copy.Size = new Size(75, 25);
        button_copy.TabIndex = 1;
        button_copy.Text = "Copy All";
        button_copy.UseVisualStyleBackColor = true;
        button_copy.Click += button_copy_Click;
        // 
        // button_clear
        // 
        button_clear.Location = new Point(12, 5);
        button_clear.Name = "button_clear";
        button_clear.Size = new Size(75, 25);
        button_clear.TabIndex = 0;
        button_clear.Text = "Clear";
        button_clear.UseVisualStyleBackColor = true;
        button_clear.Click += button_clear_Click;
        // 
        // button_send_log
        // 
        button_send_log.Location = new Point(174, 5);
        button_send_log.Name = "button_send_log";
        button_send_log.Size = new Size(90, 25);
        button_send_log.TabIndex = 2;
        button_send_log.Text = "Send Log";
        button_send_log.UseVisualStyleBackColor = true;
        button_send_log.Click += button_send_log_Click;
        // 
        // checkBox_ship_log
        // 
        checkBox_ship_log.AutoSize = true;
        checkBox_ship_log.Location = new Point(274, 8);
        checkBox_ship_log.Name = "checkBox_ship_log";
        checkBox_ship_log.Size = new Size(112, 19);
        checkBox_ship_log.TabIndex = 3;
        checkBox_ship_log.Text = "Auto-send log";
        checkBox_ship_log.UseVisualStyleBackColor = true;
        checkBox_ship_log.CheckedChanged += checkBox_ship_log_CheckedChanged;
        // 
        // label_find
        // 
        label_find.AutoSize = true;
        label_find.Location = new Point(612, 9);
        label_find.Name = "label_find";
        label_find.Size = new Size(33, 15);
        label_find.TabIndex = 6;
        label_find.Text = "Find:";
        // 
        // textBox_find
        // 
        textBox_find.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        textBox_find.Location = new Point(651, 6);
        textBox_find.Name = "textBox_find";
        textBox_find.Size = new Size(229, 23);
        textBox_find.TabIndex = 7;
        textBox_find.TextChanged += textBox_find_TextChanged;
        // 
        // label_matches
        // 
        label_matches.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        label_matches.AutoSize = true;
        label_matches.Location = new Point(888, 9);
        label_matches.Name = "label_matches";
        label_matches.Size = new Size(0, 15);
        label_matches.TabIndex = 8;
        label_matches.Text = "";
        // 
        // fDebugOutput
        // 
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(940, 450);
        Controls.Add(listView_output);
        Controls.Add(panel_toolbar);
        DoubleBuffered = true;
        Icon = (Icon)resources.GetObject("$this.Icon")!;
        KeyPreview = true;
        MinimumSize = new Size(400, 200);
        Name = "fDebugOutput";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Debug Output";
        panel_toolbar.ResumeLayout(false);
        panel_toolbar.PerformLayout();
        ResumeLayout(false);
    }
}
