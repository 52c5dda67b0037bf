/*
 * Requests and views for cribbage: seat, single-card move and multi-card discard requests keyed by
 * table, plus views of scoring items, each play with its count, and a hand or crib show.
 */
namespace Models.DTO;

public record CribbageSeatRequest(Guid TableId, int Seat);
public record CribbageMoveRequest(Guid TableId, int Seat, int Card);
public record CribbageDiscardRequest(Guid TableId, int Seat, List<int> Cards);

public class CribbageScoreView
{
    public int Seat { get; set; }
    public string Kind { get; set; } = string.Empty;
    public int Points { get; set; }
    public List<int> Cards { get; set; } = [];
}

public class CribbagePlayView
{
    public int Seat { get; set; }
    public int Card { get; set; }
    public int Count { get; set; }
    public bool CountReset { get; set; }
    public List<int> GoSeats { get; set; } = [];
    public List<CribbageScoreView> Scores { get; set; } = [];
}

public class CribbageShowView
{
    public int Seat { get; set; }
    public bool IsCrib { get; set; }
    public List<int> Cards { get; set; } = [];
    public List<CribbageScoreView> Items { get; set; } = [];
    /// <summary>
    /// Total is stored beside Items, and nothing here keeps it equal to the sum of their Points.
    /// </summary>
    public int Total { get; set; }
}
