/*
 * Immutable records for login credentials, refresh requests and the player profile.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record AccountCredentials(
    string UserName,
    string Password,
    string? DeviceName = null);

public sealed record RefreshAccountSession(
    string RefreshToken,
    string? RequestId = null);

public sealed record AccountProfile(
    Guid PlayerId,
    string UserName,
    string? DisplayName = null)
{
    /// <summary>
    /// Falls back to UserName when DisplayName is null or whitespace; JsonIgnore leaves this
    /// derived value out of JSON.
    /// </summary>
    [JsonIgnore]
    public string Name => string.IsNullOrWhiteSpace(DisplayName) ? UserName : DisplayName;
}
