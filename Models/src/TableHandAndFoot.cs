using Core;
using System.Text.Json.Serialization;
namespace Models;

/// <summary>
/// Authoritative Hand &amp; Foot table: four seats, two teams, deck, discard pile, and progress counters.
/// Legacy member names below (<c>jims_turn</c> etc.) are kept as-is because renaming would
/// corrupt existing saved rows.
/// </summary>
public class TableHandAndFoot : TableBase
{
    /// <summary>
    /// Fixed at four seats in two teams whatever the Team objects hold.
    /// </summary>
    public override GameKind GameKind => GameKind.HandAndFoot;
    public override int SeatCount => 4;
    public override int TeamCount => 2;

    /// <summary>Odometer bumped by every committed card play (undo included).</summary>
    public long CardPlayVersion { get; set; }

    /// <summary>
    /// Current staged card play (see <see cref="TableCardPlay"/> — null until the first action).
    /// </summary>
    public TableCardPlay? CardPlay { get; set; }

    /// <summary>True while the seat on turn has undo steps staged for the current round and hand.</summary>
    public bool CardUndoAvailable =>
        state == GameStateHandAndFoot.Running && CardPlay != null &&
        CardPlay.RoundNumber == RoundNumber && CardPlay.HandNumber == HandNumber &&
        CardPlay.PlayerNum == Turn && CardPlay.Undo.Count > 0;

    /// <summary>Count of distinct seats voting to start the next round.</summary>
    public int VotesForNextRound { get; set; }

    /// <summary>
    /// Stored under the JSON name "jims_turn"; the property is separate from the derived Turn.
    /// </summary>
    [JsonPropertyName("jims_turn")]
    public int turn { get; set; }
    public int discard { get; set; }
    public int total_discards { get; set; }

    /// <summary>
    /// Hand counter for the game; <see cref="Turn"/> is derived from it.
    /// </summary>
    public int HandNumber { get; set; }

    /// <summary>Seat index 0–3; derived from <see cref="HandNumber"/>, not stored.</summary>
    public int Turn => HandNumber % 4;

    /// <summary>
    /// Null on a table made with either constructor until it is set.
    /// </summary>
    public HandAndFootGameOptions Options { get; set; }

    /// <summary>Team1 = slots 0–1, Team2 = 2–3.</summary>
    public Team Team1 { get; set; } = new Team();
    /// <summary>
    /// Team1 holds seats 0-1 and Team2 seats 2-3 by PlayerBySeat; PlayerForSeat numbers them
    /// another way.
    /// </summary>
    public Team Team2 { get; set; } = new Team();

    /// <summary>Players in seat order: Team1.Player1, Team1.Player2, Team2.Player1, Team2.Player2.</summary>
    public Player PlayerBySeat(int index) => index switch
    {
        0 => Team1?.Player1,
        1 => Team1?.Player2,
        2 => Team2?.Player1,
        3 => Team2?.Player2,
        _ => null
    };

    /// <summary>
    /// Seat order alternates teams: 0 = Team1.Player1, 1 = Team2.Player1, 2 = Team1.Player2, 3 =
    /// Team2.Player2, so PlayerForSeat(1) and PlayerBySeat(1) are different players.
    /// </summary>
    public override Player PlayerForSeat(int seat) => seat switch
    {
        0 => Team1?.Player1,
        1 => Team2?.Player1,
        2 => Team1?.Player2,
        3 => Team2?.Player2,
        _ => null
    };

    /// <summary>
    /// Yields in PlayerBySeat order, not PlayerForSeat order, and may yield null when a team is
    /// null.
    /// </summary>
    public override IEnumerable<Player> AllPlayers
    {
        get
        {
            yield return Team1?.Player1;
            yield return Team1?.Player2;
            yield return Team2?.Player1;
            yield return Team2?.Player2;
        }
    }

    /// <summary>Cards in the discard pile.</summary>
    public List<int> discard_pile { get; set; } = new List<int>();

    public int test { get; set; } = 87;
    public GameStateHandAndFoot state { get; set; } = GameStateHandAndFoot.GettingReady;

    /// <summary>
    /// JSON constructor; both teams come from the field defaults.
    /// </summary>
    public TableHandAndFoot() { }

    /// <summary>
    /// The given teams are used as they are; null is not checked.
    /// </summary>
    public TableHandAndFoot(Team team1, Team team2)
    {
        Team1 = team1;
        Team2 = team2;
    }

    /// <summary>The deck (room for 270 cards).</summary>
    public List<int> the_deck { get; set; } = new List<int>(270);
}
