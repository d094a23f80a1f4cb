/*
 * Runs a game of ninety-nine for two to four seats, keeping every piece of game state in one
 * saved-state record that is replaced through `with` copies while its inner arrays are also
 * changed in place. The constructor stores a 32-byte secret, draws the dealer from it and deals;
 * `Play` checks the move against `LegalPlays`, computes the total with `PreviewTotal`, charges
 * lives through `Penalties`, then either ends the game, redeals, or draws a replacement and passes
 * the turn. Shuffles and dealer choice come from an HMAC-SHA256 counter stream stored in the
 * state, so the same secret and the same moves reproduce the same deals. `Save` and `Restore`
 * deep-copy the arrays, and `Restore` rejects inconsistent states.
 */
using Alsatix.Contracts;

namespace Alsatix.NinetyNine;

public sealed class NinetyNineGame
{
    public const string Hearts = "Hearts", Diamonds = "Diamonds", Clubs = "Clubs", Spades = "Spades";
    private NinetyNineSavedState _state;
    public int PlayerCount => _state.Lives.Length;
    public int CurrentPlayer => _state.CurrentPlayer;
    public int Total => _state.Total;
    public int Direction => _state.Direction;
    public int Round => _state.Round;
    public string RulesVersion => _state.RulesVersion;
    public int? Winner => _state.Winner;
    public int Lives(int seat) => _state.Lives[seat];
    public IReadOnlyList<NinetyNineCardView> Hand(int seat) => _state.Hands[seat].Select(Card).ToArray();
    /// <summary>
    /// Rank is `id % 13 + 1` and suit is `id / 13`, so id 27 gives rank 2 of Clubs.
    /// </summary>
    public static NinetyNineCardView Card(int id)
    {
        if (id is < 0 or >= 52) throw new ArgumentOutOfRangeException(nameof(id));
        return new NinetyNineCardView(id, id % 13 + 1, new[] { Hearts, Diamonds, Clubs, Spades }[id / 13]);
    }
    public NinetyNineGame(int players, byte[]? seed = null, string rulesVersion = "ninety-nine-v2")
    {
        if (!OnlineNinetyNineRules.Supports(rulesVersion)) throw new ArgumentException("Unsupported 99 rules.", nameof(rulesVersion));
        if (players is < 2 or > 4) throw new ArgumentOutOfRangeException(nameof(players));
        // Without a seed, 32 random bytes are used, which makes the game unrepeatable.
        seed ??= System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
        if (seed.Length != 32) throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
        // Every seat starts with 10 lives and an empty hand, and the state must exist before
        // `NextRandom`, which reads its secret and counter.
        _state = new NinetyNineSavedState(rulesVersion, 0, 0, 0, 1, 0, Enumerable.Repeat(10, players).ToArray(), Enumerable.Range(0, players).Select(_ => Array.Empty<int>()).ToArray(), Array.Empty<int>(), Array.Empty<int>(), Convert.ToBase64String(seed), 0, null, 0);
        var dealer = NextRandom(players);
        _state = _state with { Dealer = dealer };
        // `false` keeps the dealer just drawn instead of moving to the next seat.
        Deal(false);
    }
    /// <summary>
    /// The incoming state is cloned before checking, so later changes to the caller's arrays cannot
    /// reach this game.
    /// </summary>
    private NinetyNineGame(NinetyNineSavedState state) { _state = Clone(state); Validate(); }
    public static NinetyNineGame Restore(NinetyNineSavedState state) => new(state);
    public NinetyNineSavedState Save() => Clone(_state);
    /// <summary>
    /// `with` copies only the array references, so each array is copied here by hand.
    /// </summary>
    private static NinetyNineSavedState Clone(NinetyNineSavedState s) => s with { Lives = s.Lives.ToArray(), Hands = s.Hands.Select(h => h.ToArray()).ToArray(), Deck = s.Deck.ToArray(), Discard = s.Discard.ToArray() };

    /// <summary>
    /// Aces and tens add the value the player chose. A two halves an even total above 49 and
    /// doubles any other total, so 60 becomes 30 and 51 becomes 102. Nines hold the total and face
    /// cards add 10. Legality is not checked here.
    /// </summary>
    public static int PreviewTotal(int total, NinetyNinePlay play)
    {
        var rank = Card(play.CardId).Rank;
        return rank switch
        {
            1 or 10 => total + play.Value,
            2 => total > 49 && total % 2 == 0 ? total / 2 : total * 2,
            9 => total,
            11 or 12 or 13 => total + 10,
            _ => total + rank
        };
    }

    /// <summary>
    /// An ace offers 1 or 11, and a ten offers +10, plus −10 only when the total is at least 10 so
    /// it cannot go negative. Other cards carry value 0 because `PreviewTotal` ignores it for them.
    /// The list is empty once the game is won or the seat on turn is out.
    /// </summary>
    public IReadOnlyList<NinetyNinePlay> LegalPlays() =>
        Winner == null && Lives(CurrentPlayer) > 0
            ? Hand(CurrentPlayer).SelectMany(c => c.Rank switch
            {
                1 => Array.Empty<NinetyNinePlay>().Append(new NinetyNinePlay(c.Id, 1)).Append(new NinetyNinePlay(c.Id, 11)),
                10 => Total >= 10 ? new[] { new NinetyNinePlay(c.Id, 10), new NinetyNinePlay(c.Id, -10) } : new[] { new NinetyNinePlay(c.Id, 10) },
                _ => new[] { new NinetyNinePlay(c.Id, 0) }
            }).ToArray()
            : Array.Empty<NinetyNinePlay>();

    public int[] Penalties(int before, int after, int actor) => Penalties(before, after, actor, _state.Lives, RulesVersion);
    /// <summary>
    /// Landing exactly on 33, 66 or 99 costs every other living seat one life, or two at 99.
    /// Otherwise the actor pays for each limit passed: 60 to 100 costs 1 for 66 plus 2 for 99,
    /// which is 3. When the rules version makes leaving a limit free, going from 33 to 40 costs
    /// nothing, and otherwise it costs 1.
    /// </summary>
    public static int[] Penalties(int before, int after, int actor, IReadOnlyList<int> lives, string rulesVersion)
    {
        var result = new int[lives.Count];
        // Falling or unchanged totals, from a nine, a −10 or doubling zero, never cost lives.
        if (after <= before) return result;
        if (after is 33 or 66 or 99)
        {
            var amount = after == 99 ? 2 : 1;
            for (var i = 0; i < lives.Count; i++) if (i != actor && lives[i] > 0) result[i] = amount;
            return result;
        }
        var free = OnlineNinetyNineRules.LeavingLimitIsFree(rulesVersion);
        foreach (var limit in new[] { 33, 66, 99 })
        {
            var amount = limit == 99 ? 2 : 1;
            var crossed = free ? before < limit : before <= limit;
            if (crossed && after > limit) result[actor] += amount;
        }
        return result;
    }

    public NinetyNineResult Play(NinetyNinePlay play)
    {
        var player = CurrentPlayer;
        // A rejected play leaves the state untouched and reports the current round.
        if (!LegalPlays().Contains(play)) return new NinetyNineResult(false, player, null, 0, 0, null, false, Round);
        var oldTotal = Total;
        var newTotal = PreviewTotal(oldTotal, play);
        var completedRound = Round;
        var penalties = Penalties(oldTotal, newTotal, player);
        _state.Hands[player] = _state.Hands[player].Where(c => c != play.CardId).ToArray();
        _state = _state with { Total = newTotal, Discard = [.. _state.Discard, play.CardId], ActionCount = _state.ActionCount + 1 };
        // Lives are clamped at zero, so a 2-life penalty on 1 life just eliminates the seat.
        for (var seat = 0; seat < PlayerCount; seat++) _state.Lives[seat] = Math.Max(0, _state.Lives[seat] - penalties[seat]);
        // Hands of eliminated seats are emptied before the winner check, so a finished state still
        // passes `Validate`.
        ClearEliminatedHands();
        var roundOver = newTotal >= 99;
        if (CheckWinner()) return new NinetyNineResult(true, player, play, oldTotal, newTotal, penalties, roundOver, completedRound);
        // At 99 or more the round ends and is redealt, with no replacement draw or turn pass.
        if (roundOver) Deal(true);
        else
        {
            var rank = Card(play.CardId).Rank;
            // A four reverses play only with more than two living seats, since with two the order
            // is the same either way.
            if (rank == 4 && _state.Lives.Count(l => l > 0) > 2) _state = _state with { Direction = -Direction };
            // Only a surviving player draws, which keeps every living hand at three cards.
            if (Lives(player) > 0) _state.Hands[player] = [.. _state.Hands[player], Draw()];
            var next = NextAlive(player, Direction);
            // A jack skips one living seat: with seats 0, 1 and 2 alive, seat 0's jack passes the
            // turn to seat 2.
            if (rank == 11) next = NextAlive(next, Direction);
            _state = _state with { CurrentPlayer = next };
        }
        return new NinetyNineResult(true, player, play, oldTotal, newTotal, penalties, roundOver, completedRound);
    }

    public bool Resign(int seat)
    {
        // Resigning fails after the game is won, for a seat out of range, or for a seat already
        // out.
        if (Winner != null || seat < 0 || seat >= PlayerCount || Lives(seat) <= 0) return false;
        _state.Lives[seat] = 0;
        ClearEliminatedHands();
        // The turn moves only if the resigning seat held it.
        if (!CheckWinner() && CurrentPlayer == seat) _state = _state with { CurrentPlayer = NextAlive(seat, Direction) };
        return true;
    }
    private void ClearEliminatedHands()
    {
        // The dropped cards go to the discard so all 52 ids stay accounted for.
        for (var i = 0; i < PlayerCount; i++) if (Lives(i) <= 0 && _state.Hands[i].Length != 0) { _state = _state with { Discard = [.. _state.Discard, .. _state.Hands[i]] }; _state.Hands[i] = Array.Empty<int>(); }
    }
    private bool CheckWinner()
    {
        var alive = Enumerable.Range(0, PlayerCount).Where(i => Lives(i) > 0).ToArray();
        if (alive.Length != 1) return false;
        // The winner is also made current player, which keeps `CurrentPlayer` pointing at a living
        // seat.
        _state = _state with { Winner = alive[0], CurrentPlayer = alive[0] }; return true;
    }
    private int NextAlive(int seat, int direction)
    {
        // The search starts one step past `seat` and can return `seat` itself after a full lap.
        // Adding `PlayerCount` keeps the modulo non-negative when the direction is −1.
        for (var i = 0; i < PlayerCount; i++) { seat = (seat + direction + PlayerCount) % PlayerCount; if (Lives(seat) > 0) return seat; }
        throw new InvalidOperationException("No active player.");
    }
    private void Deal(bool rotate)
    {
        // On a redeal the dealer moves to the next living seat in direction 1.
        var dealer = rotate ? NextAlive(_state.Dealer, 1) : _state.Dealer;
        var deck = Enumerable.Range(0, 52).ToArray(); Shuffle(deck);
        _state = _state with { Dealer = dealer, Total = 0, Direction = 1, Round = Round + 1, Deck = deck, Discard = [] };
        for (var i = 0; i < PlayerCount; i++) _state.Hands[i] = Array.Empty<int>();
        // Cards are dealt one at a time in seat order, three rounds, to living seats only.
        for (var n = 0; n < 3; n++) for (var p = 0; p < PlayerCount; p++) if (Lives(p) > 0) _state.Hands[p] = [.. _state.Hands[p], Draw()];
        _state = _state with { CurrentPlayer = NextAlive(dealer, 1) };
    }
    private int Draw()
    {
        // An empty deck is rebuilt from the discard minus its last card, the most recent play,
        // which stays face up.
        if (_state.Deck.Length == 0) { var refreshed = _state.Discard[..^1]; Shuffle(refreshed); _state = _state with { Deck = refreshed, Discard = [_state.Discard[^1]] }; }
        if (_state.Deck.Length == 0) throw new InvalidOperationException("No replacement card.");
        var card = _state.Deck[0]; _state = _state with { Deck = _state.Deck[1..] }; return card;
    }
    private void Shuffle(int[] cards)
    {
        // Fisher–Yates shuffle, with each swap index drawn from the seeded stream.
        for (var i = cards.Length - 1; i > 0; i--) { var j = NextRandom(i + 1); (cards[i], cards[j]) = (cards[j], cards[i]); }
    }
    private int NextRandom(int bound)
    {
        var key = Convert.FromBase64String(_state.RandomSecret);
        Span<byte> counter = stackalloc byte[8];
        // Rejection sampling removes modulo bias. For bound 52, values from 4294967248 upward are
        // redrawn.
        var limit = uint.MaxValue - uint.MaxValue % (uint)bound;
        while (true)
        {
            System.Buffers.Binary.BinaryPrimitives.WriteInt64LittleEndian(counter, _state.RandomCounter);
            // The counter is stored in the state, so a restored game continues the same stream.
            // `checked` throws rather than wrapping around.
            _state = _state with { RandomCounter = checked(_state.RandomCounter + 1) };
            // The first four bytes of the HMAC of the counter, read little-endian, give the
            // candidate value.
            var value = System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian(System.Security.Cryptography.HMACSHA256.HashData(key, counter));
            if (value < limit) return (int)(value % (uint)bound);
        }
    }
    private void Validate()
    {
        if (!OnlineNinetyNineRules.Supports(_state.RulesVersion) || PlayerCount is < 2 or > 4 || _state.Hands.Length != PlayerCount || CurrentPlayer < 0 || CurrentPlayer >= PlayerCount || _state.Dealer < 0 || _state.Dealer >= PlayerCount || Direction is not (-1 or 1) || Total is < 0 or > 198 || Round < 1 || _state.RandomCounter < 0 || Convert.FromBase64String(_state.RandomSecret).Length != 32 || _state.Lives.Any(l => l is < 0 or > 10) || _state.Hands.Any(h => h.Length > 3)) throw new ArgumentException("Invalid 99 state.");
        // Hands, deck and discard together must hold each id from 0 to 51 exactly once.
        var cards = _state.Hands.SelectMany(h => h).Concat(_state.Deck).Concat(_state.Discard).ToArray(); if (cards.Length != 52 || cards.Distinct().Count() != 52 || cards.Any(c => c is < 0 or >= 52)) throw new ArgumentException("Invalid card partition.");
        var alive = Enumerable.Range(0, PlayerCount).Where(i => Lives(i) > 0).ToArray();
        // With a winner, only that seat may be alive. Without one, at least two seats must be
        // alive, the total must be below 99, the seat on turn must be alive, and every living hand
        // must be full. Eliminated seats must hold no cards.
        if (alive.Length == 0 || Winner is int winner && (alive.Length != 1 || alive[0] != winner) || Winner == null && !(alive.Length >= 2 && Total < 99 && Lives(CurrentPlayer) > 0 && alive.All(i => _state.Hands[i].Length == 3)) || Enumerable.Range(0, PlayerCount).Any(i => Lives(i) == 0 && _state.Hands[i].Length > 0)) throw new ArgumentException("Invalid active seats.");
    }
}
