/*
 * Renders a deduction game's scenario text, facts, tools, events and refusal codes as localized
 * strings. Scenario-specific words come from keys built on the clamped scenario's code, and shared
 * wording comes from the L resources. Fact combines the per-index helpers into one sentence, while
 * Suspects and Places return the indices that the same sentence mentions. Out-of-range indices
 * turn into placeholder labels rather than exceptions.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>Turns structured Investigation facts into localized text.</summary>
public static partial class InvestigationText
{
    /// <summary>
    /// Clamps the scenario rather than rejecting it. With five scenarios, for example, -3 selects
    /// index 0 and 99 selects index 4. Math.Clamp throws when the maximum is below the minimum, so
    /// All must hold at least one scenario.
    /// </summary>
    private static InvestigationScenario Fixture(int scenario) =>
        InvestigationScenarios.All[Math.Clamp(scenario, 0, InvestigationScenarios.All.Length - 1)];
    /// <summary>
    /// The key is the scenario code, a dot and the id, so suspect 2 looks up
    /// &lt;code&gt;.Suspect.2.
    /// </summary>
    private static string Text(int scenario, string id) => UiText.Get(Fixture(scenario).Code + "." + id);
    public static string Title(int scenario) => Text(scenario, "Title");
    public static string Story(int scenario) => Text(scenario, "Story");
    /// <summary>
    /// Valid suspects are 0 to 3. Any other value reads as the abstain label instead of a name.
    /// </summary>
    public static string Suspect(int scenario, int suspect)
    {
        if (suspect is < 0 or >= 4)
            return L.Investigation_Abstain;
        return Text(scenario, "Suspect." + suspect);
    }
    /// <summary>
    /// Places run 0 to 4. An out-of-range place shows a bare, unlocalized question mark.
    /// </summary>
    public static string Place(int scenario, int place)
    {
        if (place is < 0 or >= 5)
            return "?";
        return Text(scenario, "Place." + place);
    }
    /// <summary>
    /// Motives, like methods below, run 0 to 3 and fall back to the no-answer label.
    /// </summary>
    public static string Motive(int scenario, int motive)
    {
        if (motive is < 0 or >= 4)
            return L.Investigation_NoAnswer;
        return Text(scenario, "Motive." + motive);
    }
    public static string Method(int scenario, int method)
    {
        if (method is < 0 or >= 4)
            return L.Investigation_NoAnswer;
        return Text(scenario, "Method." + method);
    }
    /// <summary>
    /// Only two trait keys exist, so negative values map to Trait.0 and anything above 1 maps to
    /// Trait.1.
    /// </summary>
    public static string Trait(int scenario, int trait) =>
        Text(scenario, "Trait." + Math.Clamp(trait, 0, 1));
    public static string Answer(bool yes) => yes ? L.Investigation_Yes : L.Investigation_No;
    /// <summary>
    /// Every deck other than Scene or Motive, Where included, gets the Where label.
    /// </summary>
    public static string Deck(InvestigationDeck deck) => deck switch
    {
        InvestigationDeck.Scene => L.Investigation_DeckScene,
        InvestigationDeck.Motive => L.Investigation_DeckMotive,
        _ => L.Investigation_DeckWhere,
    };
    /// <summary>
    /// Supplies is the fallback for unlisted kinds, both here and in EventHelp.
    /// </summary>
    public static string Event(InvestigationEventKind kind) => kind switch
    {
        InvestigationEventKind.Blackout => L.Investigation_EventBlackout,
        InvestigationEventKind.NewWitness => L.Investigation_EventWitness,
        InvestigationEventKind.SecondTestimony => L.Investigation_EventTestimony,
        _ => L.Investigation_EventSupplies,
    };
    public static string EventHelp(InvestigationEventKind kind) => kind switch
    {
        InvestigationEventKind.Blackout => L.Investigation_EventBlackoutHelp,
        InvestigationEventKind.NewWitness => L.Investigation_EventWitnessHelp,
        InvestigationEventKind.SecondTestimony => L.Investigation_EventTestimonyHelp,
        _ => L.Investigation_EventSuppliesHelp,
    };
    /// <summary>
    /// WasAt is the fallback wording.
    /// </summary>
    public static string QuestionName(InvestigationQuestionKind kind) => kind switch
    {
        InvestigationQuestionKind.AnyoneAt => L.Investigation_AskAnyoneAt,
        InvestigationQuestionKind.Together => L.Investigation_AskTogether,
        InvestigationQuestionKind.CountAt => L.Investigation_AskCountAt,
        InvestigationQuestionKind.MethodTrait => L.Investigation_AskTrait,
        InvestigationQuestionKind.MotiveAmong => L.Investigation_AskMotiveAmong,
        _ => L.Investigation_AskWasAt,
    };
    /// <summary>
    /// The eight named tools have fixed labels that ignore the scenario. Every other kind is a
    /// question tool, whose label wraps the name of the question kind that Question picks for this
    /// scenario and kind.
    /// </summary>
    public static string Tool(int scenario, InvestigationToolKind kind) => kind switch
    {
        InvestigationToolKind.Search => L.Investigation_ToolSearch,
        InvestigationToolKind.Interrogation => L.Investigation_ToolInterrogation,
        InvestigationToolKind.LabReport => L.Investigation_ToolLab,
        InvestigationToolKind.Surveillance => L.Investigation_ToolSurveillance,
        InvestigationToolKind.Obstruction => L.Investigation_ToolObstruction,
        InvestigationToolKind.Seal => L.Investigation_ToolSeal,
        InvestigationToolKind.Bait => L.Investigation_ToolBait,
        InvestigationToolKind.TipOff => L.Investigation_ToolTipOff,
        _ => L.Investigation_ToolQuestion(QuestionName(Question(scenario, kind))),
    };
    /// <summary>
    /// Applies the same eight-tool test as Tool. Those tools get their full label, computed with
    /// scenario 0 because their branches never read it. Every question tool shares one short label.
    /// </summary>
    public static string ToolShort(InvestigationToolKind kind) =>
        kind is not (InvestigationToolKind.Search or InvestigationToolKind.Interrogation
            or InvestigationToolKind.LabReport or InvestigationToolKind.Surveillance
            or InvestigationToolKind.Obstruction or InvestigationToolKind.Seal
            or InvestigationToolKind.Bait or InvestigationToolKind.TipOff)
            ? L.Investigation_ToolQuestionShort : Tool(0, kind);
    public static string ToolHelp(int scenario, InvestigationToolKind kind) => kind switch
    {
        InvestigationToolKind.Search => L.Investigation_HelpSearch,
        InvestigationToolKind.Interrogation => L.Investigation_HelpInterrogation,
        InvestigationToolKind.LabReport => L.Investigation_HelpLab,
        InvestigationToolKind.Surveillance => L.Investigation_HelpSurveillance,
        InvestigationToolKind.Obstruction => L.Investigation_HelpObstruction,
        InvestigationToolKind.Seal => L.Investigation_HelpSeal,
        InvestigationToolKind.Bait => L.Investigation_HelpBait,
        InvestigationToolKind.TipOff => L.Investigation_HelpTipOff,
        _ => L.Investigation_HelpQuestion,
    };
    /// <summary>
    /// Unlisted kinds, which are the question tools, show a question mark glyph.
    /// </summary>
    public static string ToolGlyph(InvestigationToolKind kind) => kind switch
    {
        InvestigationToolKind.Search => "⌕", InvestigationToolKind.Interrogation => "◎",
        InvestigationToolKind.LabReport => "✦", InvestigationToolKind.Surveillance => "◌",
        InvestigationToolKind.Obstruction => "⨯", InvestigationToolKind.Seal => "▦",
        InvestigationToolKind.Bait => "◈", InvestigationToolKind.TipOff => "✉", _ => "?",
    };
    public static string DeckGlyph(InvestigationDeck deck) => deck switch
    {
        InvestigationDeck.Scene => "▧", InvestigationDeck.Motive => "◉", _ => "▲",
    };
    /// <summary>
    /// Chooses a template per kind from A, B, C, Yes and Negated. It then wraps the result in the
    /// false template only when Negated did not already pick the wording.
    /// </summary>
    public static string Fact(int scenario, InvestigationFact f)
    {
        // The local helpers bind the scenario, so each branch passes only indices, and their range
        // fallbacks apply to every slot.
        string S(int s) => Suspect(scenario, s);
        string P(int p) => Place(scenario, p);
        string M(int m) => Motive(scenario, m);
        string Meth(int m) => Method(scenario, m);
        // Where/NotWhere, RoomEmpty/RoomUsed and Together/Apart are mirror pairs: a negated fact
        // of one kind reads like the plain fact of its partner. Trait answers yes when B == 1
        // differs from Negated. For example, B 1 plain gives yes, B 1 negated gives no, and B 0
        // negated gives yes. Said takes its answer from Yes rather than Negated.
        var body = f.Kind switch
        {
            InvestigationFactKind.At =>
                f.Negated ? L.Investigation_FactNotAt(S(f.A), P(f.B)) : L.Investigation_FactAt(S(f.A), P(f.B)),
            InvestigationFactKind.NotAt =>
                f.Negated ? L.Investigation_FactAt(S(f.A), P(f.B)) : L.Investigation_FactNotAt(S(f.A), P(f.B)),
            InvestigationFactKind.Empty =>
                f.Negated ? L.Investigation_FactOccupied(P(f.A)) : L.Investigation_FactEmpty(P(f.A)),
            InvestigationFactKind.Occupied =>
                f.Negated ? L.Investigation_FactEmpty(P(f.A)) : L.Investigation_FactOccupied(P(f.A)),
            InvestigationFactKind.Together =>
                f.Negated ? L.Investigation_FactApart(S(f.A), S(f.B)) : L.Investigation_FactTogether(S(f.A), S(f.B)),
            InvestigationFactKind.Apart =>
                f.Negated ? L.Investigation_FactTogether(S(f.A), S(f.B)) : L.Investigation_FactApart(S(f.A), S(f.B)),
            InvestigationFactKind.Trait =>
                L.Investigation_FactTrait(Trait(scenario, f.A), Answer((f.B == 1) != f.Negated)),
            InvestigationFactKind.NotMethod =>
                f.Negated ? L.Investigation_FactMethodIs(Meth(f.A)) : L.Investigation_FactNotMethod(Meth(f.A)),
            InvestigationFactKind.MotiveNot => f.Negated
                ? L.Investigation_FactMotiveOf(M(f.A), S(f.B)) : L.Investigation_FactMotiveNot(M(f.A), S(f.B)),
            InvestigationFactKind.Count =>
                L.Investigation_FactCount(P(f.A), f.B),
            InvestigationFactKind.MotiveClaims =>
                L.Investigation_FactMotiveClaims(M(f.A), P(f.B)),
            InvestigationFactKind.MotiveCan =>
                L.Investigation_FactMotiveCan(M(f.A), Meth(f.B)),
            InvestigationFactKind.MotiveCannot =>
                L.Investigation_FactMotiveCannot(M(f.A), Meth(f.B)),
            InvestigationFactKind.MotiveSecret =>
                L.Investigation_FactMotiveSecret(M(f.A), P(f.B)),
            InvestigationFactKind.MotiveAmong =>
                f.Negated ? L.Investigation_FactMotiveNeither(M(f.A), S(f.B), S(f.C))
                          : L.Investigation_FactMotiveAmong(M(f.A), S(f.B), S(f.C)),
            InvestigationFactKind.Answer =>
                L.Investigation_FactAnswer(S(f.A), S(f.B), P(f.C), Answer(f.Yes)),
            InvestigationFactKind.Liars =>
                L.Investigation_FactLiars(S(f.A), S(f.B)),
            _ => "?",
        };
        // Lists the kinds whose Negated flag already chose the wording above. For every other
        // kind, such as CountAt, Said or Liars, a negated fact is wrapped whole, so a negated
        // count becomes the false template around the count sentence.
        var phrased = f.Kind is InvestigationFactKind.At or InvestigationFactKind.NotAt
            or InvestigationFactKind.Empty or InvestigationFactKind.Occupied
            or InvestigationFactKind.Together or InvestigationFactKind.Apart
            or InvestigationFactKind.Trait or InvestigationFactKind.NotMethod
            or InvestigationFactKind.MotiveNot or InvestigationFactKind.MotiveAmong;
        return f.Negated && !phrased ? L.Investigation_FactFalse(body) : body;
    }
    /// <summary>
    /// claim is a place index, so it follows Place's 0 to 4 range and its question-mark fallback.
    /// </summary>
    public static string Testimony(int scenario, int suspect, int claim, InvestigationFact sentence) =>
        L.Investigation_Testimony(Suspect(scenario, suspect), Place(scenario, claim),
                                  Fact(scenario, sentence));
    public static string ExtraTestimony(int scenario, InvestigationTestimony t) =>
        L.Investigation_ExtraTestimony(Suspect(scenario, t.Suspect), Fact(scenario, t.Fact));
    /// <summary>
    /// Names only the first two entries of who, and a missing entry falls back to suspect 0. An
    /// empty list names suspect 0 twice, and [2] names suspect 2 and then suspect 0.
    /// </summary>
    public static string Capability(int scenario, int method, IReadOnlyList<int> who) =>
        L.Investigation_Capability(Method(scenario, method),
            Suspect(scenario, who.Count > 0 ? who[0] : 0), Suspect(scenario, who.Count > 1 ? who[1] : 0));
    /// <summary>
    /// Returns the raw, unclamped suspect indices that Fact passes to S for the same kind. Said
    /// with the same speaker and subject lists that suspect once, and kinds that name no suspect
    /// return an empty list.
    /// </summary>
    public static IReadOnlyList<int> Suspects(InvestigationFact f) => f.Kind switch
    {
        InvestigationFactKind.At or InvestigationFactKind.NotAt => [f.A],
        InvestigationFactKind.Together or InvestigationFactKind.Apart
            or InvestigationFactKind.Liars => [f.A, f.B],
        InvestigationFactKind.MotiveNot => [f.B],
        InvestigationFactKind.MotiveAmong => [f.B, f.C],
        InvestigationFactKind.Answer => f.A == f.B ? [f.A] : [f.A, f.B],
        _ => [],
    };
    /// <summary>
    /// Places sit in different slots by kind: B for Where, NotWhere and motive claim or secret
    /// facts, A for room and count facts, and C for Said. All other kinds return an empty list.
    /// </summary>
    public static IReadOnlyList<int> Places(InvestigationFact f) => f.Kind switch
    {
        InvestigationFactKind.At or InvestigationFactKind.NotAt
            or InvestigationFactKind.MotiveClaims or InvestigationFactKind.MotiveSecret => [f.B],
        InvestigationFactKind.Empty or InvestigationFactKind.Occupied
            or InvestigationFactKind.Count => [f.A],
        InvestigationFactKind.Answer => [f.C],
        _ => [],
    };
    /// <summary>
    /// Maps an engine refusal code to its message. A null or unrecognized code returns null. The
    /// out-of-turn case reuses the NinetyNine not-your-turn text with its surrounding whitespace
    /// trimmed.
    /// </summary>
    public static string? Refusal(string? code) => code switch
    {
        InvestigationEngine.RefusePassive => L.Investigation_RefusePassive,
        InvestigationEngine.RefuseTooLate => L.Investigation_RefuseTooLate,
        InvestigationEngine.RefuseEmptyDeck => L.Investigation_RefuseEmptyDeck,
        InvestigationEngine.RefuseAccusationOnly => L.Investigation_RefuseAccusationOnly,
        InvestigationEngine.RefuseObstructed => L.Investigation_RefuseObstructed,
        InvestigationEngine.RefuseBlackout => L.Investigation_RefuseBlackout,
        InvestigationEngine.RefuseAccused => L.Investigation_RefuseAccused,
        InvestigationEngine.RefuseAttacked => L.Investigation_RefuseAttacked,
        InvestigationEngine.RefuseIllegal => L.Investigation_RefuseIllegal,
        InvestigationEngine.RefuseOutOfTurn => L.NinetyNine_NotYourTurn.Trim(),
        _ => null,
    };
}
