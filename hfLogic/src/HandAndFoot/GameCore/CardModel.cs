/*
 * Enumerations for card rank, suit and completed-book kind; ranks run Joker=1, then Two through
 * Ace as 2 to 14.
 */
namespace HandAndFoot.GameCore;

public enum CardRank
{
    Joker = 1,
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5,
    Six = 6,
    Seven = 7,
    Eight = 8,
    Nine = 9,
    Ten = 10,
    Jack = 11,
    Queen = 12,
    King = 13,
    Ace = 14,
}

public enum CardSuit
{
    Clubs, Diamonds, Hearts, Spades,
    /// <summary>
    /// None takes value 4, after the four real suits.
    /// </summary>
    None
}

/// <summary>Kind of a completed book.</summary>
public enum BookKind
{
    None = 0,
    Clean = 1,
    Dirty = 2,
}
