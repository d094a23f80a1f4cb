namespace Alsatix.Presentation;

/// <summary>The friend actions SocialClient.FriendActionAsync sends.</summary>
public static class FriendActions
{
    public const string Accept = "accept";
    public const string Cancel = "cancel";
    public const string Decline = "decline";
    public const string Remove = "remove";
    public const string Block = "block";
    public const string Unblock = "unblock";
}
