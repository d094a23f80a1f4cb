/*
 * Picks a move for one seat of the deduction game from what that seat knows. Choose maps the game
 * phase to a decision and builds a Mind, which takes one snapshot of the seat's known facts, the
 * bitset of still-possible worlds and, below the strongest level, a reduced candidate table used
 * in place of counting worlds. Draw, BestFact, ToolValue, Act and Accuse all read that snapshot.
 * Act tries a confrontation first, then a seal, then a tool, and otherwise ends the turn. Equal
 * candidates are split by the deterministic Tie index, not by randomness.
 */
namespace Alsatix.Investigation;

using Alsatix.Contracts;

public static partial class InvestigationBot
{
    public static InvestigationBotLevel LevelFor(string rulesVersion)
    => OnlineInvestigationRules.Difficulty(rulesVersion) switch
    {
        InvestigationDifficulty.Training => InvestigationBotLevel.Novice,
        InvestigationDifficulty.Expert => InvestigationBotLevel.Chief,
        _ => InvestigationBotLevel.Detective,
    };

    public static InvestigationMove Choose(
        InvestigationGame game,
        int seat = -1,
        InvestigationBotLevel? level = null)
    {
        // A negative seat, including the default of -1, means the player whose turn it is.
        seat = seat >= 0 ? seat : game.CurrentPlayer;
        // If no level is given, it follows the rules version's difficulty, so Training plays as Novice
        // and Expert as Chief.
        var mind = new Mind(game, seat, level ?? LevelFor(game.RulesVersion));
        // When keeping a tool the bot takes the highest ToolValue, and when discarding it drops
        // the lowest, so both phases rank by the same scale. The ranking comes from this Mind's
        // knowledge, so the LabReport value changes once the method is known.
        return game.Phase switch
        {
            "accusing" => mind.Accuse(InvestigationMoveKind.Accuse),
            "draw" => mind.Draw(),
            "keep" => new InvestigationMove(InvestigationMoveKind.Keep, default, mind.BestFact(game.Drawn)),
            "keepTool" => new InvestigationMove(InvestigationMoveKind.Keep, default, game.DrawnTools.OrderByDescending(mind.ToolValue).First()),
            "discard" => new InvestigationMove(InvestigationMoveKind.Discard, default, game.Hand(seat).OrderBy(mind.ToolValue).First()),
            "act" => mind.Act(),
            _ => throw new InvalidOperationException("No move."),
        };
    }

    private sealed partial class Mind
    {
        private readonly InvestigationGame _game;
        private readonly int _seat;
        private readonly InvestigationBotLevel _level;
        private readonly InvestigationLogic _logic;
        private readonly IReadOnlyList<InvestigationFact> _known;
        private readonly ulong[] _bits;
        /// <summary>
        /// Candidate table from propagation, or null for Chief. When it is null, the candidate
        /// properties scan _worlds instead.
        /// </summary>
        private readonly int[]? _domains;
        private readonly InvestigationWorld[] _worlds;

        public Mind(InvestigationGame game, int seat, InvestigationBotLevel level)
        {
            _game = game;
            _seat = seat;
            _level = level;
            _logic = game.Logic;
            // Novice reasons only from facts the seat can prove; the other levels use everything
            // the seat knows.
            _known = level == InvestigationBotLevel.Novice ? game.Provable(seat) : game.Known(seat);
            _bits = _logic.Knowledge(_known);
            // Each world left in the bitset is one full solution that is still possible.
            _worlds = _logic.In(_bits).ToArray();
            _domains = level switch
            {
                InvestigationBotLevel.Novice => _logic.Propagate(_known),
                InvestigationBotLevel.Detective => _logic.HumanSolve(_known),
                _ => null,
            };
        }

        /// <summary>
        /// Gives an index in 0..n-1 that depends only on seat, turn and the case's claims, so the
        /// same position always gives the same choice. Example: seat 1, turn 2, claims summing to 5
        /// and n = 3 give (7 + 26 + 5) % 3 = 2. For n of 0 or 1 it returns 0.
        /// </summary>
        private int Tie(int n)
        => n <= 1 ? 0 : (_seat * 7 + _game.Turn * 13 + _game.Case.Claims.Sum()) % n;
        private IReadOnlyList<int> Culprits => _domains is not null
            ? InvestigationLogic.CulpritCandidates(_domains)
            : _worlds.Select(w => w.Culprit).Distinct().Order().ToArray();
        private IReadOnlyList<int> MethodsLeft => _domains is not null
            ? InvestigationLogic.MethodCandidates(_domains)
            : _worlds.Select(w => w.Method).Distinct().Order().ToArray();
        private IReadOnlyList<int> MotivesOf(int culprit) => _domains is not null
            ? InvestigationLogic.MotiveCandidates(_domains, culprit)
            : _worlds.Where(w => w.Culprit == culprit).Select(w => w.Motive[culprit]).Distinct().Order().ToArray();
        private bool CulpritKnown => Culprits.Count == 1;
        private bool MethodKnown => MethodsLeft.Count == 1;
        /// <summary>
        /// Motive is tracked per culprit, so it can only count as known once a single culprit
        /// remains.
        /// </summary>
        private bool MotiveKnown => CulpritKnown && MotivesOf(Culprits[0]).Count == 1;
        private bool Solved => CulpritKnown && MethodKnown && MotiveKnown;

        private InvestigationDeck Wanted()
        {
            // Draws toward the first unknown part, culprit first and then method. For example,
            // with the culprit known and the method not, the order is Scene, Motive, Where. Once
            // both are known it favours clues.
            var order = !CulpritKnown
                ? new[] { InvestigationDeck.Where, InvestigationDeck.Motive, InvestigationDeck.Scene }
                : !MethodKnown
                    ? new[] { InvestigationDeck.Scene, InvestigationDeck.Motive, InvestigationDeck.Where }
                    : new[] { InvestigationDeck.Motive, InvestigationDeck.Where, InvestigationDeck.Scene };
            // Takes the first deck in that order that still has cards. If every deck is empty it
            // returns Suspect anyway.
            return order.Where(d => _game.DeckCount(d) > 0).DefaultIfEmpty(InvestigationDeck.Where).First();
        }

        public InvestigationMove Draw()
        {
            // An obstruction forces a draw from that deck while it still has cards.
            if (_game.ObstructedTo(_seat) is { } from && _game.DeckCount(from) > 0) return new(InvestigationMoveKind.Investigate, from);
            // Draws a tool instead when all decks are empty, when the hand is empty with two or
            // more turns left, or when the case is solved and already sealed.
            if (!Enum.GetValues<InvestigationDeck>().Any(d => _game.DeckCount(d) > 0) ||
                (_game.Hand(_seat).Count == 0 && _game.TurnsLeft(_seat) >= 2) ||
                (Solved && _game.Sealed(_seat)))
                return new(InvestigationMoveKind.Equip, default);
            return new(InvestigationMoveKind.Investigate, Wanted());
        }

        /// <summary>
        /// Novice keeps the first offered card. Other levels keep the card that leaves the fewest
        /// possible worlds, and on equal counts the lowest card id.
        /// </summary>
        public int BestFact(IReadOnlyList<int> cards)
        => _level == InvestigationBotLevel.Novice
            ? cards[0]
            : cards.OrderBy(c => Remaining(_game.Fact(c))).ThenBy(c => c).First();

        private int Remaining(InvestigationFact fact)
        {
            // Works on a clone, so the shared _bits snapshot stays unchanged across candidate
            // checks.
            var bits = (ulong[])_bits.Clone();
            InvestigationLogic.And(bits, _logic.Mask(fact));
            return InvestigationLogic.Count(bits);
        }

        /// <summary>
        /// The same scale ranks tools for keeping, discarding and holding. LabReport drops to 2 once
        /// the method is known, and Obstruction is worth holding only for Chief, the only level that
        /// plays it.
        /// </summary>
        public int ToolValue(int tool) => InvestigationGame.ToolKind(tool) switch
        {
            InvestigationToolKind.Search => 9,
            InvestigationToolKind.Interrogation => 8,
            InvestigationToolKind.QuestionA or InvestigationToolKind.QuestionB => 7,
            InvestigationToolKind.LabReport => MethodKnown ? 2 : 7,
            InvestigationToolKind.Surveillance => 6,
            InvestigationToolKind.Seal => 5,
            InvestigationToolKind.Bait => 3,
            InvestigationToolKind.Obstruction => _level == InvestigationBotLevel.Chief ? 4 : 1,
            _ => 2,
        };

        public InvestigationMove Act()
        {
            // A confrontation is tried only while none has been used, and it comes before sealing
            // or tools.
            if (!_game.UsedConfrontation && Confrontation() is { } confrontation) return confrontation;
            // Seals only with at least one turn left and a fully solved case, and only when
            // SureEnoughToSeal also agrees.
            if (!_game.Sealed(_seat) && _game.TurnsLeft(_seat) >= 1 && Solved && SureEnoughToSeal())
                return Accuse(InvestigationMoveKind.Seal);
            if (!_game.UsedTool && Tool() is { } tool) return tool;
            return new(InvestigationMoveKind.EndTurn, default);
        }

        private InvestigationMove? Confrontation()
        {
            var proved = _game.Provable(_seat);
            // Suspects are checked in order 0 to 3, and the first one the seat can show to be a
            // liar is used.
            for (var suspect = 0; suspect < 4; suspect++)
            {
                if (_game.Proved(_seat).Contains(suspect)) continue;
                // The proof uses only provable facts, not everything the seat knows. Chief checks
                // against the world bitset, while the other levels use the propagation map; if
                // that map is null, the suspect is treated as not proved.
                var proves = _level == InvestigationBotLevel.Chief
                    ? _logic.ProvesLiar(_logic.Knowledge(proved), suspect)
                    : _logic.Propagate(proved) is { } map && InvestigationLogic.IsLiar(map, suspect);
                if (!proves) continue;
                var others = Enumerable.Range(0, 4).Where(y => y != suspect).ToArray();
                // The bot prefers to accuse another suspect who lies in at least one possible
                // world. If none does, any other suspect may be accused, and Tie picks among them.
                var liars = others.Where(y => _worlds.Any(w => w.Lied(y))).ToArray();
                var accused = liars.Length > 0 ? liars : others;
                return new(InvestigationMoveKind.Confront, default, -1, -1, -1, suspect, accused[Tie(accused.Length)]);
            }
            return null;
        }

        private InvestigationMove? Tool()
        {
            var hand = _game.Hand(_seat);
            InvestigationMove? best = null;
            var score = 0d;
            // Scores one card per tool kind. A new option replaces the best only if its score is
            // strictly higher, so zero-score options are never played and ties keep the earlier
            // kind.
            foreach (var tool in hand.Distinct().GroupBy(InvestigationGame.ToolKind).Select(g => g.First()))
            {
                var option = Option(tool);
                if (option.Move is not null && option.Score > score) { best = option.Move; score = option.Score; }
            }
            return best;
        }

        private (InvestigationMove? Move, double Score) Option(int tool)
        {
            var kind = InvestigationGame.ToolKind(tool);
            // Rivals are other seats that are still in and not already attacked.
            var rivals = Enumerable.Range(0, _game.PlayerCount).Where(s => s != _seat && !_game.IsOut(s) && !_game.Attacked(s)).ToArray();
            switch (kind)
            {
                case InvestigationToolKind.Search:
                    // Scores highest of all options, but only while unsolved and while the wanted
                    // deck has cards.
                    if (!Solved && _game.DeckCount(Wanted()) > 0)
                        return (new(InvestigationMoveKind.PlayTool, Wanted(), tool), 10);
                    break;
                case InvestigationToolKind.LabReport:
                    if (!MethodKnown)
                        return (new(InvestigationMoveKind.PlayTool, default, tool), 6);
                    break;
                case InvestigationToolKind.Interrogation:
                    // Takes the best question; if none is offered the default tuple has a null
                    // move and the tool is skipped. A question score of 1 gives 3 + 5 = 8.
                    if (!Solved) { var q = Questions(tool, kind).OrderByDescending(x => x.Score).FirstOrDefault(); return q.Move is null ? (null, 0) : (q.Move, 3 + 5 * q.Score); }
                    break;
                case InvestigationToolKind.QuestionA or InvestigationToolKind.QuestionB:
                    if (!Solved) { var q = Questions(tool, kind).OrderByDescending(x => x.Score).FirstOrDefault(); return q.Move is null ? (null, 0) : (q.Move, 3 + 5 * q.Score); }
                    break;
                case InvestigationToolKind.Surveillance:
                    if (!_game.Blackout && !Solved && rivals.Length > 0)
                    {
                        var deck = Wanted();
                        // Targets the rival holding the most file cards from the wanted deck; if
                        // even that rival has none, Surveillance is not played.
                        var target = rivals.OrderByDescending(r => _game.File(r).Count(c => _game.Fact(c).Deck == deck)).First();
                        if (!_game.File(target).Any(c => _game.Fact(c).Deck == deck)) return (null, 0);
                        return (new(InvestigationMoveKind.PlayTool, deck, tool, target), 4);
                    }
                    break;
                case InvestigationToolKind.Obstruction when _level == InvestigationBotLevel.Chief && rivals.Length > 0:
                {
                    // Obstruction binds the rival with the largest file, on the non-empty deck where
                    // that rival holds the most cards. If every deck is empty, FirstOrDefault
                    // falls back to the default deck.
                    var target = rivals.OrderByDescending(r => _game.File(r).Count).First();
                    var watched = Enum.GetValues<InvestigationDeck>().Where(d => _game.DeckCount(d) > 0).OrderByDescending(d => _game.File(target).Count(c => _game.Fact(c).Deck == d)).FirstOrDefault();
                    return (new(InvestigationMoveKind.PlayTool, watched, tool, target), 2);
                }
                case InvestigationToolKind.Bait:
                    if (_game.BaitCard(_seat) < 0 && _game.File(_seat).Count > 0)
                        return (new(InvestigationMoveKind.PlayTool, default, tool, -1, _game.File(_seat).OrderByDescending(c => Remaining(_game.Fact(c))).First()), 1.5);
                    break;
                case InvestigationToolKind.TipOff when _game.Hand(_seat).Count >= 5:
                {
                    // Needs at least five tool cards in hand. It removes the least informative
                    // file card that is not already public.
                    var remove = _game.File(_seat).Where(c => !_game.PublicFacts.Contains(c)).OrderByDescending(c => Remaining(_game.Fact(c))).ToArray();
                    return remove.Length > 0 ? (new(InvestigationMoveKind.PlayTool, default, tool, -1, remove[0]), 1) : (null, 0);
                }
            }
            return (null, 0);
        }

        public InvestigationMove Accuse(InvestigationMoveKind kind)
        {
            // Once a seal exists, a final accusation repeats it exactly, and the current knowledge
            // is ignored.
            if (_game.Seal(_seat) is { } seal && kind == InvestigationMoveKind.Accuse)
                return new(kind, default, Suspect: seal.Culprit, Value: seal.Motive, Place: seal.Method);
            int culprit, motive, method;
            if (_domains is not null)
            {
                var cs = Culprits;
                // A culprit is named only when one or two candidates remain, and with two, Tie
                // picks one. If none are found, motive and method fall back to 0.
                culprit = cs.Count is 1 or 2 ? cs[Tie(cs.Count)] : -1;
                var ms = culprit < 0 ? Array.Empty<int>() : MotivesOf(culprit);
                motive = ms.Count > 0 ? ms[Tie(ms.Count)] : 0;
                var methods = MethodsLeft;
                method = methods.Count > 0 ? methods[Tie(methods.Count)] : 0;
            }
            else
            {
                // Chief takes the culprit found in the most worlds, and the lowest id on a tie. It
                // names that culprit only with a share above one third; for example, 3 of 6 worlds
                // (0.5) qualifies, but 2 of 6 does not.
                var best = _worlds.GroupBy(w => w.Culprit).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).ToArray().FirstOrDefault();
                var confidence = best is null ? 0 : (double)best.Count() / _worlds.Length;
                culprit = best is not null && confidence > 1 / 3d ? best.Key : -1;
                var pool = culprit >= 0 ? _worlds.Where(w => w.Culprit == culprit).ToArray() : _worlds;
                // Motive is the most common one among that culprit's worlds, or among all worlds
                // when no culprit is named. With no worlds it is -1.
                motive = pool.GroupBy(w => w.Motive[w.Culprit]).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => g.Key).DefaultIfEmpty(-1).First();
                method = _worlds.GroupBy(w => w.Method).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => g.Key).DefaultIfEmpty(-1).First();
            }
            // A seal needs all three parts chosen; otherwise the turn simply ends.
            if (kind == InvestigationMoveKind.Seal && (culprit < 0 || motive < 0 || method < 0))
                return new(InvestigationMoveKind.EndTurn, default);
            return new(kind, default, Suspect: culprit, Value: motive, Place: method);
        }
    }
}
