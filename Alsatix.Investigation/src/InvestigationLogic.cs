/*
 * Works out what a set of clues proves in a four-suspect deduction puzzle, in two separate ways.
 * The constructor lists every consistent world once, and its order is fixed, so each world is one
 * bit position in a ulong[] set. Mask caches a bitset for each fact, and Knowledge intersects
 * those bitsets to give exact answers through Solutions, Unique and ProvesLiar. Propagate instead
 * treats the puzzle as 17 variables whose domains are bitmasks and narrows them by repeated
 * constraint filtering. HumanSolve adds one round of culprit hypotheses on top of that, and Fixed,
 * IsLiar and the candidate helpers read the narrowed array.
 */
using System.Numerics;
using Alsatix.Contracts;

namespace Alsatix.Investigation;

public sealed class InvestigationLogic
{
    private readonly IReadOnlyList<InvestigationTestimony> _extra;
    public InvestigationPublic Public { get; }
    public InvestigationDifficulty Difficulty { get; }

    /// <summary>
    /// Index i here is bit i in every bitset produced below, so this order must not change after
    /// construction.
    /// </summary>
    public IReadOnlyList<InvestigationWorld> Worlds { get; }

    public InvestigationLogic(InvestigationPublic pub, InvestigationDifficulty difficulty, IReadOnlyList<InvestigationTestimony>? extra = null)
    {
        (Public, Difficulty, _extra) = (pub, difficulty, extra ?? []);
        // Extra testimony is true exactly when the testifying suspect is not the culprit, which is
        // the same rule Enumerate applies to the public statements.
        Worlds = Enumerate(pub, difficulty).Where(w => _extra.All(t => Holds(t.Fact, w, pub) == (t.Suspect != w.Culprit))).ToArray();
    }

    /// <summary>
    /// Lazily built: the 24 orderings of 0..3, in lexicographic order because each item is followed
    /// by the permutations of the rest.
    /// </summary>
    public static int[][] Permutations() => _permutations ??= Permute([0, 1, 2, 3]).ToArray();
    private static int[][]? _permutations;
    private static IEnumerable<int[]> Permute(int[] items) => items.Length == 1 ? [items] :
        items.SelectMany((item, i) => Permute(items.Where((_, j) => j != i).ToArray()).Select(rest => new[] { item }.Concat(rest).ToArray()));

    private sealed record Constraint(int[] Vars, Func<int[], bool> Test);
    /// <summary>
    /// Domain variable layout: 0-3 role per suspect, 4-7 location per suspect, 8-11 Mot, 12-15
    /// Hold, 16 the method; each entry of a domain array is a bitmask of still-possible values.
    /// </summary>
    private const int Role = 0, Loc = 4, Mot = 8, Hold = 12, Mu = 16, VarCount = 17;
    /// <summary>
    /// Role values; a suspect's role variable has index equal to the suspect, so dom[x] &amp; 1
    /// means "x may still be the culprit".
    /// </summary>
    private const int CulpritRole = 0, KnaveRole = 1, HonestRole = 2;

    public static IEnumerable<InvestigationWorld> Enumerate(InvestigationPublic pub, InvestigationDifficulty difficulty)
    {
        foreach (var roles in Permutations())
        for (int culprit = 0; culprit < 4; culprit++)
        foreach (int knave in difficulty == InvestigationDifficulty.Training ? [-1] : Enumerable.Range(0, 4).Where(k => k != culprit))
        foreach (int knaveLocation in knave >= 0 ? Enumerable.Range(1, 4).Where(p => p != pub.Claims[knave]) : [0])
        foreach (int method in Enumerable.Range(0, 4).Where(m => pub.CanUse(culprit, m)))
        {
            var world = new InvestigationWorld(culprit, knave, knaveLocation, roles, method, pub.Claims);
            // Only the culprit's public statement is false; the other three statements must hold.
            if (Enumerable.Range(0, 4).All(x => Holds(pub.Statements[x], world, pub) == (x != culprit)))
                yield return world;
        }
    }

    public static bool Holds(InvestigationFact f, InvestigationWorld w, InvestigationPublic pub)
    {
        var l = w.Location;
        bool value = f.Kind switch
        {
            InvestigationFactKind.At => l[f.A] == f.B,
            InvestigationFactKind.NotAt => l[f.A] != f.B,
            InvestigationFactKind.Empty => !l.Contains(f.A),
            InvestigationFactKind.Occupied => l.Contains(f.A),
            InvestigationFactKind.Count => l.Count(x => x == f.A) == f.B,
            InvestigationFactKind.Together => l[f.A] == l[f.B],
            InvestigationFactKind.Apart => l[f.A] != l[f.B],
            InvestigationFactKind.Trait => OnlineInvestigationRules.Trait(w.Method, f.A) == f.B,
            InvestigationFactKind.NotMethod => w.Method != f.A,
            InvestigationFactKind.MotiveNot => w.Holder(f.A) != f.B,
            InvestigationFactKind.MotiveClaims => pub.Claims[w.Holder(f.A)] == f.B,
            InvestigationFactKind.MotiveCan => pub.CanUse(w.Holder(f.A), f.B),
            InvestigationFactKind.MotiveCannot => !pub.CanUse(w.Holder(f.A), f.B),
            InvestigationFactKind.MotiveSecret => l[w.Holder(f.A)] == f.B,
            InvestigationFactKind.MotiveAmong => w.Holder(f.A) == f.B || w.Holder(f.A) == f.C,
            InvestigationFactKind.Answer => ((l[f.B] == f.C) != (f.A == w.Culprit)) == f.Yes,
            InvestigationFactKind.Liars => w.Lied(f.A) || w.Lied(f.B),
            _ => throw new ArgumentOutOfRangeException(nameof(f)),
        };
        // Negated flips the computed truth value.
        return value != f.Negated;
    }
    public bool Holds(InvestigationFact f, InvestigationWorld w) => Holds(f, w, Public);

    /// <summary>
    /// Number of 64-bit words needed, e.g. 130 worlds give (130+63)/64 = 3.
    /// </summary>
    public int Words => (Worlds.Count + 63) / 64;
    public ulong[] All() { var bits = new ulong[Words]; for (int i = 0; i < Worlds.Count; i++) bits[i >> 6] |= 1UL << (i & 63); return bits; }
    /// <summary>
    /// Keyed by fact; the stored arrays are returned as they are, so a caller must never pass them
    /// as the target of And.
    /// </summary>
    private readonly Dictionary<InvestigationFact, ulong[]> _masks = [];
    public ulong[] Mask(InvestigationFact f)
    {
        if (_masks.TryGetValue(f, out var bits)) return bits;
        bits = new ulong[Words];
        for (int i = 0; i < Worlds.Count; i++) if (Holds(f, Worlds[i])) bits[i >> 6] |= 1UL << (i & 63);
        return _masks[f] = bits;
    }
    /// <summary>
    /// Starts from a fresh full set, so intersecting with cached masks leaves the cache unchanged.
    /// </summary>
    public ulong[] Knowledge(IEnumerable<InvestigationFact> facts) { var bits = All(); foreach (var f in facts) And(bits, Mask(f)); return bits; }
    public static void And(ulong[] target, ulong[] mask) { for (int i = 0; i < target.Length; i++) target[i] &= mask[i]; }
    public static int Count(ulong[] bits) => bits.Sum(BitOperations.PopCount);
    public IEnumerable<InvestigationWorld> In(ulong[] bits) { for (int i = 0; i < Worlds.Count; i++) if ((bits[i >> 6] & (1UL << (i & 63))) != 0) yield return Worlds[i]; }
    public HashSet<(int, int, int)> Solutions(ulong[] bits) => In(bits).Select(w => w.Solution).ToHashSet();
    public bool Unique(ulong[] bits) => Solutions(bits).Count == 1;
    /// <summary>
    /// An empty set proves nothing, rather than proving every suspect a liar.
    /// </summary>
    public bool ProvesLiar(ulong[] bits, int suspect) => In(bits).Any() && In(bits).All(w => w.Lied(suspect));

    public int[]? Propagate(IReadOnlyList<InvestigationFact> facts, int forcedCulprit = -1, IReadOnlyCollection<int>? notCulprit = null)
    {
        var dom = new int[VarCount];
        // Starting domains: roles {0,1,2}, locations {0..4}, the others {0..3}.
        for (int k = 0; k < 4; k++) { dom[Role + k] = 7; dom[Loc + k] = 31; dom[Mot + k] = 15; dom[Hold + k] = 15; }
        dom[Mu] = 15;
        // forcedCulprit doubles as a role-variable index because Role is 0.
        if (forcedCulprit >= 0) dom[forcedCulprit] = 1 << CulpritRole;
        foreach (int suspect in notCulprit ?? []) dom[suspect] &= ~(1 << CulpritRole);
        var claims = Public.Claims;
        bool training = Difficulty == InvestigationDifficulty.Training;
        var cons = new List<Constraint>();
        for (int s = 0; s < 4; s++)
        {
            // Copying the loop variable gives each lambda its own value; capturing s itself would
            // leave every lambda seeing 4.
            int initial = s;
            // A culprit has location 0, an honest suspect is at its claim, and a knave is
            // somewhere nonzero other than its claim.
            cons.Add(new([s, Loc + s], v => v[0] switch { CulpritRole => v[1] == 0, HonestRole => v[1] == claims[initial], _ => v[1] != 0 && v[1] != claims[initial] }));
        }
        cons.Add(new([Role, Role + 1, Role + 2, Role + 3], v => v.Count(r => r == CulpritRole) == 1 && v.Count(r => r == KnaveRole) == (training ? 0 : 1)));
        for (int method = 0; method < 4; method++)
            for (int object_ = 0; object_ < 4; object_++)
            {
                int o = object_, m = method;
                // Ties Mot and Hold together as inverse permutations: Mot[m] is o exactly when
                // Hold[o] is m.
                cons.Add(new([Mot + m, Hold + o], v => (v[0] == o) == (v[1] == m)));
            }
        cons.Add(new([Mot, Mot+1, Mot+2, Mot+3], v => v.Distinct().Count() == 4));
        cons.Add(new([Hold, Hold+1, Hold+2, Hold+3], v => v.Distinct().Count() == 4));
        // Whichever suspect has the culprit role must be able to use the chosen method.
        for (int s = 0; s < 4; s++) { int initial = s; cons.Add(new([Mu, initial], v => v[1] != CulpritRole || Public.CanUse(initial, v[0]))); }
        for (int speaker = 0; speaker < 4; speaker++)
        {
            var st = Public.Statements[speaker];
            var (vars, test) = Clue(st);
            // The clue must hold exactly when the speaker's role is not the culprit one, which matches
            // Enumerate's rule.
            cons.Add(new([speaker, ..vars], v => test([..v[1..]]) == (v[0] != CulpritRole)));
        }
        foreach (var extra in _extra)
        {
            var (vars, test) = Clue(extra.Fact);
            cons.Add(new([extra.Suspect, ..vars], v => test([..v[1..]]) == (v[0] != 0)));
        }
        // Caller-supplied facts are asserted as true, with no speaker attached.
        foreach (var f in facts) { var (vars, test) = Clue(f); cons.Add(new(vars, test)); }

        // Repeats full passes until no domain shrinks; every change removes bits, so the loop
        // ends.
        bool changed = true;
        while (changed)
        {
            changed = false;
            foreach (var c in cons)
            {
                // Distinct plus index lets a variable that appears twice, such as SameLocationAs
                // with A equal to B, take one value in each combination.
                var vars = c.Vars.Distinct().ToArray();
                var doms = vars.Select(v => Values(dom[v])).ToArray();
                int product = doms.Aggregate(1, (n, d) => n * d.Length);
                if (product == 0) return null;
                // Big constraints are skipped until other constraints shrink their domains. For
                // example, ObjectLocation starts with 4 × 5⁴ = 2500 combinations, and wrapped as a
                // statement it becomes 3 × 2500 = 7500.
                if (product > 5000) continue;
                var survive = new int[vars.Length];
                var local = new int[vars.Length];
                var index = c.Vars.Select(v => Array.IndexOf(vars, v)).ToArray();
                var vals = new int[c.Vars.Length];
                for (int combo = 0; combo < product; combo++)
                {
                    int rest = combo;
                    // Mixed-radix decoding of combo. With domain sizes [3,5], combo 7 gives index
                    // 7%3 = 1 for the first variable and 7/3 = 2 for the second.
                    for (int i = 0; i < vars.Length; i++) { local[i] = doms[i][rest % doms[i].Length]; rest /= doms[i].Length; }
                    for (int i = 0; i < vals.Length; i++) vals[i] = local[index[i]];
                    if (c.Test(vals))
                        for (int i = 0; i < vars.Length; i++) survive[i] |= 1 << local[i];
                }
                // survive only holds values that came from dom, so any difference means something
                // was removed; an emptied domain means a contradiction.
                for (int i = 0; i < vars.Length; i++) if (survive[i] != dom[vars[i]]) { dom[vars[i]] = survive[i]; changed = true; if (survive[i] == 0) return null; }
            }
        }
        return dom;
    }
    /// <summary>
    /// Scans bits 0-4 because location values go up to 4.
    /// </summary>
    private static int[] Values(int mask) => Enumerable.Range(0, 5).Where(v => (mask & (1 << v)) != 0).ToArray();

    private (int[] Vars, Func<int[], bool> Test) Clue(InvestigationFact f)
    {
        // The negated test is built from the positive one, so each kind's variable list is
        // declared once.
        var (vars, positive) = Positive(f);
        return (vars, f.Negated ? (v => !positive(v)) : positive);
    }

    private (int[] Vars, Func<int[], bool> Test) Positive(InvestigationFact f)
    {
        int[] locations = [Loc, Loc + 1, Loc + 2, Loc + 3];
        var claims = Public.Claims;
        return f.Kind switch
        {
            InvestigationFactKind.At => ([Loc + f.A], v => v[0] == f.B),
            InvestigationFactKind.NotAt => ([Loc + f.A], v => v[0] != f.B),
            InvestigationFactKind.Empty => (locations, v => !v.Contains(f.A)),
            InvestigationFactKind.Occupied => (locations, v => v.Contains(f.A)),
            InvestigationFactKind.Count => (locations, v => v.Count(x => x == f.A) == f.B),
            InvestigationFactKind.Together => ([Loc + f.A, Loc + f.B], v => v[0] == v[1]),
            InvestigationFactKind.Apart => ([Loc + f.A, Loc + f.B], v => v[0] != v[1]),
            InvestigationFactKind.Trait => ([Mu], v => OnlineInvestigationRules.Trait(v[0], f.A) == f.B),
            InvestigationFactKind.NotMethod => ([Mu], v => v[0] != f.A),
            InvestigationFactKind.MotiveNot => ([Hold + f.A], v => v[0] != f.B),
            InvestigationFactKind.MotiveClaims => ([Hold + f.A], v => claims[v[0]] == f.B),
            InvestigationFactKind.MotiveCan => ([Hold + f.A], v => Public.CanUse(v[0], f.B)),
            InvestigationFactKind.MotiveCannot => ([Hold + f.A], v => !Public.CanUse(v[0], f.B)),
            InvestigationFactKind.MotiveSecret => ([Hold + f.A, ..locations], v => v[1 + v[0]] == f.B),
            InvestigationFactKind.MotiveAmong => ([Hold + f.A], v => v[0] == f.B || v[0] == f.C),
            InvestigationFactKind.Answer => ([f.A, Loc + f.B], v => ((v[1] == f.C) != (v[0] == CulpritRole)) == f.Yes),
            InvestigationFactKind.Liars => ([f.A, f.B], v => v[0] != HonestRole || v[1] != HonestRole),
            _ => throw new ArgumentOutOfRangeException(nameof(f)),
        };
    }
    /// <summary>
    /// Returns (culprit, Mot of the culprit, method) only when the culprit and both of those values
    /// are each down to a single bit; TrailingZeroCount then reads off that bit's value.
    /// </summary>
    public static (int, int, int)? Fixed(int[]? dom)
    {
        if (dom == null) return null;
        var suspects = Enumerable.Range(0, 4).Where(x => (dom[x] & 1) != 0).ToArray();
        if (suspects.Length != 1) return null;
        int c = suspects[0];
        return BitOperations.PopCount((uint)dom[Mot + c]) == 1 && BitOperations.PopCount((uint)dom[Mu]) == 1
            ? (c, BitOperations.TrailingZeroCount(dom[Mot + c]), BitOperations.TrailingZeroCount(dom[Mu])) : null;
    }
    /// <summary>
    /// True when honesty is excluded, so a knave counts as a liar here as well.
    /// </summary>
    public static bool IsLiar(int[] dom, int suspect) => (dom[suspect] & (1 << HonestRole)) == 0;
    public static IReadOnlyList<int> CulpritCandidates(int[] dom) => Enumerable.Range(0, 4).Where(x => (dom[x] & 1) != 0).ToArray();
    public static IReadOnlyList<int> MotiveCandidates(int[] dom, int suspect) => Values(dom[Mot + suspect]);
    public static IReadOnlyList<int> MethodCandidates(int[] dom) => Values(dom[Mu]);

    /// <summary>
    /// Mimics a person by propagating first and then testing each remaining culprit only one level
    /// deep, without nesting hypotheses.
    /// </summary>
    public int[]? HumanSolve(IReadOnlyList<InvestigationFact> facts, bool hypothesis = true)
    {
        var plain = Propagate(facts);
        if (plain == null || !hypothesis) return plain;
        var visible = CulpritCandidates(plain);
        if (visible.Count <= 1) return plain;
        // A candidate whose forced propagation hits a contradiction cannot be the culprit.
        var impossible = visible.Where(x => Propagate(facts, forcedCulprit: x) == null).ToArray();
        // If every candidate fails, the final propagation has no possible culprit and returns
        // null.
        return impossible.Length == 0 ? plain : Propagate(facts, notCulprit: impossible);
    }
}
