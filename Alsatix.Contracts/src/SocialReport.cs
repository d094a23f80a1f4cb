/*
 * Describes a user report, its optional review outcome and its derived review deadline.
 */
namespace Alsatix.Contracts;

/// <summary>User-submitted report about another user, awaiting or after moderator review.</summary>
public sealed record SocialReport(
    Guid Id,
    Guid ReporterId,
    string ReporterName,
    Guid TargetId,
    string TargetName,
    string Reason,
    string Status,
    DateTimeOffset CreatedAt,
    Guid? ReviewedBy,
    DateTimeOffset? ReviewedAt,
    string? Resolution,
    bool HasMoment = false,
    bool HasContent = false,
    bool ImageReview = false,
    bool Urgent = false)
{
    /// <summary>
    /// Urgent reports fall due 4 hours after creation, others 24: urgent at 10:00 means 14:00.
    /// </summary>
    public DateTimeOffset DueAt => CreatedAt.AddHours(Urgent ? 4 : 24);
}
