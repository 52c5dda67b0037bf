using Core;
using System.Text.Json.Serialization;

namespace Models;

/// <summary>One committed Mexican Train action in the round's history.</summary>
public class MexicanTrainMoveRecord
{
    /// <summary>
    /// Order in Moves is the order the actions were taken.
    /// </summary>
    public MexicanTrainMoveKind Kind { get; set; }
    public int Seat { get; set; }
    public int Tile { get; set; }
    public int Train { get; set; }
}

/// <summary>One round: the tile set and every action taken since.</summary>
public class MexicanTrainRoundRecord
{
    /// <summary>
    /// Tiles for this round as laid out.
    /// </summary>
    public List<int> Set { get; set; } = new();
    public List<MexicanTrainMoveRecord> Moves { get; set; } = new();
}

/// <summary>
/// Mexican Train seat roster and game progress for two to six players; each seat plays for itself.
/// </summary>
public class TableMexicanTrain : TableBase
{
    /// <summary>
    /// Joins cap the table at six; the minimum of two is not checked in this class.
    /// </summary>
    public const int SeatCountMinimum = 2;
    public const int SeatCountMaximum = 6;

    public override GameKind GameKind => GameKind.MexicanTrain;
    public override int SeatCount => Seats.Count;
    /// <summary>
    /// Each seat is its own team, so teams equal seats.
    /// </summary>
    public override int TeamCount => Seats.Count;

    /// <summary>Version counter, bumped on every roster change.</summary>
    public long StateVersion { get; set; }

    /// <summary>Seats voting for the next round (bit n for seat n).</summary>
    public byte RoundNextVoteMask { get; set; }

    /// <summary>The live round, or <c>null</c> before the first round.</summary>
    [JsonIgnore]
    public MexicanTrainRoundRecord? RoundCurrent => Rounds.Count == 0 ? null : Rounds[^1];

    /// <summary>
    /// Null for an out-of-range seat, as in the other tables.
    /// </summary>
    public override Player PlayerForSeat(int seat) =>
        seat >= 0 && seat < Seats.Count ? Seats[seat] : null!;
    public override IEnumerable<Player> AllPlayers => Seats;

    /// <summary>
    /// Seats <paramref name="player"/>, or returns the seat they already hold; returns the seat index.
    /// </summary>
    public int SeatJoin(Player player)
    {
        // Re-joining is idempotent: a player whose id is already seated gets their old index back,
        // even after the game starts.
        ArgumentNullException.ThrowIfNull(player);
        // Guid.Empty players skip the lookup, so several anonymous players can each take a new
        // seat.
        if (player.PlayerId != Guid.Empty)
        {
            for (int seat = 0; seat < Seats.Count; seat++)
            {
                if (Seats[seat].PlayerId == player.PlayerId)
                    return seat;
            }
        }
        // Order matters: the started check comes after the re-join lookup, so players already
        // seated can still reconnect.
        if (GameStarted)
            throw new InvalidOperationException("The game has started; nobody can join now.");
        // A seventh join throws; six seats fill indexes 0..5.
        if (Seats.Count >= SeatCountMaximum)
            throw new InvalidOperationException("The table is full.");
        Seats.Add(player);
        // StateVersion moves on only when the roster really changes; a repeat join returns before
        // it.
        StateVersion++;
        return Seats.Count - 1;
    }

    /// <summary>
    /// Removing a seat moves every later seat down one, so seat indexes and the bits in mask fields
    /// shift too.
    /// </summary>
    public void SeatLeave(int seat)
    {
        if (GameStarted)
            throw new InvalidOperationException("The game has started; seats can't change now.");
        if (seat < 0 || seat >= Seats.Count)
            throw new ArgumentOutOfRangeException(nameof(seat), seat, "Nobody sits there.");
        // E.g. with four seats, leaving seat 1 makes old seat 3 become seat 2.
        Seats.RemoveAt(seat);
        StateVersion++;
    }

    /// <summary>Seats in join order (bit n always means Seats[n]).</summary>
    public List<Player> Seats { get; set; } = new();

    /// <summary>
    /// -1 until a first dealer is chosen.
    /// </summary>
    public int FirstDealer { get; set; } = -1;

    /// <summary>All rounds of this table, oldest first; the last one is the live round.</summary>
    public List<MexicanTrainRoundRecord> Rounds { get; set; } = new();
}
