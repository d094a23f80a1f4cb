/*
 * Defines a campaign request and the campaign record, both carrying message text, a recipient or
 * recipients, gold, diamond and item amounts, and a frequency; the record adds the next run time,
 * pause and completion flags, and delivered, pending and retrying counts.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Rewards default to zero or null; RecipientIds is omitted from System.Text.Json output when null.
/// </summary>
public sealed record OperatorCampaignRequest(
    Guid RequestId,
    string Title,
    string Body,
    Guid? Recipient,
    DateTimeOffset StartsAt,
    string Frequency,
    long Gold = 0,
    long Diamonds = 0,
    string? ItemId = null,
    int Quantity = 0,
    [property: System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
    Guid[]? RecipientIds = null);

public sealed record OperatorCampaign(
    Guid Id,
    string Title,
    string Body,
    Guid? Recipient,
    string Frequency,
    DateTimeOffset NextAt,
    bool Paused,
    long Gold,
    long Diamonds,
    string? ItemId,
    int Quantity,
    long Delivered,
    long Pending,
    string OperatorName,
    bool Completed = false,
    string? RecipientName = null,
    long Retrying = 0,
    Guid[]? RecipientIds = null);
