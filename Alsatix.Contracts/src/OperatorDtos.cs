/*
 * Immutable records carrying operator-facing data: chat messages, room members, a page bundling a
 * room with its members and messages, and moderation reports.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record OperatorChat(long Sequence, Guid PlayerId, string Name, string Text, string Kind, DateTimeOffset CreatedAt, PrivateAttachment? Attachment = null);
public sealed record OperatorMember(Guid PlayerId, string Name, string Role, int? Seat, bool Muted, bool Banned, bool Online);
public sealed record OperatorCouncilPage(OperatorCouncil Room, OperatorMember[] Members, OperatorChat[] Messages);
/// <summary>
/// Callers may omit the last two arguments, which then default to false and null.
/// </summary>
public sealed record OperatorReport(Guid Id, Guid ReporterId, string Reporter, Guid TargetId, string Target, string Reason, string Status, DateTimeOffset CreatedAt, string? Resolution, string? Reviewer, bool ImageReview = false, string? ImageDescription = null);
