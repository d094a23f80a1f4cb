namespace Alsatix.Contracts;

/// <summary>Machine keys of tournament attention notices.</summary>
public static class TournamentNoticeCodes
{
    public const string Cancelled = "tournament.notice.cancelled";
    public const string CancelledMinimum = "tournament.notice.cancelledMinimum";
    public const string RescheduleRequired = "tournament.notice.rescheduleRequired";
    public const string PlayerBusy = "tournament.notice.playerBusy";
    public const string NoChampion = "tournament.notice.noChampion";
}
