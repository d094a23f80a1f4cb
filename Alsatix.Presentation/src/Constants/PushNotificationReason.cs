namespace Alsatix.Presentation;

/// <summary>The tournament push kinds (the data's "kind").</summary>
public static class PushNotificationReason
{
    public const string TournamentPublished = "new";
    public const string TournamentTurn = "turn";
    public const string TournamentMatchReady = "match";
    public const string TournamentAdvanced = "promote";
    public const string TournamentEliminated = "eliminate";
    public const string TournamentStarting = "checkin";
    public const string TournamentChampion = "won";
    public const string TournamentFinalMatch = "final";
    public const string TournamentLastCall = "lastcall";
    public const string TournamentRegistered = "registered";
    public const string TournamentCancelled = "cancelled";
    public const string TournamentCompleted = "completed";
    public const string TournamentManagerNoAction = "manager";
}
