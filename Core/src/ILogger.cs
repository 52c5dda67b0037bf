/*
 * Turns log calls into MessageLogged events that are raised off the caller's thread.
 * RaiseMessageLogged adds a record to a concurrent queue and signals a background thread, and that
 * thread dequeues each record and raises MessageLogged for it. Loggers are cached by category
 * name, with one GameLogger per name. Dispose stops the thread after a last drain of the queue.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;

namespace Core;

public class LogMessageEventArgs : EventArgs
{
    public string Category { get; }
    public LogLevel Level { get; }
    public string Message { get; }
    public string MemberName { get; }
    public int LineNumber { get; }
    public DateTime Timestamp { get; }

    public LogMessageEventArgs(string category, LogLevel level, string message,
        string memberName = "", int lineNumber = 0)
    {
        Category = category;
        Level = level;
        Message = message;
        MemberName = memberName;
        LineNumber = lineNumber;
        // The timestamp is taken when the message is queued, not when it is delivered, and it uses
        // local time.
        Timestamp = DateTime.Now;
    }
}

public class GameLoggerProvider : ILoggerProvider
{
    private readonly ConcurrentDictionary<string, GameLogger> _loggers = new();
    private readonly ConcurrentQueue<LogMessageEventArgs> _queue = new();
    private readonly ManualResetEventSlim _signal = new(false);
    private readonly Thread _drainThread;
    private volatile bool _disposed;

    public event EventHandler<LogMessageEventArgs> MessageLogged;

    public GameLoggerProvider()
    {
        _drainThread = new Thread(DrainLoop)
        {
            Name = "GameLogger-Drain",
            IsBackground = true
        };
        _drainThread.Start();
    }

    public ILogger CreateLogger(string categoryName)
    {
        // GetOrAdd keeps a single logger for each category, even when two threads ask for a new
        // one at the same time.
        return _loggers.GetOrAdd(categoryName, name => new GameLogger(name, this));
    }

    internal void RaiseMessageLogged(string category, LogLevel level, string message,
        string memberName = "", int lineNumber = 0)
    {
        _queue.Enqueue(new LogMessageEventArgs(category, level, message, memberName, lineNumber));
        _signal.Set();
    }

    private void DrainLoop()
    {
        while (!_disposed)
        {
            _signal.Wait();
            // The signal is reset before the queue is drained, so a message added during the drain
            // sets it again and is picked up on the next pass.
            _signal.Reset();

            while (_queue.TryDequeue(out var args))
            {
                // A throwing handler is ignored, so the drain thread keeps running; the handlers
                // after it in that invocation are skipped for that message.
                try { MessageLogged?.Invoke(this, args); } catch { }
            }
        }

        // Final drain on shutdown
        while (_queue.TryDequeue(out var args))
        {
            try { MessageLogged?.Invoke(this, args); } catch { }
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Setting the signal wakes the thread so that it sees _disposed, leaves the loop and runs
        // the final drain.
        _signal.Set();
        // Dispose waits at most 2 seconds for the thread, then disposes the signal either way.
        _drainThread.Join(2000);
        _signal.Dispose();
    }
}

internal partial class GameLogger : ILogger
{
    private readonly string _category;
    private readonly GameLoggerProvider _provider;

    public GameLogger(string category, GameLoggerProvider provider)
    {
        _category = category;
        _provider = provider;
    }

    public IDisposable BeginScope<TState>(TState state) => null;

    /// <summary>
    /// Every level except None counts as enabled.
    /// </summary>
    public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;
}
