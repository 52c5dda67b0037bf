/*
 * Wraps ILogger.Log in one-word calls per level. The compiler fills member and line at each call
 * site, and Write packs them with the text into a CallerLogState, which GameLogger unpacks to
 * report where the message was written.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;

namespace Core.Extensions;

/// <summary>
/// Short log calls that hand the caller's member name and line to the logger with the text.
/// </summary>
public static class LoggerExtension
{
    public static void Debug(this ILogger logger, string message,
        [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        => Write(logger, LogLevel.Debug, null, message, member, line);

    public static void Info(this ILogger logger, string message,
        [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        => Write(logger, LogLevel.Information, null, message, member, line);

    public static void Warn(this ILogger logger, string message,
        [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        => Write(logger, LogLevel.Warning, null, message, member, line);

    public static void Error(this ILogger logger, string message,
        [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        => Write(logger, LogLevel.Error, null, message, member, line);

    public static void Error(this ILogger logger, Exception exception, string message,
        [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        => Write(logger, LogLevel.Error, exception, message, member, line);

    /// <summary>
    /// A null logger makes the call do nothing. The formatter returns only the text, so a logger
    /// that ignores CallerLogState still prints the plain message, and the exception is passed on
    /// its own for the logger to append.
    /// </summary>
    private static void Write(ILogger logger, LogLevel level, Exception? exception, string message, string member, int line)
        => logger?.Log(level, default, new CallerLogState(message, member, line), exception, (state, _) => state.Message);
}
