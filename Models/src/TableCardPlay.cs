namespace Models;

/// <summary>
/// One staged card play.  Every mutation goes through a single <c>playcard</c> handler
/// that validates and applies it, then returns the complete picture in one round trip.
///
/// Kept as a plain POCO on the request rather than a table property: in the registry's
/// serialiser a stray property on a contract class can defeat discriminator-based
/// deserialisation, producing "There is no derived type for discriminator ''".
/// </summary>
public sealed class TableCardPlay
{
    /// <summary>Live round this play was made in — how a stale request is recognised.</summary>
    public int RoundNumber { get; set; }

    /// <summary>Live hand this play was made in — the second half of the staleness check.</summary>
    public int HandNumber { get; set; }

    /// <summary>Seat index (0–3); must equal the hand's current <c>Turn</c>.</summary>
    public int PlayerNum { get; set; }

    /// <summary>The melds at the start of the player's turn — the Redo baseline.</summary>
    public List<int>[] MeldsBeforeTurn { get; set; } = Array.Empty<List<int>>();

    /// <summary>
    /// Undo stack this turn: entry 0 is the hand before its first play (the Undo baseline);
    /// each successful action appends, and editing an earlier spot truncates. The last entry
    /// is always the current hand — Undo merely sets the board to an earlier one.
    /// </summary>
    public List<TableCardPlaySnapshot> Undo { get; set; } = new();
}

/// <summary>One step of <see cref="TableCardPlay.Undo"/> (or its baseline).</summary>
public sealed class TableCardPlaySnapshot
{
    /// <summary>
    /// Card lists at this step, kept apart from the live Player lists.
    /// </summary>
    public List<int> Hand { get; set; } = new();
    public List<int> Foot { get; set; } = new();

    /// <summary>All teams' melds, flattened in the hand's own ordering.</summary>
    public List<int>[] Melds { get; set; } = Array.Empty<List<int>>();
}
