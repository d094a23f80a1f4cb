using Alsatix.Contracts;

namespace Alsatix.Farkle;

/// <summary>
/// Scoring, stage classification, and legal-move generation for the dice game.
/// Dice values outside 1–6 count as not rolled; masks are dice-index bit masks
/// (<c>1 &lt;&lt; i</c>, 0–5). <see cref="FarkleScoring.FinalStage"/> = 3 is the
/// stage of groups that cover all six dice.
/// </summary>
public static class FarkleScoring
{
    /// <summary>The highest group stage.</summary>
    public const int FinalStage = 3;

    /// <summary>Matching of a same face: triple = face×10 (1s → 75), 4 = 100 + face×10,
    /// 5 = 300 + face×20, 6 = 600 + face×25.</summary>
    public static int Matching(int face, int count) => face switch
    {
        < 1 or > 6 => 0,
        _ => count switch
        {
            3 => face == 1 ? 75 : face * 10,
            4 => 100 + face * 10,
            5 => 300 + face * 20,
            6 => 600 + face * 25,
            _ => 0,
        },
    };

    /// <summary>
    /// The best score for splitting the selected dice completely into scoring atoms,
    /// or 0 when the selection cannot be split that way.
    /// </summary>
    public static int Score(IReadOnlyList<int> dice, int mask)
    {
        if (dice.Count != 6 || mask <= 0 || mask > 63)
        {
            return 0;
        }

        var selected = Enumerable.Range(0, 6).Where(i => (mask & (1 << i)) != 0).Select(i => dice[i]).ToArray();
        if (selected.Any(n => n is < 1 or > 6))
        {
            return 0;
        }

        var memo = new Dictionary<int, int> { [0] = 0 };
        return Math.Max(0, Best(mask));

        // Best complete split of the remaining dice, or -1 when there is none.
        int Best(int remaining)
        {
            if (memo.TryGetValue(remaining, out var cached))
            {
                return cached;
            }

            var lowest = remaining & -remaining;
            var best = -1;
            for (var subset = remaining; subset > 0; subset = (subset - 1) & remaining)
            {
                if ((subset & lowest) == 0)
                {
                    continue;
                }

                var atomic = Atomic(Enumerable.Range(0, 6).Where(i => (subset & (1 << i)) != 0).Select(i => dice[i]).ToArray());
                if (atomic <= 0)
                {
                    continue;
                }

                var rest = Best(remaining ^ subset);
                if (rest >= 0)
                {
                    best = Math.Max(best, atomic + rest);
                }
            }

            memo[remaining] = best;
            return best;
        }
    }

    /// <summary>
    /// The score of one scoring atom. Singles score 1 = 10, 5 = 5, all other faces 0;
    /// a single face repeated is a matching; six dice score as four-with-a-pair or two
    /// triples, three pairs, or a full straight; five distinct consecutive faces are a
    /// five-straight; anything else is 0.
    /// </summary>
    private static int Atomic(int[] values)
    {
        if (values.Length == 1)
        {
            return values[0] == 1 ? 10 : values[0] == 5 ? 5 : 0;
        }

        var counts = values.GroupBy(n => n).Select(g => g.Count()).OrderBy(n => n).ToArray();
        if (counts.Length == 1)
        {
            return Matching(values[0], values.Length);
        }

        if (values.Length == 6)
        {
            if (counts.SequenceEqual(new[] { 2, 4 }) || counts.SequenceEqual(new[] { 3, 3 }))
            {
                return 250; // one–two
            }

            if (counts.SequenceEqual(new[] { 2, 2, 2 }))
            {
                return 150; // three pairs
            }

            if (counts.Length == 6)
            {
                return 200; // 1–2–3–4–5–6
            }
        }

        if (values.Length == 5 && counts.Length == 5 && values.Max() - values.Min() == 4)
        {
            return 100; // five-count straight
        }

        return 0;
    }

    /// <summary>Legal moves per phase: roll (Roll), select (holds), decision (Roll,
    /// holds, and Bank once the turn points reach the threshold).</summary>
    public static IReadOnlyList<FarkleMove> Legal(FarkleView v)
    {
        if (v.Status != "playing")
        {
            return Array.Empty<FarkleMove>();
        }

        var moves = new List<FarkleMove>();
        if (v.Phase is "roll" or "decision")
        {
            moves.Add(new FarkleMove(FarkleMoveKind.Roll));
        }

        if (v.Phase is "select" or "decision")
        {
            for (var mask = 1; mask < 64; mask++)
            {
                if ((mask & v.HeldMask) == 0 && Score(v.Dice, mask) > 0)
                {
                    moves.Add(new FarkleMove(FarkleMoveKind.Select, mask));
                }
            }
        }

        // The bank threshold: 50 while the player has no points, 30 once on the board.
        if (v.Phase == "decision" && v.TurnPoints >= (v.Players[v.CurrentPlayer].Points == 0 ? 50 : 30))
        {
            moves.Add(new FarkleMove(FarkleMoveKind.Bank));
        }

        return moves;
    }

    /// <summary>
    /// Every scoring group among the rolled dice, ordered by stage, points and mask.
    /// Stage 0 is singles, 1 triples, 2 four or five of a kind and five-straights,
    /// 3 groups covering all six dice.
    /// </summary>
    public static IReadOnlyList<FarkleGroup> Groups(IReadOnlyList<int> dice, int rolledMask)
    {
        static int Mask(IEnumerable<int> indices) => indices.Aggregate(0, (mask, index) => mask | (1 << index));

        if (dice.Count != 6)
        {
            return Array.Empty<FarkleGroup>();
        }

        var positions = Enumerable.Range(0, 6)
            .Where(i => (rolledMask & (1 << i)) != 0)
            .Where(i => dice[i] is >= 1 and <= 6)
            .ToArray();
        var groups = new List<FarkleGroup>();

        void Add(int mask, int stage)
        {
            var points = Score(dice, mask);
            if (points > 0 && groups.All(g => g.Mask != mask))
            {
                groups.Add(new FarkleGroup(mask, stage, points));
            }
        }

        // Loose 1s and 5s.
        foreach (var i in positions.Where(i => dice[i] is 1 or 5))
        {
            Add(1 << i, 0);
        }

        // Single-face triples and more, per face present.
        foreach (var faceGroup in positions.GroupBy(i => dice[i]).Where(g => g.Count() >= 3))
        {
            var mask = Mask(faceGroup);
            Add(mask, faceGroup.Count() is 3 ? 1 : faceGroup.Count() is 4 or 5 ? 2 : 3);
        }

        // A full straight over all six dice, else any five-straight.
        var faces = positions.GroupBy(i => dice[i]).Select(f => f.Key).ToHashSet();
        if (positions.Length == 6 && faces.Count == 6)
        {
            Add(63, FinalStage); // 1–2–3–4–5–6
        }
        else
        {
            foreach (var start in new[] { 1, 2 })
            {
                if (Enumerable.Range(start, 5).All(faces.Contains))
                {
                    Add(Mask(Enumerable.Range(start, 5).Select(First)), 2);
                }
            }
        }

        // Three pairs, four with a pair, or two triples over all six dice.
        if (positions.Length == 6)
        {
            var counts = positions.GroupBy(i => dice[i]).Select(f => f.Count()).OrderBy(n => n).ToArray();
            if (counts.SequenceEqual(new[] { 2, 2, 2 }) || counts.SequenceEqual(new[] { 2, 4 })
                || counts.SequenceEqual(new[] { 3, 3 }))
            {
                Add(63, FinalStage);
            }
        }

        return groups
            .OrderBy(g => g.Stage)
            .ThenBy(g => g.Points)
            .ThenBy(g => g.Mask)
            .ToArray();

        int First(int value) => positions.First(i => dice[i] == value);
    }

    /// <summary>A die's stage: the lowest stage among the groups containing it, else 0.</summary>
    public static int DieStage(IReadOnlyList<FarkleGroup> groups, int index) =>
        groups.Where(g => (g.Mask & (1 << index)) != 0).Select(g => g.Stage).DefaultIfEmpty(0).Min();

    /// <summary>The selected dice described in Arabic, followed by their score.</summary>
    public static string Describe(IReadOnlyList<int> dice, int mask)
    {
        var faces = Enumerable.Range(0, 6).Where(i => (mask & (1 << i)) != 0).Select(i => dice[i]).ToArray();
        var score = Score(dice, mask);
        if (faces.Length == 0)
        {
            return "";
        }

        var groups = faces.GroupBy(n => n).Select(g => g.Count()).OrderBy(n => n).ToArray();
        string Face(int n) => "" + n;
        string Plural(int n) => n switch
        {
            1 => "آحاد",
            2 => "اثنينات",
            3 => "ثلاثات",
            4 => "أربعات",
            5 => "خمسات",
            _ => "ستات",
        };

        string part = faces.Length == 1 ? $"واحد {Face(faces[0])}"
            : groups.Length == 1 ? $"{CountWord(faces.Length)} {Plural(faces[0])}"
            : faces.Length == 6 && groups.Length == 6 ? "تسلسل كبير من 1 إلى 6"
            : faces.Length == 5 && groups.Length == 5 ? $"تسلسل صغير من {faces.Min()} إلى {faces.Max()}"
            : groups.SequenceEqual(new[] { 2, 2, 2 }) ? "ثلاثة أزواج"
            : groups.SequenceEqual(new[] { 2, 4 }) ? "أربعة متماثلة مع زوج"
            : groups.SequenceEqual(new[] { 3, 3 }) ? "مجموعتان من ثلاث متماثلات"
            : string.Join("، ", faces);
        return $"{part} • {score} نقطة";
    }

    internal static string CountWord(int n) => n switch { 2 => "اثنان", 3 => "ثلاث", 4 => "أربع", 5 => "خمس", _ => "ست" };
}
