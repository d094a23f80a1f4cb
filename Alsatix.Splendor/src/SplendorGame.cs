/*
 * Runs one match of a gem-token card game for two to four seats, keeping all state in one record
 * whose arrays are deep-copied before each change. The seeded constructor deals the decks, market
 * and nobles the same way for the same seed. Restore takes in a saved record and rejects it unless
 * every check in Validate holds, and Save hands out a deep copy. Play checks a move's shape and
 * legality against a view of the current seat, applies it, then drives the turn through the
 * return, noble and action phases. The game completes at the end of the round in which a seat
 * reaches 15 points, and Resign can withdraw a seat at any time.
 */
using System.Buffers.Binary;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using Alsatix.Contracts;
namespace Alsatix.Splendor;

public sealed class SplendorGame
{
    /// <summary>
    /// Play and Resign clone this before mutating it, so records handed out by Save or taken in by
    /// Restore never share arrays with the live game.
    /// </summary>
    private SplendorSavedState _s;
    public int PlayerCount => _s.Seats.Length;
    public int CurrentPlayer => _s.CurrentPlayer;
    public bool Completed => _s.Phase == "completed";
    public IReadOnlyList<int> Winners => _s.Winners.ToArray();

    public SplendorGame(int players, byte[]? seed = null)
    {
        if (players is < 2 or > 4) throw new ArgumentOutOfRangeException(nameof(players));
        seed ??= RandomNumberGenerator.GetBytes(32);
        if (seed.Length != 32) throw new ArgumentException("Expected 32-byte seed.", nameof(seed));
        // Each draw hashes the next counter value, so one seed always gives the same sequence of
        // draws.
        long counter = 0;
        int IntFor(int max)
        {
            // limit is the largest multiple of max that does not exceed uint.MaxValue, so accepted
            // values fall evenly on every residue. For example, max = 4 gives limit 4294967292,
            // and the top four values are redrawn with the next counter.
            uint limit = uint.MaxValue - uint.MaxValue % (uint)max;
            while (true)
            {
                var data = new byte[8];
                BinaryPrimitives.WriteInt64LittleEndian(data, counter++);
                uint value = BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(seed, data));
                if (value < limit) return (int)(value % (uint)max);
            }
        }
        int[] Shuffle(IEnumerable<int> ids)
        {
            var a = ids.ToArray();
            // Fisher–Yates shuffle: each position from the end swaps with a uniformly drawn index
            // at or below it.
            for (int i = a.Length - 1; i > 0; i--) { int j = IntFor(i + 1); (a[i], a[j]) = (a[j], a[i]); }
            return a;
        }
        int[] Deck(int level) => Shuffle(SplendorCatalog.AllCards.Where(c => c.Level == level).Select(c => c.Id));
        // Draw order fixes the deal: the level 1, 2 and 3 decks come first, then the nobles, then
        // the first player, all from one counter stream.
        var decks = Enumerable.Range(1, 3).Select(Deck).ToArray();
        // The market starts as four cards per level in level order, so slots 0–3 hold level 1, 4–7
        // level 2 and 8–11 level 3.
        var market = decks.SelectMany(d => d.Take(4)).ToArray();
        decks = decks.Select(d => d.Skip(4).ToArray()).ToArray();
        // There are players + 1 face-up nobles and the rest are unused, which gives the 9 −
        // players unused nobles that Validate requires.
        var nobles = Shuffle(Enumerable.Range(0, 10));
        int firstPlayer = IntFor(players);
        // Each of the five colour piles starts at 4, 5 or 7 for 2, 3 or 4 players, and index 5
        // starts at 5. Validate's conservation check expects these same totals. The drawn seat is
        // both first and current player in round 1.
        _s = new("splendor-v1", firstPlayer, firstPlayer, 1, false, "action",
            new[] { players == 3 ? 5 : players == 2 ? 4 : 7, players == 3 ? 5 : players == 2 ? 4 : 7,
                players == 3 ? 5 : players == 2 ? 4 : 7, players == 3 ? 5 : players == 2 ? 4 : 7,
                players == 3 ? 5 : players == 2 ? 4 : 7, 5 },
            decks, market, nobles.Take(players + 1).ToArray(), nobles.Skip(players + 1).ToArray(),
            Enumerable.Range(0, players).Select(_ => new SplendorSeat(new int[6], [], [], [], false)).ToArray(),
            [], [], 0);
    }

    /// <summary>
    /// Cloning keeps the caller's record from reaching into the game, and Validate throws
    /// ArgumentException on any broken invariant.
    /// </summary>
    private SplendorGame(SplendorSavedState state) { _s = Clone(state); Validate(); }
    public static SplendorGame Restore(SplendorSavedState state) => new(state);
    public SplendorSavedState Save() => Clone(_s);
    /// <summary>
    /// `with` copies only references, so every array, including each seat's, is copied again.
    /// </summary>
    private static SplendorSavedState Clone(SplendorSavedState s) => s with
    {
        Bank = s.Bank.ToArray(), Decks = s.Decks.Select(d => d.ToArray()).ToArray(), Market = s.Market.ToArray(),
        Nobles = s.Nobles.ToArray(), UnusedNobles = s.UnusedNobles.ToArray(), RetiredCards = s.RetiredCards.ToArray(),
        Winners = s.Winners.ToArray(), Seats = s.Seats.Select(p => p with { Tokens = p.Tokens.ToArray(), Purchased = p.Purchased.ToArray(), Reserved = p.Reserved.ToArray(), Nobles = p.Nobles.ToArray() }).ToArray()
    };

    /// <summary>
    /// Card points plus 3 for each noble held.
    /// </summary>
    public int Points(int seat) => _s.Seats[seat].Purchased.Sum(id => SplendorCatalog.Card(id).Points) + _s.Seats[seat].Nobles.Length * 3;
    /// <summary>
    /// Counts purchased cards per bonus colour 0–4; index 5 has no card bonus.
    /// </summary>
    private int[] Bonuses(int seat) => Enumerable.Range(0, 5).Select(c => _s.Seats[seat].Purchased.Count(id => SplendorCatalog.Card(id).Bonus == c)).ToArray();

    public SplendorView Observe(Guid match, Guid viewer, IReadOnlyList<SplendorPlayerView> identities, int viewerSeat, string? status = null, SplendorLastActionView? last = null, IReadOnlyList<SplendorLastActionView>? recent = null)
    {
        var players = identities.Select(p => p with { Withdrawn = _s.Seats[p.SeatIndex].Withdrawn, Points = Points(p.SeatIndex), Tokens = _s.Seats[p.SeatIndex].Tokens.ToArray(), Bonuses = Bonuses(p.SeatIndex), Purchased = _s.Seats[p.SeatIndex].Purchased.ToArray(), Nobles = _s.Seats[p.SeatIndex].Nobles.ToArray(), ReservedCount = _s.Seats[p.SeatIndex].Reserved.Length }).ToArray();
        // players is indexed by seat number here, so identities are expected in seat order. The
        // active participant is null once the game is completed or the status is waiting or
        // cancelled. Reserved cards are shown only for a non-negative viewerSeat.
        var v = new SplendorView(match, "splendor-v1", status ?? (Completed ? "completed" : "playing"), viewer, PlayerCount, CurrentPlayer, Completed || status is "waiting" or "cancelled" ? null : players[CurrentPlayer].ParticipantId, _s.FirstPlayer, _s.Round, _s.FinalRound, _s.Phase, _s.Winner, _s.Winners.Select(i => players[i].ParticipantId).ToArray(), players, _s.Bank.ToArray(), _s.Market.Select(SplendorCatalog.Card).ToArray(), _s.Decks.Select(d => d.Length).ToArray(), _s.Nobles.Select(SplendorCatalog.Noble).ToArray(), viewerSeat >= 0 ? _s.Seats[viewerSeat].Reserved.Select(SplendorCatalog.Card).ToArray() : [], [], last, recent ?? [], null) with { };
        // Legal plays are listed only for the seat whose turn it is, while playing.
        return v with { LegalPlays = viewerSeat == CurrentPlayer && v.Status == "playing" ? SplendorOptions.Legal(v) : [] };
    }
    /// <summary>
    /// Placeholder identities with empty ids let Play and Validate reuse Observe and
    /// SplendorOptions from the current player's point of view.
    /// </summary>
    private SplendorView CurrentView() => Observe(Guid.Empty, Guid.Empty, Enumerable.Range(0, PlayerCount).Select(i => new SplendorPlayerView(Guid.Empty, i, false, true, false, 0, null!, null!, null!, null!, 0, null, null, null)).ToArray(), CurrentPlayer);

    public SplendorResult Play(SplendorMove move)
    {
        int seat = CurrentPlayer;
        // A rejected move returns a failed result with no move and leaves the state untouched.
        if (Completed || _s.Seats[seat].Withdrawn || !ValidShape(move)) return new(false, seat, null);
        var view = CurrentView();
        // Buy and Return carry free token amounts, so they are checked by payment and return rules
        // instead of being matched against the enumerated Legal list. Buy is accepted only in the
        // action phase.
        if (move.Kind == SplendorMoveKind.Buy)
        {
            if (_s.Phase != "action" || !SplendorOptions.ValidPayment(view, move.CardId, move.Tokens)) return new(false, seat, null);
        }
        else if (move.Kind == SplendorMoveKind.Return)
        {
            if (!SplendorOptions.ValidReturn(view, move.Tokens)) return new(false, seat, null);
        }
        else if (!SplendorOptions.Legal(view).Any(m => Same(m, move))) return new(false, seat, null);
        // The clone makes the in-place array changes below land on fresh arrays, leaving the
        // previous record intact.
        _s = Clone(_s);
        // `with` on a seat shares its Tokens array, so token changes made through mine after the
        // seat is replaced below still reach the stored seat.
        var mine = _s.Seats[seat];
        switch (move.Kind)
        {
            case SplendorMoveKind.Take:
                // Transfer(amounts, to, from): a Take moves tokens from the bank to the player.
                Transfer(move.Tokens!, mine.Tokens, _s.Bank);
                break;
            case SplendorMoveKind.Return:
                Transfer(move.Tokens!, _s.Bank, mine.Tokens);
                break;
            case SplendorMoveKind.Reserve:
            {
                int id = move.CardId;
                // A CardId of -1 is a blind reserve of the top card of the chosen level's deck.
                if (id < 0) { id = _s.Decks[move.Level - 1][0]; _s.Decks[move.Level - 1] = _s.Decks[move.Level - 1].Skip(1).ToArray(); }
                else RemoveMarket(id);
                _s.Seats[seat] = mine with { Reserved = [.. mine.Reserved, id] };
                // The index-5 token is granted only while the bank has one; the reserve succeeds
                // either way.
                if (_s.Bank[5] > 0) { _s.Bank[5]--; mine.Tokens[5]++; }
                break;
            }
            case SplendorMoveKind.Buy:
                Transfer(move.Tokens!, _s.Bank, mine.Tokens);
                // A reserved card leaves the reserve, while a market card is refilled from its
                // deck by RemoveMarket.
                if (mine.Reserved.Contains(move.CardId)) _s.Seats[seat] = mine with { Reserved = mine.Reserved.Where(id => id != move.CardId).ToArray(), Purchased = [.. mine.Purchased, move.CardId] };
                else { RemoveMarket(move.CardId); _s.Seats[seat] = mine with { Purchased = [.. mine.Purchased, move.CardId] }; }
                break;
            case SplendorMoveKind.Noble:
                TakeNoble(move.NobleId);
                break;
        }
        _s = _s with { ActionCount = _s.ActionCount + 1 };
        // Choosing a noble ends the turn directly; other moves go through ResolveTurn, which may
        // stop in the return or noble phase.
        if (move.Kind == SplendorMoveKind.Noble) FinishTurn(); else ResolveTurn();
        // The move is echoed with a copied token array.
        return new(true, seat, move with { Tokens = move.Tokens?.ToArray() });
    }
    /// <summary>
    /// Token arrays need six entries of 0–10 and card ids 0–89. A reserve names either a market
    /// card with Level 0 or a blind deck with CardId -1 and Level 1–3.
    /// </summary>
    private static bool ValidShape(SplendorMove m) => Enum.IsDefined(m.Kind) && m.Kind switch
    {
        SplendorMoveKind.Take or SplendorMoveKind.Return => m.CardId == -1 && m.Level == 0 && m.NobleId == -1 && m.Tokens?.Length == 6 && m.Tokens.All(t => t is >= 0 and <= 10),
        SplendorMoveKind.Buy => m.CardId is >= 0 and < 90 && m.Level == 0 && m.NobleId == -1 && m.Tokens?.Length == 6 && m.Tokens.All(t => t is >= 0 and <= 10),
        SplendorMoveKind.Reserve => m.NobleId == -1 && m.Tokens == null && (m.CardId is >= 0 and < 90 && m.Level == 0 || m.CardId == -1 && m.Level is >= 1 and <= 3),
        SplendorMoveKind.Noble => m.CardId == -1 && m.Level == 0 && m.NobleId is >= 0 and < 10 && m.Tokens == null,
        SplendorMoveKind.Pass => m.CardId == -1 && m.Level == 0 && m.NobleId == -1 && m.Tokens == null,
        _ => false
    };
    /// <summary>
    /// Null token arrays match only each other; otherwise the entries are compared in order.
    /// </summary>
    public static bool Same(SplendorMove a, SplendorMove b) => a.Kind == b.Kind && a.CardId == b.CardId && a.Level == b.Level && a.NobleId == b.NobleId && (a.Tokens == null && b.Tokens == null || a.Tokens != null && b.Tokens != null && a.Tokens.SequenceEqual(b.Tokens));
    /// <summary>
    /// Adds each amount to `to` and subtracts it from `from`, with no balance checks, so callers
    /// must validate amounts first.
    /// </summary>
    private static void Transfer(int[] amounts, int[] to, int[] from) { for (int i = 0; i < 6; i++) { to[i] += amounts[i]; from[i] -= amounts[i]; } }
    /// <summary>
    /// While the deck lasts, the freed slot is refilled in place, which keeps four cards per level.
    /// Once the deck is empty, the slot is dropped and the market shrinks.
    /// </summary>
    private void RemoveMarket(int id) { int i = Array.IndexOf(_s.Market, id); int level = SplendorCatalog.Card(id).Level - 1; if (_s.Decks[level].Length > 0) { _s.Market[i] = _s.Decks[level][0]; _s.Decks[level] = _s.Decks[level].Skip(1).ToArray(); } else _s = _s with { Market = _s.Market.Where(c => c != id).ToArray() }; }
    private void TakeNoble(int id) { var p = _s.Seats[CurrentPlayer]; _s.Seats[CurrentPlayer] = p with { Nobles = [.. p.Nobles, id] }; _s = _s with { Nobles = _s.Nobles.Where(n => n != id).ToArray() }; }
    private void ResolveTurn()
    {
        // Holding more than 10 tokens keeps the same player in the return phase, and the accepted
        // Return runs ResolveTurn again before any noble is checked.
        if (_s.Seats[CurrentPlayer].Tokens.Sum() > 10) { _s = _s with { Phase = "return" }; return; }
        var bonuses = Bonuses(CurrentPlayer);
        // A noble qualifies when each colour bonus meets its cost for that colour.
        var eligible = _s.Nobles.Where(id => SplendorCatalog.Noble(id).Cost.Select((n, c) => bonuses[c] >= n).All(x => x)).ToArray();
        // Two or more qualifying nobles need a Noble move to choose one, while a single one is
        // taken automatically.
        if (eligible.Length > 1) { _s = _s with { Phase = "noble" }; return; }
        if (eligible.Length == 1) TakeNoble(eligible[0]);
        FinishTurn();
    }
    /// <summary>
    /// FinalRound stays set once any seat reaches 15 points.
    /// </summary>
    private void FinishTurn() { _s = _s with { FinalRound = _s.FinalRound || Points(CurrentPlayer) >= 15, Phase = "action" }; Advance(); }
    private void Advance()
    {
        int next = CurrentPlayer;
        // Stepping onto FirstPlayer closes a round, which either completes the game or increments
        // Round, and withdrawn seats are skipped. For example, with 3 seats, first player 1 and
        // current player 0, the next seat 1 closes the round, so every seat gets the same number
        // of turns.
        do { next = (next + 1) % PlayerCount; if (next == _s.FirstPlayer) { if (_s.FinalRound) { Complete(); return; } _s = _s with { Round = _s.Round + 1 }; } } while (_s.Seats[next].Withdrawn);
        _s = _s with { CurrentPlayer = next, Phase = "action" };
    }
    private void Complete()
    {
        // Among non-withdrawn seats the highest score wins, and ties go to fewest purchased cards.
        // For example, 16 points on 10 cards, 16 points on 8 cards and 14 points give a single
        // winner, the 8-card seat.
        var active = Enumerable.Range(0, PlayerCount).Where(i => !_s.Seats[i].Withdrawn).ToArray();
        int best = active.Max(Points);
        var leaders = active.Where(i => Points(i) == best).ToArray();
        int fewest = leaders.Min(i => _s.Seats[i].Purchased.Length);
        _s = _s with { Phase = "completed", Winners = leaders.Where(i => _s.Seats[i].Purchased.Length == fewest).ToArray() };
    }
    public bool Resign(int seat)
    {
        if (Completed || seat < 0 || seat >= PlayerCount || _s.Seats[seat].Withdrawn) return false;
        _s = Clone(_s); var p = _s.Seats[seat];
        // All of the seat's tokens return to the bank, leaving it at zero as Validate requires for
        // withdrawn seats.
        Transfer(p.Tokens.ToArray(), _s.Bank, p.Tokens);
        // Reserved cards go out of play but stay in RetiredCards, so the card partition check
        // still sees all 90 ids.
        _s = _s with { RetiredCards = [.. _s.RetiredCards, .. p.Reserved] };
        _s.Seats[seat] = p with { Reserved = [], Withdrawn = true };
        var active = Enumerable.Range(0, PlayerCount).Where(i => !_s.Seats[i].Withdrawn).ToArray();
        // The last remaining seat wins outright regardless of points. Otherwise the turn moves on
        // if the resigning seat was the one to play.
        if (active.Length == 1) _s = _s with { Phase = "completed", Winners = active };
        else if (seat == CurrentPlayer) Advance();
        return true;
    }
    private void Validate()
    {
        if (_s.RulesVersion != "splendor-v1" || PlayerCount is < 2 or > 4 || CurrentPlayer < 0 || CurrentPlayer >= PlayerCount || _s.FirstPlayer < 0 || _s.FirstPlayer >= PlayerCount || _s.Round < 1 || _s.ActionCount < 0 || _s.Bank.Length != 6 || _s.Decks.Length != 3 || _s.Phase is not ("action" or "return" or "noble" or "completed")) throw new ArgumentException("Invalid saved game.");
        // Thirteen is the most a seat can hold: ten plus a three-token take awaiting return.
        if (_s.Seats.Any(p => p.Tokens.Length != 6 || p.Tokens.Any(t => t < 0) || p.Tokens.Sum() > 13 || p.Reserved.Length > 3) || _s.Bank.Any(t => t < 0)) throw new ArgumentException("Invalid resources.");
        // Bank plus seat holdings must equal each pile's starting size.
        for (int c = 0; c < 6; c++) { int expected = c == 5 ? 5 : PlayerCount == 2 ? 4 : PlayerCount == 3 ? 5 : 7; if (_s.Bank[c] + _s.Seats.Sum(p => p.Tokens[c]) != expected) throw new ArgumentException("Token conservation violated."); }
        // Every card id 0–89 appears exactly once across decks, market, retired, purchased and
        // reserved cards.
        if (!_s.Decks.SelectMany(d => d).Concat(_s.Market).Concat(_s.RetiredCards).Concat(_s.Seats.SelectMany(p => p.Purchased.Concat(p.Reserved))).Order().ToArray().SequenceEqual(Enumerable.Range(0, 90))) throw new ArgumentException("Card partition violated.");
        // Deck cards must match their level, and the market holds at most four per level, exactly
        // four while that level's deck is non-empty.
        for (int level = 0; level < 3; level++) if (_s.Decks[level].Any(id => SplendorCatalog.Card(id).Level != level + 1) || _s.Market.Count(id => SplendorCatalog.Card(id).Level == level + 1) > 4 || _s.Decks[level].Length > 0 && _s.Market.Count(id => SplendorCatalog.Card(id).Level == level + 1) != 4) throw new ArgumentException("Invalid market.");
        if (!_s.Nobles.Concat(_s.UnusedNobles).Concat(_s.Seats.SelectMany(p => p.Nobles)).Order().ToArray().SequenceEqual(Enumerable.Range(0, 10))) throw new ArgumentException("Noble partition violated.");
        // Each owned noble must still be covered by its owner's bonuses.
        if (_s.UnusedNobles.Length != 9 - PlayerCount || _s.Seats.Where((p, i) => p.Nobles.Any(id => SplendorCatalog.Noble(id).Cost.Where((n, c) => Bonuses(i)[c] < n).Any())).Any()) throw new ArgumentException("Invalid noble ownership.");
        if (_s.Seats.All(p => p.Withdrawn) || !Completed && _s.Seats[CurrentPlayer].Withdrawn || Completed != (_s.Winners.Length > 0) || _s.Winners.Distinct().Count() != _s.Winners.Length || _s.Winners.Any(i => i < 0 || i >= PlayerCount || _s.Seats[i].Withdrawn)) throw new ArgumentException("Invalid result.");
        // Only the current seat in the return phase may exceed 10 tokens, and that phase requires
        // it to.
        if (!Completed && Enumerable.Range(0, PlayerCount).Where((_, i) => i != CurrentPlayer || _s.Phase != "return").Any(p => _s.Seats[p].Tokens.Sum() > 10) || _s.Phase == "return" && _s.Seats[CurrentPlayer].Tokens.Sum() <= 10) throw new ArgumentException("Invalid turn phase.");
        if (_s.Seats.Any(p => p.Withdrawn && (p.Tokens.Sum() != 0 || p.Reserved.Length != 0))) throw new ArgumentException("Withdrawn resources retained.");
        // The noble phase is valid only when there are at least two choices to make.
        if (_s.Phase == "noble" && SplendorOptions.Legal(CurrentView()).Count < 2) throw new ArgumentException("Invalid noble choice.");
        if (Completed)
        {
            var active = Enumerable.Range(0, PlayerCount).Where(i => !_s.Seats[i].Withdrawn).ToArray();
            int high = active.Max(Points);
            var leaders = active.Where(i => Points(i) == high).ToArray();
            int fewest = leaders.Min(i => _s.Seats[i].Purchased.Length);
            // Winners are recomputed with the same rule as Complete and must match as a set.
            if (!_s.Winners.Order().SequenceEqual(leaders.Where(i => _s.Seats[i].Purchased.Length == fewest).Order())) throw new ArgumentException("Invalid winners.");
        }
    }
}
