/*
 * Describes one requested Council Room transition as an immutable record: a request id, an action
 * and a council id, plus optional action-specific arguments that default to null, except Quantity,
 * which defaults to 1.
 */
using System;

namespace Alsatix.Contracts;

/// <summary>
/// A requested Council Room state transition.
/// </summary>
public sealed record CouncilCommand(
    Guid RequestId,
    CouncilAction Action,
    Guid CouncilId,
    Guid? Target = null,
    int? Seat = null,
    bool? Enabled = null,
    string? Text = null,
    string? Item = null,
    int Quantity = 1,
    CouncilSettings? Settings = null,
    long? ExpectedVersion = null,
    long? ExpectedGiftPrice = null,
    string? ExpectedGiftCurrency = null,
    CouncilGovernance? Governance = null,
    CouncilMediaEdit? Media = null,
    int? MembershipFee = null,
    int? ExpectedMembershipFee = null,
    bool? GiftFromBag = null,
    string? ExpectedProgressPolicy = null,
    CouncilActivityEdit? Activity = null,
    string? ExpectedEconomyPolicy = null,
    long? ExpectedDiamonds = null,
    CouncilLifecycleConfirmation? Lifecycle = null,
    long? ReplyTo = null
)
{
    /// <summary>
    /// Declared outside the positional parameters, so it can be set only through an object
    /// initializer or a with expression, and it is null unless set.
    /// </summary>
    public DateTimeOffset? RequestedAt { get; init; }
    public bool AlreadyConfirmed { get; init; }
}
