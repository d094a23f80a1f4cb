namespace Alsatix.Contracts;

/// <summary>Invitation to join a salon.</summary>
public sealed record SalonInvitation(
    Guid Id,
    Guid Sender,
    string SenderName,
    Guid CouncilId,
    string CouncilName,
    DateTimeOffset CreatedAt);
