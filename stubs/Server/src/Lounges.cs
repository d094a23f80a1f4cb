// Part of the server stand-in (stubs/Server): a lounge's members, text messages and version, the lounge actions beyond
// create, enter and leave (edit, join, a text message), and the lounge invitations players send to friends. In memory.
using Alsatix.Contracts;

namespace Alsatix.Server;

public sealed partial class Lounge
{
    public HashSet<Guid> Members { get; } = [];
    public List<CouncilMessage> Messages { get; } = [];
    public long Version { get; set; } = 1;
}

public sealed partial class Store
{
    const int LoungeMessagesShown = 100;

    /// <summary>Edits the lounge (owner only), joins it (Enabled true or false also takes or ends membership) or says a
    /// text message in it; other room activities are not held here, and are refused.</summary>
    IResult LoungeAction(Account me, Lounge lounge, CouncilCommand command)
    {
        switch (command.Action)
        {
            case CouncilAction.Update when lounge.Owner != me.Id:
                return Refused(command, "forbidden");
            case CouncilAction.Update when command.Settings is null || string.IsNullOrWhiteSpace(command.Settings.Name):
                return Refused(command, "forbidden");
            case CouncilAction.Update when command.ExpectedVersion is { } expected && expected != lounge.Version:
                return Results.Ok(new CouncilResult(command.RequestId, "version_conflict", lounge.Id, lounge.Version));
            case CouncilAction.Update:
                lounge.Settings = command.Settings;
                break;
            case CouncilAction.Join:
                lounge.Present[me.Id] = DateTimeOffset.UtcNow;
                if (command.Enabled == true) lounge.Members.Add(me.Id);
                else if (command.Enabled == false) lounge.Members.Remove(me.Id);
                break;
            case CouncilAction.Message when People(lounge).All(p => p.PlayerId != me.Id):
                return Refused(command, "not_present");
            case CouncilAction.Message when string.IsNullOrWhiteSpace(command.Text) || command.Text.Length > CouncilCatalog.MessageLength:
                return Refused(command, "forbidden");
            case CouncilAction.Message:
                var quoted = lounge.Messages.FirstOrDefault(m => m.Sequence == command.ReplyTo);
                lounge.Messages.Add(new(lounge.Messages.Count + 1, me.Id, me.UserName, "chat", command.Text, null, null, 1, DateTimeOffset.UtcNow,
                    quoted is null ? null : new(quoted.Sequence, quoted.PlayerId, quoted.Name, quoted.Text)));
                break;
            default:
                return Refused(command, "forbidden");
        }
        lounge.Version++;
        return Results.Ok(new CouncilResult(command.RequestId, "Accepted", lounge.Id, lounge.Version));
    }

    CouncilMessage[] LoungeMessages(Lounge lounge) => lounge.Messages.TakeLast(LoungeMessagesShown).ToArray();

    /// <summary>Invites players to a lounge (CouncilId, or Target when it names the lounge): each gets a "council"
    /// invitation in their inbox, which they enter from.</summary>
    IResult InviteToLounge(Account me, CommunityCommand command)
    {
        if (!_lounges.TryGetValue(command.CouncilId ?? command.Target, out var lounge)) return Results.NotFound();
        var now = DateTimeOffset.UtcNow;
        foreach (var guest in (command.Targets ?? [command.Target]).Select(Find))
            if (guest is not null && guest.Id != me.Id && !Blocks(me, guest) && guest.Invitations.All(i => i.TargetId != lounge.Id))
                guest.Invitations.Add(new(Guid.NewGuid(), "council", lounge.Id, me.Id, me.UserName, lounge.Settings.Name, now, now.AddHours(1), false, false));
        return Results.Ok(Social(me));
    }
}
