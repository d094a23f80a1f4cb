/*
 * Runs the accessible turn flow for the investigation table. OfferTurnAsync builds the acts that
 * are legal in the current phase and offers them through ChooseAsync. Acts that need several
 * answers go through RunPlanAsync, which asks each Pick in turn, validates the answers and then
 * confirms them. Tool cards use ToolTargets to turn an answer array into an InvestigationMove, and
 * ToolPlay sends that move to the model. ShutDownAsync, LeaveTable and OpenStore handle teardown
 * and navigation, guarded by shared flags such as _visible, _leaving and _allowLeave.
 */
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class InvestigationGamePage : ClubPage
{
    // The targets of one tool card, each answer set turned into the move it stands for.
    private sealed partial class ToolTargets
    {
        /// <summary>
        /// Each method here copies answer positions into fixed argument positions of Move and
        /// passes -1 for every unused position; for example ByDeckAndFirst with answers {4, 2}
        /// passes deck 2 and puts 4 in the first slot.
        /// </summary>
        internal InvestigationMove ByDeck(int[] answers) => Move((InvestigationDeck)answers[0], -1, -1, -1, -1, -1, -1);

        internal InvestigationMove ByThree(int[] answers) => Move(default, -1, -1, answers[0], answers[1], answers[2], -1);

        internal InvestigationMove ByDeckAndFirst(int[] answers) => Move((InvestigationDeck)answers[1], answers[0], -1, -1, -1, -1, -1);

        internal InvestigationMove BySecond(int[] answers) => Move(default, -1, answers[0], -1, -1, -1, -1);

        internal InvestigationMove BySecondSlot(int[] answers) => Move(default, -1, answers[0], -1, -1, -1, -1);

        internal InvestigationMove ByFifth(int[] answers) => Move(default, -1, -1, -1, -1, answers[0], -1);

        internal InvestigationMove ByPair(int[] answers) => Move(default, -1, -1, answers[0], answers[1], -1, -1);

        internal InvestigationMove BySixth(int[] answers) => Move(default, -1, -1, -1, -1, -1, answers[0]);

        internal InvestigationMove ByPairAndSixth(int[] answers) => Move(default, -1, -1, answers[1], answers[2], -1, answers[0]);

        /// <summary>
        /// A validator, not a move: it returns null, which RunPlanAsync treats as valid, when
        /// View.Claims at answer 0 differs from answer 1, and returns the message when they are equal.
        /// </summary>
        internal string? NotOwnClaim(int[] answers) => View.Claims[answers[0]] != answers[1] ? null : L.Investigation_PickOwnClaim;

        internal InvestigationMove ByThirdAndFifth(int[] answers) => Move(default, -1, -1, answers[0], -1, answers[1], -1);
    }

    /// <summary>
    /// Both fields must be assigned before Confirm runs; the null! initialisers only silence
    /// nullability checks.
    /// </summary>
    private sealed class ToolPlay
    {
        public Func<int[], InvestigationMove> Move = null!;
        public ToolTargets Targets = null!;

        /// <summary>
        /// Builds the move from the answers and reaches the model through the page that owns the
        /// targets.
        /// </summary>
        internal Task Confirm(int[] answers) => Targets.Page._model.PlayToolAsync(Move(answers));
    }

    /// <summary>
    /// Returns true only after Validate accepts the answers and Confirm finishes; returns false on
    /// cancel, when ChooseAsync stops, or after three rejected attempts.
    /// </summary>
    async Task<bool> RunPlanAsync(Plan plan, Func<bool>? stillValid)
    {
        string? problem = null;
        for (int attempt = 0; attempt < 3; attempt++)
        {
            var answers = new int[plan.Picks.Count];
            bool first = true;
            for (int i = 0; i < plan.Picks.Count; i++)
            {
                Pick pick = plan.Picks[i];
                // A preset Selected value counts as answered only while it is still one of the
                // choices, so that pick is never asked; if every pick is preset and invalid, the
                // three attempts repeat without prompting.
                if (pick.Default >= 0 && pick.Choices.Any(c => c.Value == pick.Default))
                {
                    answers[i] = pick.Default;
                    continue;
                }
                // The help text is appended only when _saidOnce.Add reports a new key for this
                // title.
                string heading = plan.Help.Length > 0 && _saidOnce.Add(afa.dav.aDM() + plan.Title)
                    ? plan.Title + afa.dav.Ir() + plan.Help
                    : plan.Title;
                // Only the first question of an attempt carries the previous validation problem
                // and the heading; later questions get the plain lead.
                string lead = first
                    ? string.Join(afa.dav.Cn(), new[] { problem ?? afa.dav.aO(), heading }.Where(s => s.Length > 0)) + afa.dav.Cn()
                    : afa.dav.aO();
                first = false;
                int index = await ChooseAsync(PlanPrompt(lead + pick.Title), pick.Choices.Select(c => c.Label), plan.Cancellable, stillValid);
                if (index < 0)
                    return false;
                answers[i] = pick.Choices[index].Value;
            }
            problem = plan.Validate(answers);
            if (problem == null)
            {
                await plan.Confirm(answers);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true when the chosen act succeeds, null when it runs and reports false, and false
    /// when nothing is offered, the phase is not matched, or the menu is dismissed.
    /// </summary>
    async Task<bool?> OfferTurnAsync(InvestigationView v)
    {
        // When accusing is allowed and the status matches, only the accusation is offered and
        // every other act is skipped for this turn.
        if (_model.CanAccuse && v.Status == afa.dav.Wm())
            return await AccuseAsync(AccusePrompt(v), () => _model.CanAccuse) ? true : null;

        int scenario = v.Scenario;
        var acts = new List<(string Label, Func<Task<bool>> Act)>();
        string phase = v.Phase;
        if (phase == afa.dav.XJ())
        {
            foreach (InvestigationDeck deck in Decks.Where(_model.CanInvestigate))
            {
                InvestigationDeck chosen = deck;
                acts.Add((L.Investigation_InvestigateDeck(InvestigationText.Deck(deck), v.DeckCounts[(int)deck]),
                    AsAct(() => _model.InvestigateAsync(chosen))));
            }
            if (_model.CanEquip)
                acts.Add((L.Investigation_Equip, AsAct(_model.EquipAsync)));
        }
        else if (phase == afa.dav.XT())
        {
            foreach (InvestigationFactCardView card in v.Drawn)
            {
                int id = card.Id;
                string heard = L.Investigation_PrivateKept(InvestigationText.Fact(scenario, card.Fact));
                acts.Add((_model.FactText(card.Fact), AsAct(() => KeepFactAsync(id, heard))));
            }
        }
        else if (phase == afa.dav.Xt())
        {
            foreach (InvestigationToolCardView card in v.DrawnTools)
            {
                int id = card.Id;
                string heard = L.Investigation_PrivateKeptTool(InvestigationText.Tool(scenario, card.Kind));
                acts.Add((InvestigationText.Tool(scenario, card.Kind) + afa.dav.Ir() + InvestigationText.ToolHelp(scenario, card.Kind),
                    AsAct(() => KeepToolAsync(id, heard))));
            }
        }
        else if (phase == afa.dav.aDm())
        {
            foreach (InvestigationToolCardView card in v.Hand)
            {
                int id = card.Id;
                acts.Add((InvestigationText.Tool(scenario, card.Kind), AsAct(() => _model.DiscardAsync(id))));
            }
        }
        else if (phase == afa.dav.Xk())
        {
            foreach (InvestigationToolCardView card in v.Hand.Where(t => _model.ToolBlocked(t) is null))
            {
                InvestigationToolCardView chosen = card;
                acts.Add((L.NinetyNineTable_PlayAction(InvestigationText.Tool(scenario, card.Kind)), () => PlayToolAsync(v, chosen)));
            }
            if (_model.CanConfront)
                acts.Add((L.Investigation_Confront, () => ConfrontAsync(v)));
            if (_model.CanSeal)
                acts.Add((L.Investigation_Seal, () => SealAsync(v)));
            // Ending the turn is always offered in this phase, so this list is never empty.
            acts.Add((L.Investigation_EndTurn, AsAct(_model.EndTurnAsync)));
        }
        else
        {
            return false;
        }

        if (acts.Count == 0)
            return false;
        int index = await ChooseAsync(TurnPrompt(_model.PhasePrompt), acts.Select(a => a.Label), true, null);
        if (index < 0)
            return false;
        return await acts[index].Act() ? true : null;
    }

    /// <summary>
    /// When the sheet is not cancellable, a dismissal shows it again; the loop returns -1 once the
    /// page is hidden, the window stops, or stillValid turns false.
    /// </summary>
    async Task<int> ChooseAsync(string title, IEnumerable<string> labels, bool cancellable, Func<bool>? stillValid)
    {
        string[] options = labels.ToArray();
        while (_visible && !_windowStopped && (stillValid?.Invoke() ?? true))
        {
            string picked = await DisplayActionSheetAsync(title, cancellable ? L.Investigation_Cancel : null, null, options);
            // IndexOf maps the returned label back to its position, so the first matching label
            // wins.
            int index = Array.IndexOf(options, picked);
            if (index >= 0)
                return index;
            if (cancellable)
                return -1;
        }
        return -1;
    }

    async Task ShutDownAsync()
    {
        // The closed flag is set before any resource is released.
        _closed = true;
        _audio.Dispose();
        _bed?.Dispose();
        _bed = null;
        StopCommunication();
        // Communication must finish stopping before the voice connection is disposed.
        await _communicationStop;
        if (_voice != null)
            await _voice.DisposeAsync();
    }

    async void LeaveTable()
    {
        // Ignores calls when the page is hidden or a leave is already running.
        if (!_visible || _leaving)
            return;
        // _allowLeave stays true only while the pop is awaited; finally resets both flags even if
        // navigation throws.
        _allowLeave = true;
        _leaving = true;
        try
        {
            await Navigation.PopAsync();
        }
        finally
        {
            _allowLeave = false;
            _leaving = false;
        }
    }

    async void OpenStore()
    {
        // Closes the open sheet before pushing the store page.
        _sheet.Close(false);
        try
        {
            await Navigation.PushAsync(new StorePage());
        }
        catch (Exception ex)
        {
            AppFaultLog.Record(afa.dav.aDN(), ex);
        }
    }
}
