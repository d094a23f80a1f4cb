/*
 * Immutable records for a page of wallet activity entries, each pairing a change amount with the
 * balance after it, plus an optional next-page sequence.
 */
namespace Alsatix.Contracts;

public sealed record WalletActivityEntry(
    long Sequence,
    Guid OperationId,
    string ReasonCode,
    string Description,
    string Currency,
    long Delta,
    long BalanceAfter,
    DateTimeOffset OccurredAt,
    string ReferenceId);

public sealed record WalletActivityPage(
    IReadOnlyList<WalletActivityEntry> Entries,
    long? NextBeforeSequence);
