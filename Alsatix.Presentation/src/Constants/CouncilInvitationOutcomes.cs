namespace Alsatix.Presentation;

/// <summary>The outcomes of a seat invitation (CouncilSeatInviteReply.Outcome).</summary>
public static class CouncilInvitationOutcomes
{
    public const string Declined = "declined";
}
