namespace Alsatix.Contracts;

/// <summary>Viewer-scoped authoritative 90's snapshot.</summary>
public sealed record NinetyNineView(
    Guid MatchId,
    string RulesVersion,
    string Status,
    Guid ViewerId,
    int PlayerCount,
    int CurrentPlayer,
    Guid? TurnPlayerId,
    int Total,
    int Direction,
    int Round,
    int? Winner,
    IReadOnlyList<Guid> WinnerIds,
    IReadOnlyList<NinetyNinePlayerView> Players,
    IReadOnlyList<NinetyNineCardView> Hand,
    IReadOnlyList<NinetyNinePlay> LegalPlays,
    NinetyNineLastActionView LastAction,
    IReadOnlyList<NinetyNineLastActionView> RecentActions,
    GameClock? Clock = null);

/// <summary>Cursor snapshot. Matching versions mean the complete view is unchanged.</summary>
public sealed record NinetyNineSnapshot(long Version, NinetyNineView View);
