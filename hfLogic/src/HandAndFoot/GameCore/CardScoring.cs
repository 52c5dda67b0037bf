using System.Collections.Generic;

namespace HandAndFoot.GameCore;

/// <summary>
/// The points each card is worth.
///
/// <para>
/// A black three scores 100, or 500 when the caller says black threes are worth 500.
/// </para>
/// </summary>
public static class CardScoring
{
    public const int JokerPoints = 50;

    public const int AcePoints   = 20;
    public const int TwoPoints   = 20;

    public const int RedThreePoints   = 100;
    public const int BlackThreePoints = 100;
    public const int BlackThreePoints500 = 500;

    public const int LowRankPoints  = 5;
    public const int HighRankPoints = 10;

    public const int CleanBookBonus = 500;
    public const int DirtyBookBonus = 300;
    public const int AllRedThreesJackpot = 5000;


    /// <summary>
    /// The points one card is worth.
    /// </summary>
    public static int PointsFor(Card card, bool blackThreesWorth500 = false)
    {
        // Ranks not listed, such as any value outside the enum, score 0 rather than throwing.
        return card.Rank switch
        {
            CardRank.Joker => JokerPoints,

            CardRank.Ace     => AcePoints,
            CardRank.Two     => TwoPoints,

            CardRank.Three   => card.Suit is CardSuit.Hearts or CardSuit.Diamonds
                                    ? RedThreePoints
                                    : blackThreesWorth500 ? BlackThreePoints500 : BlackThreePoints,

            CardRank.Four
            or CardRank.Five
            or CardRank.Six
            or CardRank.Seven => LowRankPoints,

            CardRank.Eight
            or CardRank.Nine
            or CardRank.Ten
            or CardRank.Jack
            or CardRank.Queen
            or CardRank.King  => HighRankPoints,

            _ => 0
        };
    }

    /// <summary>
    /// The points a run of cards is worth, card by card.
    /// </summary>
    public static int PointsFor(IReadOnlyList<Card> cards, bool blackThreesWorth500 = false)
    {
        // An empty list totals 0; a null one is refused rather than treated as empty.
        if (cards == null) throw new System.ArgumentNullException(nameof(cards));

        int total = 0;
        for (int i = 0; i < cards.Count; i++)
            total += PointsFor(cards[i], blackThreesWorth500);
        return total;
    }
}
