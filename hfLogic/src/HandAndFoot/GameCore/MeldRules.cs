using System;
using System.Collections.Generic;

namespace HandAndFoot.GameCore;

/// <summary>
/// When a card may be laid on a meld pile, whether a meld is complete, and what a meld is
/// worth for going out.
/// </summary>
public static class MeldRules
{
    /// <summary>The fewest cards a meld may hold before it counts as complete.</summary>
    public const int MeldSizeLowest = 3;

    /// <summary>The number of cards a meld needs to count as a book.</summary>
    public const int BookSize = 7;

    /// <summary>The clean books one team must show, beside the same number of dirty ones, before it may go out.</summary>
    public const int BooksToGoOut = 2;


    /// <summary>Whether a card is wild on its own account — a two or the joker.</summary>
    public static bool CardIsWild(Card card) => card.Rank == CardRank.Two || card.Rank == CardRank.Joker;

    /// <summary>Whether a meld already holds a wild card, which makes it a dirty book once complete.</summary>
    public static bool MeldContainsWild(IReadOnlyList<Card> meld)
    {
        ListValidate(meld);
        for (int i = 0; i < meld.Count; i++)
            if (CardIsWild(meld[i])) return true;
        return false;
    }

    /// <summary>
    /// Whether a card may join a meld as far as wild cards go — any card that is not wild may;
    /// a wild card only while the meld's wild cards, this one included, stay fewer than its
    /// natural cards.
    /// </summary>
    public static bool WildAllowedIn(IReadOnlyList<Card> meld, Card card)
    {
        ListValidate(meld);
        if (!CardIsWild(card)) return true;

        int wilds = 0;
        int naturals = 0;
        for (int i = 0; i < meld.Count; i++)
        {
            if (CardIsWild(meld[i])) wilds++;
            else naturals++;
        }
        // Adding this wild must leave wilds strictly fewer than naturals. Example: 2 naturals and
        // 0 wilds allows one wild, since 1 < 2; 2 naturals and 1 wild refuses a second. An empty
        // meld refuses any wild.
        return wilds + 1 < naturals;
    }

    /// <summary>
    /// Whether a card may be laid on one pile — <see cref="MeldSlots"/>'s red-threes pile at
    /// <c>0</c>, or one of the eleven for a rank.
    ///
    /// <para>
    /// The red threes' pile takes red threes and nothing else. A rank pile takes its own
    /// rank or a wild card, as far as <see cref="WildAllowedIn"/> allows, and never a three.
    /// </para>
    /// </summary>
    public static bool CardPlaceable(IReadOnlyList<Card> meld, int slotIndex, Card card, out string reason)
    {
        ListValidate(meld);
        if (slotIndex < 0 || slotIndex >= MeldSlots.Count)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));

        if (slotIndex == MeldSlots.RedThrees)
        {
            // Any suit other than hearts or diamonds fails here, including a joker's None.
            if (card.Rank != CardRank.Three || (card.Suit != CardSuit.Hearts && card.Suit != CardSuit.Diamonds))
            {
                reason = "Only red threes belong there.";
                return false;
            }
            reason = string.Empty;
            return true;
        }

        // Checked before the rank match so a three gets this message; three is also the rank no
        // meldable slot takes, since slot 1 is the four.
        if (card.Rank == CardRank.Three)
        {
            reason = "Threes cannot be melded.";
            return false;
        }

        // A wild card is exempt from the rank check but still has to pass the wild-card limit
        // below.
        if (!CardIsWild(card) && card.Rank != MeldSlots.RankForSlot(slotIndex))
        {
            reason = $"That pile takes {MeldSlots.RankForSlot(slotIndex)}s.";
            return false;
        }

        if (!WildAllowedIn(meld, card))
        {
            // An empty meld can only reach this branch with a wild card, because non-wild cards
            // always pass WildAllowedIn.
            reason = meld.Count == 0
                ? "A meld cannot be started with a wild card."
                : "That meld already has as many wild cards as it can hold.";
            return false;
        }

        reason = string.Empty;
        return true;
    }

    /// <summary>Whether a meld holds enough cards — three — to be complete.</summary>
    public static bool MeldComplete(IReadOnlyList<Card> meld)
    {
        ListValidate(meld);
        return meld.Count >= MeldSizeLowest;
    }

    /// <summary>
    /// What a meld is worth for going out: a book of at least seven cards, clean without a
    /// wild card and dirty with one — <see cref="BookKind.None"/> until then.
    /// </summary>
    public static BookKind BookKindFor(IReadOnlyList<Card> meld)
    {
        ListValidate(meld);
        // Checks size before wildness, so a meld under seven cards is never a book whatever it
        // holds.
        if (meld.Count < BookSize)        return BookKind.None;
        return MeldContainsWild(meld) ? BookKind.Dirty : BookKind.Clean;
    }

    /// <summary>
    /// How many points a team's opening meld must total in a round.
    ///
    /// <para>
    /// 50 plus 50 for every round already played; 30 plus 30 per round with the
    /// alternate thresholds.
    /// </para>
    /// </summary>
    public static int MinimumMeldPointsFor(int roundNumber, bool alternateThresholds)
    {
        // Round 0 is the first round. Example: round 2 needs 50 + 2 * 50 = 150, or 30 + 2 * 30 =
        // 90 with the alternate thresholds.
        if (roundNumber < 0) throw new ArgumentOutOfRangeException(nameof(roundNumber));

        return alternateThresholds
            ? 30 + roundNumber * 30
            : 50 + roundNumber * 50;
    }

    /// <summary>Whether a team has the clean and the dirty books it needs to go out.</summary>
    public static bool GoOutAllowed(int cleanBooks, int dirtyBooks) =>
        cleanBooks >= BooksToGoOut && dirtyBooks >= BooksToGoOut;

    private static void ListValidate(IReadOnlyList<Card> meld)
    {
        if (meld == null) throw new ArgumentNullException(nameof(meld));
    }
}
