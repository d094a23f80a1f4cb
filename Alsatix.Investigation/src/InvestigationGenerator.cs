/*
 * Generates a random deduction case by drafting a hidden world with its suspects' statements, then
 * sampling clue pools from facts true in that world until exactly one world remains possible.
 * Draft also rejects worlds whose public information already narrows the culprit too far. Usable
 * sorts the true facts into lists once per draft. Pool and Minimal then run on every attempt, and
 * the result is kept only if the human solver also reaches the true solution. Every random choice
 * goes through the single random function, so the same sequence of draws rebuilds the same case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Alsatix.Contracts;
#pragma warning disable CA1062

namespace Alsatix.Investigation;

/// <summary>Constructs a solution, clues that reveal it, and a deliberately spare testimony.</summary>
public static class InvestigationGenerator
{
    /// <summary>
    /// Makes up to 400 drafts with up to 40 pool attempts each. random(n) is expected to return a
    /// value from 0 to n-1.
    /// </summary>
    public static InvestigationCaseData Generate(
        Func<int, int> random, InvestigationDifficulty difficulty, int players, bool eased = false)
    {
        // Easing applies only at Standard.
        eased &= difficulty == InvestigationDifficulty.Standard;
        // These three sizes, taken from the player count, set how many home, scene and motive
        // clues each pool holds.
        var (whereSize, sceneSize, motiveSize) = OnlineInvestigationRules.PoolSize(players);
        for (var tries = 0; tries < 400; tries++)
        {
            var draft = Draft(random, difficulty);
            // A null draft has too few possible culprits or a speaker who gives himself away, so a
            // new world is drawn.
            if (draft is not var (world, draftPub, logic)) continue;
            // The lists depend only on the draft, so they are built once and shared by all 40 pool
            // attempts.
            var lists = Usable(world, logic);
            for (var attempt = 0; attempt < 40; attempt++)
            {
                var pool = Pool(random, lists, world, draftPub, difficulty, whereSize, sceneSize, motiveSize, eased);
                // A null pool means these lists cannot fill the required sizes, so the loop gives
                // up on this draft instead of retrying.
                if (pool is null) break;
                var knowledge = logic.Knowledge(pool);
                // Pools that leave more than one world possible are sampled again.
                if (!logic.Unique(knowledge)) continue;
                var deduced = InvestigationLogic.Fixed(logic.HumanSolve(pool, true));
                // Being unique is not enough: the human solver must settle on a single solution,
                // and it must be the true one.
                if (deduced is null || deduced.Value != world.Solution) continue;
                // Minimal expects a pool that is already unique, which the checks above ensure.
                var chain = Minimal(random, logic, pool);
                if (difficulty == InvestigationDifficulty.Expert)
                {
                    // An expert case needs at least six clues in its chain, and propagation alone
                    // must not settle it.
                    if (chain.Length < 6) continue;
                    if (InvestigationLogic.Fixed(logic.Propagate(chain.Select(i => pool[i]).ToArray())) is not null)
                        continue;
                }
                // ids[k] is the original pool index placed at position k. position is the inverse
                // mapping, so chain indices can be moved to their shuffled places. For example,
                // ids [2,0,1] gives position [1,2,0].
                var ids = Shuffle(random, Enumerable.Range(0, pool.Length).ToArray());
                var position = new int[pool.Length];
                for (var i = 0; i < ids.Length; i++) position[ids[i]] = i;
                return new InvestigationCaseData(
                    world.Culprit, world.Keeper, world.KeeperPlace, world.Motive, world.Method,
                    draftPub.Claims, draftPub.Statements, draftPub.Capability,
                    ids.Select(i => pool[i]).ToArray(),
                    Spare(random, world, draftPub, difficulty),
                    chain.Select(i => position[i]).OrderBy(i => i).ToArray());
            }
        }
        // Reached only after all 400 × 40 attempts fail.
        throw new InvalidOperationException("No case could be generated.");
    }

    static (InvestigationWorld, InvestigationPublic, InvestigationLogic)? Draft(
        Func<int, int> random, InvestigationDifficulty difficulty)
    {
        // Training has no liar, which is marked by -1.
        var honestTwilight = difficulty == InvestigationDifficulty.Training;
        var culprit = random(4);
        var others = Enumerable.Range(0, 4).Where(x => x != culprit).ToArray();
        // The liar is never the culprit.
        var liar = honestTwilight ? -1 : others[random(others.Length)];
        var motive = InvestigationLogic.Permutations()[random(24)].ToArray();
        // Each claim is a place from 1 to 4.
        var claims = Enumerable.Range(0, 4).Select(_ => 1 + random(4)).ToArray();
        // With a liar, the keeper's place is any place except the one the liar claims. For
        // example, a claim of 3 leaves [1,2,4]. Without a liar, the keeper is always 0.
        var alibi = liar < 0 ? [0] : Enumerable.Range(1, 4).Where(p => p != claims[liar]).ToArray();
        var keeper = alibi[random(alibi.Length)];
        // Method m can be used by order[m] and order[m+1] mod 4. This forms a ring, so every
        // suspect can use exactly two methods. For example, order [2,0,3,1] gives
        // {0,2},{0,3},{1,3},{1,2}.
        var order = Shuffle(random, [0, 1, 2, 3]);
        var capability = Enumerable.Range(0, 4)
            .Select(m => new[] { order[m], order[(m + 1) % 4] }.Order().ToArray()).ToArray();
        // The ring guarantees this holds exactly two methods.
        var able = Enumerable.Range(0, 4).Where(m => capability[m].Contains(culprit)).ToArray();
        var method = able[random(able.Length)];
        // Statements start empty so that Holds can test sentences before any have been chosen.
        var draftPub = new InvestigationPublic(claims, new InvestigationFact[4], capability);
        var world = new InvestigationWorld(culprit, liar, keeper, motive, method, claims);
        // Sentences are chosen a speaker at a time, favouring those about people mentioned least so far.
        var statements = new InvestigationFact[4];
        var mentions = new int[4];
        for (var speaker = 0; speaker < 4; speaker++)
        {
            // Every speaker except the culprit gets only sentences true in the world. The culprit
            // gets only false ones.
            var candidates = SentenceOptions(speaker)
                .Where(st => InvestigationLogic.Holds(st, world, draftPub) == (speaker != culprit)).ToArray();
            var weights = candidates
                .Select(st => 12 / (1 + 2 * Mentioned(st).Sum(y => mentions[y]))).ToArray();
            var statement = candidates[Weighted(random, weights)];
            statements[speaker] = statement;
            foreach (var y in Mentioned(statement)) mentions[y]++;
        }
        var pub = draftPub with { Statements = statements };
        var logic = new InvestigationLogic(pub, difficulty);
        // The worlds still consistent with the public claims, statements and capabilities must
        // leave at least three possible culprits, or two at Training.
        if (logic.Worlds.Select(w => w.Culprit).Distinct().Count() < (honestTwilight ? 2 : 3)) return null;
        // A speaker whose statement is false in every remaining world would give himself away.
        if (Enumerable.Range(0, 4).Any(x => logic.Worlds.All(w => w.Lied(x)))) return null;
        return (world, pub, logic);
    }

    /// <summary>
    /// Lists the sentences a speaker may say. At, NotAt, Together and Apart never name
    /// the speaker himself. That gives 24 + 8 + 6 = 38 options.
    /// </summary>
    public static IEnumerable<InvestigationFact> SentenceOptions(int speaker)
    {
        for (var room = 0; room < 4; room++)
            for (var place = 1; place < 5; place++)
                if (room != speaker)
                {
                    yield return new InvestigationFact(InvestigationFactKind.At, room, place, 0, true, false);
                    yield return new InvestigationFact(InvestigationFactKind.NotAt, room, place, 0, true, false);
                }
        for (var place = 1; place < 5; place++)
        {
            yield return new InvestigationFact(InvestigationFactKind.Empty, place, 0, 0, true, false);
            yield return new InvestigationFact(InvestigationFactKind.Occupied, place, 0, 0, true, false);
        }
        for (var negative = 0; negative < 4; negative++)
            for (var second = negative + 1; second < 4; second++)
                if (negative != speaker && second != speaker)
                {
                    yield return new InvestigationFact(InvestigationFactKind.Together, negative, second, 0, true, false);
                    yield return new InvestigationFact(InvestigationFactKind.Apart, negative, second, 0, true, false);
                }
    }

    /// <summary>
    /// These are the people a sentence names, counted so that Draft can spread mentions evenly.
    /// Empty and Occupied name nobody.
    /// </summary>
    static IEnumerable<int> Mentioned(InvestigationFact f) => f.Kind switch
    {
        InvestigationFactKind.At or InvestigationFactKind.NotAt => [f.A],
        InvestigationFactKind.Together or InvestigationFactKind.Apart => [f.A, f.B],
        _ => [],
    };

    /// <summary>
    /// Lists the whole universe of clue facts, 148 in all. It includes kinds no speaker may say,
    /// such as Count, Trait and NotMethod.
    /// </summary>
    public static IEnumerable<InvestigationFact> Candidates()
    {
        for (var room = 0; room < 4; room++)
            for (var place = 1; place < 5; place++)
            {
                yield return new(InvestigationFactKind.At, room, place, 0, true, false);
                yield return new(InvestigationFactKind.NotAt, room, place, 0, true, false);
            }
        for (var place = 1; place < 5; place++)
        {
            yield return new(InvestigationFactKind.Empty, place, 0, 0, true, false);
            yield return new(InvestigationFactKind.Occupied, place, 0, 0, true, false);
            yield return new(InvestigationFactKind.Count, place, 1, 0, true, false);
            yield return new(InvestigationFactKind.Count, place, 2, 0, true, false);
        }
        for (var negative = 0; negative < 4; negative++)
            for (var second = negative + 1; second < 4; second++)
            {
                yield return new(InvestigationFactKind.Together, negative, second, 0, true, false);
                yield return new(InvestigationFactKind.Apart, negative, second, 0, true, false);
            }
        for (var first = 0; first < 2; first++)
            for (var second = 0; second < 2; second++)
                yield return new(InvestigationFactKind.Trait, first, second, 0, true, false);
        for (var place = 0; place < 4; place++) yield return new(InvestigationFactKind.NotMethod, place, 0, 0, true, false);
        for (var witness = 0; witness < 4; witness++)
        {
            for (var place = 0; place < 4; place++)
                yield return new(InvestigationFactKind.MotiveNot, witness, place, 0, true, false);
            for (var thing = 1; thing < 5; thing++)
            {
                yield return new(InvestigationFactKind.MotiveClaims, witness, thing, 0, true, false);
                yield return new(InvestigationFactKind.MotiveSecret, witness, thing, 0, true, false);
            }
            for (var place = 0; place < 4; place++)
            {
                yield return new(InvestigationFactKind.MotiveCan, witness, place, 0, true, false);
                yield return new(InvestigationFactKind.MotiveCannot, witness, place, 0, true, false);
            }
        }
    }

    /// <summary>
    /// Motive holds four lists, indexed by the fact's A value.
    /// </summary>
    sealed record FactLists(List<InvestigationFact> Where, List<InvestigationFact> Cameras,
        List<InvestigationFact> LiarProofs, List<InvestigationFact> Scene,
        List<InvestigationFact>[] Motive, List<InvestigationFact> Direct,
        List<InvestigationFact> Confirming);

    /// <summary>
    /// Tests each true candidate fact against the full set of worlds. The result decides which list
    /// it joins, or whether it is dropped.
    /// </summary>
    static FactLists Usable(InvestigationWorld world, InvestigationLogic logic)
    {
        var all = logic.All();
        var everything = InvestigationLogic.Count(all);
        var lists = new FactLists([], [], [], [], [.. Enumerable.Range(0, 4).Select(_ => new List<InvestigationFact>())], [], []);
        foreach (var fact in Candidates())
        {
            if (!logic.Holds(fact, world)) continue;
            // The clone keeps all untouched, so every fact is measured against the same full set.
            var knowledge = all.Clone() as ulong[];
            InvestigationLogic.And(knowledge!, logic.Mask(fact));
            var worlds = logic.In(knowledge!).ToArray();
            // An unchanged count means the fact rules out nothing.
            if (InvestigationLogic.Count(knowledge!) == everything)
            {
                // Certain and useless; kept only to pad the home deck.
                if (fact.Deck is InvestigationDeck.Where) lists.Confirming.Add(fact);
                continue;
            }
            if (worlds.Select(w => w.Culprit).Distinct().Count() == 1)
            {
                // Names the culprit outright; kept only for the home deck.
                if (fact.Deck is InvestigationDeck.Where) lists.Direct.Add(fact);
                continue;
            }
            // A scene fact that settles the method on its own is not used.
            if (fact.Deck is InvestigationDeck.Scene
                && worlds.Select(w => w.Method).Distinct().Count() == 1) continue;
            // At facts become cameras whatever their deck. A NotAt fact is a liar proof
            // only when its place equals that person's claim.
            if (fact.Kind is InvestigationFactKind.At) lists.Cameras.Add(fact);
            else if (fact.Kind is InvestigationFactKind.NotAt && logic.Public.Claims[fact.A] == fact.B)
                lists.LiarProofs.Add(fact);
            else if (fact.Deck is InvestigationDeck.Where) lists.Where.Add(fact);
            else if (fact.Deck is InvestigationDeck.Scene) lists.Scene.Add(fact);
            else lists.Motive[fact.A].Add(fact);
        }
        return lists;
    }

    /// <summary>
    /// Relative odds of Pick choosing a fact. For example, Count at 13 is chosen over Occupied at 5
    /// about 2.6 times as often, and unlisted kinds weigh 10.
    /// </summary>
    static int Weight(InvestigationFact f) => f.Kind switch
    {
        InvestigationFactKind.Occupied => 5,
        InvestigationFactKind.Count => 13,
        InvestigationFactKind.Apart => 8,
        InvestigationFactKind.Trait => 12,
        InvestigationFactKind.NotMethod => 6,
        InvestigationFactKind.MotiveClaims => 12,
        InvestigationFactKind.MotiveCannot => 8,
        _ => 10,
    };

    /// <summary>
    /// Builds the pool in a fixed order: the home section first (cameras, liar proofs, other home
    /// facts), then the scene section, then the motive section.
    /// </summary>
    static InvestigationFact[]? Pool(Func<int, int> random, FactLists usable, InvestigationWorld world,
        InvestigationPublic pub, InvestigationDifficulty difficulty, int whereSize, int sceneSize, int motiveSize,
        bool eased = false)
    {
        // Training uses two liar proofs, Standard one (two when eased), and other difficulties none.
        var liarProofs = difficulty switch
        { InvestigationDifficulty.Training => 2, InvestigationDifficulty.Standard => eased ? 2 : 1, _ => 0 };
        var quiet = difficulty == InvestigationDifficulty.Training;
        var cameras = Pick(random, usable.Cameras, quiet ? 3 : eased ? 2 : 1);
        var where = new List<InvestigationFact>();
        where.AddRange(cameras);
        where.AddRange(Pick(random, usable.LiarProofs, liarProofs));
        where.AddRange(Pick(random, usable.Where, whereSize - where.Count));
        // Training pads with direct and confirming facts. If still short, it repeats its own facts
        // so the deck reaches full size.
        if (quiet)
        {
            where.AddRange(Pick(random, usable.Direct, Math.Min(2, whereSize - where.Count)));
            where.AddRange(Pick(random, usable.Confirming, whereSize - where.Count));
            if (where.Count == 0) return null;
            // Duplicates are taken from the front of the list. For example, 3 facts and a size of
            // 5 add where[0] and where[1].
            for (var duplicate = 0; where.Count < whereSize; duplicate++) where.Add(where[duplicate]);
        }
        else if (where.Count < whereSize - 4) return null;
        var distinctScene = Pick(random, usable.Scene, sceneSize);
        if (distinctScene.Count == 0) return null;
        // Scene facts are repeated in cycles to fill sceneSize. For example, 2 distinct facts and
        // a size of 5 give a,b,a,b,a.
        var scene = Enumerable.Range(0, sceneSize).Select(i => distinctScene[i % distinctScene.Count]).ToList();
        var tracks = usable.Motive.Select(l => Shuffle(random, l.ToArray()).ToList()).ToArray();
        var motive = new List<InvestigationFact>();
        // Takes one fact at a time from each owner's shuffled list in turn, skipping empty lists.
        // The motive section may end short if all four lists run out.
        for (var owner = 0; motive.Count < motiveSize && tracks.Any(l => l.Count > 0); owner++)
        {
            if (tracks[owner % 4].Count is var count and > 0) { motive.Add(tracks[owner % 4][count - 1]); tracks[owner % 4].RemoveAt(count - 1); }
        }
        return [.. where, .. scene, .. motive];
    }

    /// <summary>
    /// Weighted sampling without replacement. It returns fewer than n facts when the list runs out,
    /// and none when n is zero or less.
    /// </summary>
    static List<InvestigationFact> Pick(Func<int, int> random, List<InvestigationFact> from, int n)
    {
        var left = from.ToList(); InvestigationFact[] chosen = [];
        while (left.Count > 0 && chosen.Length < n) { var i = Weighted(random, left.Select(Weight).ToArray()); chosen = [.. chosen, left[i]]; left.RemoveAt(i); }
        return [.. chosen];
    }

    /// <summary>
    /// Visits indices in random order and drops each one whose removal still leaves a unique
    /// solution. Which chain results depends on that order.
    /// </summary>
    static int[] Minimal(Func<int, int> random, InvestigationLogic logic, InvestigationFact[] pool)
    {
        var chain = InvestigationGenerator.Shuffle(random, Enumerable.Range(0, pool.Length).ToArray()).ToList();
        foreach (var item in chain.ToArray())
        {
            var others = chain.Where(i => i != item).ToArray();
            if (logic.Unique(logic.Knowledge(others.Select(i => pool[i]))))
                chain.Remove(item);
        }
        return chain.Order().ToArray();
    }

    /// <summary>A spare testimony that still leaves at least two suspects, preferably one that rules out some worlds.</summary>
    static InvestigationTestimony Spare(Func<int, int> random, InvestigationWorld world, InvestigationPublic pub,
        InvestigationDifficulty difficulty)
    {
        InvestigationTestimony? firstCleared = null;
        InvestigationTestimony? firstGenuine = null;
        // The number of worlds before the spare is added, used to judge whether the spare rules
        // anything out.
        var before = new InvestigationLogic(pub, difficulty).Worlds.Count;
        foreach (var speaker in Shuffle(random, [0, 1, 2, 3]))
        foreach (var st in Shuffle(random, SentenceOptions(speaker).Where(st => InvestigationLogic.Holds(st, world, pub) == (speaker != world.Culprit))
            .Where(st => st != pub.Statements[speaker]).ToArray()))
        {
            var spare = new InvestigationTestimony(speaker, st);
            // Any valid sentence is kept as a last resort, even one that settles the culprit.
            firstCleared ??= spare;
            var after = new InvestigationLogic(pub, difficulty, [spare]);
            // A spare that leaves only one possible culprit would give the answer away, so it is
            // skipped.
            if (after.Worlds.Select(w => w.Culprit).Distinct().Count() < 2) continue;
            if (after.Worlds.Count < before) return spare;
            firstGenuine ??= spare;
        }
        // If no candidate existed at all, firstCleared is null here.
        return firstGenuine ?? firstCleared!;
    }
    /// <summary>
    /// Fisher–Yates shuffle on a copy; the input array is left unchanged.
    /// </summary>
    public static T[] Shuffle<T>(Func<int, int> random, T[] items)
    {
        var values = items.ToArray();
        for (var i = values.Length - 1; i > 0; i--)
        {
            var j = random(i + 1);
            (values[i], values[j]) = (values[j], values[i]);
        }
        return values;
    }
    /// <summary>
    /// Roulette selection. For example, weights [5,13,10] give a total of 28. A pick of 20 passes 5
    /// and 13, leaving 2, which is below 10, so the result is index 2.
    /// </summary>
    public static int Weighted(Func<int, int> random, int[] weights)
    {
        var total = weights.Sum();
        if (total <= 0) return random(weights.Length);
        var pick = random(total);
        for (var i = 0; i < weights.Length; i++)
        {
            if (pick < weights[i]) return i;
            pick -= weights[i];
        }
        // Reached only if random returns a value outside 0 to total-1, or if negative weights skew
        // the running total.
        return weights.Length - 1;
    }
}
