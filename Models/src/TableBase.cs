using Core;
using System.Text.Json.Serialization;

namespace Models;

/// <summary>
/// Shared table envelope and seat roster persisted per tenant database.
/// Game-specific seat/state types live on <see cref="TableHandAndFoot"/>,
/// <see cref="TableMexicanTrain"/>, and <see cref="TableCribbage"/>.
/// </summary>
[JsonDerivedType(typeof(TableHandAndFoot), nameof(TableHandAndFoot))]
[JsonDerivedType(typeof(TableCribbage), nameof(TableCribbage))]
[JsonDerivedType(typeof(TableMexicanTrain), nameof(TableMexicanTrain))]
public abstract class TableBase : Contracts.ContractBase
{
    /// <summary>
    /// Null until a name is given.
    /// </summary>
    public string? Name { get; set; }
    public bool IsJoinable { get; set; } = true;

    /// <summary>
    /// Bit <c>i</c> is set when seat <c>i</c> is a bot. Bit <c>n</c> always means seat <c>n</c>.
    /// </summary>
    public byte BotSeatClaimMask { get; set; }

    /// <summary>Non-zero while a client holds the bot-claim lock for this table.</summary>
    public Guid BotSeatClaimOwner { get; set; } = Guid.Empty;

    /// <summary>
    /// Bookkeeping of which seats have a live broadcast subscription. Bit <c>i</c> is set
    /// for seat <c>i</c>.
    /// </summary>
    public byte SubscribedMask { get; set; }

    /// <summary>
    /// Once true, TableMexicanTrain refuses both joins and leaves.
    /// </summary>
    public bool GameStarted { get; set; }
    public int RoundNumber { get; set; }
    /// <summary>
    /// Both are plain counters, not worked out from the seats.
    /// </summary>
    public int PlayersReady { get; set; }
    public int ActivePlayers { get; set; }

    /// <summary>Bits 0..SeatCount-1 set.</summary>
    [JsonIgnore]
    public byte SeatMaskFull => (byte)((1 << SeatCount) - 1);

    /// <summary>Game identity for clients and templates.</summary>
    public abstract GameKind GameKind { get; }

    /// <summary>Number of seats at this table (named teams contribute two each for Hand &amp; Foot).</summary>
    public abstract int SeatCount { get; }

    /// <summary>Competing team count for dynamic clients (Hand &amp; Foot fixed at 2).</summary>
    public abstract int TeamCount { get; }

    /// <summary>
    /// Null for an index out of range in every derived type; callers must check.
    /// </summary>
    public abstract Player PlayerForSeat(int seat);

    /// <summary>All seated players in bot-mask index order.</summary>
    public abstract IEnumerable<Player> AllPlayers { get; }
}
