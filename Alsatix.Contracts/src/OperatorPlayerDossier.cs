/*
 * Immutable records carry operator-console data, and a dossier groups one player's detail with
 * ledger and audit arrays.
 */
using System.Text.Json;

namespace Alsatix.Contracts;

public sealed record OperatorSupportRestore(
    Guid RoomId,
    long RoomNumber,
    long Version,
    string State,
    string Review,
    Guid? OtherOpenRoomId,
    long? OtherOpenRoomNumber)
{
    /// <summary>
    /// Since &amp;&amp; binds tighter than ||, this is true for a deleted, pending room with
    /// another open room, or for an open, restored room; an open room with a pending review gives
    /// false.
    /// </summary>
    public bool CanCloseFollowUp =>
        State == "deleted" && Review == "pending" && OtherOpenRoomId is not null ||
        State == "open" && Review == "restored";
}

public sealed record OperatorPlayerDetail(
    Guid PlayerId, string Name, string UserName, string Country,
    long Gold, long Diamonds, long Xp, long Sessions,
    DateTimeOffset? LastLogin, long PendingReports, long OpenSupport,
    bool IsTest = false);

public sealed record OperatorLedgerEntry(
    long Sequence, string Currency, long Delta, long BalanceAfter,
    string Reason, DateTimeOffset CreatedAt);

public sealed record OperatorPlayerDossier(
    OperatorPlayerDetail Player,
    OperatorLedgerEntry[] Ledger,
    OperatorAudit[] History);
