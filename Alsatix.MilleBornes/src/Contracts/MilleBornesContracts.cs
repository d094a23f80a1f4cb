/*
 * Defines the serialisable shapes for an online Mille Bornes match: the accepted rules versions,
 * the card and action enums, a submitted play, and the per-viewer snapshot that the game's Observe
 * builds. Last-action entries serialise polymorphically.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public static class OnlineMilleBornesRules
{
    /// <summary>
    /// Only these two exact strings are accepted, and null is not; the game constructor and
    /// Validate both reject any other version.
    /// </summary>
    public static bool Supports(string? version) => version is "mille-bornes-v1" or "mille-bornes-teams-v1";
    public static bool IsTeams(string? version) => version == "mille-bornes-teams-v1";
}

/// <summary>
/// Declaration order matters: the engine treats the range Stop through Accident as hazards and
/// RightOfWay through DrivingAce as safeties, so adding a member inside either range changes those
/// checks.
/// </summary>
public enum MilleBornesCardKind { Kilometer25, Kilometer50, Kilometer75, Kilometer100, Kilometer200, Stop, SpeedLimit, OutOfGas, FlatTire, Accident, Roll, EndOfLimit, Gasoline, SpareTire, Repair, RightOfWay, ExtraTank, PunctureProof, DrivingAce }
/// <summary>
/// Numbering starts at 1, so a default zero kind is undefined and the engine's Enum.IsDefined check
/// rejects it as InvalidAction.
/// </summary>
public enum MilleBornesActionKind { Expire = 1, Draw, Play, Discard, Reaction, Concede, Resign }

public sealed record MilleBornesCardView(
    int Id,
    MilleBornesCardKind Kind,
    int Distance);

public sealed record MilleBornesPlay(
    int CardId,
    int? TargetPlayer);

public sealed record MilleBornesAction(
    MilleBornesActionKind Kind,
    MilleBornesPlay? Play);

public sealed record MilleBornesReactionView(
    int AttackerSeat,
    int TargetSeat,
    int CardId,
    MilleBornesCardKind Kind,
    IReadOnlyList<int> Responders,
    IReadOnlyList<int> Passed);

public sealed record MilleBornesRejectedPlay(
    MilleBornesPlay Play,
    string Reason);

/// <summary>
/// A "kind" property names the concrete record, so clients can tell a played card from a passed or
/// expired reaction.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(MilleBornesPlayedActionView), "played")]
[JsonDerivedType(typeof(MilleBornesReactionPassedActionView), "reaction-passed")]
[JsonDerivedType(typeof(MilleBornesReactionExpiredActionView), "reaction-expired")]
public abstract record MilleBornesLastActionView(int SeatIndex, int ActionCount);

public sealed record MilleBornesPlayedActionView(
    int SeatIndex,
    int ActionCount,
    MilleBornesActionKind Action,
    MilleBornesCardKind Kind,
    int Distance,
    int? TargetSeat) : MilleBornesLastActionView(SeatIndex, ActionCount);

public sealed record MilleBornesReactionPassedActionView(
    int SeatIndex,
    int ActionCount) : MilleBornesLastActionView(SeatIndex, ActionCount);

public sealed record MilleBornesReactionExpiredActionView(
    int SeatIndex,
    int ActionCount) : MilleBornesLastActionView(SeatIndex, ActionCount);

/// <summary>
/// In Observe the caller supplies identity fields, and the engine overwrites Team, the board
/// figures, HandCount and Withdrawn; in team play the board figures are the shared team board.
/// </summary>
public sealed record MilleBornesPlayerView(
    Guid ParticipantId,
    string Name,
    int SeatIndex,
    int Team,
    bool IsCreator,
    int Distance,
    bool Started,
    MilleBornesCardKind? Hazard,
    bool SpeedLimited,
    int TwoHundreds,
    IReadOnlyList<MilleBornesCardKind> Safeties,
    int CoupFourres,
    int HandCount,
    bool Withdrawn);

public sealed record MilleBornesView(
    Guid MatchId,
    string RulesVersion,
    string Status,
    Guid ViewerId,
    int PlayerCount,
    int CurrentSeat,
    Guid? CurrentParticipantId,
    bool TeamPlay,
    string Phase,
    int TargetDistance,
    int DeckCount,
    MilleBornesCardView? DiscardTop,
    int? Winner,
    IReadOnlyList<Guid> WinnerParticipantIds,
    IReadOnlyList<MilleBornesPlayerView> Players,
    IReadOnlyList<MilleBornesCardView> Hand,
    IReadOnlyList<MilleBornesPlay> LegalPlays,
    MilleBornesReactionView? PendingReaction,
    MilleBornesLastActionView? LastAction,
    IReadOnlyList<MilleBornesLastActionView> LastActions,
    GameClock? Clock,
    IReadOnlyList<MilleBornesRejectedPlay> RejectedPlays);
