// Stand-in part (stubs/Server): the held matches' starting positions, built by the games' own engines; it plays no moves.
using System.Security.Cryptography;
using Microsoft.AspNetCore.SignalR;
using Alsatix.Chess;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Domino;
using Alsatix.Farkle;
using Alsatix.Jackaroo;
using Alsatix.MilleBornes;
using Alsatix.Splendor;

namespace Alsatix.Server;

/// <summary>
/// Stand-in game tables: each held match's starting position, built once by the game's own engine for the match's rules
/// version and shown to each viewer as that engine shows it. No move is ever applied: the stand-in plays none.
/// </summary>
public sealed partial class Store
{
    /// <summary>The version every held match's snapshot and table binding answer: no move is ever applied.</summary>
    const long MatchVersion = 1;
    readonly Dictionary<Guid, object> _games = [];
    readonly HashSet<Guid> _bots = [];

    /// <summary>The match's snapshot of type <typeparamref name="T"/> as its seated player sees it; null when none.</summary>
    public T? Snapshot<T>(Guid player, Guid matchId) where T : class => Seat(player, matchId) is { } match ? View(match, player) as T : null;

    /// <summary>Begins a match for these seats (bots where <see cref="_bots"/> says so) and gives each human a matched ticket.</summary>
    Match Begin(string rulesVersion, string? timeControl, Guid[] seats)
    {
        var match = new Match(Guid.NewGuid(), rulesVersion, seats);
        _matches[match.Id] = match;
        var humans = seats.Where(p => !_bots.Contains(p)).ToArray();
        var preferences = new MatchmakingPreferences(seats.Length, rulesVersion, humans.Length < seats.Length, timeControl);
        foreach (var player in humans)
        {
            var ticket = new Ticket(player, new(Guid.NewGuid(), QueueTicketStatus.Matched, preferences, DateTimeOffset.UtcNow,
                null, null, match.Id, humans.Length, seats.Length - humans.Length) { Revision = 1 });
            _tickets[ticket.Snapshot.TicketId] = ticket;
            _currentTicket[player] = ticket.Snapshot.TicketId;
        }
        return match;
    }

    /// <summary>Begins the table's match for its joined players, bots in the empty seats when <paramref name="bots"/>; false when a seat is empty otherwise.</summary>
    bool StartTable(PrivateTable table, bool bots)
    {
        var seats = new Guid[table.Settings.PlayerCount];
        foreach (var member in table.Members.Where(m => m.Status == "Joined")) seats[member.SeatIndex] = member.Player.PlayerId;
        if (!bots && seats.Contains(Guid.Empty)) return false;
        for (var seat = 0; seat < seats.Length; seat++)
            if (seats[seat] == Guid.Empty) _bots.Add(seats[seat] = Guid.NewGuid());
        table.MatchId = Begin(table.Settings.RulesVersion, table.Settings.TimeControl, seats).Id;
        table.Status = "Started";
        return true;
    }

    T Game<T>(Match match, Func<T> start) where T : class =>
        (T)(_games.TryGetValue(match.Id, out var game) ? game : _games[match.Id] = start());

    string? Name(Guid player) => Find(player)?.UserName;

    /// <summary>What <paramref name="viewer"/> sees of the match's starting position; a viewer without a seat sees no hand.</summary>
    object? View(Match match, Guid viewer)
    {
        var seat = Array.IndexOf(match.Players, viewer);
        var rules = match.RulesVersion;
        if (rules == OnlineChessRules.Version) return ChessView(match, viewer, seat);
        if (OnlineMilleBornesRules.Supports(rules))
        {
            var game = Game(match, () => new MilleBornesGame(match.Players.Length, null, rules));
            return new MilleBornesSnapshot(MatchVersion, game.Observe(match.Id, viewer, match.Players.Select((p, i) =>
                new MilleBornesPlayerView(p, i, _bots.Contains(p), true, match.Withdrawn.Contains(p), DisplayName: Name(p))).ToArray(), seat < 0 ? null : seat));
        }
        if (OnlineJackarooRules.Supports(rules)) return JackarooView(match, viewer, seat);
        if (OnlineSplendorRules.Supports(rules))
            return new SplendorSnapshot(MatchVersion, Game(match, () => new SplendorGame(match.Players.Length)).Observe(match.Id, viewer, match.Players.Select((p, i) =>
                new SplendorPlayerView(p, i, _bots.Contains(p), true, match.Withdrawn.Contains(p), DisplayName: Name(p))).ToArray(), seat));
        if (OnlineFarkleRules.Supports(rules))
            return new FarkleSnapshot(MatchVersion, Game(match, () => new FarkleGame(match.Players.Length, null, rules)).Observe(match.Id, viewer, match.Players.Select((p, i) =>
                new FarklePlayerView(p, i, _bots.Contains(p), true, match.Withdrawn.Contains(p), DisplayName: Name(p))).ToArray(), seat));
        if (DominoRules.Supports(rules))
        {
            var state = Game(match, () => DominoEngine.Create(match.Id, match.Players.Select((p, i) => new DominoParticipant(p, i, _bots.Contains(p))).ToArray(),
                RandomNumberGenerator.GetBytes(32), rules));
            var view = DominoEngine.View(state, viewer, seat < 0);
            return new DominoSnapshot(MatchVersion, view with { Players = view.Players.Select(p => p with { DisplayName = Name(p.ParticipantId) }).ToArray() });
        }
        return null;
    }

    ChessSnapshot ChessView(Match match, Guid viewer, int seat)
    {
        var game = Game(match, () => new ChessGame());
        string Side(int i) => (i == 1 ? ChessSide.Black : ChessSide.White).ToString();
        var board = (from file in "abcdefgh" from rank in "12345678" let square = $"{file}{rank}"
                     where game.PieceAt(square) is not null let piece = game.PieceAt(square)!
                     select new ChessPieceView(square, piece.Side.ToString(), piece.Kind.ToString())).ToArray();
        var moves = seat >= 0 && Side(seat) == game.Turn.ToString()
            ? game.LegalMoves().Select(m => new ChessMoveIntent(m.From, m.To, m.Promotion?.ToString())).ToArray() : [];
        return new(MatchVersion, new(match.Id, match.RulesVersion, "playing", viewer, Side(seat), game.Turn.ToString(), game.Outcome.Ending.ToString(),
            null!, game.IsCheck, match.Players.Select((p, i) => new ChessPlayerView(p, Side(i), true, Name(p), _bots.Contains(p))).ToArray(),
            board, moves, false, [], null, null!));
    }

    JackarooSnapshot JackarooView(Match match, Guid viewer, int seat)
    {
        var game = Game(match, () => new JackarooGame(match.RulesVersion));
        var players = match.Players.Select((p, i) => new JackarooPlayerView(p, i, _bots.Contains(p), true, match.Withdrawn.Contains(p), game.Hand(i).Count, Name(p))).ToArray();
        return new(MatchVersion, new(match.Id, match.RulesVersion, Contracts.JackarooView.StatusPlaying, viewer, game.PlayerCount, game.TrackLength, game.Goal,
            game.CurrentPlayer, match.Players[game.CurrentPlayer], game.DealNumber, game.WinnerTeam, [], players, game.Tokens,
            seat < 0 ? [] : game.Hand(seat), seat == game.CurrentPlayer ? game.LegalPlays() : [], null, [], game.Shortcuts));
    }
}

public sealed partial class PlatformHub
{
    // No gift is ever sent at a table here (SendGiftToTable is not answered), so a held match's gift list is empty.
    [HubMethodName(ClientEvents.GetTableGifts)] public TableGiftEntry[] GetTableGifts(Guid matchId) => [];
}
