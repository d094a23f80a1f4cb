/*
 * Immutable records carry the per-seat score breakdown after an accusation, a match's hidden
 * solution, and what one player shows at the table.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record InvestigationScoreLine(
    int Seat,
    int Culprit,
    int Motive,
    int Method,
    int Confrontations,
    int Seal,
    int Total,
    int PartsRight,
    InvestigationAccusationView Accusation,
    bool Sealed,
    int SealTurn);

/// <summary>
/// Record equality compares Motives and DecisiveFacts by reference, so two views with equal array
/// contents are not equal.
/// </summary>
public sealed record InvestigationTruthView(
    int Culprit,
    int Keeper,
    int KeeperPlace,
    int[] Motives,
    int Method,
    int[] DecisiveFacts);

/// <summary>
/// Parameters after Withdrawn default to zero, false or null, so a view can be built from identity
/// and readiness alone.
/// </summary>
public sealed record InvestigationPlayerView(
    Guid ParticipantId,
    int SeatIndex,
    bool IsBot,
    bool Ready,
    bool Withdrawn,
    int WhereCount = 0,
    int SceneCount = 0,
    int MotiveCount = 0,
    int ToolCount = 0,
    int ConfrontationPoints = 0,
    int Exposed = 0,
    bool Sealed = false,
    bool Protected = false,
    bool Accused = false,
    int Score = 0,
    bool NextRoundReady = false,
    string? DisplayName = null,
    string? CountryCode = null,
    TournamentTitle? Champion = null)
{
    /// <summary>
    /// Label stays out of the JSON and is recomputed from DisplayName and CountryCode on every
    /// read.
    /// </summary>
    [JsonIgnore]
    public string Label => PlayerIdentity.Label(DisplayName, CountryCode);
}
