/*
 * Records carrying a table id for Mexican Train requests; the seat, play and seat-remove records
 * add a seat and a StateVersion, while the join record names the player instead.
 */
namespace Models.DTO;

public record MexicanTrainSeatRequest(
    Guid TableId,
    int Seat,
    long StateVersion
);

public record MexicanTrainPlayRequest(
    Guid TableId,
    int Seat,
    long StateVersion,
    int Tile,
    int Train
);

public record MexicanTrainSeatRemoveRequest(
    Guid TableId,
    int Seat,
    long StateVersion,
    int SeatRemoved
);

public record MexicanTrainJoinRequest(
    Guid TableId,
    string PlayerName,
    Guid PlayerId
);
