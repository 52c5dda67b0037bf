using System;
using System.Collections.Generic;

namespace HandAndFoot.GameCore;

/// <summary>
/// What a player may do in a turn: how many cards a draw takes, what may be discarded,
/// when the foot pile is picked up, and when the discard pile may be taken.
/// </summary>
public static class TurnRules
{
    /// <summary>Cards a draw takes while the foot pile still holds cards.</summary>
    private const int DrawWithFootCount = 2;

    /// <summary>Cards a draw takes once the foot pile has been used up.</summary>
    private const int DrawInFootCount = 3;

    /// <summary>The most cards taken from the top of the discard pile when a player takes it.</summary>
    public const int PileTakeCount = MeldRules.BookSize;

    /// <summary>Cards needed of the top card's rank in hand to take the discard pile.</summary>
    public const int PileTakePairSize = 2;

    /// <summary>Wire value of the three of diamonds.</summary>
    public const int RedThreeDiamondsWireValue = 13;

    /// <summary>Wire value of the three of hearts.</summary>
    public const int RedThreeHeartsWireValue = 14;

    /// <summary>Whether a card is one of the two red threes.</summary>
    public static bool CardIsRedThree(Card card) =>
        card.WireValue == RedThreeDiamondsWireValue || card.WireValue == RedThreeHeartsWireValue;


    /// <summary>How many cards a draw takes — two while the foot pile holds cards, three once it is empty.</summary>
    public static int DrawCountFor(int footCardCount) => footCardCount != 0 ? DrawWithFootCount : DrawInFootCount;

    /// <summary>
    /// Whether a card may be discarded — never a red three, and not the hand's last card
    /// with the foot pile gone unless the team may go out.
    /// </summary>
    public static bool DiscardAllowed(Card card, int handCardCount, int footCardCount, bool goOutAllowed, out string reason)
    {
        // Compared by wire value, so it must match CardScoring's and MeldRules's rule that hearts
        // and diamonds are the red threes.
        if (CardIsRedThree(card))
        {
            reason = "A red three cannot be discarded.";
            return false;
        }

        // Discarding the last card with no foot pile left is going out.
        if (handCardCount <= 1 && footCardCount == 0 && !goOutAllowed)
        {
            // A hand count of 0 also counts as going out here, as well as 1.
            reason = "You need two clean and two dirty books before you can go out.";
            return false;
        }

        reason = string.Empty;
        return true;
    }

    /// <summary>
    /// Whether the foot pile is due to be picked up: the hand is empty and the foot pile is not.
    /// </summary>
    public static bool FootPickUpDue(int handCardCount, int footCardCount) =>
        handCardCount == 0 && footCardCount > 0;

    /// <summary>
    /// Whether a player may take the discard pile: the team has opened, the top card is
    /// neither wild nor a three, the hand holds two of the top card's rank, and taking the
    /// pile would not leave the hand empty.
    /// </summary>
    public static bool PileTakeAllowed(IReadOnlyList<Card> discardPile, IReadOnlyList<Card> hand, bool teamHasOpened, out string reason)
    {
        if (discardPile == null) throw new ArgumentNullException(nameof(discardPile));
        if (hand == null) throw new ArgumentNullException(nameof(hand));

        if (discardPile.Count == 0)
        {
            reason = "The discard pile is empty.";
            return false;
        }

        if (!teamHasOpened)
        {
            reason = "Your team must make its opening meld before it can take the discard pile.";
            return false;
        }

        // Only the top card decides it.
        Card topCard = discardPile[discardPile.Count - 1];
        // Wildness and threes are checked before the hand is counted, so these two reasons take
        // priority over a missing pair.
        if (MeldRules.CardIsWild(topCard))
        {
            reason = "A wild card on top of the discard pile blocks it.";
            return false;
        }

        if (topCard.Rank == CardRank.Three)
        {
            reason = "A three on top of the discard pile blocks it.";
            return false;
        }

        int countInHand = 0;
        for (int i = 0; i < hand.Count; i++)
            if (hand[i].Rank == topCard.Rank) countInHand++;

        if (countInHand < PileTakePairSize)
        {
            reason = $"You need two {topCard.Rank}s in your hand to take the discard pile.";
            return false;
        }

        // The pair from the hand is melded with the top card; the rest of the cards taken join the hand.
        int cardsAvailableToMeld = hand.Count - PileTakePairSize + (Math.Min(PileTakeCount, discardPile.Count) - 1);
        // Tests only for zero; a negative count cannot arise once the hand holds the pair.
        if (cardsAvailableToMeld == 0)
        {
            reason = "Taking the discard pile would leave your hand empty.";
            return false;
        }

        reason = string.Empty;
        return true;
    }
}
