namespace Models;

using System.Diagnostics;
using System.Text.Json.Serialization;

/// <summary>
/// DebuggerDisplay reads Email and ConnectionId, which this class does not declare.
/// </summary>
[DebuggerDisplay("Player: {DisplayName}, Email: {Email} ConnectionId: {ConnectionId}")]
public class Player
{
    /// <summary>
    /// Guid.Empty marks an unclaimed seat; SeatVacate resets to it and SeatJoin skips its duplicate
    /// check for it.
    /// </summary>
    public Guid PlayerId { get; set; } = Guid.Empty;
    /// <summary>
    /// "Empty" is the unoccupied-seat name SeatVacate restores; a name starting "AI," makes the
    /// seat a bot.
    /// </summary>
    public string DisplayName { get; set; } = "Empty";
    /// <summary>
    /// Hand and foot both start at 13 cards.
    /// </summary>
    public int hand_count { get; set; } = 13;
    public int foot_count { get; set; } = 13;
    public List<int> hand_cards { get; set; } = new();
    public List<int> foot_cards { get; set; } = new();
    /// <summary>
    /// -1 means no deal has been recorded for this player yet.
    /// </summary>
    public int dealt_round { get; set; } = -1;
    public List<int> dealt_cards { get; set; } = new();
    public List<int> drawn_cards { get; set; } = new();
    public List<int> drawn_pile_meld { get; set; } = new();

    /// <summary>Last presence heartbeat, for roster display.</summary>
    public DateTime LastHeartbeatUtc { get; set; } = DateTime.MinValue;

    public Player()
    {
    }

    /// <summary>
    /// An "AI,"-prefixed name here creates a bot seat, since IsAi is worked out from DisplayName.
    /// </summary>
    public Player(string displayName) => DisplayName = displayName;

    public bool IsReadyToPlay { get; set; }

    /// <summary>Bot seats use DisplayName prefix "AI,". Not persisted; derived from DisplayName.</summary>
    [JsonIgnore]
    public bool IsAi => DisplayName != null && DisplayName.StartsWith("AI,", StringComparison.Ordinal);

    /// <summary>Display name without the "AI," prefix (e.g. "AI,Bob" → "Bob").</summary>
    [JsonIgnore]
    public string Name => IsAi ? DisplayName[3..] : DisplayName;

    /// <summary>
    /// SeatVacate sets this back to PlayerHost.Client.
    /// </summary>
    public PlayerHost Host { get; set; }

    /// <summary>
    /// Clears identity only; cards, counts, values and ready flag are left as they were.
    /// </summary>
    public void SeatVacate()
    {
        // Vacating wipes the seat's player; seat position (order) is preserved by the game.
        DisplayName = "Empty";
        PlayerId = Guid.Empty;
        Host = PlayerHost.Client;
    }

    public int hand_value { get; set; }
    public int foot_value { get; set; }

    // ------------------------------------------------------------------ //
    // Turn bookkeeping.
    // ------------------------------------------------------------------ //

    /// <summary>
    /// Round number on which <see cref="drawn_cards"/> was recorded; <c>null</c> while the
    /// player has not drawn yet.
    /// </summary>
    public int? drawn_round { get; set; }

    /// <summary>
    /// Hand number on which <see cref="drawn_cards"/> was recorded; paired with
    /// <see cref="drawn_round"/> it identifies this turn's draw unambiguously.
    /// </summary>
    public int? drawn_hand_number { get; set; }

    /// <summary>
    /// True when <paramref name="roundNumber"/> and <paramref name="handNumber"/> are this
    /// turn's draw round and hand.
    /// </summary>
    public bool TurnDrawnFor(int roundNumber, int handNumber) =>
        drawn_round == roundNumber && drawn_hand_number == handNumber;

    /// <summary>
    /// True when this turn's draw was recorded and <see cref="drawn_pile_meld"/> holds cards.
    /// </summary>
    public bool TurnPileTakenFor(int roundNumber, int handNumber) =>
        TurnDrawnFor(roundNumber, handNumber) && drawn_pile_meld.Count > 0;
}
