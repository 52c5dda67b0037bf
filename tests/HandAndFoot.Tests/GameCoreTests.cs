/*
 * Tests for the GameCore rules: card wire values, point scoring, meld slot placement and wild
 * limits, book kinds and minimum meld points, splitting a deal into foot and hand, turn rules, and
 * MeldPlan staging against a team's existing melds. The C and Joker helpers build every card
 * through its wire value, so all tests also depend on WireValueFor and CardForWireValue agreeing.
 */
using HandAndFoot.GameCore;
using Xunit;
using GcCard = HandAndFoot.GameCore.Card;

namespace HandAndFoot.Tests;

public class GameCoreTests
{
    private static GcCard C(CardRank rank, CardSuit suit = CardSuit.Spades) => GcCard.CardForWireValue(GcCard.WireValueFor(suit, rank));
    private static GcCard Joker => GcCard.CardForWireValue(GcCard.JokerWireValue);

    [Fact]
    public void WireValues_RoundTrip_AndAgreeWithTheClientCard()
    {
        Assert.Equal(13, GcCard.WireValueFor(CardSuit.Diamonds, CardRank.Three));
        Assert.Equal("Three of Diamonds", GcCard.CardForWireValue(13).ToString());
        // 60 is outside the wire range. A suit of None is refused for any suited rank such as Ace.
        Assert.Throws<ArgumentOutOfRangeException>(() => GcCard.CardForWireValue(60));
        Assert.Throws<ArgumentException>(() => GcCard.WireValueFor(CardSuit.None, CardRank.Ace));
        // The client's hfLogic.Card reads the same wire values the same way.
        for (int w = GcCard.SuitedWireValueLowest; w <= GcCard.SuitedWireValueHighest; w++)
        {
            var core = GcCard.CardForWireValue(w);
            // The client card is built from the same wire value. Its numeric rank and suit must
            // equal the core card's, so both enums must keep the same order.
            var client = hfLogic.Card.From(w);
            Assert.Equal(((int)core.Rank, (int)core.Suit), ((int)client.Rank, (int)client.Suit));
        }
        Assert.Equal(hfLogic.Rank.Joker, hfLogic.Card.From(1).Rank);
    }

    [Fact]
    public void CardScoring_PointsByRankAndOption()
    {
        var cards = new[] { Joker, C(CardRank.Ace), C(CardRank.Two), C(CardRank.Three, CardSuit.Hearts), C(CardRank.Four), C(CardRank.King) };
        // Joker 50, ace 20, two 20, red three 100, four 5 and king 10 give 205.
        Assert.Equal(50 + 20 + 20 + 100 + 5 + 10, CardScoring.PointsFor(cards));
        // The black-threes option raises only black threes to 500. A red three such as the diamond
        // stays at 100.
        Assert.Equal(500, CardScoring.PointsFor(C(CardRank.Three, CardSuit.Clubs), blackThreesWorth500: true));
        Assert.Equal(100, CardScoring.PointsFor(C(CardRank.Three, CardSuit.Diamonds), blackThreesWorth500: true));
    }

    [Fact]
    public void MeldRules_SlotsThreesAndWilds()
    {
        var empty = new List<GcCard>();
        // The red-threes slot takes a red three but not a black one.
        Assert.True(MeldRules.CardPlaceable(empty, MeldSlots.RedThrees, C(CardRank.Three, CardSuit.Hearts), out _));
        Assert.False(MeldRules.CardPlaceable(empty, MeldSlots.RedThrees, C(CardRank.Three, CardSuit.Clubs), out _));
        // A three placed in a rank slot is refused with its own message, separate from the
        // wrong-rank case of a six in the fives slot.
        Assert.False(MeldRules.CardPlaceable(empty, MeldSlots.SlotForRank(CardRank.Five), C(CardRank.Three, CardSuit.Hearts), out var why));
        Assert.Equal("Threes cannot be melded.", why);
        Assert.False(MeldRules.CardPlaceable(empty, MeldSlots.SlotForRank(CardRank.Five), C(CardRank.Six), out _));
        Assert.False(MeldRules.CardPlaceable(empty, MeldSlots.SlotForRank(CardRank.Five), Joker, out why));
        Assert.Equal("A meld cannot be started with a wild card.", why);

        // Wild cards stay fewer than naturals: two naturals take one, then no more.
        var fives = new List<GcCard> { C(CardRank.Five), C(CardRank.Five, CardSuit.Hearts) };
        Assert.True(MeldRules.WildAllowedIn(fives, Joker));
        fives.Add(Joker);
        // Two naturals and one joker already make wilds equal to half the naturals, so a second
        // wild would tie them and is refused.
        Assert.False(MeldRules.WildAllowedIn(fives, C(CardRank.Two)));
        // Slot 12 is out of range, so the valid slots run 0 to 11, and slot 11 holds aces. Twos
        // have no slot because they are wild.
        Assert.Throws<ArgumentOutOfRangeException>(() => MeldRules.CardPlaceable(empty, 12, Joker, out _));
        Assert.Equal(CardRank.Ace, MeldSlots.RankForSlot(11));
        Assert.Throws<ArgumentException>(() => MeldSlots.SlotForRank(CardRank.Two));
    }

    [Fact]
    public void MeldRules_BooksMinimumsAndGoingOut()
    {
        var clean = Enumerable.Repeat(C(CardRank.Nine), 7).ToList();
        var dirty = Enumerable.Repeat(C(CardRank.Nine), 6).Append(Joker).ToList();
        // Seven naturals make a clean book and six naturals plus a joker a dirty one. Six cards
        // make no book at all.
        Assert.Equal((BookKind.Clean, BookKind.Dirty, BookKind.None), (MeldRules.BookKindFor(clean), MeldRules.BookKindFor(dirty), MeldRules.BookKindFor(clean.Take(6).ToList())));
        // Round index 0 needs 50 and index 3 needs 200. With the alternate option, the same rounds
        // need 30 and 120.
        Assert.Equal((50, 200, 30, 120), (MeldRules.MinimumMeldPointsFor(0, false), MeldRules.MinimumMeldPointsFor(3, false), MeldRules.MinimumMeldPointsFor(0, true), MeldRules.MinimumMeldPointsFor(3, true)));
        Assert.False(MeldRules.GoOutAllowed(2, 1));
        Assert.True(MeldRules.GoOutAllowed(2, 2));
    }

    [Fact]
    public void RoundDeal_FirstThirteenAreTheFoot_RestIsTheSortedHand()
    {
        // The deal is wire values 33 down to 8. The first 13 (33..21) stay in dealt order as the
        // foot, and the other 13 (20..8) come back ascending as the hand. Twenty cards are too few
        // for a complete deal.
        var dealt = Enumerable.Range(8, 26).Reverse().ToList();
        var deal = RoundDeal.DealFor(dealt);
        Assert.True(deal.IsComplete);
        Assert.Equal(dealt.Take(13), deal.FootCards.Select(c => c.WireValue));
        Assert.Equal(Enumerable.Range(8, 13), deal.HandCards.Select(c => c.WireValue));
        Assert.False(RoundDeal.DealFor(dealt.Take(20).ToList()).IsComplete);
    }

    [Fact]
    public void TurnRules_DrawDiscardAndPileTake()
    {
        Assert.Equal((2, 3), (TurnRules.DrawCountFor(13), TurnRules.DrawCountFor(0)));
        Assert.False(TurnRules.DiscardAllowed(C(CardRank.Three, CardSuit.Hearts), 5, 13, false, out _));
        // The same one-card discard is refused or allowed only by the goOutAllowed flag.
        Assert.False(TurnRules.DiscardAllowed(C(CardRank.Nine), 1, 0, goOutAllowed: false, out _));
        Assert.True(TurnRules.DiscardAllowed(C(CardRank.Nine), 1, 0, goOutAllowed: true, out _));
        Assert.True(TurnRules.FootPickUpDue(0, 13));

        var pile = new List<GcCard> { C(CardRank.Four), C(CardRank.Nine) };
        var hand = new List<GcCard> { C(CardRank.Nine, CardSuit.Hearts), C(CardRank.Nine, CardSuit.Clubs), C(CardRank.King) };
        // The top card, the last in the list, is a nine and the hand holds two nines. The take is
        // allowed once the team has opened and refused before.
        Assert.True(TurnRules.PileTakeAllowed(pile, hand, teamHasOpened: true, out _));
        Assert.False(TurnRules.PileTakeAllowed(pile, hand, teamHasOpened: false, out _));
        // Take(2).Skip(1) leaves one nine, too few to match the top card. A joker or black three
        // on top blocks the take outright.
        Assert.False(TurnRules.PileTakeAllowed(pile, hand.Take(2).Skip(1).ToList(), true, out _));
        Assert.False(TurnRules.PileTakeAllowed(new List<GcCard> { Joker }, hand, true, out _));
        Assert.False(TurnRules.PileTakeAllowed(new List<GcCard> { C(CardRank.Three, CardSuit.Clubs) }, hand, true, out _));
        // The take would use both cards in a two-card hand, leaving it empty, so it is refused
        // with that reason.
        Assert.False(TurnRules.PileTakeAllowed(new List<GcCard> { C(CardRank.Nine) }, hand.Take(2).ToList(), true, out var why));
        Assert.Equal("Taking the discard pile would leave your hand empty.", why);
    }

    [Fact]
    public void MeldPlan_StagesUndoesAndSubmits()
    {
        // Team melds are wire-value lists indexed by slot. Only the sevens slot is filled, with
        // three naturals.
        var team = new IReadOnlyList<int>[12];
        team[MeldSlots.SlotForRank(CardRank.Seven)] = new List<int> { 28, 29, 30 };
        var plan = new MeldPlan();
        int seven = MeldSlots.SlotForRank(CardRank.Seven), king = MeldSlots.SlotForRank(CardRank.King);
        // A joker joins the sevens because the team's three naturals back it. A joker on the lone
        // staged king has no such support and is refused.
        Assert.True(plan.CardPlace(team, seven, Joker, out _));
        Assert.True(plan.CardPlace(team, king, C(CardRank.King), out _));
        // Wire value 14 is placed into the red-threes slot.
        Assert.True(plan.CardPlace(team, MeldSlots.RedThrees, GcCard.CardForWireValue(14), out _));
        Assert.False(plan.CardPlace(team, king, Joker, out _));

        // The red three is not undoable; the king is taken back first.
        Assert.True(plan.CardTakeBack(out var back));
        Assert.Equal(CardRank.King, back.Rank);
        Assert.True(plan.CardPlace(team, king, C(CardRank.King), out _));
        // A lone king is an incomplete meld, so IncompleteCardsTakeBack returns just that card.
        Assert.Equal(CardRank.King, Assert.Single(plan.IncompleteCardsTakeBack(team)).Rank);
        // The staged joker is submitted as wire value 1, appended after the team's existing 28, 29
        // and 30.
        Assert.Equal(new[] { 28, 29, 30, 1 }, plan.SubmissionBuild(team)[seven]);
        // Three sevens at 5 each plus the joker's 50 give 65. The red three adds nothing to this
        // count, and the king has already been taken back.
        Assert.Equal(5 * 3 + 50, plan.TeamCountFor(team, false));
        // Only the joker and the red three remain staged, and returning them leaves the plan
        // empty.
        Assert.Equal(2, plan.EveryCardTakeBack().Count);
        Assert.True(plan.Empty);
    }
}
