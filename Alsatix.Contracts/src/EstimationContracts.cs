/*
 * Immutable records describe one viewer's snapshot of an Estimation match. EstimationView holds
 * the match state, including that viewer's Hand and LegalMoves, and carries the latest action plus
 * a recent-action list as EstimationLastActionView entries.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Only Sequence, Kind and Player are required; an action defaults to no move, no trick winner, no
/// round end, round one.
/// </summary>
public sealed record EstimationLastActionView(
    long Sequence,
    string Kind,
    int Player,
    EstimationMove? Move = null,
    bool CallerSet = false,
    int? TrickWinner = null,
    bool RoundEnded = false,
    int Round = 1
);

/// <summary>
/// Clock is the only optional member and defaults to null.
/// </summary>
public sealed record EstimationView(
    Guid MatchId,
    string RulesVersion,
    string Status,
    Guid ViewerId,
    int PlayerCount,
    int CurrentPlayer,
    Guid? TurnPlayerId,
    int Round,
    int Rounds,
    string Phase,
    int Dealer,
    int Caller,
    int CallTricks,
    int Trump,
    int? Winner,
    IReadOnlyList<Guid> WinnerIds,
    IReadOnlyList<EstimationPlayerView> Players,
    IReadOnlyList<EstimationTrickCard> Trick,
    IReadOnlyList<EstimationTrickCard> LastTrick,
    int? LastTrickWinner,
    IReadOnlyList<NinetyNineCardView> Hand,
    IReadOnlyList<EstimationMove> LegalMoves,
    EstimationRoundScore LastRound,
    long? NextRoundAtUnixMs,
    EstimationLastActionView LastAction,
    IReadOnlyList<EstimationLastActionView> RecentActions,
    GameClock? Clock = null
);
