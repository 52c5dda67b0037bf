/*
 * Defines the event-argument types raised across the code: a success flag, a message, an exception
 * together with its message, that same data plus an HTTP status code, and debug text with a color
 * number.
 */
namespace Core;

public class ResultEventArgs : EventArgs
{
    public bool Success { get; set; }

    public ResultEventArgs()
    {
    }

    public ResultEventArgs(bool success)
    {
        Success = success;
    }
}

public class MsgEventArgs : EventArgs
{
    public string Msg { get; set; } = string.Empty;

    public MsgEventArgs(string message)
    {
        // The constructor stores a null message as an empty string, so a new instance never starts
        // with a null Msg.
        Msg = message ?? string.Empty;
    }
}

public class ExceptionEventArgs : MsgEventArgs
{
    public Exception Ex { get; set; }

    public ExceptionEventArgs(Exception ex, string message) : base(message)
    {
        Ex = ex;
    }
}

public class HttpExceptionEventArgs : ExceptionEventArgs
{
    public int StatusCode { get; set; }

    public HttpExceptionEventArgs(Exception ex, string message, int statusCode) : base(ex, message)
    {
        StatusCode = statusCode;
    }
}

public class DebugEventArgs : EventArgs
{
    public string Text { get; }
    public int Color { get; }

    /// <summary>
    /// If no color is passed, Color is 0.
    /// </summary>
    public DebugEventArgs(string text, int color = 0)
    {
        Text = text;
        Color = color;
    }
}
