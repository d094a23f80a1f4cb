namespace Alsatix.Contracts;

/// <summary>
/// One campaign responder or target. The raw identifier is a routing key only;
/// operator responses must not present it as the primary identity.
/// </summary>
public sealed record OperatorCampaignRecipient(Guid Id, string UserName, string DisplayName);

/// <summary>
/// Neutral campaign reward summary after enabled-account and optional-audience filtering.
/// The ordered recipient list is intentionally supplied only by the dedicated readout.
/// </summary>
public sealed record OperatorCampaignPreview(
    long Recipients,
    long TotalGold,
    long TotalDiamonds,
    OperatorCampaignRecipient[]? Players = null);

/// <summary>An official message in a player's inbox.</summary>
public sealed record OfficialMessage(
    Guid Id,
    string Title,
    string Body,
    DateTimeOffset CreatedAt,
    DateTimeOffset? ReadAt,
    long Gold,
    long Diamonds,
    string ItemId,
    int Quantity,
    long Sequence = 0);

/// <summary>A page of a player's official messages with the unread count.</summary>
public sealed record OfficialInbox(
    OfficialMessage[] Messages,
    long Unread,
    long? NextBefore);

/// <summary>
/// The player's answer to an official ask, correlated to its request by
/// server-side identifier.
/// </summary>
public sealed record OfficialReply(
    Guid RequestId,
    string Text);
