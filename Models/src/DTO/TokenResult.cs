/*
 * Token pair serialized under the lowercase names token and refreshToken, with the refresh token
 * empty by default.
 */
using System.Text.Json.Serialization;

namespace Models.DTO;
public record TokenResult([property: JsonPropertyName("token")] string Token, [property: JsonPropertyName("refreshToken")] string RefreshToken = "");
