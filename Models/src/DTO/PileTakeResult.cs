/*
 * Slot number with meld, hand and discard card lists, each starting empty.
 */
namespace Models.DTO;
public class PileTakeResult
{
    public int Slot { get; set; }
    public List<int> MeldCards { get; set; } = new();
    public List<int> HandCards { get; set; } = new List<int>();
    public List<int> DiscardPile { get; set; } = new List<int>();

}
