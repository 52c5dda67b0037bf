/*
 * Record carrying the table, new state and hand number for a deal; GameStarted defaults to true.
 */
namespace Models.DTO
{
    public record DealSetupRequest(
        Guid TableId,
        GameStateHandAndFoot NewState,
        bool IsNewGame,
        int NewHandNumber,
        bool GameStarted = true
    );
}
