/*
 * Keeps a capped in-memory list of log messages fed by a GameLoggerProvider, along with AddDirect.
 * Each message is added under a lock to the entry list and to a batch list. A 50 ms timer turns
 * any number of new messages into a single MessagesLogged event, so readers refresh once for each
 * batch instead of once per message. Connect and Disconnect attach the handler and the timer, and
 * detach them again.
 */
using Microsoft.Extensions.Logging;

namespace Core;

public class LogBuffer
{
    private readonly object _lock = new();
    private readonly List<LogMessageEventArgs> _entries = new();
    private readonly List<LogMessageEventArgs> _batch = new();
    private GameLoggerProvider _provider;
    private const int MaxEntries = 10000;
    private Timer _flushTimer;
    private const int FlushIntervalMs = 50;

    // Raised with the current entry count when new messages arrived since the last flush.
    public event EventHandler<int> MessagesLogged;

    public void Connect(GameLoggerProvider provider)
    {
        // Disconnecting first keeps a second Connect from subscribing twice or leaving the old
        // timer running.
        Disconnect();
        _provider = provider;
        _provider.MessageLogged += Provider_MessageLogged;
        // The timer callback runs on a thread-pool thread, so MessagesLogged handlers run there
        // too.
        _flushTimer = new Timer(FlushBatch, null, FlushIntervalMs, FlushIntervalMs);
    }

    public void Disconnect()
    {
        if (_provider != null)
        {
            _provider.MessageLogged -= Provider_MessageLogged;
            _provider = null;
        }
        _flushTimer?.Dispose();
        _flushTimer = null;
        // A final flush announces any messages that arrived before the timer was stopped.
        FlushBatch(null);
    }

    /// <summary>
    /// A copy taken under the lock, so the caller can read it while other threads log.
    /// </summary>
    public List<LogMessageEventArgs> GetEntries()
    {
        lock (_lock)
            return new List<LogMessageEventArgs>(_entries);
    }

    public void Clear()
    {
        lock (_lock)
        {
            _entries.Clear();
            _batch.Clear();
        }
    }

    public void AddDirect(string message, LogLevel level = LogLevel.Information, string className = "")
    {
        // Direct messages take the same path as provider messages, so they count toward the cap
        // and trigger a flush event.
        var args = new LogMessageEventArgs(className, level, message);
        Provider_MessageLogged(this, args);
    }


    private void Provider_MessageLogged(object sender, LogMessageEventArgs e)
    {
        lock (_lock)
        {
            _entries.Add(e);

            // Once the cap is exceeded, the oldest entries are dropped; for example, 10001 entries
            // becomes 10000 after the first entry is removed.
            if (_entries.Count > MaxEntries)
                _entries.RemoveRange(0, _entries.Count - MaxEntries);

            // The batch is only checked for being non-empty and then cleared, so it works as a
            // "new messages arrived" marker.
            _batch.Add(e);
        }
    }

    private void FlushBatch(object state)
    {
        int count;
        lock (_lock)
        {
            // With nothing new, no event is raised.
            if (_batch.Count == 0) return;
            count = _entries.Count;
            _batch.Clear();
        }

        // The event is raised outside the lock, so slow handlers or handlers that call GetEntries
        // do not block threads that are logging.
        try { MessagesLogged?.Invoke(this, count); } catch { }
    }

    public void CacheRtf(string rtf)
    {
    }

    public (string Formatted, List<LogMessageEventArgs> Entries) GetSnapshot()
    {
        lock (_lock)
            return (string.Empty, new List<LogMessageEventArgs>(_entries));
    }

}
