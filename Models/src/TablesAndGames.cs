/*
 * One snapshot of every table's meta row, stored under a fixed id.
 */
using Models.Contracts;

namespace Models;

public class TablesAndGames : ContractBase
{
  public List<TableMeta> Metas { get; set; } = new();

  public TablesAndGames() => Id = new Guid("6E45ED6E-084B-4858-919A-2E65B2E8B122");

  // XOR of each meta's own hash.
  public override int GetHashCode()
  {
    var hashCode = 0;
    // XOR ignores order, so any ordering of Metas gives the same hash, and two rows with the same
    // Name cancel each other out.
    foreach (var meta in Metas) hashCode ^= meta.GetHashCode();
    return hashCode;
  }
}
