using System;
using System.Collections.Generic;

namespace Alsatix.Contracts;

/// <summary>One seat as seen in the game — never another player's hand.</summary>
public sealed record MilleBornesPlayerView(
    Guid ParticipantId, int SeatIndex, bool IsBot, bool Ready, bool Withdrawn,
    int Team = 0, int Distance = 0, bool Started = false, MilleBornesCardKind? Hazard = null,
    bool SpeedLimited = false, int TwoHundreds = 0,
    IReadOnlyList<MilleBornesCardKind>? Safeties = null,
    int CoupFourres = 0, int HandCount = 0,
    string? DisplayName = null, string? CountryCode = null, TournamentTitle? Champion = null,
    bool CounterFlow = false)
{
    /// <summary>The broadcast label, built from the display name and the
    /// country code.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}

/// <summary>The task-force reaction mode's open Stop argument, visible to
/// everyone while it runs.</summary>
public sealed record MilleBornesReactionView(
    int Attacker, int TargetPlayer, int CardId, MilleBornesCardKind Hazard,
    IReadOnlyList<int> Responders, IReadOnlyList<int> Passed);

/// <summary>The play feed's row mirror.</summary>
public sealed record MilleBornesLastActionView(
    long Sequence, string Kind, int Player,
    MilleBornesPlay? Play = null, MilleBornesCardKind? CardKind = null, int Distance = 0);
