/*
 * One chat entry: sender, text, and a UTC timestamp set when the object is created.
 */
using Core;


namespace Models;



public class ChatMessage : IChatMessage
{
    public string User { get; set; } = "";
    public string Message { get; set; } = "";
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
}
