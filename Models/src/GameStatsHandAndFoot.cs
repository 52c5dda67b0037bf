using Core;
using Models.Contracts;
using System.Text.Json.Serialization;

namespace Models;

/// <summary>
/// Hand &amp; Foot stats for one registry user, stored in the stats tenant database.
/// </summary>
[Discriminator("GameStatsHandAndFoot")]
public sealed class GameStatsHandAndFoot : Contracts.ContractBase
{
    /// <summary>Tenant id for user stats rows.</summary>
    public const string StatsTenant = "stats.handfoot";

    /// <summary>
    /// Parameterless constructor for System.Text.Json; a row made this way keeps the base id and
    /// has no user or tenant set.
    /// </summary>
    [JsonConstructor]
    public GameStatsHandAndFoot()
    {
    }

    /// <summary>
    /// Passes the id to the base; CreateForUser uses the user's own id here, so each user has one
    /// stats row.
    /// </summary>
    public GameStatsHandAndFoot(Guid id) : base(id)
    {
    }

    /// <summary>Must match <see cref="Player.PlayerId"/> / login <c>userId</c>.</summary>
    public Guid UserId { get; init; }

    /// <summary>
    /// Counters marked StatField are the per-user totals; they start at zero for a new user.
    /// </summary>
    [StatField]
    public int Wins { get; set; }

    [StatField]
    public int Losses { get; set; }

    [StatField]
    public int RoundsPlayed { get; set; }

    [StatField]
    public int RoundsWon { get; set; }

    [StatField]
    public int FootViewed { get; set; }

    [StatField]
    public int TotalGameScore { get; set; }

    [StatField]
    public int GamesStarted { get; set; }

    /// <summary>
    /// Null until the user's first recorded game.
    /// </summary>
    public DateTime? LastPlayedUtc { get; set; }

    /// <summary>
    /// Row id and UserId are the same Guid, so a user's stats row can be found straight from their
    /// id.
    /// </summary>
    public static GameStatsHandAndFoot CreateForUser(Guid userId) =>
        new(userId) { UserId = userId, TenantId = StatsTenant };
}
