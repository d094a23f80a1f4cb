/*
 * Builds the accessible side of an Investigation game screen: the buttons for the current phase,
 * the hand cards, and the screen-reader actions on hand cards, suspect rows, method and motive
 * lines and the player's own fact cards. Each refresh method reads the current InvestigationView
 * and the shared _model, and changes only what differs. RefreshActions compares a joined signature
 * string, RefreshHand diffs cards by id, and PublishPieceActions compares action names. Published
 * actions are kept in _pieceActions by key, so anything removed from the screen must go through
 * ForgetPieceActions to be disposed. Moves start in PlayTool, Confront, Seal or Accuse, which
 * build a Plan and hand it to Play.
 */
namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// The screen-reader surface of an Investigation game. Every control is a
/// native <see cref="Button"/>, and every notebook line and hand card
/// publishes its actions to the screen reader.
/// </summary>
public sealed partial class InvestigationGamePage : ClubPage
{
    /// <summary>
    /// The buttons below the notebook: what the player can do in the
    /// current phase. They are rebuilt only when the set changes.
    /// </summary>
    private void RefreshActions(Alsatix.Contracts.InvestigationView view)
    {
        // Each entry holds the button text, a short key such as "equip", the click action, and
        // whether the button is styled as primary.
        var actions = new List<(string Name, string Help, System.Action Act, bool Primary)>();
        if (_model.MyTurn && view.Phase == Alsatix.Investigation.InvestigationGame.Draw)
        {
            // In the tools phase the three decks are offered in this fixed order. Each label
            // carries the deck glyph, its name and view.DeckCounts indexed by the deck's int
            // value. A deck is primary only when view.ObstructedTo names it, so ObstructedTo =
            // Weapon makes only the weapon button primary.
            foreach (var deck in new[]
            {
                Alsatix.Contracts.InvestigationDeck.Where,
                Alsatix.Contracts.InvestigationDeck.Scene,
                Alsatix.Contracts.InvestigationDeck.Motive,
            })
                actions.Add((Alsatix.Localization.L.Investigation_InvestigateDeck(
                    Alsatix.Presentation.Services.InvestigationText.DeckGlyph(deck) + " " +
                        Alsatix.Presentation.Services.InvestigationText.Deck(deck),
                    view.DeckCounts[(int)deck]),
                    "investigate:" + (int)deck,
                    () => _ = _model.InvestigateAsync(deck),
                    view.ObstructedTo is { } o && o == deck));
            actions.Add((Alsatix.Localization.L.Investigation_Equip, "equip",
                () => Equip(), false));
        }
        else if (_model.MyTurn && view.Phase == Alsatix.Investigation.InvestigationGame.Act)
        {
            // Confront is offered at most once per turn; it disappears once view.UsedConfrontation
            // is true.
            if (!view.UsedConfrontation)
                actions.Add((Alsatix.Localization.L.Investigation_Confront, "confront",
                    () => Confront(), false));
            // Seal needs both no seal on record and _model.CanSeal.
            if (view.MySeal is null && _model.CanSeal)
                actions.Add((Alsatix.Localization.L.Investigation_Seal, "seal",
                    () => Seal(), false));
            // End turn is always offered while confronting on the player's turn, and it is the
            // primary button.
            actions.Add((Alsatix.Localization.L.Investigation_EndTurn, "end-turn",
                () => Finish(), true));
        }
        else if (_model.Accusing && view.MyAccusation is null)
        {
            // Accuse appears only while accusing and before the player has an accusation on
            // record.
            actions.Add((Alsatix.Localization.L.Investigation_Accuse, "accuse",
                () => Accuse(), true));
        }

        // The signature joins each action's name, key and primary flag with a U+241F separator and
        // appends _model.CanPlay. A change in CanPlay alone therefore also forces a rebuild. The
        // Act delegates play no part in it.
        var segment = string.Join("|",
            actions.Select(action => action.Name + "\u241F" + action.Help + "\u241F" + action.Primary))
            + _model.CanPlay;
        // An equal signature means the buttons on screen already match, so they and their
        // navigation entries are left untouched.
        if (segment == _actionsShown) return;
        _actionsShown = segment;
        // Old buttons leave the navigation order before the lists are cleared, so no navigation
        // entry is left pointing at a removed button.
        foreach (var old in _actionButtons)
            _navigation.Remove(old);
        _actionButtons.Clear();
        _actions.Clear();
        var order = 0;
        foreach (var (name, help, act, primary) in actions)
        {
            var button = Controls.GameStyle.Button(name, help, act, !primary, primary);
            button.Margin = new Thickness(3);
            button.Padding = new Thickness(14, 8);
            button.MinimumHeightRequest = 46;
            button.FontSize = 15;
            _actions.Add(button);
            _actionButtons.Add(button);
            // Action buttons are registered with 60 and their list position; hand cards use 70.
            _navigation.Add(button, 60, order++);
        }
        // An empty action list hides the whole action area.
        _actions.IsVisible = actions.Count > 0;
    }

    /// <summary>
    /// The player's hand: one tool card per held card, each with its
    /// spoken label and whether it can be played now.
    /// </summary>
    private void RefreshHand(Alsatix.Contracts.InvestigationView view)
    {
        // Drop the cards the server no longer lists, then add the new ones.
        foreach (var id in _handCards.Keys
            .Where(id => !view.Hand.Any(card => card.Id == id)).ToArray())
        {
            // The ids are copied with ToArray first because _handCards is changed inside the loop.
            // Each dropped card also has its reader actions disposed, so none stay tied to a
            // removed button.
            var old = _handCards[id];
            _navigation.Remove(old.Button);
            _hand.Remove(old);
            _handCards.Remove(id);
            ForgetPieceActions(PieceKeys.Hand + id);
        }
        var order = 0;
        foreach (var tool in view.Hand)
        {
            if (!_handCards.TryGetValue(tool.Id, out var existing))
            {
                // The play callback keeps the tool object from the view in which the card first
                // appeared; later refreshes update the card only through Set.
                var chosen = tool;
                existing = new Controls.InvestigationToolCard(tool.Id, Alsatix.Localization.L.Mille_Action_More,
                    () => PlayTool(chosen))
                {
                    Margin = new Thickness(3),
                };
                _handCards[tool.Id] = existing;
                _hand.Add(existing);
                // New cards slide in unless reduced motion is preferred.
                if (!Services.GameMotionPreferences.Reduced)
                {
                    // The card starts transparent and 20 units low, then fades and slides into
                    // place over 220 ms. The tasks are not awaited, so the refresh goes on at
                    // once.
                    existing.Opacity = 0;
                    existing.TranslationY = 20;
                    _ = existing.FadeToAsync(1, 220);
                    _ = existing.TranslateToAsync(0, 0, 220,
                        Microsoft.Maui.Easing.CubicOut);
                }
            }
            // While discarding every card is offered; otherwise a blocked
            // card says why on the player's turn.
            var blocked = _model.Discarding ? null : _model.ToolBlocked(tool);
            // The label is "name. help", plus the discard hint while discarding. On the player's
            // turn a blocked card adds ". " and the reason; off turn it gets only name and help.
            var label = Presentation.Services.InvestigationText.Tool(
                    view.Scenario, tool.Kind) + ". " +
                    Presentation.Services.InvestigationText.ToolHelp(
                        view.Scenario, tool.Kind)
                + (_model.Discarding ? ". " + Alsatix.Localization.L.Investigation_DiscardHint
                    : blocked is not null && _model.MyTurn ? ". " + blocked : "");
            // The third argument is true while discarding, and otherwise only when ToolBlocked
            // returned null.
            existing.Set(tool.Kind, label, blocked is null || _model.Discarding, false);
            // The position in the hand may have changed.
            _navigation.Remove(existing.Button);
            // Every card is removed and added again, so the navigation numbering follows the
            // server's hand order after cards are dropped or added.
            _navigation.Add(existing.Button, 70, order++);
        }
        _hand.IsVisible = view.Hand.Count > 0;
    }

    /// <summary>
    /// Publishes the screen-reader actions of the hand cards, the suspect
    /// rows, the method and motive lines and the player's own fact cards.
    /// </summary>
    private void RefreshReader(Alsatix.Contracts.InvestigationView view)
    {
        var scenario = view.Scenario;
        // This pair, which calls ReadReader, ends most action lists below.
        var exit = (Alsatix.Localization.L.Mille_Action_ReadTable, (System.Func<bool>)BackOut);

        // Hand cards: discard or play, and the way back to the table.
        foreach (var o in view.Hand)
        {
            // Only cards RefreshHand has already created get actions, so RefreshHand must run
            // first for the same view.
            if (!_handCards.TryGetValue(o.Id, out var element))
                continue;
            var chosen = o;
            // While discarding, a card offers discard and the exit; otherwise it offers play and
            // the exit.
            var definitions = _model.Discarding
                ? new[] { (Alsatix.Localization.L.Mille_Action_DiscardThis, () => DiscardOne(chosen)), exit }
                : new[] { (Alsatix.Localization.L.Mille_Action_Play, () => PlayOne(chosen)), exit };
            PublishPieceActions(PieceKeys.Hand + o.Id, element.Button, definitions);
        }

        // Spectators never get a confront action, even when CanConfront is true.
        var confront = _model.CanConfront && !_model.IsSpectator;
        for (var s = 0; s < _rows.Length; s++)
        {
            var suspect = s;
            var mark = _model.Notebook.Suspects[s];
            var definitions = new List<(string, System.Func<bool>)>();
            // The marks 1, 2 and 0 are offered in that order, skipping the current one. For
            // example, mark 2 gives actions for 1 and then 0.
            foreach (var to in new[] { 1, 2, 0 }.Where(to => to != mark))
            {
                var target = to;
                definitions.Add((Presentation.Services.InvestigationAssist.SuspectMark(
                    scenario, s, target), () => MarkSuspect(suspect, target)));
            }
            // Confront is offered only for suspects not in view.Proved. It goes through
            // RunWhileVisible, so it reports false while the page is hidden.
            if (confront && !view.Proved.Contains(s))
                definitions.Add((Alsatix.Localization.L.Investigation_Confront, () => RunWhileVisible(() => Confront(suspect))));
            definitions.Add(exit);
            PublishPieceActions(PieceKeys.Suspect + s, _rows[s].Row, definitions.ToArray());
        }
        for (var i = 0; i < _methods.Length; i++)
        {
            var method = i;
            var name = Presentation.Services.InvestigationText.Capability(
                scenario, i, view.Capability[i]);
            // The action toggles: a method already in MethodsOut offers marking it in, any other
            // offers marking it out. Its name includes view.Capability[i].
            PublishPieceActions(PieceKeys.Method + i, _methods[i].Hit, (
                _model.Notebook.MethodsOut[i]
                    ? Alsatix.Localization.L.Investigation_MarkIn(name)
                    : Alsatix.Localization.L.Investigation_MarkOut(name),
                () => MarkMethod(method)));
        }
        for (var i = 0; i < _motives.Length; i++)
        {
            var motive = i;
            var name = Presentation.Services.InvestigationText.Motive(scenario, i);
            // Motives follow the same toggle as methods, using MotivesOut and a name without a
            // capability.
            PublishPieceActions(PieceKeys.Motive + i, _motives[i].Hit, (
                _model.Notebook.MotivesOut[i]
                    ? Alsatix.Localization.L.Investigation_MarkIn(name)
                    : Alsatix.Localization.L.Investigation_MarkOut(name),
                () => MarkMotive(motive)));
        }

        // One playable tool of each kind.
        var tools = view.Hand
            .Where(tool => Usable(tool))
            .GroupBy(tool => tool.Kind)
            .Select(group => group.First())
            .ToArray();

        // Each own fact card offers the tools that can use it.
        foreach (var ownFact in _ownFacts)
        {
            var button = ownFact.Button;
            var fact = ownFact.Card;
            var definitions = new List<(string, System.Func<bool>)>();
            foreach (var kind in tools)
            {
                // A ClueCard tool needs the fact among _model.OwnCards; any other kind needs it
                // among _model.TipOffCards. binding is true when the fact is absent, and then that
                // tool is skipped.
                var binding = (kind.Kind == Alsatix.Contracts.InvestigationToolKind.Bait ? _model.OwnCards : _model.TipOffCards)
                    .All(card => card.Id != fact);
                if (binding)
                    continue;
                var chosen = kind.Kind;
                definitions.Add((Presentation.Services.InvestigationText.Tool(scenario, kind.Kind),
                    () => _model.View?.Hand.FirstOrDefault(t => t.Kind == chosen && Usable(t)) is { } current
                        && LaunchOwn(current, fact)));
            }
            // A fact with no usable tool publishes an empty list, which removes any actions it
            // had.
            PublishPieceActions(PieceKeys.Own + button.AutomationId, button, definitions.ToArray());
        }
    }

    /// <summary>
    /// Runs an action on the UI thread while the page is visible.
    /// </summary>
    private bool RunWhileVisible(System.Action action)
    {
        // Returns false when the page is hidden. Otherwise it queues the action and returns true
        // before the action has run.
        if (!_visible)
            return false;
        Dispatcher.Dispatch(action);
        return true;
    }

    /// <summary>
    /// Attaches the given actions to an element, replacing the ones it had
    /// only when their names changed; no actions removes them.
    /// </summary>
    private void PublishPieceActions(string key, Microsoft.Maui.Controls.Button element,
        params (string Name, System.Func<bool> Act)[] definitions)
    {
        // Only the names form the signature. When the names are unchanged, the earlier delegates
        // and the objects they captured stay in use.
        var segment = string.Join("|", definitions.Select(d => d.Name));
        if (_pieceActions.TryGetValue(key, out var current) && current.Label == segment)
            return;
        // The old actions are disposed before new ones are built, and an empty list leaves the key
        // absent.
        ForgetPieceActions(key);
        if (definitions.Length != 0)
            _pieceActions[key] = (segment, new Controls.PieceAccessibilityActions(element,
                SpeechText, definitions));
    }

    /// <summary>
    /// Removes and disposes the actions published under a key.
    /// </summary>
    private void ForgetPieceActions(string key)
    {
        // An unknown key is ignored.
        if (!_pieceActions.Remove(key, out var held))
            return;
        held.Actions?.Dispose();
    }

    /// <summary>
    /// Removes and disposes every published action.
    /// </summary>
    private void ClearPieceActions()
    {
        // Every action object is disposed first, then the map is emptied.
        foreach (var held in _pieceActions.Values)
            held.Actions.Dispose();
        _pieceActions.Clear();
    }

    /// <summary>
    /// Keeps a notebook line reachable: it takes input and stays in the
    /// accessible tree.
    /// </summary>
    private static void GuardReaderLine(Label row)
    {
        row.InputTransparent = false;
        Microsoft.Maui.Controls.AutomationProperties.SetIsInAccessibleTree(row, true);
    }

    /// <summary>
    /// Plays a hand card: discards it while discarding, announces why it
    /// is blocked, asks for its choices, or plays it as it is.
    /// </summary>
    private void PlayTool(Alsatix.Contracts.InvestigationToolCardView tool)
    {
        // Without a view there is no game state, so the click does nothing.
        var view = _model.View;
        if (view is null) return;
        if (_model.Discarding)
        {
            // While discarding, any card is discarded on click; the task is not awaited.
            _ = _model.DiscardAsync(tool.Id);
            return;
        }
        var blocked = _model.ToolBlocked(tool);
        if (blocked is not null)
        {
            Announce(Presentation.Services.InvestigationText.Tool(view.Scenario, tool.Kind) + ". " +
                Presentation.Services.InvestigationText.ToolHelp(view.Scenario, tool.Kind) + ". " + blocked);
            return;
        }
        // A tool with choices yields a plan. A null plan means the card is played as it is.
        var plan = ToolPlan(view, tool);
        if (plan is not null)
        {
            Play(plan);
            return;
        }
        _ = PlayPlain(tool);
    }

    /// <summary>
    /// Builds a PlayTool move with the card id, the Room deck and -1 in each remaining numeric
    /// field.
    /// </summary>
    private System.Threading.Tasks.Task PlayPlain(Alsatix.Contracts.InvestigationToolCardView tool)
        => _model.PlayToolAsync(new Alsatix.Contracts.InvestigationMove(
            Alsatix.Contracts.InvestigationMoveKind.PlayTool, Alsatix.Contracts.InvestigationDeck.Where,
            tool.Id, -1, -1, -1, -1, -1, -1));

    /// <summary>
    /// Leaves the suspect open by passing null.
    /// </summary>
    private void Confront() => Confront(null);

    private void Confront(int? liar)
    {
        var view = _model.View;
        if (view is null) return;
        if (!_model.CanConfront)
        {
            // When confronting is not allowed, the model's prompt is read aloud, or its status
            // when the prompt is empty.
            Announce(_model.Prompt.Length > 0 ? _model.Prompt : _model.Status);
            return;
        }
        Play(ConfrontPlan(view, liar));
    }

    private void Seal()
    {
        var view = _model.View;
        if (view is not null) Play(SealPlan(view));
    }

    private void Accuse()
    {
        var view = _model.View;
        if (view is not null) Play(AccusationPlan(view));
    }

    private void Play(Plan plan)
    {
        if (_readerMode)
        {
            // In reader mode no dialog opens. Each pick takes the option whose value equals its
            // default, and the plan is confirmed with those values inside RunGuarded.
            RunGuarded(() => plan.Confirm(plan.Picks.Select(p => p.Choices.First(o => o.Value == p.Default).Value).ToArray()));
            return;
        }
        // Otherwise Ask presents the picks with the plan's id, title, help, validation, confirm
        // callback and cancel flag.
        Form(plan.Id, plan.Title, plan.Help, plan.Picks, plan.Validate, plan.Confirm, plan.Cancellable);
    }
}
