using System.Text.Json;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

// The table's construction and the few steps its other parts call on.
public sealed partial class InvestigationGamePage : ClubPage
{
    private long _newsSequence;

    private InvestigationGamePage(PlatformSession? online, InvestigationLocalSave? saved) : base(L.Games_Investigation)
    {
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindGameBackground(this, GameIds.Investigation);
        var viewer = online?.InvestigationSnapshot?.View.ViewerId;
        _model = online is null
            ? new InvestigationGameViewModel(new PageDialogs(this), MainThread.BeginInvokeOnMainThread, saved!)
            : new InvestigationGameViewModel(online, new PageDialogs(this),
                () => ReferenceEquals(online, OnlineServices.Current.Platform) && OnlineServices.Current.Player?.PlayerId == viewer,
                MainThread.BeginInvokeOnMainThread, LoadNotebook());
        _audio = new TableSoundPlayer(AdditionalGameSoundPlan.Bank);
        _model.AnnouncementRequested += Announce;
        _model.AlertRequested += message => { if (_visible) _status.Show(message); };
        _model.SoundRequested += steps => { if (_visible && !_windowStopped && _model.IsCurrentSession) _audio.Play(steps); };
        _model.MomentShown += ShowMoment;
        _model.LeaveRequested += LeaveTable;
        _model.LocalSaved += state =>
        {
            try { Preferences.Default.Set(SaveKey, JsonSerializer.Serialize(state)); }
            catch (Exception error) { AppFaultLog.Record("InvestigationSave", error); }
        };
        _model.NotebookChanged += _ => FlushSettings();
        _model.PropertyChanged += (_, _) => QueueRender();
        _navigation = new GameNavigationGroup(HideForm);
        _pieceActions = new();
        _ownFacts = new();
        _communicationStop = Task.CompletedTask;
        _formContext = _formId = _askedContext = _dismissedContext = "";
        if (online is not null)
        {
            _voice = new TableVoiceService(OnlineServices.Current);
            _communication = new TableCommunicationViewModel(online, _voice, () => _model.IsCurrentSession, MainThread.BeginInvokeOnMainThread);
            _communication.AnnouncementRequested += Announce;
            _communication.ReactionReceived += reaction =>
            {
                if (!_visible || !_model.IsCurrentSession) return;
                var participant = _communication.Binding.Players.FirstOrDefault(player => player.PlayerId == reaction.SenderId);
                if (participant is not null && _seats.Seats.TryGetValue(participant.SeatIndex, out var chip)) chip.ShowReaction(reaction.ImageName);
            };
            _communication.Voice.PropertyChanged += (_, _) => RefreshVoices();
        }
        _sheet = new TableOptionsSheet(GameIds.Investigation, _communication);
        _top = new TableTopBar(_model.Title, "Investigation", () => _ = _model.LeaveAsync(), () => _sheet.Toggle(_top.OptionsButton));
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _navigation.Refresh();
        };
        _top.AddReadState(() => _model.StateDescription, Announce);
        _seats = new TableSeatStrip(_model.View?.PlayerCount ?? 4, seat => JackarooBoardDrawable.Colours[seat % 4]);
        foreach (var (seat, chip) in _seats.Seats) chip.Tapped += () => _sheet.OpenProfile(seat);
        _status = new TableStatusLine(44);
        _coach = InvestigationStyle.Text("", 15);
        _coachPlate = InvestigationStyle.Paper_(_coach);
        _retry = GameStyle.Button(L.Common_Retry, "investigation-retry", () => _ = _model.RetryAsync(), true);

        _briefTitle = InvestigationStyle.Text("", 20, null, true);
        _briefStory = InvestigationStyle.Text("", 15);
        _briefing = InvestigationStyle.Paper_(new VerticalStackLayout
        {
            Spacing = 8,
            Children = { _briefTitle, _briefStory, GameStyle.Button(L.Common_Continue, "investigation-briefing", DismissBriefing, false, true) }
        });
        _briefing.IsVisible = false;

        _boardTitle = InvestigationStyle.Text("", 20, null, true);
        _badge = InvestigationStyle.Text("", 13, InvestigationStyle.Faded);
        _caseButton = InvestigationStyle.Hit("investigation-case", () => Speak(_model.CaseText));
        var board = new VerticalStackLayout { Spacing = 6 };
        board.Add(new Grid { Children = { new VerticalStackLayout { Children = { _boardTitle, _badge } }, _caseButton } });
        _navigation.Add(_caseButton, 0, 0);
        _rows = new InvestigationSuspectRow[4];
        for (var suspect = 0; suspect < _rows.Length; suspect++)
        {
            var index = suspect;
            _rows[suspect] = new InvestigationSuspectRow(suspect, () => Speak(_model.BoardRow(index)), () => _model.CycleSuspect(index));
            board.Add(_rows[suspect]);
            _navigation.Add(_rows[suspect].Row, 1 + suspect, 0);
            _navigation.Add(_rows[suspect].Mark, 1 + suspect, 1);
        }
        _methods = new InvestigationLine[4];
        _motives = new InvestigationLine[4];
        for (var line = 0; line < 4; line++)
        {
            var index = line;
            _methods[line] = new InvestigationLine("investigation-method" + line, () => MarkMethod(index));
            _motives[line] = new InvestigationLine("investigation-motive" + line, () => MarkMotive(index));
            board.Add(_methods[line]);
            _navigation.Add(_methods[line].Hit, 10 + line, 0);
        }
        foreach (var motive in _motives)
        {
            board.Add(motive);
            _navigation.Add(motive.Hit, 15, Array.IndexOf(_motives, motive));
        }
        _decks = InvestigationStyle.Text("", 13, InvestigationStyle.Faded);
        board.Add(_decks);
        _boardFrame = InvestigationStyle.Paper_(board);

        _momentText = InvestigationStyle.Text("", 17, null, true);
        _momentText.HorizontalTextAlignment = TextAlignment.Center;
        _moment = new Border
        {
            IsVisible = false, Padding = 10, BackgroundColor = InvestigationStyle.Paper, StrokeThickness = 2,
            StrokeShape = new RoundRectangle { CornerRadius = 10 }, Content = _momentText
        };
        _file = new VerticalStackLayout { Spacing = 4 };
        _fileSheet = InvestigationStyle.Paper_(_file);
        _fileSheet.IsVisible = false;
        _revealBody = new VerticalStackLayout { Spacing = 4 };
        _reveal = InvestigationStyle.Paper_(_revealBody);
        _reveal.IsVisible = false;

        _formBody = new VerticalStackLayout { Spacing = 6 };
        _form = InvestigationStyle.Paper_(_formBody);
        _form.IsVisible = false;
        _actions = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.Center };
        _hand = new FlexLayout { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.Center };
        _dock = new Border
        {
            IsVisible = false, Padding = 8, StrokeThickness = 2, Stroke = GameStyle.Gold.WithAlpha(0.3f),
            StrokeShape = new RoundRectangle { CornerRadius = 14 },
            Content = new VerticalStackLayout { Spacing = 8, Children = { _form, _actions, _hand } }
        };

        Body.Add(_briefing);
        Body.Add(_seats);
        Body.Add(_boardFrame);
        Body.Add(_moment);
        Body.Add(_coachPlate);
        Body.Add(_status);
        Body.Add(_retry);
        Body.Add(_dock);
        Body.Add(_fileSheet);
        Body.Add(_reveal);
        if (_voice is not null) Body.Add(_voice.Host);

        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, "investigation-sounds"));
        if (online is not null && !online.IsSpectating)
            _sheet.AddGameItem(GameStyle.Button(L.Navigation_Store, "investigation-store", OpenStore, true));
        _sheet.AddRules(L.Investigation_RulesTitle, L.Investigation_Rules);
        if (online is not null && !online.IsSpectating)
        {
            _withdraw = GameStyle.Button(L.Table_Withdraw, "investigation-withdraw", () =>
            {
                _sheet.Close(false);
                _ = _model.LeaveAsync();
            }, true);
            _sheet.AddEndItem(_withdraw);
        }
        _result = new TableResultCard("Investigation", online is null ? null : () => _ = _model.LeaveAsync());
        AddFrame(_top, _sheet);
        AddOverlay(_result);
        if (online is not null)
            _finish = new TableFinishExit(this, () => _model.View?.Status is MatchStatus.Completed or MatchStatus.Cancelled,
                () => _sheet.IsOpen || _leaving || _form.IsVisible, LeaveTable, _top);
        GameInteractionSession.Attach(this, _model, () => _model.Status, () => _model.CanPlay || _model.CanAccuse,
            () => _model.StateDescription, () => _model.IsCurrentSession);
    }

    private void Build()
    {
        if (_readerBar is not null) return;
        BuildReaderBar();
        Body.Insert(0, _readerBar);
    }

    private void FlushSettings()
    {
        try { Preferences.Default.Set(NotebookKey, JsonSerializer.Serialize(_model.Notebook)); }
        catch (Exception error) { AppFaultLog.Record("InvestigationNotebook", error); }
    }

    private async void HostDestroying(object? sender, EventArgs e)
    {
        _visible = false;
        _windowStopped = true;
        _model.Leave();
        await ReleaseMicrophoneAsync();
    }

    private static bool ViewerWithdrew(InvestigationView view, InvestigationPlayerView player) =>
        player.ParticipantId == view.ViewerId && player.Withdrawn;

    private void RenderEmpty()
    {
        _briefing.IsVisible = _fileSheet.IsVisible = _reveal.IsVisible = false;
        _boardTitle.Text = _model.Title;
    }

    private void CollectNews(InvestigationView view)
    {
        foreach (var action in view.RecentActions.Where(action => action.Sequence > _newsSequence))
            _news.Add(_model.Public(action, view));
        _newsSequence = view.RecentActions.Select(action => action.Sequence).DefaultIfEmpty(_newsSequence).Max();
        OfferMove(view);
    }

    private void FlushNewsLater() => Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(600), () =>
    {
        if (!_asking && !_askQueued) PostNews();
    });

    private static bool IsTestimonyOf(InvestigationTestimony testimony, int suspect) => testimony.Suspect == suspect;

    private static bool Concerns(InvestigationFact fact, int suspect) => InvestigationText.Suspects(fact).Contains(suspect);

    private void EndHighlight(int visit)
    {
        if (visit != _litVisit) return;
        _lit = new();
        if (_model.View is { } view) RenderBoard(view);
    }

    private static string FileSignature(InvestigationFactCardView card) => card.Id + card.Source;

    private static string NoteSignature(InvestigationNoteView note) => note.Turn + note.Source + note.Fact;

    private void AddFileHeader(string title, ref int row)
    {
        var heading = InvestigationStyle.Text(title, 16, null, true);
        MarkHeading(heading);
        _file.Add(heading);
        row++;
    }

    private void AddFileItem(ref int row, string id, string glyph, string text, string description, InvestigationFact fact)
    {
        var line = new InvestigationLine(id, () => HighlightRelated(fact, description));
        line.Update(glyph, text, description);
        _file.Add(line);
        _fileButtons.Add(line.Hit);
        _navigation.Add(line.Hit, row++, 0);
    }

    private static void MarkHeading(Label heading) => SemanticProperties.SetHeadingLevel(heading, SemanticHeadingLevel.Level2);

    private string DeckKey(InvestigationView view) =>
        view.Turn + InvestigationWords.Sep + view.Phase + InvestigationWords.Sep + string.Join(InvestigationWords.Sep, view.DeckCounts);

    private void KeepFact(int id) => _ = _model.KeepAsync(id);

    private void KeepTool(int id) => _ = _model.KeepAsync(id);

    private Task KeepFactAsync(int id, string heard)
    {
        Heard(heard);
        return _model.KeepAsync(id);
    }

    private Task KeepToolAsync(int id, string heard)
    {
        Heard(heard);
        return _model.KeepAsync(id);
    }

    private bool DiscardOne(InvestigationToolCardView tool) => RunWhileVisible(() => _ = _model.DiscardAsync(tool.Id));

    private bool PlayOne(InvestigationToolCardView tool) => RunWhileVisible(() => PlayTool(tool));

    private bool MarkSuspect(int suspect, int mark)
    {
        _model.SetSuspect(suspect, mark);
        return true;
    }

    private bool MarkMethod(int method)
    {
        _model.ToggleMethod(method);
        return true;
    }

    private bool MarkMotive(int motive)
    {
        _model.ToggleMotive(motive);
        return true;
    }

    // Plays a tool on one of the player's own fact cards.
    private bool LaunchOwn(InvestigationToolCardView tool, int fact) => RunWhileVisible(() =>
        _ = _model.PlayToolAsync(new InvestigationMove(InvestigationMoveKind.PlayTool, InvestigationDeck.Where, tool.Id, -1, fact)));

    private static string? AllChosen(int[] picks) => picks.Any(pick => pick == int.MinValue) ? L.Investigation_PickAll : null;

    private static string? Distinct(int[] picks) =>
        AllChosen(picks) ?? (picks.Length > 1 && picks[^1] == picks[^2] ? L.Investigation_PickDifferent : null);

    // The choices a tool card asks for, or null for a card played as it is.
    private Plan? ToolPlan(InvestigationView view, InvestigationToolCardView tool)
    {
        var targets = new ToolTargets { Page = this, View = view, Card = tool.Id };
        var scenario = view.Scenario;
        Pick Trait() => new(L.Investigation_PickTrait, [new Choice(InvestigationText.Trait(scenario, 0), 0), new Choice(InvestigationText.Trait(scenario, 1), 1)], int.MinValue, false);
        (Pick[] Picks, Func<int[], InvestigationMove> Move, Func<int[], string?> Validate)? asked = tool.Kind switch
        {
            InvestigationToolKind.Search => ([PickFromDeck(view)], targets.ByDeck, AllChosen),
            InvestigationToolKind.Interrogation => ([PickSuspect(L.Investigation_PickSuspect, scenario), PickSuspect(L.Investigation_PickOther, scenario), PickPlace(scenario, false)],
                targets.ByThree, picks => AllChosen(picks) ?? (picks[0] == picks[1] ? L.Investigation_PickDifferent : null)),
            InvestigationToolKind.Surveillance or InvestigationToolKind.Obstruction => ([PickRival(), PickFromDeck(view)], targets.ByDeckAndFirst, AllChosen),
            InvestigationToolKind.Bait => ([PickCard(_model.OwnCards)], targets.BySecond, AllChosen),
            InvestigationToolKind.TipOff => ([PickCard(_model.TipOffCards)], targets.BySecondSlot, AllChosen),
            InvestigationToolKind.QuestionA or InvestigationToolKind.QuestionB => _model.QuestionOf(tool.Kind) switch
            {
                InvestigationQuestionKind.AnyoneAt or InvestigationQuestionKind.CountAt => ([PickPlace(scenario, false)], targets.ByFifth, AllChosen),
                InvestigationQuestionKind.Together => ([PickSuspect(L.Investigation_PickSuspect, scenario), PickSuspect(L.Investigation_PickOther, scenario)], targets.ByPair, Distinct),
                InvestigationQuestionKind.MethodTrait => ([Trait()], targets.BySixth, AllChosen),
                InvestigationQuestionKind.MotiveAmong => ([PickMotive(scenario, false), PickSuspect(L.Investigation_PickSuspect, scenario), PickSuspect(L.Investigation_PickOther, scenario)], targets.ByPairAndSixth, Distinct),
                InvestigationQuestionKind.WasAt => ([PickSuspect(L.Investigation_PickSuspect, scenario), PickPlace(scenario, false)], targets.ByThirdAndFifth, picks => AllChosen(picks) ?? targets.NotOwnClaim(picks)),
                _ => null,
            },
            _ => null,
        };
        if (asked is not { } plan) return null;
        var play = new ToolPlay { Move = plan.Move, Targets = targets };
        return new Plan("tool" + tool.Id, InvestigationText.Tool(scenario, tool.Kind), InvestigationText.ToolHelp(scenario, tool.Kind),
            plan.Picks, plan.Validate, play.Confirm);
    }

    // A confrontation names the suspect caught lying and the one whose word gives them away.
    private Plan ConfrontPlan(InvestigationView view, int? liar)
    {
        var suspect = PickSuspect(L.Investigation_PickSuspect, view.Scenario);
        return new Plan("confront", L.Investigation_Confront, "",
            [liar is { } named ? suspect with { Default = named } : suspect, PickSuspect(L.Investigation_PickOther, view.Scenario)],
            Distinct, picks => _model.ConfrontAsync(picks[0], picks[1]));
    }

    private Plan SealPlan(InvestigationView view) =>
        new("seal", L.Investigation_Seal, "",
            [PickSuspect(L.Investigation_PickSuspect, view.Scenario), PickMotive(view.Scenario, false), PickMethod(view.Scenario, false)],
            AllChosen, SealAsync);

    private Plan AccusationPlan(InvestigationView view) =>
        new(AccuseId, L.Investigation_Accuse, "",
            [PickSuspect(L.Investigation_PickSuspect, view.Scenario), PickMotive(view.Scenario, true), PickMethod(view.Scenario, true)],
            AllChosen, picks => _model.AccuseAsync(picks[0], picks[1], picks[2]), false);

    private string PlanPrompt(string text) => SpeechText(text);

    private string TurnPrompt(string text) => SpeechText(text);

    private string AccusePrompt(InvestigationView view) => SpeechText(_model.Prompt);

    private Task<bool> AccuseAsync(string title, Func<bool> stillValid) =>
        RunPlanAsync(AccusationPlan(_model.View!) with { Title = title }, stillValid);

    private static Func<Task<bool>> AsAct(Func<Task> act) => async () =>
    {
        await act();
        return true;
    };

    private async Task<bool> PlayToolAsync(InvestigationView view, InvestigationToolCardView tool)
    {
        if (ToolPlan(view, tool) is { } plan) return await RunPlanAsync(plan, () => _model.CanPlay);
        await PlayPlain(tool);
        return true;
    }

    private Task<bool> ConfrontAsync(InvestigationView view) => RunPlanAsync(ConfrontPlan(view, null), () => _model.CanConfront);

    private Task<bool> SealAsync(InvestigationView view) => RunPlanAsync(SealPlan(view), () => _model.CanSeal);

    private sealed partial class ToolTargets
    {
        internal InvestigationGamePage Page = null!;
        internal InvestigationView View = null!;
        internal int Card;

        private InvestigationMove Move(InvestigationDeck deck, int target, int card2, int suspect, int suspect2, int place, int value) =>
            new(InvestigationMoveKind.PlayTool, deck, Card, target, card2, suspect, suspect2, place, value);
    }
}
