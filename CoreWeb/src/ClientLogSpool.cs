using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using Models.DTO;

namespace Core.Web;

/// <summary>
/// Local file sink for the game: subscribes to a <see cref="GameLoggerProvider" />, buffers entries in memory and writes them as JSON lines to a per-day
/// file, flushed on a timer and at disconnect, so file I/O never blocks game code. Files are named <c>{yyyyMMdd}-{pid}.clog</c> (the entry's local date)
/// in <c>%LOCALAPPDATA%\JRS HandAndFoot\logs\</c>. The PID suffix disambiguates concurrent processes. Files older than the retention window are deleted
/// whenever a file is opened.
/// </summary>
public sealed class ClientLogSpool : IDisposable
{
    /// <summary>Categories of this sink and the shipper; their own messages are not spooled.</summary>
    private static readonly string[] OwnCategories = { typeof(ClientLogSpool).FullName!, typeof(ClientLogShipper).FullName! };
    /// <summary>
    /// Default options must match the shipper's parse options so the lines round-trip.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOpts = new();
    private static readonly UTF8Encoding FileEncoding = new(false);
    /// <summary>
    /// One lock covers the batch, the writer and the current date, since the event, the timer and
    /// Disconnect all touch them from different threads.
    /// </summary>
    private readonly object _lock = new();
    private readonly List<ClientLogEntry> _batch = [];
    private GameLoggerProvider? _provider;
    private Timer? _flushTimer;
    private DateTime _currentFileDate = DateTime.MinValue;
    private const int FlushIntervalMs = 250;
    private const int RetentionDays = 21;
    private StreamWriter? _writer;
    private bool _disposed;
    /// <summary>Local-AppData directory holding the spool files (and the shipper's high-water sidecars).</summary>
    public static string DirectoryPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBTENEX HandAndFoot", "logs");
    /// <summary>Path of a given day's spool file this process writes to; <see cref="ProcessId"/> disambiguates concurrent processes.</summary>
    public static string FilePathFor(DateTime date) => Path.Combine(DirectoryPath, $"{date:yyyyMMdd}-{ProcessId}.clog");
    /// <summary>This process's OS pid - the file-name suffix.</summary>
    public static int ProcessId { get; } = Environment.ProcessId;

    /// <summary>Subscribes to the provider's message stream and starts the flush timer.</summary>
    public void Connect(GameLoggerProvider provider)
    {
        // Disconnecting first drops any earlier subscription, so an entry is never handled twice.
        Disconnect();
        _provider = provider;
        _provider.MessageLogged += Provider_MessageLogged;
        _flushTimer = new Timer(FlushTick, null, FlushIntervalMs, FlushIntervalMs);
    }

    /// <summary>Unsubscribes, stops the timer, flushes the remaining batch and closes the writer.</summary>
    public void Disconnect()
    {
        if (_provider is not null)
        {
            _provider.MessageLogged -= Provider_MessageLogged;
            _provider = null;
        }
        _flushTimer?.Dispose();
        _flushTimer = null;
        // Flushing after unsubscribing and stopping the timer catches the last entries; a timer
        // callback already in flight serializes on the lock.
        BatchFlush();
        lock (_lock)
        {
            try { _writer?.Flush(); _writer?.Dispose(); } catch { }
            _writer = null;
            _currentFileDate = DateTime.MinValue;
        }
    }

    private void Provider_MessageLogged(object? sender, LogMessageEventArgs e)
    {
        // Dropping its own categories keeps spool and shipper messages from feeding back into the
        // log they write.
        if (CategoryIsOwn(e.Category))
            return; // the spool/shipper own chatter is not forwarded
        // The file date comes from this timestamp, so an entry logged just before midnight lands
        // in the previous day's file even if it is flushed later.
        var entry = new ClientLogEntry(new DateTimeOffset(e.Timestamp), e.Level.ToString(), e.Category ?? "", e.Message ?? "", string.IsNullOrEmpty(e.MemberName) ? null : e.MemberName, e.LineNumber);
        lock (_lock)
            _batch.Add(entry);
    }

    private static bool CategoryIsOwn(string? category)
    {
        if (string.IsNullOrEmpty(category))
            return false;
        foreach (string prefix in OwnCategories)
            if (category!.StartsWith(prefix, StringComparison.Ordinal))
                return true;
        return false;
    }

    /// <summary>Flush timer callback.</summary>
    private void FlushTick(object? state) => BatchFlush();

    /// <summary>
    /// Writes the buffered entries under the lock (so a concurrent Disconnect isn't closing the writer mid-line) and clears the buffer. An empty batch is a
    /// no-op. Errors inside are swallowed; the spool never throws into game code.
    /// </summary>
    private void BatchFlush()
    {
        lock (_lock)
        {
            if (_disposed || _batch.Count == 0)
                return;
            try
            {
                foreach (ClientLogEntry entry in _batch)
                {
                    // The writer switches files within one batch when entries cross midnight.
                    WriterEnsure(entry.Timestamp.LocalDateTime.Date);
                    _writer!.WriteLine(JsonSerializer.Serialize(entry, JsonOpts));
                }

                _writer?.Flush();
            }
            catch
            {
                // The spool must never throw into game code.
            }
            finally
            {
                // The batch is cleared even when writing failed, so a failing disk drops entries
                // instead of growing memory without bound.
                _batch.Clear();
            }
        }
    }

    /// <summary>
    /// Opens the file for the given date if the writer is not already open on it; flushes and closes the previous file first. The retention sweep runs
    /// once per open, not once per batch.
    /// </summary>
    private void WriterEnsure(DateTime forDate)
    {
        if (_writer is not null && forDate == _currentFileDate)
            return;
        try
        {
            _writer?.Flush();
            _writer?.Dispose();
        }
        catch
        {
            // Best-effort close of the previous file.
        }
        _writer = null;
        Directory.CreateDirectory(DirectoryPath);
        // FileShare.ReadWrite lets the shipper read while this appends, and Append keeps the lines
        // from earlier opens on the same day.
        var stream = new FileStream(FilePathFor(forDate), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        // The newline is "\n" because the shipper splits on that byte.
        _writer = new StreamWriter(stream, FileEncoding) { AutoFlush = false, NewLine = "\n" };
        _currentFileDate = forDate;
        RetentionSweep();
    }

    /// <summary>
    /// Deletes spool files last written before the retention window, and their shipper sidecars.
    /// Best-effort: a file in use, an unreadable name or a directory that doesn't exist yet all just wait out for next time.
    /// </summary>
    private void RetentionSweep()
    {
        try
        {
            // The cutoff uses last-write time, not the date in the name; for example, with
            // RetentionDays 21, a file last written 22 days ago is deleted.
            DateTime cutoff = DateTime.Now.Date.AddDays(-RetentionDays);
            foreach (string path in Directory.EnumerateFiles(DirectoryPath, "*.clog"))
            {
                if (File.GetLastWriteTime(path).Date >= cutoff)
                    continue;
                try { File.Delete(path); } catch { }
                // The sidecar is removed as well, so a later file with the same name does not
                // inherit an old offset.
                try { File.Delete(ClientLogShipper.SidecarPathFor(path)); } catch { }
            }
        }
        catch
        {
        }
    }

    /// <summary>Stops the flush timer, flushes, and closes the current file (same teardown as <see cref="Disconnect"/> with the disposed flag set).</summary>
    public void Dispose()
    {
        if (_disposed)
            return;
        Disconnect();
        lock (_lock)
            _disposed = true;
    }
}
