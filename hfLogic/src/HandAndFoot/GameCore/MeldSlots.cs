using System;

namespace HandAndFoot.GameCore;

/// <summary>
/// The slots a team's melds are laid out in.
/// </summary>
public static class MeldSlots
{
    /// <summary>Slots per team's melds.</summary>
    public const int Count = 12;

    /// <summary>Slot of the red threes' own pile.</summary>
    public const int RedThrees = 0;

    /// <summary>The first slot a rank's meld may be laid on.</summary>
    public const int FirstMeldable = 1;

    /// <summary>Added to a slot index to give the rank its pile takes.</summary>
    private const int LowestSlotRank = 3;

    /// <summary>The rank a slot's pile takes.</summary>
    /// <remarks>
    /// Slot 1 is the four, and every slot above it takes the next rank up.
    /// </remarks>
    public static CardRank RankForSlot(int slotIndex)
    {
        SlotValidate(slotIndex);
        // Example: slot 1 maps to rank 4 (Four) and slot 11 to rank 14; this relies on CardRank
        // numbering each rank by its face value.
        return (CardRank)(slotIndex + LowestSlotRank);
    }

    /// <summary>The slot a rank's pile occupies — the inverse of <see cref="RankForSlot"/>.</summary>
    public static int SlotForRank(CardRank rank)
    {
        // Only jokers and twos are refused; a three maps to slot 0 and an ace to its own number
        // minus 3, and neither is range-checked.
        if (rank == CardRank.Joker || rank == CardRank.Two)
            throw new ArgumentException("A wild card has no slot of its own; it joins an existing meld.", nameof(rank));
        return (int)rank - LowestSlotRank;
    }

    /// <summary>Whether a slot is one a rank's meld may be laid on: every slot but the red threes'.</summary>
    public static bool SlotMeldable(int slotIndex) => slotIndex >= FirstMeldable && slotIndex < Count;


    private static void SlotValidate(int slotIndex)
    {
        // Slot 0 passes here, so RankForSlot(0) returns rank 3, the three.
        if (slotIndex < 0 || slotIndex >= Count)
            throw new ArgumentOutOfRangeException(nameof(slotIndex), slotIndex, $"A team has {Count} meld slots.");
    }
}
