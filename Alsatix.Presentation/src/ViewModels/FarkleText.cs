/*
 * Builds a localized label for a chosen subset of dice. It picks dice by bitmask and sorts the
 * pick into a kind: a single, n of a kind, a straight, paired or tripled groups, or a plain list.
 * It then joins that kind with the score that FarkleScoring.Score gives for the same dice and
 * mask.
 */
using System.Linq;
using Alsatix.Farkle;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

public static class FarkleText
{
    public static string Describe(System.Collections.Generic.IReadOnlyList<int> dice, int mask)
    {
        // Bit b of mask selects dice[b], and only bits 0–5 are read. For example, mask 0b000101
        // selects dice[0] and dice[2].
        var set = Enumerable.Range(0, 6).Where(b => (mask & (1 << b)) != 0).Select(b => dice[b]).ToArray();
        if (set.Length == 0) return L.FarkleScore_NofScoring;

        // The sorted group sizes form a shape signature. For example, dice 2,2,5,5,5,5 give [2,4].
        int[] groups = set.GroupBy(v => v).Select(g => g.Count()).OrderBy(c => c).ToArray();
        string combo;
        if (set.Length == 1) {
            combo = L.FarkleScore_Single(set[0]);
        } else if (groups.Length == 1) {
            // Any face other than 1–5 takes the Sixes label.
            var face = set[0] switch {
                1 => L.FarkleScore_Ones,
                2 => L.FarkleScore_Twos,
                3 => L.FarkleScore_Threes,
                4 => L.FarkleScore_Fours,
                5 => L.FarkleScore_Fives,
                _ => L.FarkleScore_Sixes,
            };
            // Any length other than 2–5 takes the six-of-a-kind wording.
            combo = set.Length switch {
                2 => L.FarkleScore_Pair(face),
                3 => L.FarkleScore_Matching(L.FarkleScore_Three, face),
                4 => L.FarkleScore_Matching(L.FarkleScore_Four, face),
                5 => L.FarkleScore_Matching(L.FarkleScore_Five, face),
                _ => L.FarkleScore_Matching(L.FarkleScore_Six, face),
            };
        } else if (set.Length == 6 && groups.Length == 6) combo = L.FarkleScore_Straight;
        else if (set.Length == 5 && groups.Length == 5) combo = L.FarkleScore_SmallStraight(set.Min(), set.Max());
        else if (groups.SequenceEqual(new[] { 2, 2, 2 })) combo = L.FarkleScore_ThreePairs;
        else if (groups.SequenceEqual(new[] { 2, 4 })) combo = L.FarkleScore_FourPair;
        else if (groups.SequenceEqual(new[] { 3, 3 })) combo = L.FarkleScore_TwoTriples;
        else combo = string.Join(L.Common_ListSeparator, set);

        // The score is worked out from the full dice list and the mask, not from set.
        return L.FarkleScore_Group(combo, FarkleScoring.Score(dice, mask));
    }
}
