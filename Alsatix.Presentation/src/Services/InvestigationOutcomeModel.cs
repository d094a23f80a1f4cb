/*
 * Keeps the player's notebook as arrays indexed by suspect, motive and method, and reads it
 * together with the investigation view into shell text. Notebook methods index straight into the
 * arrays, so an out-of-range index throws. IsValid is left out of JSON and checks the notebook's
 * shape. PlaceSlice reads facts through Held, so Held decides what a place summary lists.
 */
using System.Text.Json.Serialization;
using Alsatix.Localization;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>The player's own marks on an investigation: a mark per suspect, the motives
/// and methods ruled out, and a hunch.</summary>
public sealed class InvestigationNotebook
{
    /// <summary>
    /// These are the mark values stored in Suspects; IsValid and SetSuspect accept only this 0 to 2
    /// range, and CycleSuspect wraps within it.
    /// </summary>
    public const int None = 0, Suspected = 1, Cleared = 2;

    public Guid MatchId { get; set; }

    public int[] Suspects { get; set; } = new int[4];

    /// <summary>
    /// True at an index means that motive is ruled out; MethodsOut works the same way for methods.
    /// </summary>
    public bool[] MotivesOut { get; set; } = new bool[4];

    public bool[] MethodsOut { get; set; } = new bool[4];

    /// <summary>The suspect the player put forward as the killer, or -1.</summary>
    public int Hunch { get; set; } = -1;

    /// <summary>The round the hunch was put forward.</summary>
    public int HunchRound { get; set; }

    /// <summary>False when the marks or the hunch are out of shape.</summary>
    [JsonIgnore]
    public bool IsValid => Suspects is { Length: 4 } && Suspects.All(a => a is >= 0 and <= 2)
        && MotivesOut is { Length: 4 } && MethodsOut is { Length: 4 } && Hunch is >= -1 and < 4;

    public static InvestigationNotebook For(Guid match) => new() { MatchId = match };

    /// <summary>Cycles none to suspected to cleared and around. The new mark.</summary>
    public int CycleSuspect(int suspect) => Suspects[suspect] = (Suspects[suspect] + 1) % 3;

    /// <summary>
    /// Any out-of-range mark falls back to None, so SetSuspect(1, 5) clears suspect 1. CycleSuspect
    /// instead wraps, since (2 + 1) % 3 is 0.
    /// </summary>
    public void SetSuspect(int suspect, int mark) => Suspects[suspect] = mark is >= 0 and <= 2 ? mark : None;

    /// <summary>
    /// Flips the flag and returns its new value, so two calls restore the original.
    /// </summary>
    public bool ToggleMotive(int motive) => MotivesOut[motive] = !MotivesOut[motive];

    public bool ToggleMethod(int method) => MethodsOut[method] = !MethodsOut[method];

    /// <summary>Putting forward the standing hunch takes it back.</summary>
    public void SetHunch(int suspect, int round)
    {
        // With Hunch 1, SetHunch(1, 4) withdraws it to -1, while SetHunch(3, 4) replaces it with
        // 3.
        Hunch = Hunch == suspect ? -1 : suspect;
        // Reads the Hunch just set, so a withdrawn hunch resets the round to 0 and a new one
        // records the given round.
        HunchRound = Hunch < 0 ? 0 : round;
    }
}

/// <summary>Read-only helpers over the player's investigation view and notebook.</summary>
public static class InvestigationAssist
{
    /// <summary>The rows tied to the <paramref name="fact"/>: the suspects it names, those
    /// who claimed a place it names, and those whose statement shares a suspect or place
    /// with it. Row indices, in order.</summary>
    public static IReadOnlyList<int> Related(InvestigationView v, InvestigationFact fact)
    {
        var suspects = InvestigationText.Suspects(fact).ToHashSet();
        var places = InvestigationText.Places(fact).ToHashSet();
        // Suspects named directly count as rows; the SortedSet keeps rows ascending and drops a
        // row that matches in several ways.
        var related = new SortedSet<int>(suspects);
        // Claims and Statements share an index, so row i pairs a claimed place with a statement. A
        // fact naming suspect 2 and place 3, with Claims [3, 1, 0, 2], gives row 2, row 0 by its
        // claim, and any row whose statement names either.
        for (var i = 0; i < v.Claims.Length; i++)
        {
            if (places.Contains(v.Claims[i])) related.Add(i);
            var f = v.Statements[i];
            if (InvestigationText.Suspects(f).Any(suspects.Contains) || InvestigationText.Places(f).Any(places.Contains)) related.Add(i);
        }
        return related.ToArray();
    }

    /// <summary>One place, as the player understands the picture there: who said they were
    /// there, what has come out about it. Each half has its own line when empty.</summary>
    public static string PlaceSlice(InvestigationView v, int place)
    {
        var claimants = Enumerable.Range(0, v.Claims.Length).Where(i => v.Claims[i] == place)
            .Select(i => InvestigationText.Suspect(v.Scenario, i)).ToArray();
        // Distinct drops repeated texts, since Held concatenates several sources.
        var facts = Held(v).Where(f => InvestigationText.Places(f).Contains(place))
            .Select(f => InvestigationText.Fact(v.Scenario, f)).Distinct().ToArray();
        // Place 0 ends with the scene tag instead of a full stop; each other line falls back to
        // its own text when empty.
        var lines = new List<string>
        {
            InvestigationText.Place(v.Scenario, place) + (place == 0 ? L.Investigation_SceneTag : "."),
            claimants.Length == 0 ? L.Investigation_SliceNobodyClaims : L.Investigation_SliceClaims(string.Join(L.Common_ListSeparator, claimants)),
            facts.Length == 0 ? L.Investigation_SliceNoFacts : L.Investigation_SliceFacts(string.Join(L.Common_ListSeparator, facts)),
        };
        return string.Join(" ", lines) + " ";
    }

    /// <summary>Every fact the player holds: their file, their notes, the standing
    /// public record and the announcements.</summary>
    public static IEnumerable<InvestigationFact> Held(InvestigationView v) => v.File.Select(b => b.Fact)
        .Concat(v.Notes.Where(b => b.Source != L.Common_UnavailableValue).Select(b => b.Fact))
        .Concat(v.PublicFacts.Select(b => b.Fact))
        .Concat(v.Announcements);

    /// <summary>What the player knows, as the shell repeats it on request: proved pieces,
    /// standing announcements, what they hold, their notebook marks, their hunch.</summary>
    public static string WhatIKnow(InvestigationView v, InvestigationNotebook notebook)
    {
        var sc = v.Scenario;
        var lines = new List<string>();
        var proved = v.Proved.Select(k => InvestigationText.Suspect(sc, k)).ToArray();
        // The proof line is always present, using the no-proof text when nothing is proved.
        lines.Add(proved.Length == 0 ? L.Investigation_KnowNoProof : L.Investigation_KnowProved(string.Join(L.Common_ListSeparator, proved)));
        // Only announcements of kind Proved are repeated, and they get a line only when there are
        // any.
        var broadcast = v.Announcements.Where(a => a.Kind == InvestigationFactKind.Liars).Select(a => InvestigationText.Fact(sc, a)).ToArray();
        if (broadcast.Length > 0) lines.Add(string.Join(" ", broadcast));
        lines.Add(L.Investigation_KnowFacts(v.File.Count(), v.Notes.Count(b => b.Source != L.Common_UnavailableValue)));
        var suspected = Enumerable.Range(0, notebook.Suspects.Length).Where(i => notebook.Suspects[i] == InvestigationNotebook.Suspected).Select(i => InvestigationText.Suspect(sc, i)).ToArray();
        var cleared = Enumerable.Range(0, notebook.Suspects.Length).Where(i => notebook.Suspects[i] == InvestigationNotebook.Cleared).Select(i => InvestigationText.Suspect(sc, i)).ToArray();
        var motives = Enumerable.Range(0, notebook.MotivesOut.Length).Where(i => notebook.MotivesOut[i]).Select(i => InvestigationText.Motive(sc, i)).ToArray();
        var methods = Enumerable.Range(0, notebook.MethodsOut.Length).Where(i => notebook.MethodsOut[i]).Select(i => InvestigationText.Method(sc, i)).ToArray();
        // A single no-marks line stands in only when all four lists are empty. Otherwise each
        // non-empty list gets a line, with motives and methods merged and motives first.
        if (suspected.Length + cleared.Length + motives.Length + methods.Length == 0)
            lines.Add(L.Investigation_KnowNoMarks);
        else
        {
            if (suspected.Length > 0) lines.Add(L.Investigation_KnowSuspected(string.Join(L.Common_ListSeparator, suspected)));
            if (cleared.Length > 0) lines.Add(L.Investigation_KnowCleared(string.Join(L.Common_ListSeparator, cleared)));
            if (motives.Length + methods.Length > 0) lines.Add(L.Investigation_KnowOut(string.Join(L.Common_ListSeparator, (IEnumerable<string>)[.. motives, .. methods])));
        }
        // A hunch of -1 means there is none and adds no line; otherwise the hunch is shown with
        // its round.
        if (notebook.Hunch >= 0) lines.Add(L.Investigation_KnowHunch(InvestigationText.Suspect(sc, notebook.Hunch), notebook.HunchRound));
        return string.Join(" ", lines) + " ";
    }

    /// <summary>
    /// Any mark other than Suspected or Cleared, including out-of-range values, reads as unmarked.
    /// </summary>
    public static string SuspectMark(int scenario, int suspect, int mark) => mark switch
    {
        InvestigationNotebook.Suspected => L.Investigation_MarkSuspected(InvestigationText.Suspect(scenario, suspect)),
        InvestigationNotebook.Cleared => L.Investigation_MarkCleared(InvestigationText.Suspect(scenario, suspect)),
        _ => L.Investigation_MarkNone(InvestigationText.Suspect(scenario, suspect)),
    };
}
