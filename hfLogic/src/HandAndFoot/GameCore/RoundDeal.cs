using System;
using System.Collections.Generic;

namespace HandAndFoot.GameCore;

/// <summary>The two opening piles dealt to one player.</summary>
public sealed class RoundDeal
{
    private RoundDeal(IReadOnlyList<Card> footCards, IReadOnlyList<Card> handCards)
    {
        FootCards = footCards;
        HandCards = handCards;
    }

    /// <summary>Up to thirteen cards in dealt order.</summary>
    public IReadOnlyList<Card> FootCards { get; }

    /// <summary>Up to thirteen cards ordered by wire value.</summary>
    public IReadOnlyList<Card> HandCards { get; }

    /// <summary>
    /// Whether both piles are a full thirteen cards.
    /// </summary>
    public bool IsComplete => FootCards.Count == GameRules.FootSize && HandCards.Count == GameRules.HandSize;

    /// <summary>
    /// Splits the wire values dealt to a player into the two piles.
    ///
    /// <para>
    /// The first thirteen, in dealt order, are the foot pile. The rest are sorted by wire
    /// value and the first thirteen of them are the hand. Fewer cards give shorter piles.
    /// </para>
    /// </summary>
    public static RoundDeal DealFor(IReadOnlyList<int> dealtWireValues)
    {
        if (dealtWireValues == null) throw new ArgumentNullException(nameof(dealtWireValues));

        // With fewer than 13 values the foot takes them all and the hand is empty.
        int footCount = Math.Min(GameRules.FootSize, dealtWireValues.Count);
        var footCards = new List<Card>(footCount);
        for (int i = 0; i < footCount; i++)
            footCards.Add(Card.CardForWireValue(dealtWireValues[i]));

        // Math.Max keeps the capacity at zero when no values remain.
        var remaining = new List<int>(Math.Max(0, dealtWireValues.Count - footCount));
        for (int i = footCount; i < dealtWireValues.Count; i++) remaining.Add(dealtWireValues[i]);
        // Sorted as raw wire values, so the hand is grouped by rank and then by suit; the jokers'
        // wire value 1 sorts them first.
        remaining.Sort();

        // Values after the twenty-sixth are sorted but never used.
        int handCount = Math.Min(GameRules.HandSize, remaining.Count);
        var handCards = new List<Card>(handCount);
        // An invalid wire value throws here or in the foot loop, so no partial deal is returned.
        for (int i = 0; i < handCount; i++) handCards.Add(Card.CardForWireValue(remaining[i]));

        return new RoundDeal(footCards, handCards);
    }
}
