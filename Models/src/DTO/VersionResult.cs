/*
 * Positional record wrapping a single version string.
 */
namespace Models.DTO;

public record VersionResult(String Version);
