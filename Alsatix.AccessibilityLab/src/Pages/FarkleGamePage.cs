/*
 * Runs the Farkle table screen. The game is either a local practice game restored from saved state
 * or an online session, and a FarkleGameViewModel holds all game state while the page only shows
 * it. While the page is visible, model property changes queue one main-thread Render, which
 * refreshes labels and buttons, places the six dice in a hand area and a held area, and then hands
 * the view to Commit to start a throw or unveil animation. Two nested drawables read the page's
 * private fields to paint the tray and the flying dice, while the throw animation updates the
 * shared _flight tuple. Appearing, disappearing and the window's stop, resume and destroy events
 * enter and leave the model, switch table communication on and off, and dispose voice once, while
 * Shell navigation and the back button are routed through the model's leave flow.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Farkle;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using FarkleStatuses = Alsatix.Presentation.FarkleStatuses;
using FarklePhases = Alsatix.Presentation.FarklePhases;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class FarkleGamePage : ContentPage
{
    private readonly FarkleGameViewModel _model;
    private readonly TableSoundPlayer _audio = new(Presentation.Services.AdditionalGameSoundPlan.Bank);
    private readonly GameNavigationGroup _handNavigation;
    private readonly TableTopBar _top;
    private readonly TableSeatStrip _seats;
    private readonly TableOptionsSheet _sheet;
    private readonly TableFinishExit? _finish;
    /// <summary>
    /// Indexed by die position: bit i of HeldMask, HiddenMask, SelectedMask and the flight mask
    /// always refers to _dice[i].
    /// </summary>
    private readonly FarkleDieView[] _dice = new FarkleDieView[6];
    /// <summary>
    /// Three equal columns. Render puts dice still in hand in rows 0–1, the held label in row 2 and
    /// held dice in rows 3–4.
    /// </summary>
    private readonly Grid _diceGrid = new()
    {
        ColumnSpacing = 8,
        RowSpacing = 8,
        Padding = 22,
        ColumnDefinitions =
        {
            new ColumnDefinition(GridLength.Star),
            new ColumnDefinition(GridLength.Star),
            new ColumnDefinition(GridLength.Star)
        },
        RowDefinitions =
        {
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto)
        }
    };
    private readonly Label _heldLabel = GameStyle.Label(L.FarkleTable_Held, 14, GameStyle.OnFelt, true);
    private readonly VerticalStackLayout _play = new() { Spacing = 10, Padding = new Thickness(14, 6, 14, 10) };
    private readonly Label _total, _detail, _lastOutcome;
    private readonly TableStatusLine _status;
    private readonly TableResultCard _result;
    private readonly Button _roll, _bank, _keep, _clear, _retry, _withdraw;
    private readonly FlexLayout _choices = new() { Wrap = FlexWrap.Wrap, JustifyContent = FlexJustify.Center };
    private readonly Label _reveal = GameStyle.Label("", 15, GameStyle.OnFelt, true);
    /// <summary>
    /// The keep-choice masks joined with "=" as of the last rebuild, so UpdateChoices can tell when
    /// the option set has changed.
    /// </summary>
    private string _choiceSignature = "";
    /// <summary>
    /// Sequence of the roll that Commit last handled. A value of -1 means Commit has not run yet,
    /// and that suppresses a throw animation on the first rendered view.
    /// </summary>
    private long _shownRoll = -1;
    /// <summary>
    /// HiddenMask as of the last Commit, used to find dice that have stopped being hidden within
    /// the same roll.
    /// </summary>
    private int _shownHidden;
    private readonly DecorativeGraphicsView _throwLayer;
    private readonly DecorativeGraphicsView _trayArt;
    // (thrown dice mask, twist seed, flight progress, glance direction).
    private (int Kept, int Seed, double Progress, int Away)? _flight;
    private readonly Grid _tray;
    private readonly ScrollView _playScroll;
    private readonly TableVoiceService? _voice;
    private readonly TableCommunicationViewModel? _communication;
    /// <summary>
    /// Collects pending deactivations. Activation awaits it, so communication restarts only after
    /// earlier stops have finished.
    /// </summary>
    private Task _communicationStop = Task.CompletedTask;
    /// <summary>
    /// Created on the first disposal request and returned to every later caller, so the audio and
    /// voice teardown runs once.
    /// </summary>
    private Task? _voiceDisposal;
    private Microsoft.Maui.Controls.Window? _voiceWindow;
    private bool _visible, _renderQueued, _allowLeave, _leaving, _windowStopped, _navigationReady;

    public FarkleGamePage(PlatformSession online) : this(online, null) { }
    public FarkleGamePage(FarkleSavedState saved) : this(null, saved) { }

    private FarkleGamePage(PlatformSession? online, FarkleSavedState? saved)
    {
        Title = L.FarkleEntry_Name;
        LiveLanguage.BindFlowDirection(this);
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindTableBackground(this);
        var viewer = online?.FarkleSnapshot?.View.ViewerId;
        // Evaluated on every call: it is true only while this page's session is still the app's
        // current platform session and the signed-in player is the viewer taken from the first
        // snapshot, so an account switch makes it false.
        bool IsCurrentPlayer() => online is not null && ReferenceEquals(online, OnlineServices.Current.Platform)
                                  && viewer == OnlineServices.Current.Player?.PlayerId;
        // A local game takes its seat count and state from the saved data. An online game passes
        // the current-player check so the model can tell whether the session still belongs to this
        // user.
        _model = online is null
            ? new FarkleGameViewModel(saved!.Seats.Length, new PageDialogs(this),
                fn => MainThread.BeginInvokeOnMainThread(fn), saved)
            : new FarkleGameViewModel(online, new PageDialogs(this),
                IsCurrentPlayer,
                fn => MainThread.BeginInvokeOnMainThread(fn));
        _model.LocalSaved += state =>
        {
            // Each local state change is written as JSON under the entry page's key. Any
            // serialization or storage failure is announced instead of propagating.
            try { Preferences.Default.Set(FarkleEntryPage.SaveKey, System.Text.Json.JsonSerializer.Serialize(state)); }
            catch { Announce(L.FarkleTable_SaveFailed); }
        };
        _model.AnnouncementRequested += Announce;
        // LeaveAsync pops the page with _allowLeave set, which lets RequestLeave and the back
        // button pass that navigation through instead of cancelling it again.
        _model.LeaveRequested += () => _ = LeaveAsync();
        _model.AlertRequested += message => { if (_visible) _status.Show(message); };
        // The result card gets a leave action only in online games.
        _result = new TableResultCard("Farkle", online is null ? null : () => _ = _model.LeaveAsync());
        // Sound steps are dropped unless the page is visible, its window is running and the
        // session is still current.
        _model.SoundRequested += steps => { if (_visible && !_windowStopped && _model.IsCurrentSession) _audio.Play(steps); };
        _model.PropertyChanged += (_, _) => QueueRender();
        // The group clears the selection through the model. It reports a selection whenever any
        // SelectedMask bit is set, and it is reachable only on the viewer's own turn.
        _handNavigation = new GameNavigationGroup(_model.ClearSelection)
        {
            HasSelection = () => _model.SelectedMask != 0,
            Reachable = () => _model.OwnTurn
        };

        // Rows: 0 top bar, 1 seat strip, 2 scrolling play area, 3 action buttons, 4 options sheet.
        // The result card is added later across rows 2 and 3.
        var root = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        if (online is not null)
        {
            _voice = new TableVoiceService(OnlineServices.Current);
            // Added without a row, so the voice host shares row 0 with the top bar.
            root.Add(_voice.Host);
            _communication = new TableCommunicationViewModel(online, _voice, IsCurrentPlayer, MainThread.BeginInvokeOnMainThread, null);
            _communication.AnnouncementRequested += Announce;
            _communication.ReactionReceived += reaction =>
            {
                // Reactions are ignored while hidden or after the session stops being current. The
                // sender is matched to a seat by player id, and an unknown sender or seat shows
                // nothing.
                if (!_visible || !_model.IsCurrentSession) return;
                var participant = _communication.Binding.Players.FirstOrDefault(player => player.PlayerId == reaction.SenderId);
                if (participant is not null && _seats.Seats.TryGetValue(participant.SeatIndex, out var chip))
                    chip.ShowReaction(reaction.ImageName);
            };
            _communication.Voice.PropertyChanged += (_, _) => UpdateCommunication();
        }
        _sheet = new TableOptionsSheet("Farkle", _communication);
        // The handler reads _top only when it runs, and by then the constructor has assigned it
        // below.
        _sheet.OpenChanged += open =>
        {
            _top.SetOptionsOpen(open);
            _handNavigation.Refresh();
        };
        _top = new TableTopBar(online is null ? L.FarkleTable_Practice : L.FarkleEntry_Name, "Farkle", () => _ = _model.LeaveAsync(),
            () => _sheet.Toggle(_top.OptionsButton));
        _top.AddReadState(() => _model.StateDescription, Announce, Array.Empty<(string, Func<bool>)>());
        root.Add(_top);
        _seats = new TableSeatStrip(_model.View.PlayerCount, index => JackarooBoardDrawable.Colours[index]);
        var topPlay = new Grid { RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) } };
        topPlay.Add(_seats);
        root.Add(topPlay, 0, 1);
        // The key is copied to a local variable so each tap handler opens the profile of its own
        // seat.
        foreach (var pair in _seats.Seats)
        {
            var seat = pair.Key;
            pair.Value.Tapped += () => _sheet.OpenProfile(seat);
        }
        _total = GameStyle.Label("", 22, GameStyle.OnFelt, true);
        _detail = GameStyle.Label("", 15, GameStyle.OnFelt);
        _lastOutcome = GameStyle.Label("", 15, GameStyle.Gold, true);
        _detail.HorizontalTextAlignment = _lastOutcome.HorizontalTextAlignment = TextAlignment.Center;
        _total.HorizontalTextAlignment = TextAlignment.Center;
        _status = new TableStatusLine(24);
        _play.Add(_status);
        _retry = GameStyle.Button(L.FarkleTable_Retry, "", () => _ = _model.RetryAsync(), highlighted: true);
        _play.Add(_retry);
        VerticalStackLayout? growthRecords = online is null ? null : new VerticalStackLayout { Spacing = 4 };
        TableGrowthPanel? growth = null;
        if (online is not null) _play.Add(growth = new TableGrowthPanel(this, online, null, true, growthRecords));
        _play.Add(_total);
        _play.Add(_lastOutcome);
        _tray = new Grid();
        _trayArt = new DecorativeGraphicsView { InputTransparent = true };
        _trayArt.Drawable = new TrayArtDrawable(this);
        _tray.Add(_trayArt);
        // The index is copied so each die's tap selects that die. The starting cell (column index
        // % 3, row index / 3) is temporary, because Render moves every die once a view exists.
        for (var index = 0; index < 6; index++)
        {
            var die = index;
            _dice[index] = new FarkleDieView(index, () => _model.SelectDie(die));
            _diceGrid.Add(_dice[index], index % 3, index / 3);
            _handNavigation.Add(_dice[index].Button, index / 3, index % 3);
        }
        _heldLabel.HorizontalTextAlignment = TextAlignment.Center;
        _heldLabel.Margin = new Thickness(0, 8, 0, 2);
        _diceGrid.Add(_heldLabel, 0, 2);
        Grid.SetColumnSpan(_heldLabel, 3);
        // The throw layer sits over the dice grid, takes no input and is kept out of the
        // accessibility tree, so flying dice are painted over the buttons without blocking taps or
        // being read out.
        _throwLayer = new DecorativeGraphicsView { InputTransparent = true };
        _throwLayer.Drawable = new TrayThrowDrawable(this);
        AutomationProperties.SetIsInAccessibleTree(_throwLayer, false);
        // Adding the tray art, then the grid, then the throw layer sets the drawing order from
        // bottom to top.
        _tray.Add(_diceGrid);
        _tray.Add(_throwLayer);
        _play.Add(_tray);
        _reveal.HorizontalTextAlignment = TextAlignment.Center;
        _reveal.MinimumHeightRequest = 22;
        _play.Add(_reveal);
        _play.Add(_choices);
        _play.Add(_detail);
        BoardFirstLayout.MoveBelowBoard(_play, _total, _lastOutcome, _status, _retry!, growth);
        _playScroll = new ScrollView { Content = _play };
        root.Add(_playScroll, 0, 2);

        // Keep submits the current SelectedMask as a Select move. Roll and Bank always send mask
        // 0.
        _keep = GameStyle.Button(L.FarkleTable_Keep, "", () => _ = _model.PlayAsync(new FarkleMove(FarkleMoveKind.Select, _model.SelectedMask)), false, true);
        _clear = GameStyle.Button(L.FarkleTable_Clear, "", _model.ClearSelection, true);
        _roll = GameStyle.Button(L.FarkleTable_Roll, "", () => _ = _model.PlayAsync(new FarkleMove(FarkleMoveKind.Roll, 0)), false, true);
        WindowsKeyboardRegions.RegisterCommands(_roll, AccessibilityRoles.RoundTimings);
        _bank = GameStyle.Button(L.FarkleTable_Bank, "", () => _ = _model.PlayAsync(new FarkleMove(FarkleMoveKind.Bank, 0)));
        var actions = new Grid
        {
            ColumnSpacing = 8,
            RowSpacing = 8,
            Margin = new Thickness(10, 4, 10, 8),
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) }
        };
        actions.Add(_keep, 0, 0);
        actions.Add(_clear, 1, 0);
        actions.Add(_roll, 0, 1);
        actions.Add(_bank, 1, 1);
        root.Add(actions, 0, 3);
        _sheet.AddGameItem(new GameSoundToggle(_audio.Sounds, "Farkle.Sounds"));
        if (online is not null) _sheet.AddGameItem(GameStyle.Button(L.FarkleTable_Store, "Farkle.Store", () => _ = OpenStoreAsync(), highlighted: true));
        if (growthRecords is not null) _sheet.AddEndItem(growthRecords);
        _sheet.AddRules(L.FarkleTable_Rules, L.Farkle_Rules);
        if (online is not null)
        {
            _withdraw = GameStyle.Button(L.FarkleTable_Withdraw, "", async () =>
            {
                _sheet.Close(false);
                await _model.LeaveAsync();
            }, highlighted: true);
            _sheet.AddEndItem(_withdraw);
        }
        // Added after the play area and actions and spanning rows 2–3, so the result card covers
        // both when it is shown.
        root.Add(_result, 0, 2);
        Grid.SetRowSpan(_result, 2);

        root.Add(_sheet, 0, 4);
        Content = root;
        // The finish exit applies only to online games whose status is Completed or Cancelled. It
        // holds off while the sheet is open or a leave is under way, and Render calls Check on
        // every pass.
        _finish = new TableFinishExit(this,
            () => !_model.IsLocal && _model.View?.Status is FarkleStatuses.Completed or FarkleStatuses.Cancelled,
            () => _sheet.IsOpen || _leaving, () => _ = _model.LeaveAsync(), _top);
        Render();
        GameInteractionSession.Attach(this, _model,
            () => _model.Status,
            () => _model.IsCurrentSession && _model.View?.Status == FarkleStatuses.Active,
            () => _model.SummaryDescription);
    }

    private void QueueRender()
    {
        // Bursts of property changes collapse into one posted Render. Nothing is queued while
        // hidden, because OnAppearing renders directly.
        if (!_visible || _renderQueued) return;
        _renderQueued = true;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _renderQueued = false;
            if (_visible) Render();
        });
    }

    private void Render()
    {
        // Disposed when Render returns, including the early return when there is no view.
        using var gameFocus = WindowsGameFocus.Capture(this);
        _finish?.Check();
        var view = _model.View;
        _top.SetProblem(_model.ConnectionProblem);
        _status.Prompt = _model.Prompt;
        _result.Show(_model.Result);
        _retry.IsVisible = _model.ShowRetry;
        _retry.IsEnabled = !_model.IsBusy;
        if (_sheet.Social is { } social) social.IsVisible = _model.IsCurrentSession;
        // Withdraw is offered only to a seated viewer who has not already withdrawn, while the
        // game is Active or Completed.
        if (_withdraw is not null)
            _withdraw.IsVisible = (view?.Status is FarkleStatuses.Active or FarkleStatuses.Completed)
                                  && _model.ViewerSeat >= 0 && !view.Players[_model.ViewerSeat].Withdrawn;
        _diceGrid.IsVisible = view is not null;
        _keep.IsEnabled = _model.CanPlay && _model.IsLegal(new FarkleMove(FarkleMoveKind.Select, _model.SelectedMask));
        _keep.IsVisible = _clear.IsVisible = !_model.Reveals;
        _reveal.Text = _model.RevealText;
        _reveal.IsVisible = _reveal.Text.Length > 0;
        UpdateChoices();
        // This legality check only feeds the opacity, dimming Roll when it cannot be played now.
        // The next line then enables Roll whenever the session is current and a view exists.
        _roll.IsEnabled = _model.IsOtherTurn || (_model.CanPlay && _model.SelectedMask == 0 && _model.IsLegal(new FarkleMove(FarkleMoveKind.Roll, 0)));
        _roll.Opacity = _roll.IsEnabled ? 1 : 0.55;
        _roll.IsEnabled = _model.IsCurrentSession && view is not null;
        _bank.IsEnabled = _model.CanPlay && _model.SelectedMask == 0 && _model.IsLegal(new FarkleMove(FarkleMoveKind.Bank, 0));
        // With no view, texts are cleared, chips hidden, dice blanked and the tray redrawn. Commit
        // is skipped, so _shownRoll keeps its previous value.
        if (view is null)
        {
            _total.Text = _detail.Text = _lastOutcome.Text = "";
            foreach (var chip in _seats.Seats.Values) chip.IsVisible = false;
            for (var index = 0; index < 6; index++) _dice[index].Update(0, false, false, false, false, false, false);
            _trayArt.Invalidate();
            return;
        }
        _total.Text = L.FarkleTable_Totals(view.TurnPoints, view.Target);
        SemanticProperties.SetDescription(_total, L.FarkleTable_TotalsSpeech(view.TurnPoints, view.Target));
        // With nothing selected during play, this shows how far the turn is below the banking
        // minimum. For example, MinimumBank 300 with TurnPoints 200 shows NeedPoints(100). With a
        // selection, it shows its points or the not-scoring text.
        _detail.Text = _model.SelectedMask == 0 ? (_model.CanPlay && view.TurnPoints > 0 && view.TurnPoints < _model.MinimumBank ? L.FarkleTable_NeedPoints(_model.MinimumBank - view.TurnPoints) : "")
            : _model.SelectionPoints > 0 ? L.FarkleTable_Selection(_model.SelectionPoints) : L.FarkleTable_NotScoring;
        _detail.IsVisible = _detail.Text.Length > 0;
        _lastOutcome.Text = view.LastAction is { Farkled: true } lost ? L.FarkleTable_Lost(lost.Points) : "";
        _lastOutcome.IsVisible = _lastOutcome.Text.Length > 0;
        _keep.Text = _model.SelectionPoints > 0 ? L.FarkleTable_KeepPoints(_model.SelectionPoints) : L.FarkleTable_Keep;
        SemanticProperties.SetDescription(_keep, _model.SelectionPoints > 0 ? L.FarkleTable_KeepSpeech(_model.SelectionPoints) : L.FarkleTable_ConfirmKeep);
        _bank.Text = L.FarkleTable_BankPoints(view.TurnPoints);
        SemanticProperties.SetDescription(_bank, L.FarkleTable_BankSpeech(view.TurnPoints));
        // Counts dice not held. For example, HeldMask 0b000111 gives 6 − 3 = 3, which is passed to
        // the Risk text.
        var heldCount = 6 - System.Numerics.BitOperations.PopCount((uint)view.HeldMask);
        // A fresh turn offers all six dice. HeldMask 63 has all six bits set, so every die is held
        // and the hot-roll text is used.
        _roll.Text = view.Phase == FarklePhases.Roll ? L.FarkleTable_RollSix : view.HeldMask == 63 ? L.FarkleTable_HotRoll : L.FarkleTable_Risk(heldCount);
        SemanticProperties.SetDescription(_roll, view.Phase == FarklePhases.Roll ? L.FarkleTable_RollSixSpeech : view.HeldMask == 63 ? L.FarkleTable_HotRollSpeech : L.FarkleTable_RiskSpeech(heldCount));
        foreach (var player in view.Players)
            if (_seats.Seats.TryGetValue(player.SeatIndex, out var chip))
            {
                chip.IsVisible = true;
                chip.Update(_model.SeatIdentity(player.SeatIndex), L.FarkleTable_Points(player.Points),
                    player.SeatIndex == view.CurrentPlayer && view.Status == FarkleStatuses.Active, player.Withdrawn,
                    player.Withdrawn ? L.FarkleTable_Withdrawn : null);
            }
        _heldLabel.IsVisible = view.HeldMask != 0;
        _heldLabel.Text = view.HeldMask == 63 ? L.FarkleTable_AllHeld : L.FarkleTable_Held;
        // Right after a farkle that left the turn at the start with nothing held, the six crashed
        // values are shown instead of the current dice, so the losing throw stays visible.
        var rolled = view.Phase == FarklePhases.Roll && view.HeldMask == 0 && view.LastAction is { Farkled: true, Rolled: { Length: 6 } crashed }
            ? crashed
            : view.Dice;
        var held = 0;
        var hand = 0;
        // Hand and held dice fill their own 3-wide slots in index order. For HeldMask 0b000101,
        // die 0 goes to row 3 col 0, die 2 to row 3 col 1, dice 1, 3 and 4 to row 0 cols 0–2, and
        // die 5 to row 1 col 0.
        for (var index = 0; index < 6; index++)
        {
            var keep = (view.HeldMask & (1 << index)) != 0;
            var slot = keep ? held++ : hand++;
            var row = slot / 3 + (keep ? 3 : 0);
            var column = slot % 3;
            Grid.SetRow(_dice[index], row);
            Grid.SetColumn(_dice[index], column);
            _handNavigation.SetPosition(_dice[index].Button, row, column);
            // A die is interactive only when the model can play and the phase is Keep or Roll.
            _dice[index].Update(rolled[index], keep, (_model.SelectedMask & (1 << index)) != 0,
                _model.CanPlay && view.Phase is FarklePhases.Keep or FarklePhases.Roll, (view.HiddenMask & (1 << index)) != 0, _model.Reveals, _model.OwnTurn);
            // Held dice and empty faces lie straight. Others take a resting twist from the roll
            // seed, which is the same seed the throw animation uses.
            _dice[index].SetTwist(keep || rolled[index] == 0 ? 0 : DiceThrowMotion.RestTwist(index, DiceSeed(view)));
        }
        _handNavigation.Refresh();
        _trayArt.Invalidate();
        // Commit runs last, after every die has its new value and grid cell.
        Commit(view);
    }

    private void UpdateChoices()
    {
        var choices = _model.Choices;
        var signature = string.Join("=", choices.Select(choice => choice.Move.Mask));
        _choices.IsVisible = choices.Count > 0;
        // Rebuild only when the keep options change; toggling a single die re-enables the buttons in place.
        if (signature != _choiceSignature)
        {
            _choiceSignature = signature;
            _choices.Clear();
            foreach (var choice in choices)
            {
                var move = choice.Move;
                var button = GameStyle.Button(choice.Text, "Farkle.Choice." + move.Mask, () => _ = _model.PlayAsync(move), false, true);
                button.Margin = new Thickness(4);
                SemanticProperties.SetDescription(button, L.FarkleTable_KeepGroup(choice.Text));
                _choices.Add(button);
            }
        }
        // Enablement is refreshed on every render, even when the buttons were not rebuilt.
        foreach (var button in _choices.Children.OfType<Button>()) button.IsEnabled = _model.CanPlay;
    }

    private sealed class TrayArtDrawable(FarkleGamePage page) : IDrawable
    {
        public void Draw(ICanvas canvas, RectF rect)
        {
            // Rects 20 units or smaller in either direction are not painted.
            if (rect.Width <= 20 || rect.Height <= 20) return;
            var model = page._model;
            // The tray is highlighted as ready to pick up only when no throw is in flight, it is
            // the viewer's turn, nothing is selected and a Roll is legal.
            var pickup = page._flight is null && model.OwnTurn && model.CanPlay && model.SelectedMask == 0
                         && model.IsLegal(new FarkleMove(FarkleMoveKind.Roll, 0));
            DiceTrayArt.Shell(canvas, DiceTrayArt.Inner(rect), pickup, pickup);
        }
    }

    private sealed class TrayThrowDrawable(FarkleGamePage page) : IDrawable
    {
        public void Draw(ICanvas canvas, RectF rect)
        {
            // Paints only while a throw is in flight and the canvas has area.
            if (page._flight is not { } flight || rect.Width <= 0 || rect.Height <= 0) return;
            var style = GameCosmetics.Dice(GameCosmetics.Selected(page, GameCosmetics.DiceSet), DiceStyle.Photo);
            var flying = new List<(float Lift, Action Draw)>();
            for (var index = 0; index < 6; index++)
            {
                var die = page._dice[index];
                // Skips dice outside the thrown mask and dice that have not been laid out yet
                // (Width 0 or less).
                if ((flight.Kept & (1 << index)) == 0 || die.Width <= 0) continue;
                var centre = die.FaceCentre;
                var size = die.FaceSize;
                // The die's face centre in tray coordinates, since the grid and the throw layer
                // are both children of the tray.
                var anchor = new PointF((float)(page._diceGrid.X + die.X) + centre.X, (float)(page._diceGrid.Y + die.Y) + centre.Y);
                var frame = DiceThrowMotion.Frame(index, flight.Seed, flight.Progress, false, flight.Away);
                // The frame offset is scaled to 22% of the width and 20% of the height, then
                // clamped so the whole face stays inside the layer.
                var at = new PointF(
                    Math.Clamp(anchor.X + (float)frame.X * rect.Width * 0.22f, size / 2, rect.Width - size / 2),
                    Math.Clamp(anchor.Y + (float)frame.Y * rect.Height * 0.2f, size / 2, rect.Height - size / 2));
                var value = die.Value;
                var blank = die.ShowsBlank;
                // Value and blank state are read now, because the draw action runs only after
                // sorting.
                flying.Add(((float)frame.Lift, () => DiceArt.Draw(canvas, at, size, value, style, frame.RotX, frame.RotY, frame.RotZ, (float)frame.Lift, false,
                    blank, blank || frame.Settled ? -1 : (float)flight.Progress)));
            }
            // Drawn from lowest lift to highest, so dice higher in the air paint over lower ones.
            foreach (var item in flying.OrderBy(item => item.Lift)) item.Draw();
        }
    }

    private void Commit(FarkleView view)
    {
        // Only a Roll as the last action gives a roll id, and any other action maps to 0.
        long rollId = view.LastAction is { Play.Kind: FarkleMoveKind.Roll } roll ? roll.Sequence : 0;
        var first = _shownRoll < 0;
        // The same roll with the same hidden dice has already been handled.
        if (rollId == _shownRoll && view.HiddenMask == _shownHidden) return;
        // Within the same roll, these are the bits that were hidden before and are not hidden now.
        var unveiled = rollId == _shownRoll ? _shownHidden & ~view.HiddenMask : 0;
        // A throw needs a new positive roll id and a previous Commit. The thrown dice are those
        // with a rolled value above 0 or still hidden; for example, Rolled {0,0,3,5,1,6} with
        // nothing hidden gives mask 0b111100.
        var shakingMask = rollId == _shownRoll || first || rollId <= 0 ? 0
            : view.LastAction?.Rolled is { } before
                ? Enumerable.Range(0, 6).Where(i => i < before.Length && before[i] > 0 || (view.HiddenMask & 1 << i) != 0)
                    .Aggregate(0, (mask, i) => mask | 1 << i) : 0;
        _shownRoll = rollId;
        _shownHidden = view.HiddenMask;
        // The shown state is recorded before this check, so with reduced motion a skipped
        // animation is not replayed later.
        if (GameMotionPreferences.Reduced || (shakingMask == 0 && unveiled == 0)) return;
        if (shakingMask != 0)
        {
            this.AbortAnimation("FarkleThrow");
            CleanupDiceThrow();
            var thrower = view.LastAction?.Player ?? view.CurrentPlayer;
            // Away is 1 when the viewer is a spectator or threw the dice, and -1 for another
            // player's throw.
            _flight = (shakingMask, DiceSeed(view), 0, _model.ViewerSeat < 0 || thrower == _model.ViewerSeat ? 1 : -1);
            for (var index = 0; index < 6; index++)
                if ((shakingMask & (1 << index)) != 0) _dice[index].SetAway(true);
            // For 500 ms at 16 ms steps, Progress is advanced and the throw layer repainted.
            // CleanupDiceThrow runs when the animation finishes.
            new Animation(progress =>
            {
                if (_flight is not { } flight) return;
                _flight = flight with { Progress = progress };
                _throwLayer.Invalidate();
            }, 0, 1).Commit(this, "FarkleThrow", 16, 500, Easing.Linear, (_, _) => CleanupDiceThrow());
            return;
        }
        this.AbortAnimation("FarkleUnveil");
        new Animation(progress =>
        {
            // Wobble decays quadratically. At progress 0.5, rest = 0.25, giving frame values
            // 0.095, 0.225 and 0.0625.
            var rest = (1 - progress) * (1 - progress);
            for (var index = 0; index < 6; index++)
                if ((unveiled & (1 << index)) != 0)
                    _dice[index].SetFrame(new DiceThrowFrame(0, 0, 0.38 * rest, 0.9 * rest, 0, 0.25 * rest, false));
        }, 0, 1).Commit(this, "FarkleUnveil", 16, 280, Easing.Linear, (_, _) =>
        {
            // Clears the override frames so the unveiled dice return to their resting look.
            for (var index = 0; index < 6; index++)
                if ((unveiled & (1 << index)) != 0) _dice[index].SetFrame(null);
        });
    }

    private void CleanupDiceThrow()
    {
        // The tray is redrawn too, because its pickup highlight depends on _flight being null.
        _flight = null;
        foreach (var die in _dice) die?.SetAway(false);
        _throwLayer.Invalidate();
        _trayArt.Invalidate();
    }

    /// <summary>
    /// The same seed drives the resting twists in Render and the flight in Commit, so both agree
    /// for a given roll.
    /// </summary>
    private static int DiceSeed(FarkleView view) => view.LastAction is { Play.Kind: FarkleMoveKind.Roll } last ? (int)last.Sequence : 0;

    private async Task OpenStoreAsync()
    {
        _sheet.Close(false);
        try
        {
            // RequestLeave lets pushes through, and OnNavigatedFrom keeps voice alive while this
            // page stays in the stack.
            await Navigation.PushAsync(new StorePage());
        }
        catch (Exception fault)
        {
            AppFaultLog.Record("Table store", fault);
        }
    }

    private void Announce(string message)
    {
        // The text is rewritten by TableSpeech first, then dropped when the page is hidden or its
        // window stopped.
        message = TableSpeech.SpeechText(_model, message);
        if (!_visible || _windowStopped) return;
        _audio.Sounds.GiveSpeechPriority(message);
        GameInteractionSession.Speak(message);
        SemanticScreenReader.Default.Announce(message);
    }

    private void AccountChanged()
    {
        _model.AccountChanged();
        _communication?.AccountChanged();
        // Sound stops once the account change means this session is no longer current.
        if (!_model.IsCurrentSession) _audio.Stop();
    }

    private void UpdateCommunication()
    {
        if (_communication is null) return;
        // Each seated participant's chip shows that peer's voice state. Null is passed when the
        // session is no longer current.
        foreach (var participant in _communication.Binding.Players)
            if (_seats.Seats.TryGetValue(participant.SeatIndex, out var chip))
                chip.UpdateVoice(_model.IsCurrentSession ? _communication.Voice.Peers.FirstOrDefault(peer => peer.PlayerId == participant.PlayerId)?.StateText : null);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        _windowStopped = false;
        OnlineServices.Current.Changed += AccountChanged;
        TableArt.Loaded += RedrawDice;
        // Started without awaiting. Dice redraw through the Loaded event when art arrives.
        _ = TableArt.LoadDice();
        if (Shell.Current is not null) Shell.Current.Navigating += RequestLeave;
        if (Window is { } window)
        {
            _voiceWindow = window;
            window.Stopped += StopAudio;
            window.Resumed += ResumeAudio;
            window.Destroying += CloseVoice;
        }
        // The page may have disappeared or its window stopped during this await, so the state is
        // checked again before entering the model.
        await _audio.Sounds.PrepareAsync();
        if (!_visible || _windowStopped) return;
        _model.Enter();
        Render();
        // A still-pending deactivation must finish before communication is activated again.
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    private void RedrawDice()
    {
        foreach (var die in _dice) die?.Redraw();
        _throwLayer.Invalidate();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Cleared on disappearing. Until then RequestLeave ignores Shell navigation.
        _navigationReady = true;
    }

    protected override void OnDisappearing()
    {
        _navigationReady = false;
        _visible = false;
        _audio.Stop();
        OnlineServices.Current.Changed -= AccountChanged;
        TableArt.Loaded -= RedrawDice;
        if (Shell.Current is not null) Shell.Current.Navigating -= RequestLeave;
        if (_voiceWindow is { } window)
        {
            window.Stopped -= StopAudio;
            window.Resumed -= ResumeAudio;
            window.Destroying -= CloseVoice;
            _voiceWindow = null;
        }
        // Reactions are cleared so chips do not show stale ones when the page returns.
        foreach (var chip in _seats.Seats.Values) chip.ClearReaction();
        StopCommunication();
        _model.Leave();
        base.OnDisappearing();
    }

    private void StopCommunication()
    {
        // Chained with WhenAll so every pending deactivation is awaited, not just the latest one.
        if (_communication is not null) _communicationStop = Task.WhenAll(_communicationStop, _communication.DeactivateAsync());
    }

    private void StopAudio(object? sender, EventArgs args)
    {
        _windowStopped = true;
        _audio.Stop();
        // A stopped window leaves the model and stops communication just as disappearing does, but
        // the page stays visible.
        _model.Leave();
        StopCommunication();
    }

    private async void ResumeAudio(object? sender, EventArgs args)
    {
        _windowStopped = false;
        // Re-enters only when the page is still visible.
        if (_visible) _model.Enter();
        await _communicationStop;
        if (_visible && !_windowStopped && _model.IsCurrentSession) _communication?.Activate();
    }

    private async void CloseVoice(object? sender, EventArgs args)
    {
        // A destroyed window also blocks later renders and announcements, then starts the shared
        // one-time disposal.
        _visible = false;
        _windowStopped = true;
        _model.Leave();
        await CloseVoiceAsync();
    }

    private Task CloseVoiceAsync() => _voiceDisposal ??= DisposeVoiceAsync();

    private async Task DisposeVoiceAsync()
    {
        _audio.Dispose();
        StopCommunication();
        await _communicationStop;
        if (_voice is not null) await _voice.DisposeAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // Disposal happens only when this page has left the navigation stack, not when another
        // page such as the store is pushed over it.
        if (!Navigation.NavigationStack.Contains(this)) await CloseVoiceAsync();
    }

    private void RequestLeave(object? sender, ShellNavigatingEventArgs args)
    {
        // Pushes, navigation before OnNavigatedTo, this page's own pop, hidden pages and
        // non-cancellable navigations pass through unchanged.
        if (args.Source == ShellNavigationSource.Push || !_navigationReady || _allowLeave || !_visible || !args.CanCancel) return;
        // For a pop, an expanded communication panel collapses first and the navigation is
        // cancelled.
        if (args.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot
            && TableCommunicationPanel.TryCollapse(this))
        {
            args.Cancel();
            return;
        }
        // Any other navigation away is cancelled and handed to the model. If the model confirms,
        // it raises LeaveRequested, which pops with _allowLeave set.
        args.Cancel();
        _ = _model.LeaveAsync();
    }

    protected override bool OnBackButtonPressed()
    {
        // The back button also collapses the communication panel first, then defers to the model
        // unless a leave is already allowed.
        if (TableCommunicationPanel.TryCollapse(this)) return true;
        if (_allowLeave) return base.OnBackButtonPressed();
        _ = _model.LeaveAsync();
        return true;
    }

    private async Task LeaveAsync()
    {
        // Re-entry is blocked while a pop is in progress, and nothing happens when the page is
        // hidden.
        if (!_visible || _leaving) return;
        _allowLeave = true;
        _leaving = true;
        try
        {
            await Navigation.PopAsync();
        }
        finally
        {
            // Reset in finally so a failed pop does not leave back navigation permanently allowed.
            _allowLeave = false;
            _leaving = false;
        }
    }
}
