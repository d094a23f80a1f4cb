/*
 * The Mind's question planning: which questions a tool can ask and how much each is expected to
 * narrow the possible worlds, and the exact check made before sealing.
 */
namespace Alsatix.Investigation;

using Alsatix.Contracts;

public static partial class InvestigationBot
{
    private sealed partial class Mind
    {
        /// <summary>
        /// Each distinct question the tool can ask, scored by the share of possible worlds its answer
        /// is expected to rule out: 1 minus the sum of each answer's squared share. A question every
        /// world answers alike scores 0 and is not offered.
        /// </summary>
        private IEnumerable<(InvestigationMove? Move, double Score)> Questions(int tool, InvestigationToolKind kind)
        {
            if (_worlds.Length == 0) yield break;
            var asked = new HashSet<InvestigationFact>();
            for (var suspect = -1; suspect < 4; suspect++)
            for (var suspect2 = -1; suspect2 < 4; suspect2++)
            for (var place = -1; place < 5; place++)
            for (var value = -1; value < 4; value++)
            {
                var move = new InvestigationMove(InvestigationMoveKind.PlayTool, default, tool, -1, -1, suspect, suspect2, place, value);
                // An interrogation asks suspect whether suspect2 was at place; its answer is the
                // Answer fact with Yes set.
                var fact = kind == InvestigationToolKind.Interrogation
                    ? suspect >= 0 && suspect2 >= 0 && suspect != suspect2 && place > 0 && value < 0 ? new InvestigationFact(InvestigationFactKind.Answer, suspect, suspect2, place) : null
                    : _game.Question(kind, move);
                if (fact is null || !asked.Add(fact)) continue;
                // A count question is answered with the number of suspects at the place.
                var score = 1 - _worlds.GroupBy(w => fact.Kind == InvestigationFactKind.Count ? w.Location.Count(l => l == fact.A) : _logic.Holds(fact, w) ? 1 : 0)
                    .Sum(g => Math.Pow((double)g.Count() / _worlds.Length, 2));
                if (score > 0) yield return (move, score);
            }
        }

        /// <summary>
        /// Novice and Detective judge Solved from the candidate table, so a seal also needs every
        /// world the seat's facts leave possible to share one solution.
        /// </summary>
        private bool SureEnoughToSeal() => _worlds.Length > 0 && _logic.Unique(_bits);
    }
}
