
namespace Models.DTO;

/// <summary>
/// The server response to a request
/// for the table state
/// </summary>
public record TableStateResponse(int HandNumber, GameStateHandAndFoot State, int Discard, int DeckCount, int PlayersReady,
    PlayerStateDto[] Players, TeamStateDto Team1, TeamStateDto Team2);
