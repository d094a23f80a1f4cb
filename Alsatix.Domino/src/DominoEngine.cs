/*
 * Runs a domino match as a state machine over DominoState. Create validates the seats and stores
 * the shuffle secret. Apply, StartNextRound and AdvanceBot each read their input back through a
 * JSON round trip, change that result and return it. Moves go through ApplyMove, which stamps a
 * turn trace on what ApplyMoveCore records. Rounds end through EndBlockedRound, EndRound or
 * EndFivesRound and FinishFivesRound, and RunBots then plays forced draws, forced passes and bot
 * choices until a human must act. Rule variants come from DominoRules and DominoTable queries on
 * RulesVersion, and every deal is rebuilt from the secret and the round number.
 */
using Alsatix.Contracts;
using System.Security.Cryptography;
using System.Buffers.Binary;

namespace Alsatix.Domino;

public static class DominoEngine
{
    /// <summary>
    /// Builds the starting state with players sorted by seat, so list order equals seat order,
    /// which AdvanceTurn and BeginRound's fallback starter rely on.
    /// </summary>
    public static DominoState Create(Guid matchId, IReadOnlyList<DominoParticipant> participants, ReadOnlySpan<byte> secret, string rulesVersion = "domino-double6-loss100-v1")
    {
        ArgumentNullException.ThrowIfNull(participants);
        if (!DominoRules.Supports(rulesVersion)) throw new DominoRuleException("UnsupportedRules");
        // Rejects the match unless it has 2 to 4 participants, a 32-byte secret, non-empty and
        // distinct ids, and at least one human. Seats must be exactly 0..n-1, so seats {0,2} for
        // two players fail.
        if (matchId == Guid.Empty || participants.Count is not (2 or 3 or 4) || secret.Length != 32 || participants.Any(p => p.ParticipantId == Guid.Empty) || participants.All(p => p.IsBot) || participants.Select(p => p.ParticipantId).Distinct().Count() != participants.Count || !participants.Select(p => p.SeatIndex).Order().SequenceEqual(Enumerable.Range(0, participants.Count))) throw new DominoRuleException("InvalidParticipants");
        // Only a four-player match is team play. Bots start ready and never get ManualDraw, so
        // readiness checks only ever wait on humans.
        return new DominoState { MatchId = matchId, RulesVersion = rulesVersion, TeamPlay = participants.Count == 4, ShuffleSecret = Convert.ToBase64String(secret), Stock = Deck(), Players = participants.OrderBy(p => p.SeatIndex).Select(p => new DominoPlayer { ParticipantId = p.ParticipantId, SeatIndex = p.SeatIndex, IsBot = p.IsBot, Ready = p.IsBot, ManualDraw = !p.IsBot && p.ManualDraw }).ToList() };
    }
    /// <summary>
    /// Validates the action for a human seat and applies it. It then lets RunBots continue, with a
    /// bot-choice budget of 0 when deferBots is set; forced draws and passes still run in that
    /// case.
    /// </summary>
    public static DominoState Apply(DominoState current, Guid actorId, DominoAction action, bool deferBots = false, DominoMoveSource moveSource = DominoMoveSource.Player)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(action);
        if (current.Game != "domino" || !DominoRules.Supports(current.RulesVersion)) throw new DominoRuleException("UnsupportedRules");
        // Both enum fields are checked even for kinds that ignore End, so an out-of-range value is
        // rejected before any state is touched.
        if (!Enum.IsDefined(action.Kind) || !Enum.IsDefined(action.End)) throw new DominoRuleException("InvalidAction");
        if (action.Kind != DominoActionKind.Play && action.TileId is not null) throw new DominoRuleException("UnexpectedTile");
        // All later changes act on the value read back from this JSON round trip, and that value
        // is what the method returns.
        var state = DominoJson.Read(DominoJson.ToElement(current));
        var actor = state.Players.SingleOrDefault(p => p.ParticipantId == actorId);
        if (actor is null || actor.IsBot) throw new DominoRuleException("HumanSeatRequired");
        if (IsCompleted(state)) throw new DominoRuleException("MatchFinished");
        if (actor.HasWithdrawn) throw new DominoRuleException("PlayerWithdrew");
        switch (action.Kind)
        {
            case DominoActionKind.Ready:
                if (state.Status is not ("awaitingReady" or "roundEnded")) throw new DominoRuleException("NotAwaitingReady");
                var activeForReady = state.Players.Where(p => !p.IsBot && !p.Eliminated).ToArray();
                // An eliminated player may ready only when no active human remains. Otherwise only
                // active humans decide when the round starts.
                if (actor.Eliminated && activeForReady.Length != 0) throw new DominoRuleException("Eliminated");
                if (actor.Ready) throw new DominoRuleException("AlreadyReady");
                actor.Ready = true;
                // Once every active, non-bot player is ready, the next round is dealt immediately.
                // If no active human remains, All is true on the empty set and the round starts
                // too.
                if (activeForReady.All(p => p.Ready)) BeginRound(state);
                break;
            case DominoActionKind.CancelBeforeStart:
                if (state.Status != "awaitingReady") throw new DominoRuleException("AlreadyStarted");
                state.Status = "cancelled"; state.DeclinedById = actorId; state.TurnPlayerId = null; break;
            case DominoActionKind.Resign:
                if (state.Status == "awaitingReady") throw new DominoRuleException("NotStarted");
                actor.HasWithdrawn = true;
                actor.Eliminated = true;
                actor.WantsToEnd = false;
                // In three-player free-for-all a resignation leaves the others playing. In
                // two-player or team play it hands the match to the other side.
                if (!state.TeamPlay && state.Players.Count == 3)
                {
                    var remainingPlayers = state.Players.Where(p => !p.Eliminated).ToArray();
                    if (remainingPlayers.Length == 1)
                    {
                        state.Status = "completed"; state.WinnerId = remainingPlayers[0].ParticipantId; state.TurnPlayerId = null;
                    }
                    else if (state.Status == "playing")
                    {
                        // The turn must move off the resigner before the blocked check, because an
                        // eliminated player can never act again.
                        if (state.TurnPlayerId == actorId) AdvanceTurn(state);
                        // The resigner is now eliminated and left out of remainingPlayers, so with
                        // an empty stock the round may already be stuck among those left.
                        if (state.Stock.Count == 0 && remainingPlayers.All(p => !CanPlay(state, p))) EndBlockedRound(state);
                    }
                    else if (state.Status == "roundEnded" && remainingPlayers.All(p => p.IsBot || p.Ready)) BeginRound(state);
                }
                else
                {
                    // In team play this picks the first seat of the other parity, for example seat
                    // 1 when seat 2 resigns. Otherwise it picks the first other player.
                    var opponent = state.Players.First(p => state.TeamPlay ? p.SeatIndex % 2 != actor.SeatIndex % 2 : p.ParticipantId != actorId);
                    state.Status = "completed"; state.WinnerId = opponent.ParticipantId; state.TurnPlayerId = null;
                }
                break;
            case DominoActionKind.VoteToEnd:
                actor.WantsToEnd = true;
                // The match is cancelled only when every active human has voted. Bots and
                // eliminated players are ignored, and a later WithdrawEndVote clears only the
                // actor's own flag.
                if (state.Players.Where(p => !p.IsBot && !p.Eliminated).All(p => p.WantsToEnd)) { state.Status = "cancelled"; state.TurnPlayerId = null; }
                break;
            case DominoActionKind.WithdrawEndVote:
                actor.WantsToEnd = false;
                break;
            default:
                ApplyMove(state, actorId, action, moveSource); break;
        }
        // Runs even after non-move actions such as Ready, so a new round that starts with a bot's
        // turn is played on at once.
        RunBots(state, deferBots ? 0 : 128);
        return state;
    }
    public static bool IsCompleted(DominoState state) => state.Status is "completed" or "cancelled";
    /// <summary>
    /// Builds a per-viewer projection. Other players' hands appear only as counts, and drawn tiles
    /// in the action log are blanked unless the viewer drew them. Spectators get no hand and
    /// ManualDraw false.
    /// </summary>
    public static DominoView View(DominoState state, Guid viewerId, bool spectator = false)
    {
        ArgumentNullException.ThrowIfNull(state);
        var self = state.Players.SingleOrDefault(p => p.ParticipantId == viewerId);
        if (!spectator && self is null) throw new DominoRuleException("NotParticipant");
        return new(state.MatchId, state.RulesVersion, state.Status, state.RoundNumber, viewerId, state.TurnPlayerId, state.WinnerId,
            state.Players.Select(p => new DominoPlayerView(p.ParticipantId, p.SeatIndex, p.IsBot, p.Score, p.Eliminated, p.Hand.Count, p.Ready, p.WantsToEnd, null, p.HasWithdrawn, null, null)).ToArray(),
            spectator ? [] : self!.Hand.ToArray(), state.Board.ToArray(), state.Stock.Count, state.LastRoundResult, state.TeamPlay,
            state.ActionSequence,
            state.LastActions.Select(a => spectator || a.PlayerId != viewerId ? a with { DrawnTile = null } : a).ToArray(),
            null, state.Status == "roundEnded" ? state.NextRoundAtUnixMs : null, OpeningTile(state), !spectator && self!.ManualDraw);
    }
    /// <summary>
    /// Returns the round's first tile only while it is still on the board. The stored OpeningTileId
    /// is preferred, and the log is scanned only when that id is missing.
    /// </summary>
    private static int? OpeningTile(DominoState state)
    {
        if (state.Board.Count == 0) return null;
        if (state.OpeningTileId is { } stored && state.Board.Any(t => t.TileId == stored)) return stored;
        // The Ready entry that BeginRound records marks the round start. The first placed Play
        // after it is the opening tile. If the 64-entry log has already dropped that marker,
        // roundAt is -1 and the result is null.
        var roundAt = state.LastActions.FindLastIndex(a => a.Kind == DominoActionKind.Ready);
        var first = state.LastActions.Skip(roundAt + 1).FirstOrDefault(a => a.Kind == DominoActionKind.Play && a.Placed is not null);
        return roundAt >= 0 && first?.Placed is { } placed && state.Board.Any(t => t.TileId == placed.TileId) ? placed.TileId : null;
    }
    /// <summary>
    /// Starts a round from roundEnded without waiting for votes, readying every player who is
    /// neither eliminated nor withdrawn. Bots then run with a zero choice budget.
    /// </summary>
    public static DominoState StartNextRound(DominoState current)
    {
        var state = DominoJson.Read(DominoJson.ToElement(current));
        if (state.Status != "roundEnded") throw new DominoRuleException("NotAwaitingReady");
        foreach (var player in state.Players.Where(p => !p.Eliminated && !p.HasWithdrawn)) player.Ready = true;
        BeginRound(state);
        RunBots(state, 0); return state;
    }
    /// <summary>
    /// Yields the 28 double-six tiles in order (0,0),(0,1)…(6,6). Each id is the list count before
    /// the add, so ids run 0 to 27.
    /// </summary>
    public static List<DominoTile> Deck()
    {
        var tiles = new List<DominoTile>(28);
        for (var a = 0; a <= 6; a++) for (var b = a; b <= 6; b++) tiles.Add(new(tiles.Count, a, b));
        return tiles;
    }
    /// <summary>
    /// Deals a round: seven tiles to each non-eliminated player in seat order, with the rest
    /// becoming the stock. Four players take all 28 tiles and leave an empty stock; two players
    /// leave 14.
    /// </summary>
    private static void BeginRound(DominoState state)
    {
        state.RoundNumber++;
        // The round number is incremented first, so each round draws a different but reproducible
        // order from the same secret.
        var deck = ShuffledDeck(Convert.FromBase64String(state.ShuffleSecret), state.RoundNumber);
        state.Board.Clear();
        foreach (var player in state.Players)
        {
            player.Hand.Clear(); player.Ready = player.IsBot; player.WantsToEnd = false;
            if (!player.Eliminated) { player.Hand.AddRange(deck.Take(7)); deck.RemoveRange(0, 7); }
        }
        state.Stock = deck; state.DrawsThisTurn = 0; state.NextRoundAtUnixMs = null; state.OpeningTileId = null;
        var active = state.Players.Where(p => !p.Eliminated).ToArray();
        // The starter is NextStarterId, else LastWinnerId, but only if that player is still
        // active. Otherwise it is the lowest-seated active player.
        state.TurnPlayerId = (active.FirstOrDefault(p => p.ParticipantId == (state.NextStarterId ?? state.LastWinnerId)) ?? active[0]).ParticipantId;
        state.NextStarterId = null;
        state.Status = "playing";
        // This Ready entry is the round-start marker that OpeningTile searches for, and its trace
        // reason is round_started.
        Record(state, new(0, DominoActionKind.Ready, state.TurnPlayerId.Value, null, DominoEnd.Right, null, 1, new(null, state.TurnPlayerId, DominoMoveSource.Forced, "round_started")));
    }
    /// <summary>
    /// Works out the trace reason before the move, because ApplyMoveCore changes the board and
    /// DrawsThisTurn. Afterwards the reason is attached to the entry the move just recorded.
    /// </summary>
    private static void ApplyMove(DominoState state, Guid actorId, DominoAction action, DominoMoveSource source = DominoMoveSource.Player)
    {
        var from = state.TurnPlayerId;
        // Draw and Play map directly to a reason. A Pass is labelled opening_requires_double on an
        // empty board when the rules forbid opening draws, draw_limit after two draws under
        // RoundThirtyOne, and stock_empty otherwise.
        var reason = action.Kind == DominoActionKind.Draw ? "no_legal_move_draw" : action.Kind == DominoActionKind.Pass ? state.Board.Count == 0 && DominoRules.RoundThirtyOne(state.RulesVersion) && !DominoRules.OpeningDraws(state.RulesVersion) ? "opening_requires_double" : state.DrawsThisTurn >= 2 && DominoRules.RoundThirtyOne(state.RulesVersion) ? "draw_limit" : "stock_empty" : "tile_played";
        ApplyMoveCore(state, actorId, action);
        // Overwrites the trace on the last log entry with the turn holder before and after the
        // move. Every branch of ApplyMoveCore that returns normally records an entry first.
        state.LastActions[^1] = state.LastActions[^1] with { TurnTrace = new(from, state.TurnPlayerId, source, reason) };
    }
    /// <summary>
    /// Applies one Play, Draw or Pass for the player whose turn it is, then ends the round if it
    /// has become blocked.
    /// </summary>
    private static void ApplyMoveCore(DominoState state, Guid actorId, DominoAction action)
    {
        if (state.Status != "playing" || state.TurnPlayerId != actorId) throw new DominoRuleException("NotYourTurn");
        var player = state.Players.Single(p => p.ParticipantId == actorId);
        if (player.Eliminated) throw new DominoRuleException("Eliminated");
        switch (action.Kind)
        {
            case DominoActionKind.Play:
            {
                var tile = player.Hand.SingleOrDefault(t => t.Id == action.TileId) ?? throw new DominoRuleException("TileNotOwned");
                // Under all-fives rules every placement can score at once, from DominoTable.Score
                // on the updated board, and this is credited to the player's whole side.
                var allFives = DominoTable.IsAllFives(state.RulesVersion);
                var firstTile = state.Board.Count == 0;
                var placed = DominoTable.Place(state.Board, tile, action.End, state.RulesVersion);
                // Only the tile that started an empty board is remembered as the opening tile.
                if (firstTile) state.OpeningTileId = tile.Id;
                player.Hand.Remove(tile);
                var points = allFives ? DominoTable.Score(state.Board, state.RulesVersion) : 0;
                if (points > 0) AddWinningPoints(state, player, points);
                Record(state, new(0, DominoActionKind.Play, actorId, placed, action.End, null, points, null));
                // The match ends mid-round when the mover reaches the winning target outside
                // RoundThirtyOne rules. The standings credit this play's points to the mover's
                // side.
                if (allFives && !DominoRules.RoundThirtyOne(state.RulesVersion) && player.Score >= DominoRules.WinningTarget(state.RulesVersion))
                {
                    state.Status = "completed";
                    state.WinnerId = actorId;
                    state.TurnPlayerId = null;
                    state.LastRoundResult = new(
                        false,
                        actorId,
                        state.Players.Select(p => new DominoRoundStanding(p.ParticipantId, p.Hand.Sum(t => t.Pips), SameSide(state, player, p) ? points : 0, p.Score, false)).ToArray(),
                        null);
                    return;
                }
                else if (DominoRules.RoundThirtyOne(state.RulesVersion) && DominoTable.IsClosed(state.Board, state.RulesVersion))
                {
                    EndBlockedRound(state);
                    // The player who closed the table starts the next round, even
                    // when that player was not emptied and does not win.
                    state.NextStarterId = actorId;
                    // EndBlockedRound builds LastRoundResult before this line runs, so the closer
                    // is stamped onto the result it just made.
                    state.LastRoundResult = state.LastRoundResult with { ClosedById = actorId };
                    return;
                }
                else if (player.Hand.Count == 0) { EndRound(state, player.ParticipantId, false); if (DominoTable.IsClosed(state.Board, state.RulesVersion)) state.LastRoundResult = state.LastRoundResult with { ClosedById = actorId }; return; }
                else if (DominoTable.IsClosed(state.Board, state.RulesVersion)) { EndBlockedRound(state); state.NextStarterId = actorId; state.LastRoundResult = state.LastRoundResult with { ClosedById = actorId }; return; }
                else AdvanceTurn(state);
                break;
            }
            case DominoActionKind.Draw:
            {
                if (CanPlay(state, player)) throw new DominoRuleException("MoveAvailable");
                if (MustPassWithoutDrawing(state)) throw new DominoRuleException("MustPass");
                if (state.Stock.Count == 0) throw new DominoRuleException("StockEmpty");
                // Draws from the front of the stock, and the turn does not pass. The same player
                // may play, draw again or, once the draw limit applies, pass.
                var tile = state.Stock[0]; player.Hand.Add(tile); state.Stock.RemoveAt(0); state.DrawsThisTurn++;
                Record(state, new(0, DominoActionKind.Draw, actorId, null, DominoEnd.Right, tile, 0, null));
                break;
            }
            case DominoActionKind.Pass:
                if (CanPlay(state, player)) throw new DominoRuleException("MoveAvailable");
                // A player may pass only when the stock is empty or the rules forbid drawing now.
                if (state.Stock.Count > 0 && !MustPassWithoutDrawing(state)) throw new DominoRuleException("MustDraw");
                Record(state, new(0, DominoActionKind.Pass, actorId, null, DominoEnd.Right, null, 0, null));
                AdvanceTurn(state); break;
            default: throw new DominoRuleException("InvalidMove");
        }
        var active = state.Players.Where(p => !p.Eliminated).ToArray();
        // Reached only after an ordinary play, a draw or a pass. If the stock is empty and no
        // active player has a legal end, the round is scored as blocked.
        if (state.Stock.Count == 0 && active.All(p => !CanPlay(state, p))) EndBlockedRound(state);
    }
    /// <summary>
    /// Under RoundThirtyOne rules, drawing is barred on an empty board when opening draws are off,
    /// and after two draws in one turn.
    /// </summary>
    private static bool MustPassWithoutDrawing(DominoState state)
        => DominoRules.RoundThirtyOne(state.RulesVersion) && ((state.Board.Count == 0 && !DominoRules.OpeningDraws(state.RulesVersion)) || state.DrawsThisTurn >= 2);
    /// <summary>
    /// Scores a round that nobody can continue. RoundThirtyOne rules charge every active player.
    /// Otherwise the lowest pip total wins, summed per team in team play, and equal lows count as a
    /// tie.
    /// </summary>
    private static void EndBlockedRound(DominoState state)
    {
        var active = state.Players.Where(p => !p.Eliminated).ToArray();
        if (DominoRules.RoundThirtyOne(state.RulesVersion))
        {
            var standings = new List<DominoRoundStanding>();
            foreach (var player in state.Players.Where(p => !p.Eliminated))
            {
                var pips = player.Hand.Sum(t => t.Pips);
                // Rounds pips to the nearest five before conversion: 12 gives (14/5)*5 = 10, and
                // 13 gives (15/5)*5 = 15.
                var lost = DominoRules.FivesPoints((pips + 2) / 5 * 5, state.RulesVersion);
                player.Score -= lost;
                standings.Add(new(player.ParticipantId, pips, -lost, player.Score, false));
            }
            state.LastRoundResult = new(false, null, standings, null);
            state.LastWinnerId = null;
            // The next round starts with whoever last played a tile, as far as the kept log shows.
            // If no Play remains in it, the starter falls back as in BeginRound.
            state.NextStarterId = state.LastActions.LastOrDefault(a => a.Kind == DominoActionKind.Play)?.PlayerId;
            FinishFivesRound(state, null);
            return;
        }
        var eligible = active;
        if (state.TeamPlay)
        {
            var teams = eligible.GroupBy(p => p.SeatIndex % 2).Select(g => new { Players = g.ToArray(), Pips = g.Sum(p => p.Hand.Sum(t => t.Pips)) }).ToArray();
            var minimum = teams.Min(t => t.Pips); var winners = teams.Where(t => t.Pips == minimum).ToArray();
            // A single winning team is represented by its first listed player, and EndRound widens
            // that back to the team by seat parity.
            EndRound(state, winners.Length == 1 ? winners[0].Players[0].ParticipantId : null, winners.Length != 1);
        }
        else
        {
            var minimum = eligible.Min(p => p.Hand.Sum(t => t.Pips)); var winners = eligible.Where(p => p.Hand.Sum(t => t.Pips) == minimum).ToArray();
            EndRound(state, winners.Length == 1 ? winners[0].ParticipantId : null, winners.Length != 1);
        }
    }
    private static bool CanPlay(DominoState state, DominoPlayer player) => player.Hand.Any(tile => DominoTable.LegalEnds(state.Board, tile, state.RulesVersion).Count > 0);
    /// <summary>
    /// Moves the turn to the next non-eliminated seat clockwise and resets the draw count. If
    /// everyone is eliminated, including the current player, it throws instead.
    /// </summary>
    private static void AdvanceTurn(DominoState state)
    {
        state.DrawsThisTurn = 0;
        var seat = state.Players.FindIndex(p => p.ParticipantId == state.TurnPlayerId);
        for (var offset = 1; offset <= state.Players.Count; offset++)
        {
            var candidate = state.Players[(seat + offset) % state.Players.Count];
            if (!candidate.Eliminated) { state.TurnPlayerId = candidate.ParticipantId; return; }
        }
        throw new InvalidOperationException("No eligible participant remains.");
    }
    /// <summary>
    /// In non-fives rules scores are penalties. Each loser adds its own pips, or its team's total
    /// in team play, and reaching 100 eliminates. For example, a loser holding 12 pips at score 90
    /// reaches 102 and is out.
    /// </summary>
    private static void EndRound(DominoState state, Guid? winnerId, bool isTie)
    {
        if (DominoTable.IsAllFives(state.RulesVersion)) { EndFivesRound(state, winnerId, isTie); return; }
        var standings = new List<DominoRoundStanding>();
        var winnerSeat = state.Players.FirstOrDefault(p => p.ParticipantId == winnerId)?.SeatIndex;
        // Eliminated players' hands were emptied by BeginRound and never refilled, so their
        // entries add nothing to these team totals.
        var teamPips = state.Players.GroupBy(p => p.SeatIndex % 2).ToDictionary(g => g.Key, g => g.Sum(p => p.Hand.Sum(t => t.Pips)));
        foreach (var player in state.Players.Where(p => !p.Eliminated))
        {
            var pips = player.Hand.Sum(t => t.Pips);
            // With no winner, winnerSeat is null and the comparison is false, but isTie already
            // makes every delta zero in that case.
            var scoringWinner = state.TeamPlay ? player.SeatIndex % 2 == winnerSeat % 2 : player.ParticipantId == winnerId;
            var delta = isTie || scoringWinner ? 0 : state.TeamPlay ? teamPips[player.SeatIndex % 2] : pips;
            player.Score += delta;
            player.Eliminated = player.Score >= 100;
            standings.Add(new(player.ParticipantId, pips, delta, player.Score, player.Eliminated));
        }
        state.LastRoundResult = new(isTie, winnerId, standings, null); state.LastWinnerId = winnerId; state.NextStarterId = winnerId; state.TurnPlayerId = null;
        foreach (var player in state.Players) player.Ready = player.IsBot;
        var active = state.Players.Where(p => !p.Eliminated).ToArray();
        // The match ends when one player remains, or when in team play every remaining player sits
        // on the same parity.
        var matchOver = active.Length == 1 || (state.TeamPlay && active.Select(p => p.SeatIndex % 2).Distinct().Count() == 1);
        state.Status = matchOver ? "completed" : "roundEnded"; state.WinnerId = matchOver ? active[0].ParticipantId : null;
    }
    /// <summary>
    /// A player is always on its own side. Teams are seats of equal parity, so seats 0 and 2 play
    /// against seats 1 and 3.
    /// </summary>
    private static bool SameSide(DominoState state, DominoPlayer a, DominoPlayer b)
        => ReferenceEquals(a, b) || (state.TeamPlay && a.SeatIndex % 2 == b.SeatIndex % 2);

    private static void AddWinningPoints(DominoState state, DominoPlayer winner, int points)
    {
        foreach (var player in state.Players.Where(p => SameSide(state, winner, p))) player.Score += points;
    }

    /// <summary>
    /// The round winner's side earns the opponents' remaining pips, rounded to the nearest five and
    /// converted by FivesPoints. If opponents hold 13 pips, FivesPoints receives 15. A tie or no
    /// winner earns 0.
    /// </summary>
    private static void EndFivesRound(DominoState state, Guid? winnerId, bool isTie)
    {
        var winner = state.Players.FirstOrDefault(p => p.ParticipantId == winnerId);
        var raw = winner is null || isTie
            ? 0
            : state.Players.Where(p => !p.Eliminated && !SameSide(state, winner, p)).Sum(p => p.Hand.Sum(t => t.Pips));
        var points = DominoRules.FivesPoints((raw + 2) / 5 * 5, state.RulesVersion);
        if (winner is not null) AddWinningPoints(state, winner, points);
        state.LastRoundResult = new(
            isTie,
            winnerId,
            state.Players.Select(p => new DominoRoundStanding(p.ParticipantId, p.Hand.Sum(t => t.Pips), winner is not null && SameSide(state, winner, p) ? points : 0, p.Score, false)).ToArray(),
            null);
        state.LastWinnerId = winnerId;
        state.NextStarterId = winnerId;
        FinishFivesRound(state, winnerId);
    }

    /// <summary>
    /// Decides whether a fives match is over. Outside RoundThirtyOne only the round winner reaching
    /// the target wins. Under RoundThirtyOne it is the sole highest active score at or above the
    /// target, or several tied highest scores on one team.
    /// </summary>
    private static void FinishFivesRound(DominoState state, Guid? roundWinner)
    {
        var eligible = state.Players.Where(p => !p.Eliminated && p.Score >= DominoRules.WinningTarget(state.RulesVersion)).ToArray();
        var highest = eligible.Where(p => p.Score == eligible.Max(x => x.Score)).ToArray();
        state.WinnerId = !DominoRules.RoundThirtyOne(state.RulesVersion)
            ? state.Players.FirstOrDefault(p => p.ParticipantId == roundWinner)?.Score >= DominoRules.WinningTarget(state.RulesVersion) ? roundWinner : null
            : highest.Length == 1 || (highest.Length > 0 && state.TeamPlay && highest.Select(p => p.SeatIndex % 2).Distinct().Count() == 1)
                ? highest[0].ParticipantId
                : null;
        state.Status = state.WinnerId is null ? "roundEnded" : "completed"; state.TurnPlayerId = null;
        // Every human must ready again before the next round. Bots count as ready at once.
        foreach (var player in state.Players) player.Ready = player.IsBot;
    }

    /// <summary>
    /// Lets a caller step bots one decision at a time. It fails unless a bot holds the turn, then
    /// makes at most one bot choice, though forced draws and passes before and after it still run.
    /// </summary>
    public static DominoState AdvanceBot(DominoState current)
    {
        var state = DominoJson.Read(DominoJson.ToElement(current));
        if (state.Status != "playing" || !state.Players.Any(p => p.ParticipantId == state.TurnPlayerId && p.IsBot)) throw new DominoRuleException("NoBotTurn");
        RunBots(state, 1);
        return state;
    }
    private static void RunBots(DominoState state, int budget = 128)
    {
        // The 128-iteration cap is separate from the choice budget. It limits forced moves as
        // well, and exceeding it throws rather than returning a partial state.
        for (var iteration = 0; iteration < 128; iteration++)
        {
            if (state.Status != "playing") return;
            var player = state.Players.Single(p => p.ParticipantId == state.TurnPlayerId);
            if (DominoRules.RoundThirtyOne(state.RulesVersion) && !CanPlay(state, player))
            {
                // On an empty board where nobody can open, and no draw can help, the round ends as
                // a tie with zero deltas and scores left unchanged.
                if (state.Board.Count == 0 && (!DominoRules.OpeningDraws(state.RulesVersion) || state.Stock.Count == 0)
                    && state.Players.Where(p => !p.Eliminated).All(p => !CanPlay(state, p)))
                {
                    state.LastRoundResult = new(
                        true,
                        null,
                        state.Players.Select(p => new DominoRoundStanding(p.ParticipantId, p.Hand.Sum(t => t.Pips), 0, p.Score, false)).ToArray(),
                        null);
                    state.Status = "roundEnded"; state.TurnPlayerId = null;
                    foreach (var p in state.Players) p.Ready = p.IsBot;
                    return;
                }
                // A player who cannot play and may not draw, or finds the stock empty, is passed
                // automatically, whether human or bot.
                if (MustPassWithoutDrawing(state) || state.Stock.Count == 0)
                {
                    ApplyMove(state, player.ParticipantId, new(DominoActionKind.Pass, null, DominoEnd.Right), DominoMoveSource.Forced);
                    continue;
                }
            }
            // A player without a legal end draws automatically while stock remains, and the loop
            // repeats until the player can play or must pass.
            if (state.Stock.Count > 0 && !CanPlay(state, player))
            {
                if (!player.IsBot && player.ManualDraw) return; // human draws via their own action
                ApplyMove(state, player.ParticipantId, new(DominoActionKind.Draw, null, DominoEnd.Right), DominoMoveSource.Forced);
            }
            else
            {
                // A human who can play, or must pass manually outside RoundThirtyOne rules, ends
                // the loop. Only bots consume the choice budget.
                if (!player.IsBot) return;
                if (budget-- <= 0) return;
                // The bot chooses from its own view, so it sees only what that player would see.
                ApplyMove(state, player.ParticipantId, DominoBot.Choose(View(state, player.ParticipantId)), DominoMoveSource.Bot);
            }
        }
        throw new InvalidOperationException("Bot move safety limit exceeded; no state may be committed.");
    }

    /// <summary>
    /// Numbers each entry from the running ActionSequence, starting at 1, and keeps only the newest
    /// 64 entries. Sequence numbers therefore stay increasing after trimming.
    /// </summary>
    private static void Record(DominoState state, DominoLastAction action)
    {
        state.LastActions.Add(action with { Sequence = ++state.ActionSequence });
        if (state.LastActions.Count > 64) state.LastActions.RemoveRange(0, state.LastActions.Count - 64);
    }

    /// <summary>
    /// Fisher–Yates shuffle driven by HMAC-SHA256 over 8 bytes: the round number, then a counter
    /// that never repeats within the shuffle.
    /// </summary>
    private static List<DominoTile> ShuffledDeck(byte[] secret, int round)
    {
        var tiles = Deck(); Span<byte> message = stackalloc byte[8];
        BinaryPrimitives.WriteInt32LittleEndian(message, round);
        var counter = 0;
        for (var i = tiles.Count-1;i>0;i--)
        {
            // Rejection sampling removes modulo bias. For range 28, uint.MaxValue % 28 is 3, so
            // limit is 4294967292, which is 28 × 153391689, and the top four values are redrawn.
            var range = (uint)(i+1); var limit=uint.MaxValue-(uint.MaxValue%range);uint random;
            do{BinaryPrimitives.WriteInt32LittleEndian(message[4..],counter++);random=BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(secret,message));}while(random>=limit);
            var pick=(int)(random%range); (tiles[i],tiles[pick])=(tiles[pick],tiles[i]);
        }
        return tiles;
    }
}
