/*
 * Immutable record of a deletion request's status, with CompletedAt optional.
 */
using System;

namespace Alsatix.Contracts;

public sealed record AccountDeletionStatus(
    Guid RequestId,
    string Status,
    DateTimeOffset RequestedAt,
    DateTimeOffset DueAt,
    DateTimeOffset? CompletedAt);
