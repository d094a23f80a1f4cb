/*
 * Immutable per-viewer snapshot of a Jackaroo match that pairs shared board state with the
 * viewer's own hand and legal plays, plus the string values its Status field uses.
 */
namespace Alsatix.Contracts;

/// <summary>What one viewer sees of a Jackaroo match, including their own hand.</summary>
public sealed record JackarooView(
    Guid MatchId,
    string RulesVersion,
    string Status,
    Guid ViewerId,
    int PlayerCount,
    int TrackLength,
    int Goal,
    int CurrentPlayer,
    Guid? TurnPlayerId,
    int DealNumber,
    int? WinnerTeam,
    IReadOnlyList<Guid> WinnerIds,
    IReadOnlyList<JackarooPlayerView> Players,
    IReadOnlyList<JackarooTokenView> Tokens,
    IReadOnlyList<JackarooCardView> Hand,
    IReadOnlyList<JackarooPlay> LegalPlays,
    JackarooLastActionView? LastAction,
    IReadOnlyList<JackarooLastActionView> RecentActions,
    IReadOnlyList<JackarooShortcutView>? Shortcuts = null,
    GameClock? Clock = null)
{
    /// <summary>
    /// Status is a plain string, and the record does not check it against these four constants, so
    /// any other value passed in is kept unchanged.
    /// </summary>
    public const string StatusWaiting = "Waiting";
    public const string StatusPlaying = "Playing";
    public const string StatusFinished = "Finished";
    public const string StatusCancelled = "Cancelled";
}
