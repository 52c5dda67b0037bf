/*
 * Immutable reply carrying a message and a server timestamp.
 */
namespace Models.DTO
{
    public record PingResult(string message, DateTime serverUtc);
}
