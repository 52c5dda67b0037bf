using System;
using System.Collections.Generic;

namespace HandAndFoot.GameCore;

/// <summary>
/// The cards a team has laid this turn and not yet sent, held apart from the team's melds
/// as the server has them.
///
/// <para>
/// Slot <c>0</c> is the red threes' pile and slots <c>1</c>–<c>11</c> are the rank piles.
/// The server's melds are passed in wherever they are needed and are never changed here;
/// <see cref="SubmissionBuild"/> joins them with the pending cards when the cards are sent.
/// </para>
/// </summary>
public sealed class MeldPlan
{
    /// <summary>
    /// One list per slot, created once and cleared in place, so CardsFor can hand back the live
    /// list without it ever being replaced.
    /// </summary>
    private readonly List<Card>[] pendingCards = SlotsCreate();
    /// <summary>
    /// Undo history in placement order; the last entry is taken back first. Red threes are never
    /// recorded here.
    /// </summary>
    private readonly List<Placement> undoable = new();

    /// <summary>The cards laid this turn and not yet sent, across every pile.</summary>
    public int CardCount
    {
        get
        {
            int n = 0;
            for (int i = 0; i < MeldSlots.Count; i++) n += pendingCards[i].Count;
            return n;
        }
    }

    /// <summary>Whether nothing has been laid this turn, so there is nothing to send and nothing to take back.</summary>
    public bool Empty => CardCount == 0;

    /// <summary>
    /// Whether the last card placed may be taken back.
    /// </summary>
    public bool UndoAvailable => undoable.Count > 0;


    /// <summary>The cards laid on one pile this turn, in the order they were laid; <c>0</c> is the team's red-threes pile.</summary>
    public IReadOnlyList<Card> CardsFor(int slotIndex)
    {
        // Throws for an index outside 0 to MeldSlots.Count - 1 instead of letting the array index
        // fail.
        SlotValidate(slotIndex);
        return pendingCards[slotIndex];
    }


    /// <summary>
    /// Whether laying a card would be legal, given the team's melds as the server has them.
    /// Answers the same question as <see cref="MeldRules.CardPlaceable"/> but against every
    /// card the team holds toward the meld — its server cards and the cards staged beside
    /// it — so the player is stopped in the client rather than by a refusal from the server.
    /// </summary>
    public bool CardPlaceable(IReadOnlyList<int>[] teamMelds, int slotIndex, Card card, out string reason)
    {
        SlotValidate(slotIndex);
        // The rules see the server's cards and the staged ones together, so wild-card limits count
        // cards staged earlier this turn.
        return MeldRules.CardPlaceable(SlotCardsCombine(teamMelds, slotIndex), slotIndex, card, out reason);
    }

    /// <summary>
    /// Lays a card on a pile, provided <see cref="CardPlaceable"/> allows it.
    ///
    /// <para>
    /// Returns <see langword="false"/> and changes nothing when the placement is not
    /// legal — a rank the pile does not take, or a wild card too many — so a refused
    /// placement leaves the picture exactly as it was and the reason is still available
    /// to show. A red three laid on its own pile cannot be undone.
    /// </para>
    /// </summary>
    public bool CardPlace(IReadOnlyList<int>[] teamMelds, int slotIndex, Card card, out string reason)
    {
        if (!CardPlaceable(teamMelds, slotIndex, card, out reason)) return false;

        // Reached only after the legality check, so a refused placement leaves both the piles and
        // the undo history untouched.
        pendingCards[slotIndex].Add(card);
        // Red threes are left out of the undo history, so once laid they stay until a take-back
        // sweep or Clear removes them.
        if (slotIndex != MeldSlots.RedThrees)
            undoable.Add(new Placement(slotIndex, card));
        return true;
    }

    /// <summary>
    /// Takes back the last card placed, if any.
    /// </summary>
    public bool CardTakeBack(out Card card)
    {
        card = default;
        if (undoable.Count == 0) return false;

        // The record is removed before the card is searched for, so a record whose card is no
        // longer on its pile is dropped and the call returns false.
        Placement placement = undoable[undoable.Count - 1];
        undoable.RemoveAt(undoable.Count - 1);

        List<Card> cards = pendingCards[placement.SlotIndex];
        // Searches from the end so the most recently laid copy of a duplicated card is the one
        // removed.
        for (int i = cards.Count - 1; i >= 0; i--)
        {
            if (cards[i].WireValue == placement.Card.WireValue)
            {
                card = cards[i];
                cards.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Takes back the pending cards on every rank pile that, together with the server's
    /// cards for it, would still hold fewer cards than a complete meld.
    /// </summary>
    /// <param name="teamMelds">The server's meld for every slot of the team the piles belong to.</param>
    /// <returns>The cards taken back, for the player's hand.</returns>
    public List<Card> IncompleteCardsTakeBack(IReadOnlyList<int>[] teamMelds)
    {
        TeamMeldsValidate(teamMelds);

        var back = new List<Card>();
        for (int index = MeldSlots.FirstMeldable; index < MeldSlots.Count; index++)
        {
            if (pendingCards[index].Count == 0) continue;
            // Example: with 1 server card and 1 pending card, 2 is below the minimum of 3, so both
            // pending cards go back; a pile the server already holds 3 of keeps even a single
            // pending card.
            if (ServerSlotCount(teamMelds, index) + pendingCards[index].Count >= MeldRules.MeldSizeLowest) continue;

            // Sweeps the whole pile, and its undo records with it, so no undo entry is left
            // pointing at a card no longer staged.
            SlotTakeBack(index, back);
        }
        return back;
    }

    /// <summary>Takes back every pending card on the rank piles and returns them, for the player's hand.</summary>
    public List<Card> MeldableCardsTakeBack()
    {
        var back = new List<Card>();
        // Starts at FirstMeldable, so red threes stay staged.
        for (int index = MeldSlots.FirstMeldable; index < MeldSlots.Count; index++) SlotTakeBack(index, back);
        return back;
    }

    /// <summary>Takes back every pending card on every pile, the red threes' pile included.</summary>
    public List<Card> EveryCardTakeBack()
    {
        var back = new List<Card>();
        for (int index = 0; index < MeldSlots.Count; index++) SlotTakeBack(index, back);
        return back;
    }

    /// <summary>
    /// Forgets which pending cards were laid most recently, without taking anything back.
    /// From then on <see cref="UndoAvailable"/> is false.
    /// </summary>
    public void UndoForget() => undoable.Clear();

    /// <summary>
    /// Forgets everything laid this turn.
    /// </summary>
    public void Clear()
    {
        // Drops the cards without handing them back; callers wanting them in the hand use a
        // take-back method instead.
        for (int i = 0; i < MeldSlots.Count; i++) pendingCards[i].Clear();
        undoable.Clear();
    }

    /// <summary>
    /// The points a team's rank piles are worth with the pending cards included.
    ///
    /// <para>
    /// With <paramref name="sevenRedThreesBonus"/>, a red threes' pile worth more than 600
    /// adds the all-red-threes jackpot less the pile's own points.
    /// </para>
    /// </summary>
    public int TeamCountFor(IReadOnlyList<int>[] teamMelds, bool sevenRedThreesBonus)
    {
        TeamMeldsValidate(teamMelds);

        // Every card in every rank pile; the red threes' pile counts only through the bonus below.
        int total = 0;
        for (int index = MeldSlots.FirstMeldable; index < MeldSlots.Count; index++)
        {
            // Server wire values that name no card are skipped by SlotCardsCombine rather than
            // thrown on.
            var cards = SlotCardsCombine(teamMelds, index);
            // Scores with black threes at their default 100; rank piles never hold threes, so the
            // flag would change nothing here.
            total += CardScoring.PointsFor(cards);
        }

        if (sevenRedThreesBonus)
        {
            int redThreeCount = SlotCardsCombine(teamMelds, MeldSlots.RedThrees).Count;
            // Only the count is used, so each card in the pile is priced at RedThreePoints
            // whatever it is.
            int red = redThreeCount * CardScoring.RedThreePoints;
            // Example: 7 red threes are 700, over 600, so the total gains 5000 - 700 = 4300; 6 red
            // threes are 600 and add nothing.
            if (red > 600) total += CardScoring.AllRedThreesJackpot - red;
        }

        return total;
    }

    /// <summary>
    /// The team's melds as they will be sent: for each slot, the server's cards followed
    /// by the pending ones, as wire values.
    /// </summary>
    public List<int>[] SubmissionBuild(IReadOnlyList<int>[] teamMelds)
    {
        TeamMeldsValidate(teamMelds);

        // Server's cards first, then the pending cards.
        var submission = new List<int>[MeldSlots.Count];
        for (int index = 0; index < MeldSlots.Count; index++)
        {
            var cards = new List<int>();
            // A null server slot is treated as an empty meld, both here and when combining or
            // counting.
            IReadOnlyList<int>? serverMeld = teamMelds[index];
            if (serverMeld != null)
            {
                // Server wire values are copied as they stand, invalid ones included, unlike
                // SlotCardsCombine, which skips them.
                for (int i = 0; i < serverMeld.Count; i++) cards.Add(serverMeld[i]);
            }

            List<Card> staged = pendingCards[index];
            for (int i = 0; i < staged.Count; i++) cards.Add(staged[i].WireValue);

            submission[index] = cards;
        }
        return submission;
    }


    private void SlotTakeBack(int slotIndex, List<Card> into)
    {
        List<Card> cards = pendingCards[slotIndex];
        // An empty pile returns before the undo sweep, so its records, if any, are left in place.
        if (cards.Count == 0) return;

        into.AddRange(cards);
        cards.Clear();

        // No undo record is ever kept for the red threes' slot, so there the sweep finds nothing.
        for (int i = undoable.Count - 1; i >= 0; i--)
            if (undoable[i].SlotIndex == slotIndex) undoable.RemoveAt(i);
    }

    /// <summary>
    /// The cards a team's one pile would hold once its pending cards are sent — the server's
    /// cards for the pile, skipping any that name no card, followed by the ones not yet sent.
    /// </summary>
    private List<Card> SlotCardsCombine(IReadOnlyList<int>[] teamMelds, int slotIndex)
    {
        // Repeated here because this is also reached from TeamCountFor's loop and from
        // CardPlaceable, whose callers pass the array straight in.
        TeamMeldsValidate(teamMelds);

        var cards = new List<Card>();
        IReadOnlyList<int>? serverMeld = teamMelds[slotIndex];
        if (serverMeld != null)
        {
            for (int i = 0; i < serverMeld.Count; i++)
            {
                if (Card.WireValueValid(serverMeld[i]))
                    cards.Add(Card.CardForWireValue(serverMeld[i]));
            }
        }
        cards.AddRange(pendingCards[slotIndex]);
        return cards;
    }

    private static int ServerSlotCount(IReadOnlyList<int>[] teamMelds, int slotIndex)
    {
        IReadOnlyList<int>? serverMeld = teamMelds[slotIndex];
        // Counts every server value, including ones SlotCardsCombine would skip as naming no card.
        return serverMeld == null ? 0 : serverMeld.Count;
    }

    private static List<Card>[] SlotsCreate()
    {
        var slots = new List<Card>[MeldSlots.Count];
        for (int i = 0; i < MeldSlots.Count; i++) slots[i] = new List<Card>();
        return slots;
    }

    private static void SlotValidate(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= MeldSlots.Count)
            throw new ArgumentOutOfRangeException(nameof(slotIndex));
    }

    private static void TeamMeldsValidate(IReadOnlyList<int>[] teamMelds)
    {
        if (teamMelds == null) throw new ArgumentNullException(nameof(teamMelds));
        // Each slot index is used directly on this array, so it must hold exactly one entry per
        // slot.
        if (teamMelds.Length != MeldSlots.Count)
            throw new ArgumentException($"A team has {MeldSlots.Count} meld slots.", nameof(teamMelds));
    }

    private readonly struct Placement
    {
        public Placement(int slotIndex, Card card)
        {
            SlotIndex = slotIndex;
            Card = card;
        }

        public int SlotIndex { get; }
        public Card Card { get; }
    }
}
