/*
 * Data shapes for reporting a seat's dealt hand and foot cards, and returning card totals.
 */
namespace Models.DTO;

public record CardsDealtRequest(Guid TableId, int PlayerNum, List<int> HandCards, List<int> FootCards, int HandCount, int FootCount);

public class CardsGetResult
{
    public int CardTotals { get; set; }
    public List<int> CardIndecies { get; set; } = [];
}
