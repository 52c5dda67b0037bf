/*
 * Positional record holding one player's hand and foot card counts and their values.
 */
namespace Models.DTO
{
    public record PlayerStateDto(int HandCount, int FootCount, int HandValue, int FootValue);
}
