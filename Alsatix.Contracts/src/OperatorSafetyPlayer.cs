/*
 * Immutable record of one player's moderation counters and optional last review time.
 */
using System;

namespace Alsatix.Contracts;

public sealed record OperatorSafetyPlayer(Guid PlayerId, string Name, long RejectedCommands, long Sessions, long PendingReports, DateTimeOffset? LastReview);
