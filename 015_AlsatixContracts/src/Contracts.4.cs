namespace Alsatix.Contracts;

/// <summary>A reply in an operator-support thread.</summary>
public sealed record OperatorSupportReply(Guid Id, Guid PlayerId, string PlayerName, string Title, string Text,
    DateTimeOffset CreatedAt, DateTimeOffset? ResolvedAt,
    string? AssignedName = null, string Status = "open", string Priority = "normal");

/// <summary>A player in the ops console.</summary>
public sealed record OperatorPlayerDetail(
    Guid PlayerId, string Name, string UserName, string Country,
    long Gold, long Diamonds, long Xp, long Sessions, DateTimeOffset? LastLogin,
    long PendingReports, long OpenSupport, bool IsTest = false);

/// <summary>One row of a wallet ledger.</summary>
public sealed record OperatorLedgerEntry(
    long Sequence, string Currency, long Delta, long BalanceAfter,
    string Reason, DateTimeOffset CreatedAt);

/// <summary>The details, ledger and audit history of a single player.</summary>
public sealed record OperatorPlayerDossier(
    OperatorPlayerDetail Player,
    OperatorLedgerEntry[] Ledger,
    OperatorAudit[] History);
