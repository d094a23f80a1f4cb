/*
 * Runs a two-player backgammon game in three rule variants: standard hitting, a locking variant
 * where a hit checker stays pinned under the hitter, and a blocking variant scored over rounds.
 * Points holds signed counts, positive for player 0 and negative for player 1; player 0 moves from
 * 24 toward 1, player 1 the other way, a To of 25 bears off and a From of 0 enters from the bar.
 * Dice come from an HMAC-SHA256 stream over a seed and a counter, so Save and Restore reproduce
 * later rolls. The bot searches its own turn, then scores each candidate against every opponent
 * roll.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using Alsatix.Contracts;

namespace Alsatix.Backgammon;

/// <summary>
/// The Board property wraps the live arrays, so ApplyStep on it changes the game itself.
/// </summary>
public sealed class BackgammonGame
{
    /// <summary>
    /// In the blocking variant, the first score to reach this value wins the set; Restore accepts
    /// scores up to 45.
    /// </summary>
    public const int SetTarget = 31;

    /// <summary>
    /// The 32-byte HMAC key for dice, copied on construction so later changes by the caller do not
    /// affect rolls.
    /// </summary>
    private byte[] _seed;
    /// <summary>
    /// Counts every draw, including redrawn ones. It is incremented before hashing, so the first
    /// draw uses 1, and it is saved so a restored game continues the same sequence.
    /// </summary>
    private long _rollCounter;
    /// <summary>
    /// One node of the bot search: the resulting board, the dice still unused, the first step of
    /// the turn and its static value for the searching player.
    /// </summary>
    private sealed record BotTurn(BoardState Board, int[] Dice, BackgammonMove First, double Value);

    /// <summary>
    /// Throws when no move is legal and returns a lone move directly. Otherwise it weighs up to
    /// four best full turns against the opponent's replies.
    /// </summary>
    public BackgammonMove ChooseBotMove()
    {
        var moves = LegalMoves();
        if (moves.Count == 0) throw new InvalidOperationException("No legal backgammon move.");
        if (moves.Count == 1) return moves[0];
        var me = CurrentPlayer;
        // A beam of width 96, then only the four highest by static value are examined.
        var plies = BotTurns(Board, me, RemainingDice, 96).Take(4).ToArray();
        var best = plies[0];
        var score = double.NegativeInfinity;
        foreach (var ply in plies)
        {
            // A turn that wins outright is taken without any lookahead.
            if (BotWon(ply.Board, me)) return ply.First;
            double oppose = 0;
            // Covers the 21 distinct rolls: doubles weigh 1 and other pairs weigh 2 for their two
            // orders, totalling 36, so oppose / 36 is an expected value.
            for (var first = 1; first <= 6; first++)
            for (var second = first; second <= 6; second++)
            {
                var dice = first == second ? new[] { first, first, first, first } : new[] { first, second };
                // The opponent's best reply comes from a narrow width of 4 and is negated because
                // its Value is from the opponent's side. When the opponent cannot move, the entry
                // is the unchanged board's value.
                var reply = BotTurns(ply.Board, 1 - me, dice, 4)[0];
                oppose += (first == second ? 1 : 2) * -reply.Value;
            }
            // Example: own value 40 and average reply -20 give 0.25 * 40 + 0.75 * -20 = -5.
            var blended = 0.25 * ply.Value + 0.75 * (oppose / 36);
            // The strict comparison keeps the earlier ply on ties, which has the higher own value
            // because plies arrive sorted descending.
            if (blended <= score) continue;
            best = ply;
            score = blended;
        }
        return best.First;
    }
    /// <summary>
    /// Runs a beam search over one turn. Each ply applies one die to every frontier state, keeps
    /// only states from which the full maximum of dice is still playable, and trims the frontier to
    /// width by value.
    /// </summary>
    private static IReadOnlyList<BotTurn> BotTurns(BoardState initial, int player, int[] rolled, int width)
    {
        var memo = new Dictionary<string, int>();
        var maximum = Maximum(initial, player, rolled, memo);
        // The seed entry carries the placeholder first move (0, 0, 1) and is returned alone when
        // no die can be played.
        var frontier = new List<BotTurn> { new(initial, rolled, new(0, 0, 1), BotValue(initial, player)) };
        var immediate = new List<BotTurn>();
        if (maximum == 0) return frontier;
        for (var ply = 0; ply < maximum && frontier.Count > 0; ply++)
        {
            var states = new Dictionary<string, BotTurn>();
            foreach (var item in frontier)
            {
                var moves = Steps(item.Board, player, item.Dice);
                // When only one die can be played, only the larger die is allowed, matching
                // LegalMoves.
                if (ply == 0 && maximum == 1) moves = moves.Where(move => move.Die == moves.Max(x => x.Die)).ToList();
                foreach (var move in moves)
                {
                    var next = item.Board.Copy();
                    ApplyStep(next, player, move);
                    var dice = RemoveOne(item.Dice, move.Die);
                    var first = ply == 0 ? move : item.First;
                    // Drops steps after which fewer dice could be used than the maximum.
                    if (Maximum(next, player, dice, memo) < maximum - ply - 1) continue;
                    if (BotWon(next, player))
                    {
                        // Winning states are not expanded further; their dice are cleared.
                        immediate.Add(new(next, Array.Empty<int>(), first, BotValue(next, player)));
                        continue;
                    }
                    // Positions reached in different orders merge on board plus sorted remaining
                    // dice, and the first arrival keeps its First move.
                    var key = next.Key + "/" + string.Join(',', dice.Order());
                    if (!states.ContainsKey(key)) states.Add(key, new(next, dice, first, BotValue(next, player)));
                }
            }
            frontier = states.Values.OrderByDescending(x => x.Value).Take(width).ToList();
        }
        // Immediate wins compete with the final frontier before the cut to width.
        return immediate.Concat(frontier).OrderByDescending(x => x.Value).Take(width).ToArray();
    }
    /// <summary>
    /// A player wins with all 15 borne off or, in the locking variant, when an opponent checker is
    /// locked on the opponent's own start point.
    /// </summary>
    private static bool BotWon(BoardState board, int player) => board.Off[player] == 15 || board.Variant == BackgammonVariant.Mahbusa && board.Locked[StartPoint(1 - player) - 1] == 1 - player;
    private static double BotValue(BoardState board, int player)
    {
        // Decided boards get a fixed ±100000, far outside the range of ordinary scores.
        if (BotWon(board, player)) return 100000;
        if (BotWon(board, 1 - player)) return -100000;
        // whiteRear ends as the highest point holding a player 0 checker and blackRear as the
        // lowest holding a player 1 checker; 0 and 25 mean none.
        int whiteRear = 0, blackRear = 25;
        for (var index = 0; index < 24; index++)
        {
            if (board.Points[index] > 0) whiteRear = index + 1;
            if (board.Points[index] < 0 && blackRear == 25) blackRear = index + 1;
        }
        // A race has no bar or locked checkers and every player 0 checker below every player 1
        // checker, so no contact remains.
        var race = board.Bar[0] + board.Bar[1] == 0 && !board.Locked.Any(p => p >= 0) && whiteRear < blackRear;
        double Side(int owner)
        {
            var direction = owner == 0 ? 1 : -1;
            // This is the opponent's rearmost checker in the owner's pip numbering, where pip is
            // the distance still to travel.
            var rear = owner == 0 ? blackRear : 25 - whiteRear;
            // Borne-off checkers are worth more in a race; each checker on the bar costs 43.
            double score = board.Off[owner] * (race ? 9 : 6) - board.Bar[owner] * 43;
            int run = 0;
            for (var pip = 1; pip <= 24; pip++)
            {
                var point = owner == 0 ? pip : 25 - pip;
                var count = board.Points[point - 1] * direction;
                // An own checker locked under the opponent costs more the farther back it is.
                if (board.Locked[point - 1] == owner) score -= 55 + pip * 2;
                if (count <= 0) { run = 0; continue; }
                score -= count * pip;
                if (race)
                {
                    // In a race, only stacking beyond two checkers on the lowest three pips is
                    // penalised, and the contact terms are skipped.
                    if (pip <= 3) score -= Math.Max(0, count - 2) * (4 - pip) * 1.5;
                    continue;
                }
                // A point counts as safe with two or more checkers, in the blocking variant where
                // nothing can be hit, or when a locked checker lies there.
                var safe = count >= 2 || board.Variant == BackgammonVariant.ThirtyOne || board.Locked[point - 1] >= 0;
                if (safe)
                {
                    // Consecutive safe points the opponent still has to pass, or any while it is
                    // on the bar, build a run with a growing bonus. Home-board points gain more
                    // when the opponent is on the bar.
                    if (pip > rear || board.Bar[1 - owner] > 0) { run++; score += 5 + run * 4; if (pip <= 6) score += 5 + board.Bar[1 - owner] * 5; }
                    else run = 0;
                    // Points 19 to 21 of the owner's path, inside the opponent's home board, get a
                    // small anchor bonus.
                    if (pip is >= 19 and <= 21) score += 5;
                }
                else
                {
                    run = 0;
                    var before = 0;
                    // Counts the numbers 1 to 6 with which an opponent checker hits this blot
                    // directly. With the opponent on the bar, only the entering number equal to
                    // pip counts.
                    for (var roll = 1; roll <= 6; roll++)
                    {
                        var target = point + (owner == 0 ? -roll : roll);
                        if (board.Bar[1 - owner] > 0 ? pip == roll : target is >= 1 and <= 24 && board.Points[target - 1] * direction < 0) before++;
                    }
                    // This is the chance that at least one of two dice shows a hitting number:
                    // with before = 2, it is 1 - 16/36 ≈ 0.56.
                    var exposure = 1 - ((6 - before) * (6 - before) / 36.0);
                    // The weight is 55 in the locking variant, otherwise 29 - pip, so blots
                    // farther back cost less.
                    score -= exposure * (board.Variant == BackgammonVariant.Mahbusa ? 55 : 29 - pip);
                }
                // Stacks above three checkers cost 2 per extra checker.
                score -= Math.Max(0, count - 3) * 2;
            }
            return score;
        }
        return Side(player) - Side(1 - player);
    }
    public int CurrentPlayer { get; private set; }
    public int[] Points { get; private set; } = new int[24];
    public int[] Bar { get; private set; } = new int[2];
    public int[] Off { get; private set; } = new int[2];
    public int[] Locked { get; private set; } = Enumerable.Repeat(-1, 24).ToArray();
    public int[] Dice { get; private set; } = Array.Empty<int>();
    public int[] RemainingDice { get; private set; } = Array.Empty<int>();
    public bool Opening { get; private set; } = true;
    public int? Winner { get; private set; }
    public int WinPoints { get; private set; }
    public int TurnNumber { get; private set; }
    public int[]? Scores { get; private set; }
    public int Round { get; private set; }
    public string RulesVersion { get; }
    public BackgammonVariant Variant { get; }
    /// <summary>
    /// Needs a supported rules version and a 32-byte seed, or null for a random one. The variant
    /// fixes the starting layout.
    /// </summary>
    public BackgammonGame(byte[]? seed = null, string rulesVersion = "backgammon-standard-v1")
    {
        if (!BackgammonRules.Supports(rulesVersion)) throw new ArgumentException("Unsupported backgammon rules.", nameof(rulesVersion));
        RulesVersion = rulesVersion; Variant = VariantOf(rulesVersion);
        _seed = seed?.ToArray() ?? RandomNumberGenerator.GetBytes(32);
        if (_seed.Length != 32) throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
        if (Variant == BackgammonVariant.Standard)
        {
            // Player 0 starts on points 24, 13, 8 and 6; player 1 is mirrored at 25 - pip, which
            // is index 24 - pip.
            foreach (var (pip, count) in new[] { (24, 2), (13, 5), (8, 3), (6, 5) })
            {
                Points[pip - 1] = count;
                Points[24 - pip] = -count;
            }
        }
        else
        {
            // The other variants start all fifteen checkers on each player's start point.
            Points[23] = 15; Points[0] = -15;
        }
        if (Variant == BackgammonVariant.ThirtyOne) { Scores = new int[2]; Round = 1; }
    }

    /// <summary>
    /// Resets the board between rounds of the blocking variant while keeping the scores. Opening
    /// makes the next Roll decide the starter again.
    /// </summary>
    private void StartNextRound()
    {
        Points = new int[24];
        Points[23] = 15; Points[0] = -15;
        Off = new int[2]; Bar = new int[2]; Dice = Array.Empty<int>(); RemainingDice = Array.Empty<int>(); Opening = true; Round++;
    }

    /// <summary>
    /// Locks is tested before Blocks, so a version reporting both maps to the locking variant.
    /// </summary>
    public static BackgammonVariant VariantOf(string rulesVersion) => BackgammonRules.Locks(rulesVersion) ? BackgammonVariant.Mahbusa : BackgammonRules.Blocks(rulesVersion) ? BackgammonVariant.ThirtyOne : BackgammonVariant.Standard;

    /// <summary>
    /// Standard games store no rules version and only the locking variant stores Locked; Restore
    /// maps the missing values back to defaults.
    /// </summary>
    public BackgammonSavedState Save()
        => new(Points.ToArray(), Bar.ToArray(), Off.ToArray(), CurrentPlayer, Dice.ToArray(), RemainingDice.ToArray(), Opening, Winner, WinPoints, _seed.ToArray(), _rollCounter, TurnNumber, Variant == BackgammonVariant.Standard ? null : RulesVersion, Variant == BackgammonVariant.Mahbusa ? Locked.ToArray() : null, Scores?.ToArray(), Round);
    /// <summary>
    /// Throws ArgumentException on any inconsistent field. The object initializer then overwrites
    /// the constructor's starting layout with the saved arrays.
    /// </summary>
    public static BackgammonGame Restore(BackgammonSavedState s)
    {
        var rules = s.RulesVersion ?? "backgammon-standard-v1";
        if (!BackgammonRules.Supports(rules)) throw new ArgumentException("Invalid backgammon state.");
        var variant = VariantOf(rules);
        var locked = s.Locked ?? Enumerable.Repeat(-1, 24).ToArray();
        // Checks shapes and ranges: 24 points of at most 15, two dice or none, at most four
        // remaining, faces 1 to 6, and win points capped at 45 for the blocking set or 3
        // otherwise. It also requires scores exactly in the blocking variant, locks only in the
        // locking variant and bar checkers only in standard.
        if (s.Points?.Length != 24 || s.Bar?.Length != 2 || s.Off?.Length != 2 || s.Seed?.Length != 32 || s.CurrentPlayer is < 0 or > 1 || s.Winner is < 0 or > 1 || s.Points.Any(n => Math.Abs((long)n) > 15) || s.Bar.Concat(s.Off).Any(n => n is < 0 or > 15) || s.Dice is null || s.RemainingDice is null || s.Dice.Length is not 0 and not 2 || s.RemainingDice.Length > 4 || s.Dice.Concat(s.RemainingDice).Any(n => n is < 1 or > 6) || s.RollCounter < 0 || s.TurnNumber < 0 || s.WinPoints < 0 || s.WinPoints > (variant == BackgammonVariant.ThirtyOne ? 45 : 3) || variant == BackgammonVariant.ThirtyOne != (s.Scores is not null) || s.Scores is not null && (s.Scores.Length != 2 || s.Scores.Any(n => n is < 0 or > 45) || s.Round < 1 || s.Winner is null && s.Scores.Any(n => n >= SetTarget)) || (s.Scores is null && s.Round != 0) || locked.Length != 24 || locked.Any(p => p is < -1 or > 1) || (variant != BackgammonVariant.Mahbusa && (s.Locked is not null || locked.Any(p => p >= 0))) || (variant != BackgammonVariant.Standard && s.Bar.Any(n => n != 0)))
            throw new ArgumentException("Invalid backgammon state.");
        for (var index = 0; index < 24; index++)
            if (locked[index] >= 0 && !Own(s.Points[index], 1 - locked[index])) throw new ArgumentException("Invalid locked checker.");
        // Each side's checkers on points, bar, off and locked under the opponent must total
        // fifteen.
        for (var player = 0; player < 2; player++) if (s.Points.Where(n => player == 0 ? n > 0 : n < 0).Sum(Math.Abs) + s.Bar[player] + s.Off[player] + locked.Count(x => x == player) != 15) throw new ArgumentException("Every player must retain fifteen checkers.");
        // A double allows four copies of its face; the remaining dice must fit within that
        // multiset.
        var available = s.Dice.Length == 2 && s.Dice[0] == s.Dice[1] ? Enumerable.Repeat(s.Dice[0], 4).ToArray() : s.Dice;
        if (s.RemainingDice.GroupBy(n => n).Any(g => g.Count() > available.Count(n => n == g.Key)) || (s.Opening && (s.Dice.Length != 0 || s.RemainingDice.Length != 0 || s.Winner is not null) || s.Winner is null && s.Off.Contains(15))) throw new ArgumentException("Invalid roll state.");
        return new(s.Seed, rules) { Points = s.Points.ToArray(), Bar = s.Bar.ToArray(), Off = s.Off.ToArray(), Locked = locked.ToArray(), CurrentPlayer = s.CurrentPlayer, Dice = s.Dice.ToArray(), RemainingDice = s.RemainingDice.ToArray(), Opening = s.Opening, Winner = s.Winner, WinPoints = s.WinPoints, _rollCounter = s.RollCounter, TurnNumber = s.TurnNumber, Scores = s.Scores?.ToArray(), Round = s.Round };
    }

    /// <summary>
    /// Fails without changing state when dice are pending, the game is over, or a golden die is out
    /// of range or used during the opening. A golden die replaces the first die, yet two draws are
    /// still consumed.
    /// </summary>
    public BackgammonResult Roll(int? goldenDie = null)
    {
        if (goldenDie is < 1 or > 6 || goldenDie is not null && Opening || Winner is not null || RemainingDice.Length != 0) return new(false, CurrentPlayer, "Roll", null, null, false, false, false, null);
        var first = Die(); var second = Die();
        if (goldenDie is not null) first = goldenDie.Value;
        if (Opening)
        {
            // Opening rolls repeat until the dice differ, and a higher first die gives player 0
            // the turn, e.g. 5 and 2.
            while (first == second) { first = Die(); second = Die(); }
            CurrentPlayer = first > second ? 0 : 1; Opening = false;
        }
        var player = CurrentPlayer;
        Dice = new[] { first, second };
        RemainingDice = first == second ? new[] { first, first, first, first } : new[] { first, second };
        TurnNumber++;
        // With no legal move the turn passes at once. In the locking variant, if neither player
        // could play any single die, the game ends by pip count.
        if (LegalMoves().Count == 0) { Advance(); if (Variant == BackgammonVariant.Mahbusa && Deadlocked()) EndDeadlock(); }
        return new(true, player, "Roll", new[] { first, second }, null, false, goldenDie is not null, false, null);
    }

    public BackgammonResult Move(BackgammonMove move)
    {
        var player = CurrentPlayer;
        // Only a single step listed by LegalMoves is accepted; it is applied to the live board.
        if (!LegalMoves().Contains(move)) return new(false, player, "Move", null, null, false, false, false, null);
        var (wasBlot, locked) = ApplyStep(Board, player, move);
        RemainingDice = RemoveOne(RemainingDice, move.Die);
        int? settlement = null;
        // Locking an opponent checker on its start point wins at once for 2 points.
        if (locked && move.To == StartPoint(1 - player)) { Winner = player; WinPoints = 2; RemainingDice = Array.Empty<int>(); }
        else if (Off[player] == 15 && Scores is not null) { settlement = 15 - Off[1 - player]; Scores[player] += settlement.Value; if (Scores[player] >= SetTarget) { Winner = player; WinPoints = Scores[player]; RemainingDice = Array.Empty<int>(); } else StartNextRound(); }
        else if (Off[player] == 15) { Winner = player; RemainingDice = Array.Empty<int>(); var opponent = 1 - player; WinPoints = Variant switch { BackgammonVariant.Mahbusa => Off[opponent] > 0 ? 1 : 2, BackgammonVariant.ThirtyOne => 15 - Off[opponent], _ => Off[opponent] > 0 ? 1 : Bar[opponent] > 0 || Enumerable.Range(1, 24).Any(p => Home(player, p) && Own(Points[p - 1], opponent)) ? 3 : 2 }; }
        else if (RemainingDice.Length == 0 || LegalMoves().Count == 0) Advance();
        return new(true, player, "Move", null, move, wasBlot, false, locked, settlement);
    }

    /// <summary>
    /// The other player wins one point; invalid players and finished games are rejected.
    /// </summary>
    public bool Resign(int player)
    {
        if (player is < 0 or > 1 || Winner is not null) return false;
        Winner = 1 - player; WinPoints = 1; Opening = false; RemainingDice = Array.Empty<int>();
        return true;
    }

    /// <summary>
    /// Returns single steps, not whole turns. Each step is scored by the total dice playable after
    /// it, and only steps reaching the maximum are kept.
    /// </summary>
    public IReadOnlyList<BackgammonMove> LegalMoves()
    {
        if (Opening || Winner is not null || RemainingDice.Length == 0) return Array.Empty<BackgammonMove>();
        var memo = new Dictionary<string, int>();
        var candidates = Steps(Board, CurrentPlayer, RemainingDice).Select(move =>
        {
            var next = Board.Copy(); ApplyStep(next, CurrentPlayer, move);
            return (move, 1 + Maximum(next, CurrentPlayer, RemoveOne(RemainingDice, move.Die), memo));
        }).ToArray();
        if (candidates.Length == 0) return Array.Empty<BackgammonMove>();
        var maximum = candidates.Max(m => m.Item2);
        var best = candidates.Where(m => m.Item2 == maximum).Select(m => m.move).ToArray();
        // With dice 6 and 3 where only one can be used, only the 6 steps remain.
        if (maximum == 1 && RemainingDice.Distinct().Count() > 1) best = best.Where(m => m.Die == best.Max(x => x.Die)).ToArray();
        return best;
    }

    /// <summary>
    /// Wraps the live arrays without copying, which is why the searches call Copy before ApplyStep.
    /// </summary>
    private BoardState Board => new(Points, Bar, Off, Locked, Variant);
    /// <summary>
    /// Depth-first search for the most dice playable in sequence, memoised on board key plus sorted
    /// dice. It stops early once every die is used.
    /// </summary>
    private static int Maximum(BoardState board, int player, int[] dice, Dictionary<string, int> memo)
    {
        if (dice.Length == 0 || board.Off[player] == 15) return 0;
        var key = board.Key + "|" + string.Join(',', dice.Order());
        if (memo.TryGetValue(key, out var cached)) return cached;
        var maximum = 0;
        foreach (var move in Steps(board, player, dice))
        {
            var next = board.Copy(); ApplyStep(next, player, move);
            maximum = Math.Max(maximum, 1 + Maximum(next, player, RemoveOne(dice, move.Die), memo));
            if (maximum == dice.Length) break;
        }
        memo[key] = maximum;
        return maximum;
    }
    /// <summary>
    /// Generates one-die steps for each distinct die value; a checker on the bar must enter before
    /// anything else moves.
    /// </summary>
    private static List<BackgammonMove> Steps(BoardState board, int player, int[] dice)
    {
        var (points, bar, off, locked, variant) = (board.Points, board.Bar, board.Off, board.Locked, board.Variant);
        var steps = new List<BackgammonMove>();
        if (off[player] == 15) return steps;
        var from = bar[player] > 0 ? new[] { 0 } : Enumerable.Range(1, 24).Where(p => Own(points[p - 1], player)).ToArray();
        // In the blocking variant, before the first bear-off and with no checker home, start-point
        // checkers are sources only when no other point holds one.
        if (variant == BackgammonVariant.ThirtyOne && off[player] == 0 && !from.Any(p => Home(player, p)))
        {
            var start = player == 0 ? 24 : 1;
            from = from.Where(p => p != start).Any() ? from.Where(p => p != start).ToArray() : from.Where(p => p == start).ToArray();
        }
        // Bearing off needs an empty bar, every checker in the home board and none locked under
        // the opponent.
        var overbear = bar[player] == 0 && Enumerable.Range(1, 24).All(p => !Own(points[p - 1], player) || Home(player, p)) && !((ReadOnlySpan<int>)locked).Contains(player);
        foreach (var die in dice.Distinct())
            foreach (var start in from)
            {
                // Entry lands on 25 - die for player 0 and on die for player 1.
                var to = start == 0 ? player == 0 ? 25 - die : die : start + (player == 0 ? -die : die);
                if (to is >= 1 and <= 24) { if (CanLand(board, player, to)) steps.Add(new(start, to, die)); continue; }
                if (!overbear) continue;
                var pip = player == 0 ? start : 25 - start;
                var hasFurther = Enumerable.Range(1, 24).Any(p => Own(points[p - 1], player) && (player == 0 ? p > start : p < start));
                // An exact die bears off, and a larger one does only from the rearmost checker: a
                // 6 removes a checker on pip 4 only when nothing is farther back.
                if (die == pip || die > pip && !hasFurther)
                    steps.Add(new(start, 25, die));
            }
        return steps;
    }
    /// <summary>
    /// Count is from the mover's view. Standard allows one opposing checker, blocking allows none,
    /// and locking allows one unless it sits on the mover's locked checker.
    /// </summary>
    private static bool CanLand(BoardState board, int player, int to) { var count = board.Points[to - 1] * (player == 0 ? 1 : -1); return board.Variant switch { BackgammonVariant.Mahbusa => count >= 0 || (count == -1 && board.Locked[to - 1] != player), BackgammonVariant.ThirtyOne => count >= 0, _ => count >= -1 }; }
    /// <summary>
    /// Mutates the given board and reports whether a blot went to the bar and whether an opponent
    /// checker was locked.
    /// </summary>
    private static (bool WasBlot, bool Locked) ApplyStep(BoardState board, int player, BackgammonMove move)
    {
        var (points, bar, off, locked) = (board.Points, board.Bar, board.Off, board.Locked);
        var direction = player == 0 ? 1 : -1;
        if (move.From == 0) bar[player]--;
        else
        {
            points[move.From - 1] -= direction;
            // When the last covering checker leaves, the locked checker beneath is freed and
            // becomes the point's sole occupant.
            if (points[move.From - 1] == 0 && locked[move.From - 1] >= 0)
            {
                points[move.From - 1] = locked[move.From - 1] == 0 ? 1 : -1;
                locked[move.From - 1] = -1;
            }
        }
        if (move.To == 25) { off[player]++; return (false, false); }
        var capture = points[move.To - 1] == -direction;
        // Locking records the captured checker in Locked and leaves one mover checker on top of
        // it.
        if (capture && board.Variant == BackgammonVariant.Mahbusa) { locked[move.To - 1] = 1 - player; points[move.To - 1] = direction; return (false, true); }
        if (capture) { points[move.To - 1] = 0; bar[1 - player]++; }
        points[move.To - 1] += direction;
        return (capture, false);
    }
    public static int StartPoint(int player) => player == 0 ? 24 : 1;
    /// <summary>
    /// True when neither player has a step for any single die value from 1 to 6.
    /// </summary>
    private bool Deadlocked() { foreach (var player in Enumerable.Range(0, 2)) if (Enumerable.Range(1, 6).Any(die => Steps(Board, player, new[] { die }).Count > 0)) return false; return true; }
    /// <summary>
    /// The lower pip count wins, with locked checkers counted where they lie. On equal pips, the
    /// player with more borne off wins, then the current player.
    /// </summary>
    private void EndDeadlock() { int Pips(int player) => Enumerable.Range(1, 24).Sum(p => ((Own(Points[p - 1], player) ? Math.Abs(Points[p - 1]) : 0) + (Locked[p - 1] == player ? 1 : 0)) * (player == 0 ? p : 25 - p)); var whitePips = Pips(0); var blackPips = Pips(1); Winner = whitePips == blackPips ? (Off[0] == Off[1] ? CurrentPlayer : Off[0] < Off[1] ? 1 : 0) : whitePips < blackPips ? 0 : 1; WinPoints = 1; RemainingDice = Array.Empty<int>(); }
    private static bool Own(int value, int player) => player == 0 ? value > 0 : value < 0;
    private static bool Home(int player, int point) => player == 0 ? point <= 6 : point >= 19;
    /// <summary>
    /// Removes one matching die; without a match, it returns an unchanged copy.
    /// </summary>
    private static int[] RemoveOne(int[] dice, int die) { var list = dice.ToList(); list.Remove(die); return list.ToArray(); }
    private void Advance() { RemainingDice = Array.Empty<int>(); CurrentPlayer = 1 - CurrentPlayer; }
    /// <summary>
    /// The low 32 bits of the hash are used, and values from uint.MaxValue - 3 up are redrawn. The
    /// remaining 4294967292 values split evenly into six faces of 715827882 each, and checked makes
    /// counter overflow throw.
    /// </summary>
    private int Die() { Span<byte> counter = stackalloc byte[8]; uint value; do { BinaryPrimitives.WriteInt64LittleEndian(counter, checked(++_rollCounter)); var bytes = HMACSHA256.HashData(_seed, counter); value = BinaryPrimitives.ReadUInt32LittleEndian(bytes); } while (value >= uint.MaxValue - 3); return (int)(value % 6) + 1; }
    /// <summary>
    /// Ranks legal moves by fixed weights: bear-off 120, hitting a single checker 35, joining a
    /// single own checker 18, entering 30, moving a blot 8, breaking a pair -14, plus the die.
    /// Freeing a locked opponent costs 25. It throws when no move is legal.
    /// </summary>
    public BackgammonMove ChooseTimeoutMove()
    {
        var player = CurrentPlayer; var sign = player == 0 ? 1 : -1;
        return LegalMoves().OrderByDescending(m => (m.To == 25 ? 120 : Points[m.To - 1] == -sign ? 35 : Points[m.To - 1] == sign ? 18 : 0) + (Variant == BackgammonVariant.Mahbusa && m.From is >= 1 and <= 24 && Locked[m.From - 1] == 1 - player && Math.Abs(Points[m.From - 1]) == 1 ? -25 : 0) + (m.From == 0 ? 30 : Math.Abs(Points[m.From - 1]) == 2 ? -14 : Math.Abs(Points[m.From - 1]) == 1 ? 8 : 0) + m.Die).First();
    }
    /// <summary>
    /// A detached view of a position used by the searches; Copy gives independent arrays.
    /// </summary>
    private sealed record BoardState(int[] Points, int[] Bar, int[] Off, int[] Locked, BackgammonVariant Variant)
    {
        public BoardState Copy() => new(Points.ToArray(), Bar.ToArray(), Off.ToArray(), Locked.ToArray(), Variant);
        /// <summary>
        /// The memo key covers points, bar, off and locks, but not the variant, which stays fixed
        /// within one search.
        /// </summary>
        public string Key => string.Join(',', Points) + "|" + string.Join(',', Bar) + "|" + string.Join(',', Off) + "|" + string.Join(',', Locked);
    }
}
