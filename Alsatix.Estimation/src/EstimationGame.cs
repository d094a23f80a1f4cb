/*
 * Runs a four-seat Estimation card game round by round: each round deals a shuffled 52-card deck,
 * holds a calling auction for tricks and trump, collects every seat's trick estimate, then plays
 * thirteen tricks and scores them. All progress lives in one EstimationSavedState record, which
 * the methods replace with `with` copies or change through its arrays, while Save and Restore hand
 * out and take in deep copies. Randomness comes from an HMAC-SHA256 counter stream keyed by a
 * stored 32-byte secret, so a saved state reproduces its later deals. Callers read LegalMoves,
 * submit one with Play, and call StartNextRound after each round until Winner is set after round
 * four.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Alsatix.Contracts;

namespace Alsatix.Estimation;

public sealed class EstimationGame {
    public const string Identifier = "estimation";
    public const string SavedGameKey = "estimation.local.v1";
    public const string Calling = "calling";
    public const string Estimating = "estimating";
    public const string Playing = "playing";
    /// <summary>
    /// The only game state; Play, Resign and SettleRound write into its arrays in place, which is
    /// why Save and Restore go through Clone.
    /// </summary>
    private EstimationSavedState _state;
    public int PlayerCount => 4;

    public int CurrentPlayer => _state.CurrentPlayer;
    public int Dealer => _state.Dealer;
    public int Round => _state.Round;
    public string Phase => _state.Phase;
    public bool RoundOver => _state.RoundOver;
    public int? Winner => _state.Winner;
    public string RulesVersion => _state.RulesVersion;
    public int Caller => _state.Caller;
    public int CallTricks => _state.CallTricks;
    public int Trump => _state.Trump;
    public int Leader => _state.Leader;
    public int? LastTrickWinner => _state.LastTrickWinner;
    public EstimationRoundScore? LastRound => _state.LastRound;

    public bool IsOut(int seat) => _state.Out[seat];
    public int Score(int seat) => _state.Scores[seat];
    public int Estimate(int seat) => _state.Estimates[seat];
    public int Tricks(int seat) => _state.Tricks[seat];
    public bool Passed(int seat) => _state.Passed[seat];
    public int HandCount(int seat) => _state.Hands[seat].Length;
    public IReadOnlyList<int> HandIds(int seat) => _state.Hands[seat];
    public IReadOnlyList<NinetyNineCardView> Hand(int seat) =>
        _state.Hands[seat].Select(OnlineEstimationRules.Card).ToArray();
    public IReadOnlyList<int> TrickIds => _state.Trick;
    /// <summary>
    /// Trick position i belongs to seat (leader + i) % 4; with leader 3 the cards map to seats 3,
    /// 0, 1, 2.
    /// </summary>
    public IReadOnlyList<EstimationTrickCard> Trick => Seated(_state.Trick, _state.Leader);
    public IReadOnlyList<EstimationTrickCard> LastTrick =>
        _state.LastTrick is { } cards && _state.LastTrickLeader is { } leader ? Seated(cards, leader) : Array.Empty<EstimationTrickCard>();
    private static EstimationTrickCard[] Seated(int[] cards, int leader) =>
        cards.Select((card, index) => new EstimationTrickCard((leader + index) % 4, OnlineEstimationRules.Card(card))).ToArray();

    public EstimationGame(byte[]? seed = null, string rulesVersion = "estimation-v1") {
        if (!OnlineEstimationRules.Supports(rulesVersion)) throw new ArgumentException("Unsupported Estimation rules.", nameof(rulesVersion));
        seed ??= RandomNumberGenerator.GetBytes(32);
        if (seed.Length != 32) throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
        // A placeholder state has to exist before the dealer is drawn, because NextRandom reads
        // the secret and counter from _state; Round starts at 0 so StartRound raises it to 1.
        _state = new EstimationSavedState(rulesVersion, 0, 0, 0, Calling, new int[4] { 0, 0, 0, 0 },
            new int[4], Empty(), new int[4], new bool[4], -1, 0, 0, new[] { 0, 0, 0, 0 },
            Array.Empty<int>(), 0, new bool[4], Convert.ToBase64String(seed), 0L);
        // The dealer draw consumes the first values of the random stream, before the deck shuffle
        // uses any.
        var dealer = NextRandom(4);
        _state = _state with { Dealer = dealer };
        StartRound(rotate: false);
    }

    /// <summary>
    /// Restored states are deep-copied, then checked by Validate, which throws ArgumentException on
    /// any inconsistency.
    /// </summary>
    private EstimationGame(EstimationSavedState state) {
        _state = Clone(state);
        Validate();
    }

    public static EstimationGame Restore(EstimationSavedState state) => new(state);
    public EstimationSavedState Save() => Clone(_state);

    private static int[][] Empty() => Enumerable.Range(0, 4).Select(_ => Array.Empty<int>()).ToArray();

    /// <summary>
    /// Copies every mutable array so that in-place writes during play never reach a record held by
    /// a caller.
    /// </summary>
    private static EstimationSavedState Clone(EstimationSavedState s) {
        EstimationSavedState c = s with { Scores = s.Scores.ToArray(), Made = s.Made.ToArray(),
        Hands = s.Hands.Select(h => h.ToArray()).ToArray(),
        Estimates = s.Estimates.ToArray(),
        Passed = s.Passed.ToArray(),
        Tricks = s.Tricks.ToArray(),
        Trick = s.Trick.ToArray(),
        Out = s.Out.ToArray(),
        LastTrick = s.LastTrick?.ToArray() };
        return c;
    }

    public int ForbiddenEstimate {
        get {
            // Applies only when exactly one seat has not yet estimated; that seat may not bring
            // the total to 13. Example: estimates 5, 3 and 4 sum to 12, so 1 is forbidden; -1
            // means no restriction, and it can never match a legal value.
            if (Phase != Estimating || _state.Estimates.Count(e => e < 0) != 1) return -1;
            int remaining = 13 - _state.Estimates.Where(e => e >= 0).Sum();
            return remaining < 0 || remaining > CallTricks ? -1 : remaining;
        }
    }

    public IReadOnlyList<EstimationMove> LegalMoves() {
        if (Winner is not null || RoundOver) return Array.Empty<EstimationMove>();
        int seat = CurrentPlayer;
        switch (Phase) {
            case Calling: {
                // With no caller yet, the lowest call is 4 tricks with trump 0; otherwise bids
                // must exceed the standing call's encoded value.
                int first = Caller < 0 ? OnlineEstimationRules.CallValue(4, 0) : OnlineEstimationRules.CallValue(CallTricks, Trump) + 1;
                // Encoded values run up to 13 tricks with trump 4 and are split back as value / 5
                // and value % 5; once the top call stands, the count is zero and only Pass
                // remains.
                var calls = Enumerable.Range(first, Math.Max(0, OnlineEstimationRules.CallValue(13, 4) - first + 1))
                    .Select(value => EstimationMove.Call(value / 5, value % 5));
                // If nobody has called and the other three seats have passed, the last seat loses
                // the Pass option and must call.
                if (!(Caller < 0 && Enumerable.Range(0, 4).Count(other => other != seat && _state.Passed[other]) == 3))
                    return new[] { EstimationMove.Pass }.Concat(calls).ToArray();
                return calls.ToArray();
            }
            case Estimating: {
                int forbidden = ForbiddenEstimate;
                return Enumerable.Range(0, CallTricks + 1).Where(tricks => tricks != forbidden).Select(EstimationMove.Estimate).ToArray();
            }
            default: {
                int[] hand = _state.Hands[seat];
                // A seat must follow the suit of the trick's first card when it holds one;
                // leading, or holding none of that suit, allows any card.
                int[] follow = _state.Trick.Length == 0 ? Array.Empty<int>() : hand.Where(card => OnlineEstimationRules.Suit(card) == OnlineEstimationRules.Suit(_state.Trick[0])).ToArray();
                int[] allowed = follow.Length == 0 ? hand : follow;
                return allowed.Select(EstimationMove.Card).ToArray();
            }
        }
    }

    public EstimationResult Play(EstimationMove move) {
        int actor = CurrentPlayer;
        int round = Round;
        // An illegal move is refused with a failed result and changes nothing, ActionCount
        // included.
        if (!LegalMoves().Contains(move)) return new EstimationResult(false, actor, null, false, null, false, round);
        _state = _state with { ActionCount = _state.ActionCount + 1 };

        switch (move.Kind) {
            case EstimationMoveKind.Pass:
                _state.Passed[actor] = true;
                return new EstimationResult(true, actor, move, CloseCalling(actor), null, false, round);
            case EstimationMoveKind.Call:
                _state = _state with { Caller = actor, CallTricks = move.Tricks, Trump = move.Trump };
                return new EstimationResult(true, actor, move, CloseCalling(actor), null, false, round);
            case EstimationMoveKind.Estimate:
                _state.Estimates[actor] = move.Tricks;
                // Once every seat has an estimate, play starts with the caller leading; otherwise
                // the turn passes clockwise to the next seat still lacking one.
                if (_state.Estimates.All(e => e >= 0))
                    _state = _state with { Phase = Playing, CurrentPlayer = Caller, Leader = Caller };
                else _state = _state with { CurrentPlayer = NextWithout(actor, seat => _state.Estimates[seat] >= 0) };
                return new EstimationResult(true, actor, move, false, null, false, round);
        }

        // Only card moves reach this point, since every other kind returns inside the switch.
        _state.Hands[actor] = _state.Hands[actor].Where(card => card != move.CardId).ToArray();
        _state = _state with { Trick = _state.Trick.Concat(new[] { move.CardId }).ToArray() };
        // Until four cards are down, the turn simply moves clockwise.
        if (_state.Trick.Length < 4) {
            _state = _state with { CurrentPlayer = (actor + 1) % 4 };
            return new EstimationResult(true, actor, move, false, null, false, round);
        }
        int winner = TrickWinner(_state.Trick, _state.Leader, Trump);
        _state.Tricks[winner]++;
        _state = _state with { LastTrick = _state.Trick, LastTrickLeader = _state.Leader, LastTrickWinner = winner,
            Trick = Array.Empty<int>(), Leader = winner, CurrentPlayer = winner };
        // All hands shrink together, so an empty hand for the trick winner means all thirteen
        // tricks are done.
        if (_state.Hands[winner].Length != 0) return new EstimationResult(true, actor, move, false, winner, false, round);
        SettleRound();
        return new EstimationResult(true, actor, move, false, winner, true, round);
    }

    public static int TrickWinner(IReadOnlyList<int> cards, int leader, int trump) {
        int best = 0;
        // Starts from the led card and replaces the best whenever a later card beats it, then
        // converts the index to a seat; leader 2 with best index 3 gives seat 1.
        for (int i = 1; i < cards.Count; i++) if (Beats(cards[i], cards[best], trump)) best = i;
        return (leader + best) % 4;
    }

    /// <summary>
    /// A card of another suit wins only if it is trump, so an off-suit non-trump card never takes
    /// the trick.
    /// </summary>
    public static bool Beats(int card, int winning, int trump) =>
        OnlineEstimationRules.Suit(card) == OnlineEstimationRules.Suit(winning)
            ? OnlineEstimationRules.Strength(card) > OnlineEstimationRules.Strength(winning)
            : OnlineEstimationRules.Suit(card) == trump;

    /// <summary>
    /// Returns true when calling ends: a call stands and only one seat has not passed. The caller's
    /// estimate is then fixed to the called tricks, and estimating starts at the seat after the
    /// caller.
    /// </summary>
    private bool CloseCalling(int actor) {
        int[] active = Enumerable.Range(0, 4).Where(seat => !_state.Passed[seat]).ToArray();
        if (Caller >= 0 && active.Length == 1) {
            var estimates = Enumerable.Repeat(-1, 4).ToArray();
            estimates[Caller] = CallTricks;
            _state = _state with { Phase = Estimating, Estimates = estimates,
                CurrentPlayer = NextWithout(Caller, seat => seat == Caller) };
            return true;
        }
        _state = _state with { CurrentPlayer = NextWithout(actor, seat => _state.Passed[seat]) };
        return false;
    }

    /// <summary>
    /// Scans clockwise from the seat after `from`, reaching `from` itself last, and throws if every
    /// seat is skipped.
    /// </summary>
    private static int NextWithout(int from, Func<int, bool> skip) {
        for (int i = 1; i <= 4; i++) {
            int seat = (from + i) % 4;
            if (!skip(seat)) return seat;
        }
        throw new InvalidOperationException("No seat to act.");
    }

    public void StartNextRound() {
        if (!RoundOver || Winner is not null) throw new InvalidOperationException("No round to start.");
        StartRound(rotate: true);
    }

    /// <summary>
    /// Marks the seat out and counts the action without changing whose turn it is; if all four are
    /// out, the game finishes at once.
    /// </summary>
    public bool Resign(int seat) {
        if (Winner is not null || seat < 0 || seat >= 4 || IsOut(seat)) return false;
        _state.Out[seat] = true;
        _state = _state with { ActionCount = _state.ActionCount + 1 };
        if (_state.Out.All(o => o)) Finish(Leading(includeOut: true));
        return true;
    }

    public void EndWithLeader() {
        // Out seats are excluded from the ranking unless every seat is out, because Leading would
        // have no candidate otherwise.
        if (Winner is null) Finish(Leading(includeOut: _state.Out.All(o => o)));
    }

    private void StartRound(bool rotate) {
        int[] deck = Enumerable.Range(0, 52).ToArray();
        Shuffle(deck);
        int dealer = rotate ? (Dealer + 1) % 4 : Dealer;
        // Each seat receives 13 consecutive cards of the shuffled deck, sorted by id; the seat
        // left of the dealer both opens the calling and leads.
        _state = _state with { Dealer = dealer, Round = Round + 1, Phase = Calling, RoundOver = false,
            Caller = -1, CallTricks = 0, Trump = 0, Hands = Enumerable.Range(0, 4)
                .Select(seat => deck.Skip(seat * 13).Take(13).Order().ToArray()).ToArray(),
            Estimates = Enumerable.Repeat(-1, 4).ToArray(), Passed = new bool[4], Tricks = new int[4], Trick = Array.Empty<int>(),
            LastTrick = null, LastTrickLeader = null, LastTrickWinner = null,
            Leader = (dealer + 1) % 4, CurrentPlayer = (dealer + 1) % 4 };
    }

    /// <summary>
    /// A made estimate scores 10 plus the estimate, or 20 plus it for the caller; a miss loses the
    /// difference, plus 10 more for the caller. A caller who bids 6 and takes 4 gets -12, and a
    /// non-caller who estimates 3 and takes 3 gets 13.
    /// </summary>
    public static int RoundPoints(int estimate, int tricks, bool caller) =>
        estimate != tricks ? -Math.Abs(estimate - tricks) - (caller ? 10 : 0) : (caller ? 20 : 10) + estimate;

    private void SettleRound() {
        int[] made = Enumerable.Range(0, 4).Where(seat => _state.Estimates[seat] == _state.Tricks[seat]).ToArray();
        int[] points = Enumerable.Range(0, 4).Select(seat =>
            RoundPoints(_state.Estimates[seat], _state.Tricks[seat], seat == Caller)).ToArray();
        // A lone seat that made its estimate earns a 10-point bonus; when exactly three made
        // theirs, the one that missed loses an extra 10.
        if (made.Length == 1) points[made[0]] += 10;
        if (made.Length == 3) points[Enumerable.Range(0, 4).Single(seat => !made.Contains(seat))] -= 10;
        for (int seat = 0; seat < 4; seat++) _state.Scores[seat] += points[seat];
        foreach (int seat in made) _state.Made[seat]++;
        var result = new EstimationRoundScore(Round, Caller, CallTricks, Trump,
            Enumerable.Range(0, 4).Select(seat => new EstimationSeatRound(seat, _state.Estimates[seat],
                _state.Tricks[seat], points[seat], _state.Scores[seat], seat == Caller)).ToArray());
        _state = _state with { RoundOver = true, LastRound = result };
        // The game ends after the fourth round's settlement, so StartNextRound then refuses.
        if (Round >= 4) Finish(Leading(includeOut: _state.Out.All(o => o)));
    }

    /// <summary>
    /// Ranks by score, then by rounds made, then by lowest seat number.
    /// </summary>
    private int Leading(bool includeOut) => Enumerable.Range(0, 4)
        .Where(seat => includeOut || !IsOut(seat))
        .OrderByDescending(seat => _state.Scores[seat])
        .ThenByDescending(seat => _state.Made[seat])
        .ThenBy(seat => seat).First();

    private void Finish(int seat) => _state = _state with { Winner = seat, CurrentPlayer = seat };

    private void Shuffle(int[] cards) {
        for (int i = cards.Length - 1; i > 0; i--) {
            int j = NextRandom(i + 1);
            (cards[i], cards[j]) = (cards[j], cards[i]);
        }
    }

    private int NextRandom(int bound) {
        byte[] key = Convert.FromBase64String(_state.RandomSecret);
        Span<byte> counter = stackalloc byte[8];
        // Rejection sampling: values at or above the largest multiple of bound are redrawn so
        // every result is equally likely. For bound 4 the threshold is 4294967292, leaving exactly
        // 4294967292 accepted values.
        uint threshold = uint.MaxValue - uint.MaxValue % (uint)bound;
        uint value;
        do {
            BinaryPrimitives.WriteInt64LittleEndian(counter, _state.RandomCounter);
            // The counter advances on every draw, including rejected ones, and overflow throws
            // instead of wrapping and repeating the stream.
            _state = _state with { RandomCounter = checked(_state.RandomCounter + 1) };
            value = BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(key, counter));
        } while (value >= threshold);
        return (int)(value % (uint)bound);
    }

    private void Validate() {
        // Checks array sizes and value ranges before anything indexes into them; an undecodable
        // secret throws FormatException from the Base64 conversion.
        if (!OnlineEstimationRules.Supports(_state.RulesVersion) || !FourInts(_state.Scores) || !FourInts(_state.Made)
            || _state.Hands?.Length != 4 || _state.Estimates?.Length != 4 || _state.Passed?.Length != 4
            || _state.Tricks?.Length != 4 || _state.Out?.Length != 4 || _state.Trick is null
            || CurrentPlayer is < 0 or >= 4 || Dealer is < 0 or >= 4 || Leader is < 0 or >= 4
            || Round is < 1 or > 4 || Phase is not (Calling or Estimating or Playing)
            || _state.RandomCounter < 0 || Convert.FromBase64String(_state.RandomSecret).Length != 32
            || Caller is < -1 or >= 4 || Winner is < 0 or >= 4
            || _state.Made.Any(m => m < 0 || m > 4)
            || (Caller >= 0 && (CallTricks is < 4 or > 13 || Trump is < 0 or > 4))
            || _state.Tricks.Any(t => t < 0) || _state.Estimates.Any(e => e is < -1 or > 13)
            || _state.Trick.Length >= 4 || (_state.LastTrick is not null && (_state.LastTrick.Length != 4 || _state.LastTrickLeader is not (>= 0 and < 4) || _state.LastTrickWinner is not (>= 0 and < 4))))
            throw new ArgumentException("Invalid Estimation state.");
        // Cards still in hands and the current trick, plus four per trick already taken, must
        // account for all 52 distinct ids.
        int[] cards = _state.Hands.SelectMany(h => h).Concat(_state.Trick).ToArray();
        if (cards.Distinct().Count() != cards.Length || cards.Any(c => c is < 0 or >= 52) ||
            cards.Length + _state.Tricks.Sum() * 4 != 52) throw new ArgumentException("Invalid card partition.");
        if (Winner is not null) return;
        // Checks turn consistency by phase: a finished round holds no cards; play needs every
        // estimate and the seat at leader plus trick length; calling and estimating need full
        // 13-card hands and a seat that has not yet passed or estimated.
        bool valid = RoundOver
            ? LastRound is not null && cards.Length == 0
            : Phase == Playing
                ? Caller >= 0 && _state.Estimates.All(e => e >= 0) && HandCount(CurrentPlayer) != 0 && CurrentPlayer == (Leader + _state.Trick.Length) % 4
                : cards.Length == 52 && _state.Hands.All(h => h.Length == 13) &&
                  (Phase == Calling ? !_state.Passed[CurrentPlayer]
                    : Caller >= 0 && _state.Estimates[CurrentPlayer] < 0 && _state.Estimates[Caller] == CallTricks);
        if (!valid) throw new ArgumentException("Invalid Estimation turn.");
    }

    internal static bool FourInts<T>(T[] values) => values is not null && values.Length == 4;
}
