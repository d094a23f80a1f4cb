namespace Alsatix.Presentation;

/// <summary>The decisions of a report review (SocialReportReview.Decision).</summary>
public static class ReportReviewDecisions
{
    public const string Actioned = "actioned";
    public const string Dismissed = "dismissed";
}
