using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>Common table state for text clients and the player application.</summary>
public sealed record TableMatchBinding(
    Guid MatchId,
    string RulesVersion,
    long Version,
    Guid ViewerId,
    string Status,
    IReadOnlyList<TableParticipantView> Players,
    IReadOnlyList<SpectatorView>? Spectators = null,
    Guid? HostId = null,
    string Visibility = "public",
    bool IsSpectator = false,
    bool AudioRestricted = false,
    Guid? PrivateTableId = null,
    bool IsPrivateSession = false,
    PrivateTableRuntime? PrivateRuntime = null)
{
    /// <summary>True when the viewer is an eliminated human participant who has not withdrawn.</summary>
    [JsonIgnore]
    public bool IsEliminatedObserver => !IsSpectator && Players.Any(p =>
        p.PlayerId == ViewerId && !p.IsBot && !p.HasWithdrawn && p.Eliminated);

    /// <summary>True while table text remains available.</summary>
    [JsonIgnore]
    public bool CanCommunicate => (Status is "awaitingReady" or "waiting" or "playing" or "roundEnded")
        && (Players.Any(p => p.PlayerId == ViewerId && !p.IsBot && !p.HasWithdrawn)
            || (IsSpectator && Audience.Any(p => p.PlayerId == ViewerId)));

    /// <summary>Spectator roster, empty when none was supplied.</summary>
    [JsonIgnore]
    public IReadOnlyList<SpectatorView> Audience => Spectators ?? [];

    /// <summary>True for the table host outside a spectator or eliminated role.</summary>
    [JsonIgnore]
    public bool CanManageSpectators => HostId == ViewerId && !IsSpectator
        && !IsEliminatedObserver && CanCommunicate;

    /// <summary>True when this participant may transmit microphone audio.</summary>
    [JsonIgnore]
    public bool MicrophoneAllowed => !AudioRestricted
        && (!IsSpectator || Audience.Any(p => p.PlayerId == ViewerId && p.MicrophoneAllowed));
}
