namespace Alsatix.Presentation;

/// <summary>The kinds of a player invitation (PlayerInvitation.Kind), as NotificationKinds names them.</summary>
public static class InvitationKind
{
    public const string Table = "table";
    public const string Watch = "spectating";
    public const string Lounge = "council";
}
