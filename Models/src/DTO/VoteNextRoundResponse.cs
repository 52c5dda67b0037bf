/*
 * Immutable record reporting a next-round vote's mask, count and dealt flag.
 */
namespace Models.DTO;
public record class VoteNextRoundResponse(int VoteMask, int VoteCount, bool Dealt);
