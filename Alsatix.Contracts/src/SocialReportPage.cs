namespace Alsatix.Contracts;

/// <summary>A keyset page of review-queue reports.</summary>
public sealed record SocialReportPage(
    SocialReport[] Reports,
    bool HasMore,
    string? Before = null);
