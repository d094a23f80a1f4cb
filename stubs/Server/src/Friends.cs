// Stand-in (part of the server stand-in): friend groups, their messages and notification switches, and the private-message
// "delivered" mark, held in memory.
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>A friend group: its owner, its members by status (Owner, Member or Invited), its messages and read marks.</summary>
public sealed class FriendGroup(Guid id, Guid owner, string name)
{
    public const string Owner = "Owner", Member = "Member", Invited = "Invited";
    public Guid Id { get; } = id;
    public Guid OwnerId { get; } = owner;
    public string Name { get; set; } = name;
    public Dictionary<Guid, string> Members { get; } = new() { [owner] = Owner };
    public List<FriendGroupMessage> Messages { get; } = [];
    public Dictionary<Guid, long> ReadThrough { get; } = [];
    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public sealed partial class Store
{
    const int GroupPage = 50, GroupNameLength = 40;
    const string GroupCategoryPrefix = "group:";
    readonly Dictionary<Guid, FriendGroup> _groups = [];
    readonly HashSet<Guid> _groupRequests = [];
    readonly Dictionary<(Guid Reader, Guid Other), long> _deliveredThrough = [];

    long DeliveredThrough(Guid reader, Guid other) => _deliveredThrough.GetValueOrDefault((reader, other));

    void Delivered(Guid reader, Guid other, long through) => _deliveredThrough[(reader, other)] = Math.Max(DeliveredThrough(reader, other), through);

    FriendGroupSummary Summary(FriendGroup group, Guid viewer) => new(group.Id, group.Name, group.OwnerId, group.Members[viewer],
        group.Members.Count(m => m.Value != FriendGroup.Invited),
        group.Messages.Count(m => m.Sender != viewer && m.Sequence > group.ReadThrough.GetValueOrDefault(viewer)), group.UpdatedAt);

    public FriendGroupSummary[] Groups(Account me) => _groups.Values.Where(g => g.Members.ContainsKey(me.Id))
        .OrderByDescending(g => g.UpdatedAt).Select(g => Summary(g, me.Id)).ToArray();

    /// <summary>A group's members and a page of its messages (members only); the latest page marks them read.</summary>
    public IResult Group(Account me, Guid id, long? before)
    {
        if (!_groups.TryGetValue(id, out var group) || group.Members.GetValueOrDefault(me.Id) is not (FriendGroup.Owner or FriendGroup.Member))
            return Results.NotFound();
        var page = group.Messages.Where(m => before is null || m.Sequence < before).TakeLast(GroupPage).ToArray();
        if (before is null && page.Length > 0) group.ReadThrough[me.Id] = page[^1].Sequence;
        var members = group.Members.Select(m => new FriendGroupMember(m.Key, _accounts[m.Key].UserName, "", m.Value)).ToArray();
        return Results.Ok(new FriendGroupView(Summary(group, me.Id), members, page, page.Length > 0 && page[0].Sequence > 1 ? page[0].Sequence : null));
    }

    /// <summary>Runs one group action; a request id already seen is answered as done.</summary>
    public IResult GroupCommand(Account me, FriendGroupCommand command)
    {
        if (_groupRequests.Contains(command.RequestId)) return Results.Ok(Groups(me));
        var name = command.Text.Trim();
        if (command.Action == FriendGroupAction.Create)
        {
            if (_groups.ContainsKey(command.GroupId)) return Results.Conflict();
            if (name.Length is 0 or > GroupNameLength) return Results.BadRequest();
            if (_groups.Values.Count(g => g.OwnerId == me.Id) >= FriendGroupLimits.Groups) return Results.StatusCode(StatusCodes.Status403Forbidden);
            _groups[command.GroupId] = new(command.GroupId, me.Id, name);
        }
        else
        {
            if (!_groups.TryGetValue(command.GroupId, out var group) || !group.Members.TryGetValue(me.Id, out var status)) return Results.NotFound();
            var owner = status == FriendGroup.Owner;
            var target = command.Target is { } id ? Find(id) : null;
            switch (command.Action)
            {
                case FriendGroupAction.Invite when owner && target is not null && me.Friends.Contains(target.Id) && !Blocks(me, target)
                        && !group.Members.ContainsKey(target.Id) && group.Members.Count < FriendGroupLimits.Members:
                    group.Members[target.Id] = FriendGroup.Invited;
                    break;
                case FriendGroupAction.Accept when status == FriendGroup.Invited:
                    group.Members[me.Id] = FriendGroup.Member;
                    break;
                case FriendGroupAction.Decline when status == FriendGroup.Invited:
                case FriendGroupAction.Leave when !owner:
                    group.Members.Remove(me.Id);
                    break;
                case FriendGroupAction.Remove when owner && target is not null && target.Id != me.Id && group.Members.ContainsKey(target.Id):
                    group.Members.Remove(target.Id);
                    break;
                case FriendGroupAction.Rename when owner && name.Length is > 0 and <= GroupNameLength:
                    group.Name = name;
                    break;
                case FriendGroupAction.Close when owner:
                    _groups.Remove(group.Id);
                    break;
                case FriendGroupAction.Message when status != FriendGroup.Invited && name.Length is > 0 and <= CommunityLimits.MessageLength:
                    group.Messages.Add(new(group.Messages.Count + 1, me.Id, me.UserName, name, DateTimeOffset.UtcNow));
                    group.ReadThrough[me.Id] = group.Messages.Count;
                    break;
                case FriendGroupAction.Read when status != FriendGroup.Invited:
                    group.ReadThrough[me.Id] = Math.Max(group.ReadThrough.GetValueOrDefault(me.Id), Math.Min(command.Through, group.Messages.Count));
                    break;
                default:
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
            }
            group.UpdatedAt = DateTimeOffset.UtcNow;
        }
        _groupRequests.Add(command.RequestId);
        return Results.Ok(Groups(me));
    }

    /// <summary>The owner's switch for a group's notifications, kept among the account's categories.</summary>
    public IResult GroupNotifications(Account me, NotificationGroupPreference change) =>
        _groups.TryGetValue(change.GroupId, out var group) && group.OwnerId == me.Id
            ? Results.Ok(Notifications(me, new(GroupCategoryPrefix + group.Id, change.Enabled)))
            : Results.NotFound();
}

public static class FriendRoutes
{
    const string Social = "api/account/social";

    public static void Map(WebApplication app, Store store)
    {
        app.MapGet(Social + "/groups", (HttpContext http) => store.Serve(http, me => Results.Ok(store.Groups(me))));
        app.MapGet(Social + "/groups/{id:guid}", (HttpContext http, Guid id, long? before) => store.Serve(http, me => store.Group(me, id, before)));
        app.MapPost(Social + "/groups/command", (HttpContext http, FriendGroupCommand command) => store.Serve(http, me => store.GroupCommand(me, command)));
        app.MapPut(Social + "/notification-groups", (HttpContext http, NotificationGroupPreference change) => store.Serve(http, me => store.GroupNotifications(me, change)));
    }
}
