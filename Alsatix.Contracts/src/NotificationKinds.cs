namespace Alsatix.Contracts;

// Notification kind names and the settings category each one is switched off by.
public static class NotificationKinds
{
    // The generic 'invitation' kind takes its category from the invitation's own kind.
    public static string? Category(string kind, string? invitationKind = null) => kind switch
    {
        "message" => "messages",
        "group_message" => "group_messages",
        "group_invitation" => "group_invitations",
        "invitation" => invitationKind switch
        {
            "table" => "game_invitations",
            "spectating" => "spectating_invitations",
            "council" => "council_invitations",
            _ => null,
        },
        "call" => "calls",
        "call_missed" => "missed_calls",
        "tournament" => "tournaments",
        "moment_comment" => "moment_comments",
        "moment_like" => "moment_likes",
        "gift" => "gifts",
        "rewards" or "council_owner" or "friend_request" or "friend_accepted"
            or "council_updates" or "official" => kind,
        _ => null,
    };

    public const string Message = "message";
    public const string Invitation = "invitation";
    public const string GroupMessage = "group_message";
    public const string Preview = "message_preview";

    // The switches settings offers, in screen order.
    public static IReadOnlyList<string> Categories { get; } =
    [
        "friend_request", "friend_accepted",
        "messages", "group_invitations", "group_messages",
        "game_invitations", "spectating_invitations", "council_invitations",
        "council_owner", "council_updates", "official",
        "rewards",
        "tournaments", "moment_comments", "moment_likes", "gifts", "calls", "missed_calls",
    ];
}
