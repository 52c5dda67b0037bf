/*
 * Positional record of a team's melds, book values, round scores and grand total.
 */
using System.Collections.Generic;

namespace Models.DTO
{
    public record TeamStateDto(List<int>[] Melds, int CleanBooksValue, int DirtyBooksValue,
        int Red3Value, int Count, int[] RoundScores, int GrandTotal);
}
