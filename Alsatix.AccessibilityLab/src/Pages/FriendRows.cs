using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>What the Friends rows show: chats, group invitations, tones and the one direct action per friend.</summary>
public static class FriendRows
{
    public static IReadOnlyList<FriendGroupSummary> GroupInvitations(IEnumerable<FriendGroupSummary> groups) =>
        groups.Where(group => group.Membership == GroupMemberships.Invited).ToArray();

    public static IReadOnlyList<ChatEntry> Chats(IEnumerable<PrivateConversation> conversations, IEnumerable<FriendGroupSummary> groups) =>
        conversations.Select(chat => new ChatEntry(chat.PlayerId, false, chat.UpdatedAt, chat.Unread, chat, null))
            .Concat(groups.Where(group => group.Membership != GroupMemberships.Invited)
                .Select(group => new ChatEntry(group.Id, true, group.UpdatedAt, group.Unread, null, group)))
            .OrderByDescending(entry => entry.UpdatedAt).ToArray();

    public static int UnreadChats(IEnumerable<ChatEntry> chats) => chats.Count(entry => entry.Unread > 0);

    public static string Members(int count) => L.Friends_MemberCount(count);

    public static string When(DateTimeOffset at, DateTimeOffset now)
    {
        var local = at.ToLocalTime();
        return local.Date == now.Date ? local.ToString("t", UiText.Culture)
            : local.Date == now.Date.AddDays(-1) ? L.Friends_Yesterday
            : local.ToString("d", UiText.Culture);
    }

    public static FriendTone Tone(SocialPerson? person) => person switch
    {
        { Online: true, PlayingRules: not null } => FriendTone.Playing,
        { Online: true } => FriendTone.Online,
        _ => FriendTone.Idle
    };

    public static FriendShortcut? Shortcut(SocialPerson? person) => person switch
    {
        { MatchId: not null } => new(PersonAction.FriendMatch, L.PersonAction_FriendMatch,
            L.Accessibility_Detail(L.PersonAction_FriendMatch, person.Name)),
        { CouncilId: not null } => new(PersonAction.FriendSalon, L.PersonAction_FriendLounge,
            L.Accessibility_Detail(L.PersonAction_FriendLounge, person.Name)),
        { Online: true } => new(PersonAction.InvitePlay, L.PersonAction_InvitePlay,
            L.Accessibility_Detail(L.PersonAction_InvitePlay, person.Name)),
        _ => null
    };
}
