/*
 * Three counts recording how many entries were scanned, repaired and missing.
 */
namespace Models.DTO
{
    public record TableMetaReconcileResult(int Scanned, int Repaired, int Missing);
}
