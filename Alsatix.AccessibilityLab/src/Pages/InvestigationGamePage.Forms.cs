/*
 * Runs the player's side of an investigation table: it keeps spoken, focusable forms, banners,
 * ambience and seat voice states in step with the model's current view. OnAppearing builds the
 * page, hooks account, shell and window events, and starts a half-second timer that redraws the
 * accusation countdown. It then prepares sounds, starts the ambience bed, enters the model and
 * activates communication, checking visibility again after each await. Choice and Pick describe
 * picker groups, and Form turns them into buttons registered with _navigation by row and column.
 * RenderForms compares FormSource and keep-context strings with _formId and _formContext to close
 * stale forms, rebuild the keep form and open the accusation. Announce routes all speech and holds
 * it in _news while a question is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Investigation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Layouts;
using MColors = Microsoft.Maui.Graphics.Colors;
using Microsoft.Maui.Controls;
using Microsoft.Maui;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class InvestigationGamePage : ClubPage
{
    protected override async void OnAppearing()
    {
        Build();
        // These flags are set before any await so the checks after PrepareAsync and
        // _communicationStop can tell whether the page was left or the window stopped meanwhile.
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += OnAccountChanged;
        Shell shell = Shell.Current;
        if (shell is not null)
            shell.Navigating += NavigationAway;
        Window? window = Window;
        if (window is not null)
        {
            _voiceWindow = window;
            window.Stopped += HostStopped;
            window.Resumed += HostResumed;
            window.Destroying += HostDestroying;
        }
        // The timer is created once and reused on later appearances; removing the handler before
        // adding it keeps a repeated appearance from running Ticker_Tick twice per tick.
        _ticker ??= Dispatcher.CreateTimer();
        _ticker.Interval = TimeSpan.FromMilliseconds(500);
        _ticker.Tick -= Ticker_Tick;
        _ticker.Tick += Ticker_Tick;
        _ticker.Start();
        await _audio.Sounds.PrepareAsync();
        // The page may have been left during PrepareAsync, so ambience and model entry only happen
        // while it is still shown.
        if (!_visible || _windowStopped)
            return;
        _bed?.Start();
        _model.Enter();
        RefreshVoices();
        // Waits for the stored communication stop to finish first, then activates only if the page
        // is still shown, the window running and the session current.
        await _communicationStop!;
        if (_visible && !_windowStopped && _model.IsCurrentSession)
            _communication?.Activate();
    }

    /// <summary>
    /// Fires every 500 ms; RenderAccusation returns at once unless the accusation form is open, so
    /// most ticks do nothing.
    /// </summary>
    void Ticker_Tick(object? sender, EventArgs e) => RenderAccusation();

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        _navigationReady = true;
    }

    /// <summary>A choice in a form: what is shown, the number it stands for, and what a screen reader says for it instead.</summary>
    readonly record struct Choice(string Label, int Value, string? Spoken = null);

    /// <summary>
    /// Default seeds the chosen slot for the group, and int.MinValue means nothing is picked yet;
    /// Wide lays choices in a stretched wrapping row instead of a column.
    /// </summary>
    sealed record Pick(string Title, IReadOnlyList<Choice> Choices, int Default, bool Wide);

    /// <summary>
    /// The three decks give their enum value as the choice value, so a confirm callback reads the
    /// picked deck as an int cast.
    /// </summary>
    Pick PickFromDeck(InvestigationView view) =>
        new(L.Investigation_PickDeck,
            new[] { InvestigationDeck.Where, InvestigationDeck.Motive, InvestigationDeck.Scene }
                .Select(deck => new Choice(InvestigationText.Deck(deck), (int)deck)).ToArray(),
            int.MinValue, false);

    static Pick PickSuspect(string title, int scenario) =>
        new(title, Enumerable.Range(0, 4).Select(suspect => new Choice(InvestigationText.Suspect(scenario, suspect), suspect)).ToArray(), int.MinValue, false);

    /// <summary>
    /// With anywhere set this offers places 0 to 4, and without it places 1 to 4, so place 0 is
    /// only offered when anywhere is allowed.
    /// </summary>
    static Pick PickPlace(int scenario, bool anywhere) =>
        new(L.Investigation_PickPlace,
            Enumerable.Range(anywhere ? 0 : 1, anywhere ? 5 : 4).Select(place => new Choice(InvestigationText.Place(scenario, place), place)).ToArray(),
            int.MinValue, false);

    /// <summary>
    /// When allowNone is set, a no-answer choice with value -1 is appended and made the default, so
    /// the group starts with no answer held rather than empty.
    /// </summary>
    static Pick PickMotive(int scenario, bool allowNone)
    {
        IEnumerable<Choice> motives = Enumerable.Range(0, 4).Select(motive => new Choice(InvestigationText.Motive(scenario, motive), motive));
        Choice[] none = allowNone ? [new Choice(L.Investigation_NoAnswer, -1)] : [];
        return new(L.Investigation_PickMotive, motives.Concat(none).ToArray(), allowNone ? -1 : int.MinValue, false);
    }

    static Pick PickMethod(int scenario, bool allowNone)
    {
        IEnumerable<Choice> methods = Enumerable.Range(0, 4).Select(method => new Choice(InvestigationText.Method(scenario, method), method));
        Choice[] none = allowNone ? [new Choice(L.Investigation_NoAnswer, -1)] : [];
        return new(L.Investigation_PickMethod, methods.Concat(none).ToArray(), allowNone ? -1 : int.MinValue, false);
    }

    Pick PickRival() =>
        new(L.Investigation_PickRival, _model.Rivals.Select(ChoiceOf).ToArray(), int.MinValue, false);

    /// <summary>
    /// Cards are the only wide pick, since their labels are longer than the single names of the
    /// other groups.
    /// </summary>
    Pick PickCard(IReadOnlyList<InvestigationFactCardView> cards) =>
        new(L.Investigation_PickCard, cards.Select(ChoiceOf).ToArray(), int.MinValue, true);

    /// <summary>The state a form was built for; a form whose state has moved on is closed.</summary>
    string FormSource(InvestigationView view)
    {
        // The two null checks add True or False, so keeping a seal or making an accusation changes
        // the string just as a new turn or phase does; RenderForms closes a non-keep form when
        // this string differs from the one it was built with.
        return view.Status + InvestigationWords.PartSeparator + view.Turn + InvestigationWords.PartSeparator + view.Phase + InvestigationWords.PartSeparator + view.UsedTool + InvestigationWords.PartSeparator + view.UsedConfrontation + InvestigationWords.PartSeparator + (view.MySeal is null) + InvestigationWords.PartSeparator + (view.MyAccusation is null);
    }

    /// <summary>Opens a form of picker groups; confirming runs the validation, and a message keeps the form open with that said.</summary>
    void Form(string id, string title, string detail, IReadOnlyList<Pick> picks, Func<int[], string?> validate, Func<int[], Task> confirm, bool cancellable = true)
    {
        InvestigationView? view = _model.View;
        if (view is null)
            return;
        // Drops the previous form's buttons from _navigation before the new ones are added, so
        // focus never reaches controls that are gone.
        ClearForm();
        _formId = id;
        _formContext = FormSource(view);
        // One slot per group holds the picked value, starting from each Pick.Default; validate and
        // confirm always receive this array.
        int[] chosen = picks.Select(pick => pick.Default).ToArray();
        _formTitleText = title;
        _formTitle = InvestigationStyle.Text(title, 17, null, true);
        _formBody.Add(_formTitle);
        if (detail.Length > 0)
            _formBody.Add(InvestigationStyle.Text(detail, 13, InvestigationStyle.Faded, false));
        // The click action is empty here because the real handler, added further down, needs
        // validate and chosen; the hint always carries the current validation message, or nothing
        // once the picks are valid.
        Button ok = GameStyle.Button(L.Investigation_Confirm, "form-confirm", () => { }, false, true, false);
        void RefreshConfirm() => SemanticProperties.SetHint(ok, validate(chosen) ?? string.Empty);
        int row = 80;
        for (int index = 0; index < picks.Count; index++)
        {
            // Copied per iteration so each button's closure writes to its own group's slot, not to
            // the final loop index.
            int at = index;
            Pick pick = picks[index];
            Label heading = InvestigationStyle.Text(pick.Title, 14, null, true);
            _formBody.Add(heading);
            var group = new FlexLayout
            {
                Wrap = FlexWrap.Wrap,
                Direction = pick.Wide ? FlexDirection.Row : FlexDirection.Column,
                AlignItems = pick.Wide ? FlexAlignItems.Stretch : FlexAlignItems.Start,
            };
            var buttons = new List<(Button Button, Choice Choice)>();
            int position = 0;
            foreach (Choice choice in pick.Choices)
            {
                // Picking stores the value, repaints every button in this group so only the match
                // shows as held, then refreshes the confirm hint.
                Button button = GameStyle.Button(choice.Label, $"form-choice-{index}-{choice.Value}", () =>
                {
                    chosen[at] = choice.Value;
                    foreach ((Button other, Choice value) in buttons)
                        ConfigureChoiceButton(other, value, value.Value == chosen[at], pick.Title);
                    RefreshConfirm();
                }, true, false, false);
                button.Margin = new Thickness(3);
                button.Padding = new Thickness(12, 6);
                button.MinimumHeightRequest = 44;
                button.FontSize = 14;
                buttons.Add((button, choice));
                group.Add(button);
                _formButtons.Add(button);
                // Each group is one navigation row and each choice a column in order; the confirm
                // row comes right after the last group.
                _navigation.Add(button, row, position++);
            }
            foreach ((Button button, Choice value) in buttons)
                ConfigureChoiceButton(button, value, value.Value == chosen[at], pick.Title);
            _formBody.Add(group);
            row++;
        }
        // Validation runs again on click; a message is spoken and the form stays open, otherwise
        // confirm receives the picks and is left to close the form.
        ok.Clicked += async (_, _) =>
        {
            string? problem = validate(chosen);
            if (problem is not null)
            {
                Announce(problem);
                return;
            }
            await confirm(chosen);
        };
        var actions = new Grid { ColumnSpacing = 8 };
        actions.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        actions.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        // Cancel takes column 0 and confirm column 1; with no cancel, confirm spans both columns.
        actions.Add(ok, cancellable ? 1 : 0, 0);
        if (!cancellable)
            Grid.SetColumnSpan(ok, 2);
        _formButtons.Add(ok);
        _navigation.Add(ok, row, 1);
        if (cancellable)
        {
            Button cancel = GameStyle.Button(L.Investigation_Cancel, "form-cancel", HideForm, true, false, false);
            actions.Add(cancel, 0, 0);
            _formButtons.Add(cancel);
            _navigation.Add(cancel, row, 0);
        }
        _formBody.Add(actions);
        RefreshConfirm();
        _form.IsVisible = true;
        // Under reduced motion the form just appears, with no fade or scale.
        if (!GameMotionPreferences.Reduced)
        {
            _form.Opacity = 0;
            _form.Scale = 0.96;
            _ = _form.FadeToAsync(1, 180);
            _ = _form.ScaleToAsync(1, 180, Easing.CubicOut);
        }
        // With an empty detail the spoken text simply ends after the title.
        Announce(title + ". " + detail);
        Button? first = _formButtons.FirstOrDefault();
        if (first is not null)
            ScreenReaderFocus.EnsureFocus(first, 300);
    }

    /// <summary>A border plain to the reader and gold to sight for the held choice, then what the screen reader says for it.</summary>
    static void ConfigureChoiceButton(Button button, Choice choice, bool selected, string title)
    {
        // A held choice shows a thicker ink border on gold, and every other choice a thin paper
        // edge on white, in both app themes.
        button.BorderWidth = selected ? 3 : 1;
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, selected ? GameStyle.Gold : MColors.White, selected ? GameStyle.Gold : MColors.White);
        button.SetAppThemeColor(Button.TextColorProperty, InvestigationStyle.Ink, InvestigationStyle.Ink);
        button.SetAppThemeColor(Button.BorderColorProperty, selected ? InvestigationStyle.Ink : InvestigationStyle.PaperEdge, selected ? InvestigationStyle.Ink : InvestigationStyle.PaperEdge);
        string spoken = choice.Spoken ?? choice.Label;
        // The group title follows the choice so a reader hears which group it belongs to; Spoken
        // replaces the label when given.
        SemanticProperties.SetDescription(button, (selected ? L.Common_SelectedSpeech(spoken) : spoken) + ", " + title);
    }

    /// <summary>
    /// Leaves _form visible and _formContext as they are; HideForm also hides the panel.
    /// </summary>
    void ClearForm()
    {
        foreach (Button button in _formButtons)
            _navigation.Remove(button);
        _formButtons.Clear();
        _formBody.Clear();
        _formTitle = null;
        _formId = string.Empty;
    }

    void HideForm()
    {
        ClearForm();
        _form.IsVisible = false;
    }

    /// <summary>Keeps the open forms in step with the table: the card or tool to keep on the player's turn, and the accusation.</summary>
    void RenderForms(InvestigationView view)
    {
        // Reader mode shows no forms, so any open one is closed and nothing is built.
        if (_readerMode)
        {
            if (_formId.Length > 0 || _form.IsVisible)
                HideForm();
            return;
        }
        // The keep form is left out here because it is tracked by its own context string below.
        if (_formId.Length > 0 && _formId != InvestigationGame.Keep && FormSource(view) != _formContext)
            HideForm();
        // A keep form only exists on the player's own turn during the keep or tool phase.
        bool keeping = _model.MyTurn && (view.Phase == InvestigationGame.Keep || view.Phase == InvestigationGame.KeepTool);
        // Turn, phase and the drawn ids make up the context, so a new turn, a phase change or a
        // different draw rebuilds the form, while an unchanged draw leaves it and its focus alone.
        string context = keeping
            ? "keep" + view.Turn + InvestigationWords.PartSeparator + view.Phase + InvestigationWords.PartSeparator + string.Join(",", view.Drawn.Select(card => card.Id)) + string.Join(",", view.DrawnTools.Select(tool => tool.Id))
            : string.Empty;
        if (keeping)
        {
            if (_formId != InvestigationGame.Keep || _formContext != context)
            {
                ClearForm();
                _formId = InvestigationGame.Keep;
                _formContext = context;
                Label heading = InvestigationStyle.Text(view.Phase == InvestigationGame.Keep ? L.Investigation_PromptKeep : L.Investigation_PromptKeepTool, 17, null, true);
                MarkHeading(heading);
                _formBody.Add(heading);
                int row = 80;
                if (view.Phase == InvestigationGame.Keep)
                {
                    // Each drawn fact becomes its own navigation row with one line to keep.
                    foreach (InvestigationFactCardView card in view.Drawn)
                    {
                        int id = card.Id;
                        string text = _model.FactText(card.Fact);
                        var line = new InvestigationLine("keep-fact-" + id, () => KeepFact(id));
                        line.Update(InvestigationText.DeckGlyph(card.Fact.Deck), text, L.Investigation_KeepItem(text), false, false);
                        _formBody.Add(line);
                        _formButtons.Add(line.Hit);
                        _navigation.Add(line.Hit, row++, 0);
                    }
                }
                else
                {
                    var tools = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.Center };
                    foreach (InvestigationToolCardView tool in view.DrawnTools)
                    {
                        int id = tool.Id;
                        var toolCard = new InvestigationToolCard(id, "keep-tool", () => KeepTool(id)) { Margin = new Thickness(4) };
                        toolCard.Set(tool.Kind, L.Investigation_KeepItem(InvestigationText.Tool(view.Scenario, tool.Kind) + ". " + InvestigationText.ToolHelp(view.Scenario, tool.Kind)), true, false);
                        tools.Add(toolCard);
                        _formButtons.Add(toolCard.Button);
                        // All tools share one row, and each takes the child count right after it
                        // is added as its column.
                        _navigation.Add(toolCard.Button, row, tools.Children.Count);
                    }
                    _formBody.Add(tools);
                }
                _form.IsVisible = true;
                Button? first = _formButtons.FirstOrDefault();
                if (first is not null)
                    ScreenReaderFocus.EnsureFocus(first, 300);
            }
        }
        else if (_formId == InvestigationGame.Keep)
        {
            HideForm();
        }
        // The accusation opens by itself only while no other form is open, so a pending keep form
        // holds it back until it closes.
        if (_model.CanAccuse && _formId.Length == 0 && view.Status == InvestigationGame.Accusing)
            Accuse();
        // Resetting to int.MaxValue means the next accusation announces both the fifteen and five
        // second marks again.
        if (!_model.Accusing || view.MyAccusation is not null)
            _accusationSpoken = int.MaxValue;
    }

    /// <summary>Counts down the open accusation in its title, and says the time left at fifteen and five seconds.</summary>
    void RenderAccusation()
    {
        if (!_visible)
            return;
        InvestigationView? view = _model.View;
        // Only the open accusation form of an open game, before this player has accused, is
        // counted down.
        if (view is null || view.Status != InvestigationGame.Accusing || view.MyAccusation is not null || _formTitle is null || _formId != AccuseId)
            return;
        int seconds = _model.AccusationSecondsLeft;
        string title = _formTitleText + " " + L.Investigation_SecondsLeft(seconds);
        // The label is only set when the text really changes.
        if (_formTitle.Text != title)
            _formTitle.Text = title;
        foreach (int mark in new[] { 5, 15 })
        {
            // _accusationSpoken records the last mark said; with ticks at 16 then 15, the 15 mark
            // is spoken and stored, so 14 and 13 stay silent until 5 is reached.
            if (seconds <= mark && _accusationSpoken > mark && seconds > 0)
            {
                _accusationSpoken = mark;
                Announce(L.Investigation_SecondsLeft(seconds));
            }
        }
    }

    void ShowMoment(InvestigationMoment moment)
    {
        if (!_visible || _windowStopped)
            return;
        _momentText.Text = moment.Text;
        // Stamp moments use the stamp colour, highlights gold, and all others the paper edge.
        _moment.Stroke = moment.Kind switch
        {
            "stamp" => InvestigationStyle.Stamp,
            "highlight" => GameStyle.Gold,
            _ => InvestigationStyle.PaperEdge,
        };
        _momentText.TextColor = moment.Kind == "stamp" ? InvestigationStyle.Stamp : InvestigationStyle.Ink;
        _moment.IsVisible = true;
        // Stops any running banner animation so a new moment starts cleanly from its first frame.
        _moment.AbortAnimation("moment");
        if (GameMotionPreferences.Reduced)
        {
            _moment.Scale = 1;
            _moment.Opacity = 1;
            _moment.Rotation = 0;
        }
        else
        {
            bool stamp = moment.Kind == "stamp";
            new Animation(progress =>
            {
                _moment.Opacity = progress;
                // A stamp drops from 1.3 to full size and turns from -6 degrees upright over 420
                // ms; other kinds grow from 0.95 over 240 ms.
                _moment.Scale = stamp ? 1.3 - 0.3 * progress : 0.95 + 0.05 * progress;
                _moment.Rotation = stamp ? -6 * (1 - progress) : 0;
            }, 0, 1, stamp ? Easing.BounceOut : Easing.CubicOut).Commit(_moment, "moment", 16, stamp ? 420u : 240u);
        }
        string shown = _momentText.Text;
        // Highlights stay six seconds and others four; the text check keeps an older timer from
        // hiding a newer banner.
        Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(moment.Kind == "highlight" ? 6 : 4), () =>
        {
            if (_momentText.Text == shown)
                _moment.IsVisible = false;
        });
    }

    void Announce(string text)
    {
        // Text is shaped by TableSpeech before the visibility check, and nothing is spoken while
        // the page is hidden or its window stopped.
        text = TableSpeech.SpeechText(_model, text, false, null);
        if (!_visible || _windowStopped)
            return;
        // While a question is being asked or queued, speech waits in _news and is flushed later
        // instead of talking over it.
        if (_asking || _askQueued)
        {
            _news.Add(text);
            FlushNewsLater();
            return;
        }
        Speak(text);
    }

    void Speak(string text)
    {
        // Speech is given priority over the case sounds before it is said, and every utterance is
        // recorded for diagnostics.
        _audio.Sounds.GiveSpeechPriority(text);
        GameInteractionSession.Speak(text);
        ScreenReaderAnnouncementDiagnostics.Announce(text, nameof(InvestigationGamePage));
    }

    void OnAccountChanged()
    {
        _model.AccountChanged();
        _communication?.AccountChanged();
        if (!_model.IsCurrentSession)
            _audio.Stop();
        _bed?.Refresh();
    }

    void RefreshAmbience()
    {
        // The old bed is always disposed first, so at most one ambience plays.
        _bed?.Dispose();
        _bed = null;
        if (_closed || _bedScenario < 0)
            return;
        int scenario = _bedScenario;
        string? ambience = InvestigationSoundCatalog.Ambience(scenario);
        if (ambience is not null)
        {
            // The callback reports whether this bed is still wanted: page open and the scenario
            // unchanged.
            _bed = new TableAmbience(ambience, 0.3, () => !_closed && _bedScenario == scenario);
            if (_visible && !_windowStopped)
                _bed.Start();
        }
        // Case sounds are preloaded only when sounds are enabled, and their loading is not
        // awaited.
        if (_audio.Sounds.Enabled)
            _ = _audio.Sounds.PrepareAsync();
    }

    void RefreshVoices()
    {
        if (_communication is null)
            return;
        foreach (TableParticipantView participant in _communication.Binding.Players)
        {
            // Seats with no chip are skipped; outside the current session each voice state is
            // cleared by passing null.
            if (_seats.Seats.TryGetValue(participant.SeatIndex, out TableSeatChip? chip))
                chip.UpdateVoice(_model.IsCurrentSession ? _communication.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == participant.PlayerId)?.StateText : null);
        }
    }
}
