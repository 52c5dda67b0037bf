namespace HandAndFoot.GameCore;

/// <summary>
/// Core math/structure constants. Single source of truth for cards-per-kind counts,
/// hand/foot layout arrays, and deal-state arithmetic.
/// </summary>
public static class GameRules
{
    // Card counts
    public const int CardsPerDeal = 26;
    public const int HandSize = 13;
    /// <summary>
    /// HandSize plus FootSize equals CardsPerDeal: 13+13=26.
    /// </summary>
    public const int FootSize = 13;
    public const int DeckLeftAfterDeal = 166;  // math.deck guard during hand 1

    // Layout
    public const int SeatCount = 4;
    public const int RoundsPerGame = 4;

    // Deal-state deck-count thresholds (used as ranges, not seat counts)
    public const int DeckCountLowestBeforeDeal = 192;
    /// <summary>
    /// 270 equals Rules.DeckCount × (CardsPerDeck + JokersPerDeck) = 5 × (52+2).
    /// </summary>
    public const int DeckCountFull = 270;

}
