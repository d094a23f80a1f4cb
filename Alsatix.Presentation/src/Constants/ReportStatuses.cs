namespace Alsatix.Presentation;

/// <summary>The statuses and filters of safety reports (SocialReport.Status).</summary>
public static class ReportStatuses
{
    public const string Open = "open";
    public const string All = "all";
    public const string Actioned = "actioned";
    public const string Dismissed = "dismissed";
    public const string Urgent = "urgent";
    public const string Overdue = "overdue";
}
