namespace Alsatix.Presentation;

/// <summary>Error codes of the social service (SocialRequestException.Code).</summary>
public static class ServiceErrorCodes
{
    public const string LoginRequired = "login-required";
    public const string StaleLogin = "stale-login";
    public const string ReportReviewConflict = "report-review-conflict";
    public const string ReportNotFound = "report-not-found";
    public const string RateLimited = "rate-limited";
    public const string Storage = "storage";
}
