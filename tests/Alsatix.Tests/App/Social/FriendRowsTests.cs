using Alsatix.AccessibilityLab;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.Tests.App.Social;

public class FriendRowsTests
{
    static readonly DateTimeOffset Now = new(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);

    static FriendGroupSummary Group(string membership, int minutes) =>
        new(Guid.NewGuid(), "g", Guid.NewGuid(), membership, 3, 0, Now.AddMinutes(-minutes));

    // The Chats tab lists conversations and the groups the player belongs to, newest first; open group invitations go to the Invitations tab.
    [Fact]
    public void ChatsHoldConversationsAndJoinedGroupsWhileInvitationsWaitApart()
    {
        var chat = new PrivateConversation(Guid.NewGuid(), "hi", Now.AddMinutes(-5), 2);
        var joined = Group(GroupMemberships.Owner, 1);
        var invited = Group(GroupMemberships.Invited, 0);

        var chats = FriendRows.Chats([chat], [joined, invited]);

        Assert.Equal([joined.Id, chat.PlayerId], chats.Select(entry => entry.Id));
        Assert.Equal(1, FriendRows.UnreadChats(chats));
        Assert.Equal([invited], FriendRows.GroupInvitations([joined, invited]));
    }

    // A friend's one direct action: watch a running match first, then join a lounge, then invite an online friend; none offline.
    [Theory]
    [InlineData(true, true, true, PersonAction.FriendMatch)]
    [InlineData(false, true, true, PersonAction.FriendSalon)]
    [InlineData(false, false, true, PersonAction.InvitePlay)]
    [InlineData(false, false, false, null)]
    public void ShortcutFollowsWhatTheFriendIsDoing(bool match, bool lounge, bool online, PersonAction? expected)
    {
        var person = new SocialPerson(Guid.NewGuid(), 7, "u", "Name", "", 1, "", false,
            lounge ? Guid.NewGuid() : null, null, null, online, null, match ? Guid.NewGuid() : null);

        Assert.Equal(expected, FriendRows.Shortcut(person)?.Action);
    }
}
