using Core;
using System.Text.Json.Serialization;

namespace Models;

/// <summary>
/// One committed cribbage action in the authoritative history.
/// </summary>
public class CribbageMoveRecord
{
    /// <summary>
    /// One entry of CribbageHandRecord.Moves; the moves are kept in the order they were played.
    /// </summary>
    public CribbageMoveKind Kind { get; set; }
    public int Seat { get; set; }
    public int Card { get; set; }
}

/// <summary>One dealt hand: the dealer, the deck, and every action taken since.</summary>
public class CribbageHandRecord
{
    /// <summary>
    /// Seat index of the dealer for this hand.
    /// </summary>
    public int Dealer { get; set; }

    /// <summary>
    /// Deck order for this hand as dealt.
    /// </summary>
    public List<int> Deck { get; set; } = new();
    public List<CribbageMoveRecord> Moves { get; set; } = new();
}

/// <summary>
/// Authoritative cribbage seat roster and game progress: either four seats as two
/// named partners, or two seats playing head to head (<see cref="SeatCountPartners"/>,
/// <see cref="SeatCountHeadToHead"/>).
///
/// A hand is the <see cref="CribbageHandRecord"/> at the end of <see cref="Hands"/>.
/// </summary>
public class TableCribbage : TableBase
{
    /// <summary>
    /// Partners: seats 0 and 2 against 1 and 3, giving two teams.
    /// </summary>
    public const int SeatCountPartners = 4;
    public const int SeatCountHeadToHead = 2;

    /// <summary>
    /// With no count given, the table has four seats; this also is the path taken when loading from
    /// JSON.
    /// </summary>
    public TableCribbage() : this(SeatCountPartners) { }

    /// <summary>
    /// Throws for any count but two or four, so Seats always has a valid length when built.
    /// </summary>
    public TableCribbage(int seatCount)
    {
        if (!SeatCountValid(seatCount))
            throw new ArgumentOutOfRangeException(nameof(seatCount), seatCount,
                $"Cribbage is played by two or four.");
        // Fills every seat with a blank Player ("Empty", Guid.Empty), so no seat is ever null.
        Seats = Enumerable.Range(0, seatCount).Select(_ => new Player()).ToList();
    }

    /// <summary>
    /// Allows exactly two or four; three or more than four fail.
    /// </summary>
    public static bool SeatCountValid(int seatCount) =>
        seatCount is SeatCountPartners or SeatCountHeadToHead;

    /// <summary>Seats in bot-mask index order (bit n always means Seats[n]).</summary>
    public List<Player> Seats { get; set; }

    /// <summary>
    /// Version counter over the table's whole life.
    /// </summary>
    public long StateVersion { get; set; }

    /// <summary>Seats voting for the next hand (bit n for seat n).</summary>
    public byte HandNextVoteMask { get; set; }

    /// <summary>All hands of this table, oldest first; the last one is the live game.</summary>
    public List<CribbageHandRecord> Hands { get; set; } = new();

    /// <summary>The live hand, or <c>null</c> before the first hand.</summary>
    [JsonIgnore]
    public CribbageHandRecord? HandCurrent => Hands.Count == 0 ? null : Hands[^1];

    public override GameKind GameKind => GameKind.Cribbage;
    public override int SeatCount => Seats.Count;
    /// <summary>
    /// Head to head gives two teams of one, partners gives 4 / 2 = 2; either way the result is 2.
    /// </summary>
    public override int TeamCount => SeatCount == SeatCountHeadToHead ? SeatCount : SeatCountPartners / 2;
    /// <summary>
    /// The null! silences the nullable warning; an out-of-range seat still returns null.
    /// </summary>
    public override Player PlayerForSeat(int seat) =>
        seat >= 0 && seat < Seats.Count ? Seats[seat] : null!;
    public override IEnumerable<Player> AllPlayers => Seats;
}
