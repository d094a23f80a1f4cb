/*
 * Defines the JSON records that client and server exchange for growth commands, each built through
 * its positional constructor. ProfileAppearance rejects any JSON member it does not declare.
 * GrowthCommandResult echoes the command's RequestId, and GrowthReceiptStatus wraps a result only
 * when Found is set. GrowthCapabilities gives its later parameters defaults, so System.Text.Json
 * fills those defaults when a payload omits them.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Equipped cosmetic state displayed on the client. Unknown JSON members are
/// rejected during deserialization.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed record ProfileAppearance(
    string AvatarId,
    string FrameId,
    string TitleId,
    string[] BadgeIds)
{
    public const string NoFrame = "", AutomaticTitle = "auto", NoTitle = "none", NoBadge = "";
}

/// <summary>
/// Result of a growth operation. The request ID is preserved so the caller can
/// match the result to the command it sent. Failures carry an error code.
/// </summary>
public sealed record GrowthCommandResult(
    GrowthOutcome Outcome,
    Guid RequestId,
    long? Version = null,
    string? ErrorCode = null)
{
    /// <summary>
    /// Accepted and Replayed both count as success. Every other GrowthOutcome value gives false,
    /// including values added later. Being a public computed property, it is written out during
    /// serialization but never read back.
    /// </summary>
    public bool IsSuccess => Outcome is GrowthOutcome.Accepted or GrowthOutcome.Replayed;
}

/// <summary>
/// A receipt status for a request. When present, Result contains the command
/// outcome.
/// </summary>
public sealed record GrowthReceiptStatus(
    Guid RequestId,
    bool Found,
    GrowthCommandResult? Result = null);

/// <summary>
/// Facts used by clients to choose UI and retry posture. Optional fields are
/// appended after the required ones.
/// </summary>
public sealed record GrowthCapabilities(
    int ProtocolVersion,
    string PolicyVersion,
    bool Enabled,
    bool RealPurchasesEnabled,
    bool GameplayConsumablesEnabled,
    long TableEntryGold = 0,
    long MatchWinGold = 0,
    long MatchLossGold = 0,
    bool ProfileAppearanceEnabled = false,
    long? NameChangeDiamonds = null,
    bool ProfileGenderEnabled = false,
    bool ProfileGenderVisibilityEnabled = false,
    bool EveryPlayerPays = false,
    bool CommandRecoveryEnabled = false);
