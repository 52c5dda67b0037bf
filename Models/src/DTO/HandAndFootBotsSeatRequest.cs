/*
 * Record naming a table by id and a seat number within it.
 */
namespace Models.DTO;

public record HandAndFootBotsSeatRequest(
    Guid TableId,
    int Seat
);
