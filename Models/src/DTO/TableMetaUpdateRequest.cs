/*
 * Table metadata update keyed by Id, with a nullable joinable flag and a list of player names.
 */
namespace Models.DTO
{
    public record TableMetaUpdateRequest(Guid Id, bool? IsJoinable, string[] PlayerNames);
}
