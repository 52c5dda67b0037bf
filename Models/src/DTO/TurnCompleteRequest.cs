/*
 * Record a player sends on finishing a turn: table, player, new hand number, the discard's sort
 * order, remaining hand and foot cards, and the team's melds and scoring values.
 */
using System;
using System.Collections.Generic;

namespace Models.DTO
{
    public record TurnCompleteRequest(
        Guid TableId,
        int PlayerNum,
        int NewHandNumber,
        int DiscardCardSortOrder,
        List<int> HandCards,
        List<int> FootCards,
        int TeamNum,
        List<int>[] Melds,
        int HandValue,
        int FootValue,
        int CleanBooksValue,
        int DirtyBooksValue,
        int Red3Value,
        int CountValue);
}
