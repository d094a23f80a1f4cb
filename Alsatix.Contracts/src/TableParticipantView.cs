using System;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>A table participant as the caller is permitted to see it.</summary>
public sealed record TableParticipantView(
    Guid PlayerId,
    int SeatIndex,
    bool IsBot,
    bool Ready,
    bool HasWithdrawn,
    bool Eliminated,
    string? DisplayName = null,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    /// <summary>Display label built from <see cref="DisplayName"/> and <see cref="CountryCode"/>.</summary>
    [JsonIgnore]
    public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}
