namespace Alsatix.Presentation;

/// <summary>Keys and values of a push notification's data.</summary>
public static class PushPayload
{
    public const string TypeKey = "type";
    public const string TypeTournament = "tournament";
    public const string TypeInvite = "invitation";
    public const string NameKey = "name";
    public const string ReasonKey = "kind";
    public const string TitleKey = "title";
    public const string BodyKey = "body";
    public const string InviteKindKey = "kind";
    public const string InviterKey = "sender";
    public const string TableKey = "subject";
    public const string KindFriend = InvitationKind.Table;
    public const string KindHost = InvitationKind.Watch;
    public const string KindLounge = InvitationKind.Lounge;
}
