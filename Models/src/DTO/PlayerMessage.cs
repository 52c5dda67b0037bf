
/*
 * Declares immutable positional records that carry a player's table subscription and the reply to
 * it, plus one player's end-of-round cards, scores and team totals.
 */
namespace Models.DTO;

public record PlayerSubscribedRequest(Guid TableId, int PlayerNum);
public record PlayerSubscribedResponse(bool AllSubscribed, byte SubscribedMask, bool Broadcast, bool GameStarted);
/// <summary>
/// Each request carries both teams' round-score arrays and grand totals, not only those of the
/// sending player's team.
/// </summary>
public record RoundOverRequest(Guid TableId, int PlayerNum, int NewHandNumber, List<int> HandCards, List<int> FootCards, int TeamNum, List<int>[] Melds,
    int HandValue, int FootValue, int CleanBooksValue, int DirtyBooksValue, int Red3Value, int CountValue, 
    int[] Team1RoundScores, int Team1GrandTotal, int[] Team2RoundScores, int Team2GrandTotal
    );
