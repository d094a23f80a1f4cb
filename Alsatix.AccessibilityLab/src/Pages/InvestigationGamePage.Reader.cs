/*
 * Runs the investigation game for screen reader users: in reader mode a bar of buttons speaks the
 * turn, the case, the panels and the logs, while the board, file, actions and form are excluded
 * from accessibility. Game news is queued, drained into one line with anything already heard
 * removed, and announced only while the page is visible and its window is not stopped. A move is
 * offered after a short delay, once per holding, and only when nothing else is open. Shell
 * navigation and the back button are cancelled and handed to the model's leave, and the microphone
 * is released once the page is off the navigation stack.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

// Investigation, given the same hand as the other rooms. In reader mode a
// bar of spoken items stands in for the board, the file, the actions and
// the form, which are hidden from the screen reader meanwhile.
public sealed partial class InvestigationGamePage : ClubPage
{
    private static readonly InvestigationDeck[] Decks =
    {
        InvestigationDeck.Where, InvestigationDeck.Scene, InvestigationDeck.Motive,
    };

    private static bool Guided => false;

    private const string AccuseId = "accuse", DecideId = "decide", FlipId = "flip";

    /// <summary>
    /// The flags are cleared and the handlers unhooked first, so a navigation or window event
    /// arriving after this point no longer acts on the left page.
    /// </summary>
    protected override void OnDisappearing()
    {
        _navigationReady = false;
        _visible = false;
        _audio.Stop();
        _bed?.Stop();
        _ticker?.Stop();
        OnlineServices.Current.Changed -= OnAccountChanged;
        if (Shell.Current is { } shell)
            shell.Navigating -= NavigationAway;
        if (_voiceWindow is { } hostWindow)
        {
            hostWindow.Stopped -= HostStopped;
            hostWindow.Resumed -= HostResumed;
            hostWindow.Destroying -= HostDestroying;
            _voiceWindow = null;
        }
        foreach (var chip in _seats.Seats.Values)
            chip.ClearReaction();
        StopCommunication();
        _model.Leave();
        FlushSettings();
        base.OnDisappearing();
    }

    // Your own line steps away when the page does, after whatever stop is
    // already under way.
    private void StopCommunication()
    {
        // Chaining onto the earlier stop means anyone awaiting _communicationStop waits for every
        // deactivation started so far; with no communication, nothing changes.
        if (_communication is not null)
            _communicationStop = Task.WhenAll(_communicationStop,
                _communication.DeactivateAsync());
    }

    /// <summary>
    /// _windowStopped blocks both the move prompt and news announcements until it is cleared again;
    /// the handlers stay hooked.
    /// </summary>
    private void HostStopped(object? sender, EventArgs e)
    {
        _windowStopped = true;
        _audio.Stop();
        _bed?.Stop();
        _model.Leave();
        StopCommunication();
    }

    // Idempotent, so it stands for both the window's close and a visit
    // that ended through the page
    private Task ReleaseMicrophoneAsync() =>
        _voiceDisposal ??= ShutDownAsync();

    /// <summary>
    /// Runs only when the page has left the navigation stack, not when another page is pushed above
    /// it, and the shared disposal task makes a second call harmless.
    /// </summary>
    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        if (!Navigation.NavigationStack.Contains(this))
            await ReleaseMicrophoneAsync();
    }

    // Leaving the table is held back and handed to the game's own leave,
    // so the round is quit properly rather than dropped.
    private void NavigationAway(object? sender, ShellNavigatingEventArgs args)
    {
        // Pushes pass through, as does everything before navigation is ready, once leaving is
        // allowed, while the page is hidden, or when the step cannot be cancelled.
        if (args.Source == ShellNavigationSource.Push
            || !_navigationReady || _allowLeave || !_visible || !args.CanCancel)
            return;
        // An open voice panel closes first on a step back
        if (args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot
            && TableCommunicationPanel.TryCollapse(this))
        {
            args.Cancel();
            return;
        }
        args.Cancel();
        // The navigation stays cancelled; it is the model's leave that ends the visit.
        _ = _model.LeaveAsync();
    }

    // The system back closes the voice panel, then an open form, before
    // it asks to leave the table
    protected override bool OnBackButtonPressed()
    {
        if (TableCommunicationPanel.TryCollapse(this))
            return true;
        // An open form is closed by back unless its id is empty, DecideId or FlipId; those cases
        // fall through to leaving the table.
        if (_form.IsVisible && _formId is not ("" or DecideId or FlipId))
        {
            HideForm();
            return true;
        }
        // Only once leaving is allowed does back reach the base page; otherwise it is consumed and
        // the model leave starts.
        if (_allowLeave)
            return base.OnBackButtonPressed();
        _ = _model.LeaveAsync();
        return true;
    }

    private void BuildReaderBar()
    {
        _turnItem = Item(L.Investigation_YourAction, _model.Status, ReadTurn);
        _caseItem = Item(L.Investigation_YourAction, _model.Title, () =>
            Speak(_model.CaseText));
        _readerBar = new VerticalStackLayout { Spacing = 2, IsVisible = false };
        _readerBar.Add(_turnItem);
        _readerBar.Add(_caseItem);
        _readerBar.Add(Item(L.Investigation_Testimonies, "investigation-reader-panel-0", () =>
            RunGuarded(ShowTestimonies)));
        _readerBar.Add(Item(L.Investigation_MyFile, "investigation-reader-panel-1", () =>
            RunGuarded(ShowFile)));
        _readerBar.Add(Item(L.Investigation_Methods, "investigation-reader-panel-2", () =>
            RunGuarded(() => ChooseClue(true))));
        _readerBar.Add(Item(L.Investigation_Motives, "investigation-reader-panel-3", () =>
            RunGuarded(() => ChooseClue(false))));
        _readerBar.Add(Item(L.Investigation_WhatIKnow, _model.WhatIKnow, () =>
            Speak(_model.WhatIKnow)));
        _readerBar.Add(Item(L.Investigation_CaseLog, _model.CaseLog, () =>
            Speak(_model.CaseLog)));
    }

    // The sighted half of the table is hidden from the screen reader while
    // the reader bar shows, not emptied.
    private void ApplyMode()
    {
        _readerBar.IsVisible = _readerMode;
        foreach (var view in new View[] { _boardFrame, _fileSheet, _actions, _form })
            AutomationProperties.SetExcludedWithChildren(view, _readerMode);
        // Leaving reader mode rearms the ask and speaks what is queued
        if (!_readerMode)
        {
            // Clearing both contexts lets the same holding be offered again when reader mode next
            // returns.
            _asking = false;
            _askedContext = _dismissedContext = "";
            PostNews();
        }
    }

    /// <summary>
    /// Each value is compared first, so an unchanged view leaves the items untouched.
    /// </summary>
    private void Label(InvestigationView view)
    {
        var status = _model.Status;
        if (_turnItem.Text != status)
            _turnItem.Text = status;
        var panel = InvestigationText.Title(view.Scenario);
        if (_caseItem.Text != panel)
            _caseItem.Text = panel;
        var story = _model.CaseStory;
        if (SemanticProperties.GetDescription(_caseItem) != story)
            SemanticProperties.SetDescription(_caseItem, story);
    }

    private void ReadTurn()
    {
        var view = _model.View;
        // Reading the turn while a play or accusation is possible offers the move even for a
        // holding already asked about or dismissed; otherwise the state is spoken.
        if (view is { } current && (_model.CanPlay || _model.CanAccuse))
        {
            // A person reading their hand on purpose is asked again
            _askedContext = _dismissedContext = "";
            OfferMove(current);
            return;
        }
        Speak(_model.StateDescription);
    }

    /// <summary>
    /// With drawn ids 3 and 7, tool 12 and a hand of 5, the key is the deck key, then Key, 3, Sep,
    /// 7, then Key, 12, then Key, 5.
    /// </summary>
    private string HoldingKey(InvestigationView view) =>
        DeckKey(view)
        + InvestigationWords.Key + string.Join(InvestigationWords.Sep, view.Drawn.Select(c => c.Id))
        + InvestigationWords.Key + string.Join(InvestigationWords.Sep, view.DrawnTools.Select(c => c.Id))
        + InvestigationWords.Key + view.Hand.Count;

    // The move is asked for only in reader mode, on a visible page, with
    // nothing else open and something to play or accuse.
    private bool MayAsk =>
        _readerMode && _visible && !_windowStopped && !_asking
        && !_briefing.IsVisible && !_sheet.IsOpen
        && (_model.CanPlay || _model.CanAccuse);

    private void OfferMove(InvestigationView view)
    {
        // _askQueued keeps repeated renders from dispatching more than one ask.
        if (_askQueued || !MayAsk)
            return;
        var key = HoldingKey(view);
        // A holding already asked about or dismissed is not offered again.
        if (key == _askedContext || key == _dismissedContext)
            return;
        _askQueued = true;
        Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(600), () => AskQuestion());
    }

    // Queued news goes first ; the text is added only when it is not
    // already part of it
    private string CarryStory(string text)
    {
        var news = JoinStory();
        if (news.Length != 0)
        {
            // With news "A drew." and text "B.", the result is "A drew.", Gap, "B."; if the news
            // already holds "B.", the news alone is returned.
            if (text.Length != 0 && !news.Contains(text.Trim()))
                return news + InvestigationWords.Gap + text;
            return news;
        }
        return text;
    }

    // Spoken once : a text said before adds nothing to queued news
    private string Consequence(string text)
    {
        // The text is marked as said even when no news is waiting, and with no news it is returned
        // even if said before; the once-check only stops a repeat from being appended to news.
        var first = _saidOnce.Add(InvestigationWords.OnceKey + text);
        var news = JoinStory();
        if (news.Length == 0)
            return text;
        if (!first || text.Length <= 0 || news.Contains(text.Trim()))
            return news;
        return news + InvestigationWords.Gap + text;
    }

    private void Heard(string text)
    {
        // At most five entries are kept: adding a sixth clears the set first.
        if (_alreadyHeard.Count > 4)
            _alreadyHeard.Clear();
        // The stored form matches what SpeechText produces, which is what queued news is compared
        // against.
        _alreadyHeard.Add(TableSpeech.SpeechText(_model, text, false, null));
    }

    // Drains the queued news into one line, dropping what was already heard
    private string JoinStory()
    {
        // The counter advances on every call, even when nothing is queued.
        _newsVisit++;
        var story = string.Join(InvestigationWords.Gap, _news);
        _news.Clear();
        // The array copy allows entries to be removed while looping; each heard text is dropped
        // from the story wherever it appears and then forgotten.
        foreach (var heard in _alreadyHeard.ToArray())
        {
            if (heard.Length > 0 && story.Contains(heard, StringComparison.Ordinal))
            {
                story = story.Replace(heard, "", StringComparison.Ordinal);
                _alreadyHeard.Remove(heard);
            }
        }
        // Splitting on spaces and rejoining collapses the empty runs the removals leave behind.
        return string.Join(InvestigationWords.Gap,
            story.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    private void PostNews()
    {
        if (_news.Count == 0)
            return;
        // The queue is drained even when nothing is announced, so news that arrives while the page
        // is hidden or the window stopped is dropped.
        var spoken = JoinStory();
        if (spoken.Length > 0 && _visible && !_windowStopped)
            Announce(spoken);
    }

    private void FlushRender()
    {
        // The flag is cleared before rendering, so a request made during Render can queue another
        // one.
        _renderQueued = false;
        if (_visible)
            Render();
    }

    private string Reasons(InvestigationScoreLine line) =>
        _model.AccusationLine(line) + InvestigationWords.Gap + _model.ScoreLine(line);

    private void Equip() => _model.EquipAsync();

    private void Finish() => _model.EndTurnAsync();

    private bool BackOut() => RunWhileVisible(() => Speak(_model.StateDescription));

    /// <summary>
    /// Only the two tool kinds count, and only when ToolBlocked gives no reason.
    /// </summary>
    private bool Usable(InvestigationToolCardView tool) =>
        tool.Kind is InvestigationToolKind.Bait or InvestigationToolKind.TipOff
        && _model.ToolBlocked(tool) == null;

    private string SpeechText(string text) =>
        TableSpeech.SpeechText(_model, text, false, null);

    /// <summary>
    /// picks must hold at least three values; the first three are passed in order.
    /// </summary>
    private Task SealAsync(int[] picks) =>
        _model.SealAsync(picks[0], picks[1], picks[2]);

    private Choice ChoiceOf(int value) =>
        new(_model.ShortName(value), value, null);

    private Choice ChoiceOf(InvestigationFactCardView card) =>
        new(_model.FactText(card.Fact), card.Id, null);

    internal static Button Item(string text, string description, Action action)
    {
        var item = GameStyle.Button(text, description, action, true, false, false);
        item.Margin = new Thickness(0, 2);
        // A minimum height of 48 gives every reader item a steady touch target.
        item.MinimumHeightRequest = 48;
        return item;
    }

    /// <summary>
    /// Validate and Confirm both receive the picked values, and a plan can be cancelled unless
    /// stated otherwise.
    /// </summary>
    private sealed record Plan(string Id, string Title, string Help, IReadOnlyList<Pick> Picks,
        Func<int[], string> Validate, Func<int[], Task> Confirm, bool Cancellable = true);
}
