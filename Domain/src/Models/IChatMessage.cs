/*
 * Shape of a chat message: text, timestamp and user, all settable.
 */
namespace Models;

public interface IChatMessage
{
    string Message { get; set; }

    DateTime Timestamp { get; set; }

    string User { get; set; }
}
