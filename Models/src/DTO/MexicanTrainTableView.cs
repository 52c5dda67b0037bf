/*
 * Settable classes shaping a Mexican Train table for display: the table class holds seat, turn and
 * round fields plus lists of trains, legal moves, actions, round scores and totals, built from the
 * train, tile, move and action classes below. Every list property starts empty.
 */
namespace Models.DTO;

public class MexicanTrainTableView
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Seat starts at -1, as do Dealer, Engine, EngineSeat, TurnSeat, OutSeat and
    /// UncoveredDoubleTrain below.
    /// </summary>
    public int Seat { get; set; } = -1;
    /// <summary>
    /// Phase and Outcome are free strings that start at "Waiting" and "Playing".
    /// </summary>
    public string Phase { get; set; } = "Waiting";
    public List<string> SeatNames { get; set; } = [];
    public List<bool> SeatIsAi { get; set; } = [];
    public int Dealer { get; set; } = -1;
    public int Engine { get; set; } = -1;
    public int EngineSeat { get; set; } = -1;
    public int TurnSeat { get; set; } = -1;
    public string Outcome { get; set; } = "Playing";
    public int OutSeat { get; set; } = -1;
    public int UncoveredDoubleTrain { get; set; } = -1;
    public Guid TableId { get; set; }
    /// <summary>
    /// StateVersion is a long, the same type the Mexican Train seat, play and seat-remove requests
    /// carry.
    /// </summary>
    public long StateVersion { get; set; }
    public int RoundNumber { get; set; }
    public List<int> TilesHeld { get; set; } = [];
    public List<bool> LastTileAnnounced { get; set; } = [];
    public List<int> MyTiles { get; set; } = [];
    public List<MexicanTrainTrainView> Trains { get; set; } = [];
    public int BoneyardCount { get; set; }
    public bool MyDrawAllowed { get; set; }
    public bool MyPassAllowed { get; set; }
    public bool MyLastTileAllowed { get; set; }
    public int RoundNextVoteMask { get; set; }
    public List<MexicanTrainMoveView> MyLegalMoves { get; set; } = [];
    public List<MexicanTrainActionView> Actions { get; set; } = [];
    /// <summary>
    /// RoundScores nests int lists; only the outer list starts empty.
    /// </summary>
    public List<List<int>> RoundScores { get; set; } = [];
    public List<int> Totals { get; set; } = [];
    public List<int> WinnerSeats { get; set; } = [];
}

public class MexicanTrainTrainView
{
    public int Index { get; set; }
    /// <summary>
    /// OwnerSeat starts at -1, while Index and OpenPips start at zero.
    /// </summary>
    public int OwnerSeat { get; set; } = -1;
    public bool IsMexican { get; set; }
    public bool HasMarker { get; set; }
    public int OpenPips { get; set; }
    public List<MexicanTrainTileView> Tiles { get; set; } = [];
}

public class MexicanTrainTileView
{
    public int Tile { get; set; }
    public int LeadingPips { get; set; }
}

public class MexicanTrainMoveView
{
    public int Tile { get; set; }
    public int Train { get; set; }
}

public class MexicanTrainActionView
{
    public string Kind { get; set; } = string.Empty;
    public int Seat { get; set; }
    /// <summary>
    /// Tile and Train start at -1, while Seat starts at zero.
    /// </summary>
    public int Tile { get; set; } = -1;
    public int Train { get; set; } = -1;
    public bool LastTileSaid { get; set; }
    public int PenaltyTileCount { get; set; }
}
