/*
 * Per-user stats update where omitted counters are zero and UpdateLastPlayed defaults to true.
 */
namespace Models.DTO;

public record StatsUpdateRequest(Guid UserId, int Wins = 0, int Losses = 0, int RoundsPlayed = 0, int RoundsWon = 0, int FootViewed = 0, int TotalGameScore = 0, int GamesStarted = 0, bool UpdateLastPlayed = true);
