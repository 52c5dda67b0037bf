using System;

namespace HandAndFoot.GameCore;

/// <summary>
/// One card, identified exactly as the wire protocol identifies it.
///
/// <para>
/// The wire value is what is stored; the suit and the rank are derived from it:
/// </para>
/// <list type="bullet">
///   <item><description><c>wireValue % 4</c> is the <see cref="CardSuit"/>.</description></item>
///   <item><description><c>wireValue / 4</c> is the <see cref="CardRank"/>.</description></item>
///   <item><description>The joker is wire <c>1</c>.</description></item>
/// </list>
/// </summary>
public readonly struct Card : IEquatable<Card>
{
    /// <summary>Wire value of the joker.</summary>
    public const int JokerWireValue = 1;

    /// <summary>Wire value of the lowest suited card.</summary>
    public const int SuitedWireValueLowest = 8;

    /// <summary>Wire value of the highest suited card.</summary>
    public const int SuitedWireValueHighest = 59;

    /// <summary>How many suits the wire value cycles through.</summary>
    private const int SuitCount = 4;


    private Card(CardSuit suit, CardRank rank, int wireValue)
    {
        Suit      = suit;
        Rank      = rank;
        WireValue = wireValue;
    }

    /// <summary>The suit of this card; <see cref="CardSuit.None"/> for the joker.</summary>
    public CardSuit Suit { get; }

    /// <summary>This card's value; <see cref="CardRank.Joker"/> for the joker.</summary>
    public CardRank Rank { get; }

    /// <summary>The wire identifier of this card, in the range the wire format fixes.</summary>
    public int WireValue { get; }

    /// <summary>Whether this card is the joker.</summary>
    public bool IsJoker => WireValue == JokerWireValue;


    /// <summary>
    /// Whether a number names a card the wire format will carry — the joker, or a suited card.
    /// </summary>
    public static bool WireValueValid(int wireValue) =>
        wireValue == JokerWireValue
     || (wireValue >= SuitedWireValueLowest && wireValue <= SuitedWireValueHighest);

    /// <summary>
    /// The card carrying a wire value.
    /// </summary>
    public static Card CardForWireValue(int wireValue)
    {
        // Rejects anything outside the joker and the suited range before the division below, so a
        // wire value of 0, 2–7 or 60 and above never reaches the suit and rank casts.
        if (!WireValueValid(wireValue))
            throw new ArgumentOutOfRangeException(nameof(wireValue), wireValue,
                $"A card wire value must be {JokerWireValue} for a joker or "
              + $"{SuitedWireValueLowest} through {SuitedWireValueHighest} for a suited card.");

        // The joker is tested before the arithmetic because 1 / 4 would give rank 0 and 1 % 4 suit
        // 1, which is not how the joker is modelled.
        if (wireValue == JokerWireValue)
            return new Card(CardSuit.None, CardRank.Joker, wireValue);

        // Example: wire 13 gives suit 13 % 4 = 1 and rank 13 / 4 = 3; WireValueFor reverses it as
        // 3 * 4 + 1 = 13.
        var suit = (CardSuit)(wireValue % SuitCount);
        var rank = (CardRank)(wireValue / SuitCount);
        return new Card(suit, rank, wireValue);
    }


    /// <summary>
    /// The wire value of a card given by suit and rank; the joker is always <c>1</c>,
    /// whatever suit is passed.
    /// </summary>
    public static int WireValueFor(CardSuit suit, CardRank rank)
    {
        // Checked before the suit so a joker passed with any suit, None included, still maps to 1.
        if (rank == CardRank.Joker)           return JokerWireValue;
        if (suit == CardSuit.None)            throw new ArgumentException("Only a joker may be suitless.", nameof(suit));

        // The inverse of the division in CardForWireValue; the result is not range-checked here,
        // so a rank or suit outside the wire range gives a number CardForWireValue would refuse.
        return (int)rank * SuitCount + (int)suit;
    }


    /// <summary>
    /// Equality and hashing go by wire value alone, which fully determines suit and rank.
    /// </summary>
    public bool Equals(Card other) => WireValue == other.WireValue;
    public override bool Equals(object? obj) => obj is Card c && Equals(c);
    public override int GetHashCode() => WireValue;

    public override string ToString() => IsJoker ? "Joker" : $"{Rank} of {Suit}";
}
