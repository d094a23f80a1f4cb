using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>A player's public standing: score, funds, cards, nobles.</summary>
public sealed record SplendorPlayerView(
    Guid ParticipantId, int SeatIndex, bool IsBot, bool Ready, bool Withdrawn,
    int Points = 0, int[]? Tokens = null, int[]? Bonuses = null, int[]? Purchased = null,
    int[]? Nobles = null, int ReservedCount = 0,
    string? DisplayName = null, string? CountryCode = null, TournamentTitle? Champion = null)
{
    [JsonIgnore] public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}

/// <summary>The previous action in public terms.</summary>
public sealed record SplendorLastActionView(
    long Sequence, string Kind, int Player, SplendorMove? Play = null);
