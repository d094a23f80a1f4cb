/*
 * Runs a seeded game of Scopa for two to four seats over a 40-card deck, keeping every mutable
 * value in one ScopaSavedState record that Save and Restore copy deeply. The constructor draws a
 * dealer and starts the first round. Each Play is checked against LegalPlays and moves cards
 * between the hand, the table and the side piles. It then either passes the turn through Advance,
 * which redeals when all active hands are empty, or settles the round once the deck and hands run
 * out. SettleRound awards the points and CheckWinner decides the game; otherwise StartNextRound
 * deals the next round. All randomness comes from an HMAC over a saved counter, so a restored
 * state replays the same shuffles.
 */
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Buffers.Binary;
using Alsatix.Contracts;

namespace Alsatix.Scopa;

public sealed class ScopaGame
{
    /// <summary>
    /// Indexed by id / 10, so ids 0–9 are Hearts, 10–19 Diamonds, 20–29 Clubs and 30–39 Spades.
    /// </summary>
    private static readonly string[] Suits = ["Hearts", "Diamonds", "Clubs", "Spades"];
    /// <summary>
    /// Some steps mutate the arrays inside this record in place and others swap them through
    /// with-expressions, so Save and Restore copy them to keep a caller's record from sharing
    /// arrays with the live game.
    /// </summary>
    private ScopaSavedState _state;

    public int PlayerCount => _state.Hands.Length;
    public int SideCount => _state.Scores.Length;
    public int CurrentPlayer => _state.CurrentPlayer;
    public int Dealer => _state.Dealer;
    public int Round => _state.Round;
    public bool TeamPlay => _state.TeamPlay;
    public bool RoundOver => _state.RoundOver;
    public int? Winner => _state.Winner;
    public string RulesVersion => _state.RulesVersion;
    public bool Fifteen => OnlineScopaRules.IsFifteen(_state.RulesVersion);
    public int DeckCount => _state.Deck.Length;
    public ScopaRoundScore? LastRound => _state.LastRound;

    public int Side(int seat) => OnlineScopaRules.Side(seat, PlayerCount);
    public bool IsOut(int seat) => _state.Out[seat];
    public int Score(int side) => _state.Scores[side];
    public int Sweeps(int side) => _state.Sweeps[side];
    public int HandCount(int seat) => _state.Hands[seat].Length;
    public IReadOnlyList<int> Pile(int side) => _state.Piles[side];
    public IReadOnlyList<int> TableIds => _state.Table;
    public IReadOnlyList<NinetyNineCardView> Table => _state.Table.Select(Card).ToArray();
    public IReadOnlyList<NinetyNineCardView> Hand(int seat) => _state.Hands[seat].Select(Card).ToArray();

    /// <summary>
    /// Ranks run from 1 to 10 within each suit: id 16 gives 16 % 10 + 1 = 7.
    /// </summary>
    public static int Rank(int id) => id % 10 + 1;
    public static bool IsDiamond(int id) => id / 10 == 1;
    public static NinetyNineCardView Card(int id)
    {
        if (id < 0 || id >= 40) throw new ArgumentOutOfRangeException(nameof(id));
        return new(id, Rank(id), Suits[id / 10]);
    }
    /// <summary>
    /// Sets bit id for each card, so ids 0–39 fit in a long; a duplicate id collapses into a single
    /// bit.
    /// </summary>
    public static long Mask(IEnumerable<int> cards) => cards.Aggregate(0L, (mask, id) => mask | (1L << id));
    /// <summary>
    /// Inverse of Mask, listing the set bits in ascending id order.
    /// </summary>
    public static IReadOnlyList<int> Cards(long mask) => Enumerable.Range(0, 40).Where(id => ((mask >> id) & 1) != 0).ToArray();

    public ScopaGame(int players, byte[]? seed = null, string rulesVersion = "scopa-v1")
    {
        if (!OnlineScopaRules.Supports(rulesVersion)) throw new ArgumentException("Unsupported Scopa rules.", nameof(rulesVersion));
        if (players is < 2 or > 4) throw new ArgumentOutOfRangeException(nameof(players));
        // The seed is stored as Base64 in the state and becomes the HMAC key for NextRandom, so a
        // saved game keeps drawing from the same sequence.
        seed ??= RandomNumberGenerator.GetBytes(32);
        if (seed.Length != 32) throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
        var sides = OnlineScopaRules.Sides(players);
        _state = new(rulesVersion, 0, 0, 0, OnlineScopaRules.TeamPlay(players), new int[sides],
            Enumerable.Range(0, players).Select(_ => Array.Empty<int>()).ToArray(), Array.Empty<int>(), Array.Empty<int>(),
            Enumerable.Range(0, sides).Select(_ => Array.Empty<int>()).ToArray(), new int[sides], new bool[players],
            Array.Empty<int>(), Convert.ToBase64String(seed), 0, null, false, null, null, 0);
        // The dealer draw uses the first counter values before StartRound shuffles, so this order
        // fixes which deal a given seed produces.
        var dealer = NextRandom(players);
        _state = _state with { Dealer = dealer };
        StartRound(false);
    }
    /// <summary>
    /// Copies the incoming record before checking it, so later changes to the caller's arrays
    /// cannot reach the game; Validate throws on an inconsistent state.
    /// </summary>
    private ScopaGame(ScopaSavedState state) { _state = Clone(state); Validate(); }
    public static ScopaGame Restore(ScopaSavedState state) => new(state);
    public ScopaSavedState Save() => Clone(_state);
    /// <summary>
    /// Copies every top-level array and each inner hand and pile; LastRound and the scalar members
    /// carry over unchanged through the with-expression.
    /// </summary>
    private static ScopaSavedState Clone(ScopaSavedState s) => s with
    {
        Scores = s.Scores.ToArray(), Hands = s.Hands.Select(h => h.ToArray()).ToArray(), Deck = s.Deck.ToArray(),
        Table = s.Table.ToArray(), Piles = s.Piles.Select(p => p.ToArray()).ToArray(), Sweeps = s.Sweeps.ToArray(),
        Out = s.Out.ToArray(), Removed = s.Removed.ToArray()
    };

    /// <summary>
    /// Returns each possible capture as a bitmask of table ids. In classic mode a same-rank table
    /// card must be taken alone, so subset sums are searched only when no such card exists. In
    /// fifteen mode the captured cards must sum to 15 minus the played rank. An empty result means
    /// the card can only be discarded.
    /// </summary>
    public static IReadOnlyList<long> Captures(int card, IReadOnlyList<int> table, bool fifteen = false)
    {
        var rank = Rank(card);
        if (!fifteen)
        {
            var matches = table.Where(t => Rank(t) == rank).Select(t => 1L << t).ToArray();
            if (matches.Length != 0) return matches;
        }
        var sets = new List<long>();
        // Depth-first search over table positions from index onward, adding a card only while its
        // rank fits the remaining total and recording a mask when the total is exactly zero. A
        // played 7 against table ranks 3, 4, 2, 5 yields {3,4} and {2,5}.
        void Search(int from, int left, long mask)
        {
            if (left == 0) { sets.Add(mask); return; }
            for (var index = from; index < table.Count; index++)
                if (Rank(table[index]) <= left) Search(index + 1, left - Rank(table[index]), mask | (1L << table[index]));
        }
        Search(0, fifteen ? 15 - rank : rank, 0);
        return sets;
    }

    /// <summary>
    /// Yields one play per capture mask for each card in hand, or a single discard with mask 0 when
    /// the card captures nothing, so a card that can capture is never offered as a discard.
    /// </summary>
    public IReadOnlyList<ScopaPlay> LegalPlays()
    {
        if (Winner is not null || RoundOver || IsOut(CurrentPlayer)) return Array.Empty<ScopaPlay>();
        return _state.Hands[CurrentPlayer].SelectMany(card =>
        {
            var captures = Captures(card, _state.Table, Fifteen);
            return captures.Count == 0 ? new[] { new ScopaPlay(card, 0) } : captures.Select(mask => new ScopaPlay(card, mask)).ToArray();
        }).ToArray();
    }

    public ScopaResult Play(ScopaPlay play)
    {
        var seat = CurrentPlayer;
        // An illegal play changes nothing and reports failure for the current seat.
        if (!LegalPlays().Contains(play)) return new(false, seat, null, false, false, Round, 0, null);
        var side = Side(seat);
        var roundBeforeSettling = Round;
        _state.Hands[seat] = _state.Hands[seat].Where(c => c != play.CardId).ToArray();
        // Computed after the card leaves the hand: true means this is the round's last play,
        // because the deck and every active hand are empty.
        var handsEmpty = _state.Deck.Length == 0 && ActiveSeats().All(s => HandCount(s) == 0);
        var sweep = false;
        long roundCapture = 0; int? roundCaptureSide = null;
        if (play.Capture != 0)
        {
            var captured = Cards(play.Capture);
            _state.Piles[side] = [.. _state.Piles[side], play.CardId, .. captured];
            _state = _state with { Table = _state.Table.Except(captured).ToArray(), LastCapture = side };
            // Clearing the table on the round's last play is not a sweep; a sweep otherwise scores
            // a point at once and is counted for the round summary.
            sweep = _state.Table.Length == 0 && !handsEmpty;
            if (sweep) { _state.Scores[side]++; _state.Sweeps[side]++; }
        }
        else _state = _state with { Table = [.. _state.Table, play.CardId] };
        _state = _state with { ActionCount = _state.ActionCount + 1 };
        // SettleRound gives the leftover table cards to the last capturing side and returns their
        // mask, which the result reports together with the round number read before settling.
        if (!handsEmpty) Advance(seat);
        else (roundCapture, roundCaptureSide) = SettleRound();
        return new(true, seat, play, sweep, RoundOver, roundBeforeSettling, roundCapture, roundCaptureSide);
    }

    public void StartNextRound()
    {
        if (!RoundOver || Winner is not null) throw new InvalidOperationException("No round to start.");
        StartRound(true);
    }

    public bool Resign(int seat)
    {
        if (Winner is not null || seat < 0 || seat >= PlayerCount || IsOut(seat)) return false;
        _state.Out[seat] = true;
        _state = _state with { ActionCount = _state.ActionCount + 1 };
        // In team play a resignation ends the game at once for the lowest-numbered seat on another
        // side.
        if (TeamPlay) Finish(Enumerable.Range(0, PlayerCount).First(other => Side(other) != Side(seat)));
        else
        {
            var side = Side(seat);
            // The seat's hand and its side's pile move to Removed, which keeps all 40 ids
            // accounted for; the side also loses any claim to the leftover table cards.
            _state = _state with { Removed = _state.Removed.Concat(_state.Hands[seat]).Concat(_state.Piles[side]).ToArray(), LastCapture = _state.LastCapture == side ? null : _state.LastCapture };
            _state.Hands[seat] = Array.Empty<int>(); _state.Piles[side] = Array.Empty<int>();
            if (CheckWinner() || RoundOver) return true;
            // The turn moves on only if the resigning seat held it, or if no active hand has cards
            // left, in which case Advance redeals or settles.
            if (CurrentPlayer == seat || ActiveSeats().All(other => HandCount(other) == 0)) Advance(seat);
        }
        return true;
    }

    public void EndWithLeader()
    {
        if (Winner is not null) return;
        // Highest score wins and ties go to the lower side number; -1 means no active side, so
        // nothing is finished.
        var side = ActiveSides().OrderByDescending(side => _state.Scores[side]).ThenBy(side => side).FirstOrDefault(-1);
        if (side >= 0) Finish(FirstSeat(side));
    }

    /// <summary>
    /// Scores and the random counter carry over between rounds, while the deck, table, piles,
    /// sweeps and hands are rebuilt. Four table cards come off the shuffled deck before the hands
    /// are dealt.
    /// </summary>
    private void StartRound(bool rotate)
    {
        // Rotation skips seats that are out; the first round keeps the dealer drawn in the
        // constructor.
        var dealer = rotate ? NextActive(_state.Dealer) : _state.Dealer;
        var deck = Enumerable.Range(0, 40).ToArray();
        Shuffle(deck);
        _state = _state with
        {
            Dealer = dealer, Round = Round + 1, Deck = deck[4..], Table = deck[..4],
            Removed = Array.Empty<int>(), LastCapture = null, RoundOver = false,
            Sweeps = new int[SideCount], Piles = Enumerable.Range(0, SideCount).Select(_ => Array.Empty<int>()).ToArray(),
            Hands = Enumerable.Range(0, PlayerCount).Select(_ => Array.Empty<int>()).ToArray()
        };
        Deal();
        _state = _state with { CurrentPlayer = NextActive(dealer) };
    }

    private void Deal()
    {
        // Order starts at the seat after the dealer, ends with the dealer and leaves out seats
        // that are out.
        var order = Enumerable.Range(1, PlayerCount).Select(step => (Dealer + step) % PlayerCount).Where(seat => !IsOut(seat)).ToArray();
        // Up to three cards each, fewer when the deck cannot cover every active seat: 36 cards
        // among 4 seats gives 3 each, and 5 cards among 2 seats gives 2 each.
        var count = Math.Min(3, _state.Deck.Length / order.Length);
        for (var round = 0; round < count; round++)
            foreach (var seat in order) { _state.Hands[seat] = [.. _state.Hands[seat], _state.Deck[0]]; _state = _state with { Deck = _state.Deck[1..] }; }
        // A short deal moves the undealt cards to the table and empties the deck; with 5 cards and
        // 2 seats the 1 leftover goes to the table.
        if (count < 3) _state = _state with { Table = [.. _state.Table, .. _state.Deck], Deck = Array.Empty<int>() };
    }

    private void Advance(int from)
    {
        // Loops because a deal of zero cards each only moves the deck to the table, and the next
        // pass then settles the round.
        while (ActiveSeats().All(seat => HandCount(seat) == 0))
        {
            if (_state.Deck.Length == 0) { SettleRound(); return; }
            Deal();
        }
        var next = NextActive(from);
        // Skips active seats with no cards, so the turn lands on a seat that can play.
        for (; HandCount(next) == 0; next = NextActive(next)) { }
        _state = _state with { CurrentPlayer = next };
    }

    /// <summary>
    /// Leftover table cards go to the last capturing side, or to Removed when no side captured. One
    /// point each then goes for most diamonds, most sevens, most cards and holding id 16, the
    /// Diamonds rank 7.
    /// </summary>
    private (long Capture, int? CaptureSide) SettleRound()
    {
        var captured = Mask(_state.Table);
        var receiver = _state.LastCapture;
        if (receiver is int capturer) _state.Piles[capturer] = [.. _state.Piles[capturer], .. _state.Table];
        else _state = _state with { Removed = [.. _state.Removed, .. _state.Table] };
        _state = _state with { Table = Array.Empty<int>() };
        var sides = ActiveSides().ToArray();
        // Each count is decided by Most, so a tie between active sides awards no point for that
        // category.
        int? bestCard = Most(sides, s => _state.Piles[s].Count(IsDiamond));
        int? carte = Most(sides, s => _state.Piles[s].Count(c => Rank(c) == 7));
        int? cards = Most(sides, s => _state.Piles[s].Length);
        // When id 16 has been removed by a resignation, no side gets this point.
        int? primiera = sides.Where(s => _state.Piles[s].Contains(16)).Select(s => (int?)s).FirstOrDefault();
        var points = new int[SideCount];
        foreach (var award in new[] { bestCard, carte, cards, primiera }) if (award is int side) points[side]++;
        for (var side = 0; side < SideCount; side++) _state.Scores[side] += points[side];
        // A side's round total adds sweeps, which Scores already received during play, to the
        // settlement points; the running score is read after both.
        var round = new ScopaRoundScore(Round, sides.Select(s => new ScopaSideRound(s, _state.Piles[s].Length, _state.Piles[s].Count(IsDiamond), _state.Piles[s].Count(c => Rank(c) == 7), _state.Piles[s].Contains(16), _state.Sweeps[s], points[s] + _state.Sweeps[s], _state.Scores[s])).ToArray(), cards, bestCard, carte, primiera);
        _state = _state with { RoundOver = true, LastRound = round };
        CheckWinner();
        // A mask of 0 and a null side mean the leftover cards left play.
        return (receiver is null ? 0 : captured, receiver);
    }

    /// <summary>
    /// Returns the only side with the highest count, or null on a tie; counts 5, 5 and 3 give null.
    /// </summary>
    private static int? Most(IReadOnlyList<int> sides, Func<int, int> count)
    {
        var best = sides.Max(count);
        var winners = sides.Where(side => count(side) == best).ToArray();
        return winners.Length == 1 ? winners[0] : null;
    }

    private bool CheckWinner()
    {
        var sides = ActiveSides().OrderByDescending(side => _state.Scores[side]).ToArray();
        // A win needs a finished round, a leading score of at least 11 and a lead of at least 2,
        // so 12 to 10 wins but 11 to 10 does not. A lone remaining side wins at once, even
        // mid-round.
        if (sides.Length > 1 && (!RoundOver || _state.Scores[sides[0]] < 11 || _state.Scores[sides[0]] - _state.Scores[sides[1]] < 2)) return false;
        Finish(FirstSeat(sides[0])); return true;
    }

    private void Finish(int seat) => _state = _state with { Winner = seat, CurrentPlayer = seat };
    private int FirstSeat(int side) => Enumerable.Range(0, PlayerCount).First(seat => Side(seat) == side && !IsOut(seat));
    private IEnumerable<int> ActiveSeats() => Enumerable.Range(0, PlayerCount).Where(seat => !IsOut(seat));
    private IEnumerable<int> ActiveSides() => ActiveSeats().Select(Side).Distinct().Order();
    /// <summary>
    /// Walks forward and wraps past the last seat; it returns the starting seat itself when that is
    /// the only active one.
    /// </summary>
    private int NextActive(int seat) { for (var offset = 0; offset < PlayerCount; offset++) { seat = (seat + 1) % PlayerCount; if (!IsOut(seat)) return seat; } throw new InvalidOperationException("No active player."); }
    private void Shuffle(int[] cards)
    {
        // Fisher–Yates: each position from the end swaps with a uniformly drawn position at or
        // before it.
        for (var index = cards.Length - 1; index > 0; index--)
        {
            var other = NextRandom(index + 1);
            (cards[index], cards[other]) = (cards[other], cards[index]);
        }
    }
    /// <summary>
    /// Reads the first four bytes of an HMAC-SHA256 over the little-endian counter, keyed with the
    /// seed, as an unsigned value, then reduces it to the range 0 to bound − 1.
    /// </summary>
    private int NextRandom(int bound)
    {
        var key = Convert.FromBase64String(_state.RandomSecret);
        Span<byte> nonce = stackalloc byte[sizeof(long)];
        // Values at or above ceiling are redrawn so every remainder is equally likely. For bound
        // 3, uint.MaxValue % 3 is 0, so only 4294967295 is redrawn.
        var ceiling = uint.MaxValue - (uint.MaxValue % (uint)bound);
        uint value;
        do
        {
            BinaryPrimitives.WriteInt64LittleEndian(nonce, _state.RandomCounter);
            // The counter advances on every attempt, including rejected ones, and checked
            // arithmetic throws on overflow instead of reusing a counter.
            _state = _state with { RandomCounter = checked(_state.RandomCounter + 1) };
            value = BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(key, nonce));
        } while (value >= ceiling);
        return (int)(value % (uint)bound);
    }

    private void Validate()
    {
        var count = _state.Hands.Length;
        // Lengths must agree with the seat count, indices and counters must lie in range, and no
        // hand may hold more than three cards.
        if (!OnlineScopaRules.Supports(_state.RulesVersion) || count is < 2 or > 4 || _state.Out.Length != count
            || _state.TeamPlay != OnlineScopaRules.TeamPlay(count) || _state.Scores.Length != OnlineScopaRules.Sides(count)
            || _state.Piles.Length != _state.Scores.Length || _state.Sweeps.Length != _state.Scores.Length
            || CurrentPlayer < 0 || CurrentPlayer >= count || Dealer < 0 || Dealer >= count || Round < 1
            || _state.RandomCounter < 0 || Convert.FromBase64String(_state.RandomSecret).Length != 32
            || _state.Scores.Any(s => s < 0) || _state.Sweeps.Any(s => s < 0)
            || _state.Hands.Any(h => h.Length > 3) || (_state.LastCapture is int lastCapture && (lastCapture < 0 || lastCapture >= SideCount))
            || (Winner is int winner && (winner < 0 || winner >= count)))
            throw new ArgumentException("Invalid Scopa state.");
        // Every id from 0 to 39 must appear exactly once across hands, deck, table, piles and
        // Removed.
        var cards = _state.Hands.SelectMany(h => h).Concat(_state.Deck).Concat(_state.Table).Concat(_state.Piles.SelectMany(p => p)).Concat(_state.Removed).ToArray();
        if (cards.Length != 40 || cards.Distinct().Count() != 40 || cards.Any(c => c < 0 || c >= 40)) throw new ArgumentException("Invalid card partition.");
        if (Winner is not null) return;
        var active = ActiveSeats().ToArray();
        // An unfinished game needs two active seats and no cards held by seats that are out. A
        // settled round needs an empty board and a LastRound; an open round needs an active
        // current seat with cards.
        if (active.Length < 2 || Enumerable.Range(0, count).Any(seat => IsOut(seat) && HandCount(seat) != 0) || (RoundOver && (LastRound is null || DeckCount != 0 || _state.Table.Length != 0 || active.Any(seat => HandCount(seat) != 0))) || (!RoundOver && (IsOut(CurrentPlayer) || HandCount(CurrentPlayer) == 0))) throw new ArgumentException("Invalid active seats.");
    }
}
