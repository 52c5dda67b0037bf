/*
 * Table creation input where gameKind defaults to HandAndFoot and seatCount to zero.
 */
namespace Models.DTO;

public record TableCreateRequest(string tableName, string playerName, HandAndFootGameOptions options, GameKind gameKind = GameKind.HandAndFoot, int seatCount = 0);
