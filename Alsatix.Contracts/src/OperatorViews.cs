namespace Alsatix.Contracts;

// ---- Operator console DTOs (the `/operator` web tool, server-orchestrated) ----

/// Per-match summary for the operator console match list (richer than
/// <see cref="MatchSummary"/>: carries the bot count too).
public sealed record OperatorMatchSummary(
    Guid Id, string Rules, string Status, long Version, int Players, int Bots);

/// An operator restriction (shadow-ban / chat-mute) as shown in the console.
/// `Kind` is the stored token: "shadow_ban" | "chat_mute". `LiftedAt` is
/// non-null once the operator has pardoned it.
public sealed record OperatorRestriction(
    Guid Id,
    Guid PlayerId,
    string Kind,
    string Reason,
    string OperatorName,
    DateTimeOffset ExpiresAt,
    DateTimeOffset? LiftedAt);

/// Body for imposing a restriction via the console.
public sealed record OperatorRestrict(
    Guid RequestId,
    string Kind,            // "shadow_ban" | "chat_mute"
    int Hours,
    string Reason,
    bool Devices = false,        // D2a: also write an IP-prefix device-ban for this device
    bool LinkedAccounts = false); // #15: also shadow-ban accounts sharing a banned device

/// D2b — a device/IP ban as shown in the console: reason, who, and when it expires.
public sealed record OperatorDeviceBan(
    Guid Id,
    string Reason,
    string OperatorName,
    DateTimeOffset ExpiresAt);

/// #15 — an account sharing a device with a banned account, for triage.
public sealed record OperatorLinkedAccount(
    Guid PlayerId,
    string Name,
    DateTimeOffset? CreatedAt,
    long Gold,
    long Diamonds,
    DateTimeOffset LastSeen,
    bool Restricted);
