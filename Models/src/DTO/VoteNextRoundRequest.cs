/*
 * Request for one player at a table to vote for the next round.
 */
using System;
using System.Text.Json.Serialization;

namespace Models.DTO
{
    public record VoteNextRoundRequest( Guid TableId, int PlayerNum);
}
