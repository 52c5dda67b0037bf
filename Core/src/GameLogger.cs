using Core.Extensions;
using Microsoft.Extensions.Logging;

namespace Core;

internal partial class GameLogger
{
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
        Func<TState, Exception?, string> formatter)
    {
        if (!IsEnabled(logLevel))
            return;

        string message = formatter(state, exception);
        if (exception != null)
            message += Environment.NewLine + exception.ToStringFull();

        // The logger extensions hand the caller's member name and line along in the state.
        if (state is CallerLogState caller)
            _provider.RaiseMessageLogged(_category, logLevel, message, caller.MemberName, caller.LineNumber);
        else
            _provider.RaiseMessageLogged(_category, logLevel, message);
    }
}

/// <summary>
/// The state of a log call made through the logger extensions: the text and where it was written.
/// </summary>
public sealed class CallerLogState
{
    public CallerLogState(string message, string memberName, int lineNumber)
    {
        Message = message;
        MemberName = memberName;
        LineNumber = lineNumber;
    }

    public string Message { get; }
    public string MemberName { get; }
    public int LineNumber { get; }

    public override string ToString() => Message;
}
