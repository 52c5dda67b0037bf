/*
 * Log entries sent from a client in batches, where member and line are optional.
 */
namespace Models.DTO;

public record ClientLogEntry(DateTimeOffset Timestamp, string Level, string Category, string Message, string? Member = null, int Line = 0);
public record ClientLogBatch(ClientLogEntry[] Entries);
