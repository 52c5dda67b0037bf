using Core;
using DbEltavan;
using Models.Contracts;

namespace Models;

/// <summary>
/// A row in the <see cref="TablesAndGames"/> snapshot.
/// </summary>
public class TableMeta : Models.Contracts.ContractBase
{
  /// <summary>
  /// Parameterless for deserialisation; PlayerNames and TableRef stay null until set.
  /// </summary>
  public TableMeta()
  {
  }

  /// <summary>The creator's registry display name.</summary>
  public string? CreatorDisplayName { get; set; }

  /// <summary>The table's name.</summary>
  public string? Name { get; set; }

  /// <summary>
  /// Seat roster in seat order.
  /// </summary>
  public string?[] PlayerNames { get; set; } = null!;

  /// <summary>
  /// Copied from the table when the row is built, not kept in sync here.
  /// </summary>
  public bool IsJoinable { get; set; }

  /// <summary>Back-reference to the table this row lists.</summary>
  public Reference<TableBase> TableRef { get; set; } = null!;

  /// <summary>
  /// Mirrors <see cref="TableBase.GameStarted"/> so the metas list alone can show running
  /// vs forming without a per-table status request.
  /// </summary>
  public bool GameStarted { get; set; }

  /// <summary>Mirrors <see cref="TableBase.RoundNumber"/> for the metas scoreboard.</summary>
  public int RoundNumber { get; set; }

  /// <summary>Creator's options.</summary>
  public HandAndFootGameOptions? Options { get; set; }

  /// <summary>Which game the table plays.</summary>
  public GameKind GameKind { get; set; }

  /// <summary>Hashes by Name alone.</summary>
  public override int GetHashCode() => Name?.GetHashCode() ?? 0;
}
