namespace Alsatix.Contracts;

/// <summary>Moderator decision for a report.</summary>
public sealed record SocialReportReview(
    Guid RequestId,
    string Decision,
    string? Note = null);
