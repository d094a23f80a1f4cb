// Stand-in part (stubs/Server): spectating, answered from the live matches the stand-in holds; watchers see no hand.
using Microsoft.AspNetCore.SignalR;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Server;

/// <summary>Stand-in spectating: the live matches the stand-in holds, who watches which, and what a watcher sees (no hand).</summary>
public sealed partial class Store
{
    readonly Dictionary<Guid, HashSet<Guid>> _watchers = [];

    bool Live(Match match) => match.Players.Any(p => !_bots.Contains(p) && !match.Withdrawn.Contains(p));

    SpectatingTable Listed(Match match) => new(match.Id, match.RulesVersion, Name(match.Players[0]) ?? "",
        match.Players.Select((p, seat) => new TableParticipantView(p, seat, _bots.Contains(p), true, match.Withdrawn.Contains(p), false, Name(p))).ToArray(),
        _watchers.GetValueOrDefault(match.Id)?.Count ?? 0, false, "public");

    /// <summary>The live tables the player does not sit at, or only <paramref name="matchId"/>'s when given.</summary>
    public SpectatingTable[] Watchable(Guid player, Guid? matchId = null) => _matches.Values
        .Where(m => (matchId is null || m.Id == matchId) && Live(m) && !m.Players.Contains(player))
        .OrderByDescending(m => m.StartedAt).Select(Listed).ToArray();

    public SpectatingResult Watch(Guid player, SpectatingRequest request)
    {
        if (!_matches.TryGetValue(request.MatchId, out var match) || !Live(match)) return new(false, "not_found");
        if (match.Players.Contains(player)) return new(false, "seated");
        if (!_watchers.TryGetValue(match.Id, out var watchers)) _watchers[match.Id] = watchers = [];
        watchers.Add(player);
        return new(true);
    }

    public SpectatorSnapshot? Watching(Guid player, Guid matchId)
    {
        if (!_matches.TryGetValue(matchId, out var match) || _watchers.GetValueOrDefault(matchId)?.Contains(player) != true) return null;
        var binding = Binding(match, player) with { IsSpectator = true, Spectators = Watchers(matchId).Select(a => new SpectatorView(a.PlayerId, a.UserName, "", false)).ToArray() };
        var view = View(match, player);
        return new(binding, view as DominoSnapshot, view as ChessSnapshot, Jackaroo: view as JackarooSnapshot, MilleBornes: view as MilleBornesSnapshot);
    }

    public AccountProfile[] Watchers(Guid matchId) => (_watchers.GetValueOrDefault(matchId) ?? []).Select(id => _accounts[id].Profile).ToArray();
}

public sealed partial class PlatformHub
{
    [HubMethodName(HubMethods.GetMySpectatingTables)] public SpectatingTable[] GetMySpectatingTables() => store.Locked(() => store.Watchable(Me));
    [HubMethodName(ClientEvents.GetSpectatableTables)] public SpectatingTable[] GetSpectatableTables(Guid matchId) => store.Locked(() => store.Watchable(Me, matchId));
    [HubMethodName(SessionActionNames.Spectate)] public SpectatingResult Spectate(SpectatingRequest request) => store.Locked(() => store.Watch(Me, request));
    [HubMethodName(SessionActionNames.GetSpectatorSnapshot)] public SpectatorSnapshot? GetSpectatorSnapshot(Guid matchId) => store.Locked(() => store.Watching(Me, matchId));
    [HubMethodName(ClientEvents.GetSpectatingList)] public AccountProfile[] GetSpectatingList(Guid matchId) => store.Locked(() => store.Watchers(matchId));
}
