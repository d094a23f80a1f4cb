/*
 * Holds one player's snapshot of a match as a single immutable record, with nested view types for
 * players, cards, notes, accusations, scores and actions; every value except Clock must be passed
 * in declared order.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Record equality compares the arrays and lists, such as Claims or Players, by reference, so two
/// views with identical contents in separate collections are unequal. Clock is null when omitted.
/// </summary>
public sealed record InvestigationView(
    Guid MatchId,
    string RulesVersion,
    string Status,
    Guid ViewerId,
    int PlayerCount,
    int Scenario,
    int CurrentPlayer,
    Guid? TurnPlayerId,
    int Turn,
    int TurnsTotal,
    int Round,
    string Phase,
    int[] Claims,
    IReadOnlyList<InvestigationFact> Statements,
    IReadOnlyList<int[]> Capability,
    IReadOnlyList<InvestigationTestimony> ExtraStatements,
    IReadOnlyList<InvestigationFactCardView> PublicFacts,
    IReadOnlyList<InvestigationFact> Announcements,
    int[] DeckCounts,
    IReadOnlyList<InvestigationPlayerView> Players,
    IReadOnlyList<InvestigationToolCardView> Hand,
    IReadOnlyList<InvestigationFactCardView> File,
    IReadOnlyList<InvestigationNoteView> Notes,
    IReadOnlyList<InvestigationFactCardView> Drawn,
    IReadOnlyList<InvestigationToolCardView> DrawnTools,
    IReadOnlyList<int> Proved,
    int BaitCard,
    InvestigationDeck? ObstructedTo,
    bool BlackoutNow,
    bool UsedTool,
    bool UsedConfrontation,
    InvestigationAccusationView MySeal,
    InvestigationAccusationView MyAccusation,
    IReadOnlyList<InvestigationScoreLine> Scores,
    IReadOnlyList<int> Winners,
    IReadOnlyList<Guid> WinnerIds,
    InvestigationTruthView Truth,
    long? AccusationDueAtUnixMs,
    InvestigationLastActionView LastAction,
    IReadOnlyList<InvestigationLastActionView> RecentActions,
    InvestigationPrivateResult PrivateResult,
    GameClock? Clock = null);
