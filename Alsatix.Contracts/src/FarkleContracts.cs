/*
 * Defines an immutable, per-viewer snapshot of Farkle game state (dice, held and hidden masks,
 * players, legal moves, recent actions) and a versioned frame that wraps it for streaming.
 */
namespace Alsatix.Contracts;

/// <summary>
/// 一个玩家在一次 Farkle game 里能看到的 view state。
/// </summary>
public sealed record FarkleView(
    Guid MatchId,
    string RulesVersion,
    string Status,
    Guid ViewerId,
    int PlayerCount,
    int CurrentPlayer,
    Guid? TurnPlayerId,
    int Round,
    string Phase,
    int Target,
    int TurnPoints,
    int[] Dice,
    int HeldMask,
    int RollNumber,
    int? Winner,
    IReadOnlyList<Guid> WinnerIds,
    IReadOnlyList<FarklePlayerView> Players,
    IReadOnlyList<FarkleMove> LegalPlays,
    FarkleLastActionView LastAction,
    IReadOnlyList<FarkleLastActionView> RecentActions,
    GameClock? Clock = null,
    int HiddenMask = 0,
    int RevealStage = 0,
    bool RevealPending = false)
{
    /// <summary>
    /// These explicit init properties take their optional constructor arguments, so omitted ones
    /// become null, 0 or false, and a with-expression can still change them.
    /// </summary>
    public GameClock? Clock { get; init; } = Clock;
    public int HiddenMask { get; init; } = HiddenMask;
    public int RevealStage { get; init; } = RevealStage;
    public bool RevealPending { get; init; } = RevealPending;
}

/// <summary>SSE 推送的一帧 Farkle 状态。</summary>
public sealed record FarkleSnapshot(
    long Version,
    FarkleView View);
