/*
 * Builds the matchmaking wait screen that online game search pages share, and maps rules versions
 * and live sessions to game pages. The abstract page creates an OnlineDominoViewModel, binds its
 * texts and command buttons, and turns each model change into visibility of the details, cancel
 * and back controls. A pulse animation and a looping tick sound run only while the page is
 * visible, its window is in the foreground and the model is searching; lifecycle, window and Shell
 * events keep those flags current. Back, hardware back, Shell pops and Cancel-while-searching all
 * go through one guarded leave path that cancels the search before popping. When the model reports
 * a match, the navigation helper picks the game page from the session's snapshots.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Chess;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Domino;
using Alsatix.Estimation;
using Alsatix.Farkle;
using Alsatix.Localization;
using AppShell = Microsoft.Maui.Controls.Shell;
using Alsatix.NinetyNine;
using Alsatix.RaceGames;
using Alsatix.Scopa;
using Alsatix.Splendor;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// Search screen shared by online games; the title goes to ClubPage and the remaining arguments
/// feed the view model or prefix automation ids.
/// </summary>
public abstract class MatchSearchPage : ClubPage
{
    /// <summary>
    /// Volume handed to the tick loop each time RefreshSearchMotion starts it.
    /// </summary>
    private const double TickVolume = 0.35;
    private readonly OnlineDominoViewModel _model;
    private readonly SearchPulse _pulse;
    private readonly GameSoundEffects _ticker = new([GameSound.SocialSearchTick], SocialSoundSettings.Key);
    private readonly Label _details;
    private readonly Label _feedback;
    private readonly Button _cancel;
    private readonly Button _back;
    /// <summary>
    /// Window whose lifecycle events OnAppearing attached to, kept so OnDisappearing detaches from
    /// that same instance.
    /// </summary>
    private Window? _window;
    /// <summary>
    /// True between OnAppearing and OnDisappearing; it gates sounds, announcements, match
    /// navigation and motion.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// Set by window Activated/Resumed and cleared by Deactivated/Stopped.
    /// </summary>
    private bool _foreground;
    /// <summary>
    /// Whether pulse and ticker are currently running, so RefreshSearchMotion acts only on a
    /// change.
    /// </summary>
    private bool _ticking;
    /// <summary>
    /// Re-entry guard: a second leave request while one is still awaiting is ignored.
    /// </summary>
    private bool _leaving;

    /// <summary>
    /// The id becomes the prefix of every button automation id, and rulesVersion also selects the
    /// game family used for background and art.
    /// </summary>
    protected MatchSearchPage(string title, string id, int count, bool allowBots, bool startImmediately, string rulesVersion, string timeControl) : base(title)
    {
        var family = PrivateTableViewModel.GameFamily(rulesVersion);
        // This app intentionally has no tab icons. Shell search pages still
        // reserve BottomNavigationView space unless Shell tabs are disabled.
        Shell.SetTabBarIsVisible(this, false);
        // No floating title/back chrome: the page's own Body supplies a Back
        // button and the game title.
        Shell.SetNavBarIsVisible(this, false);
        GameStyle.BindGameBackground(this, family);
        BackgroundMusicSession.BlockOn(this);
        // The model receives the main-thread dispatcher so it can post its updates onto the UI
        // thread.
        _model = new OnlineDominoViewModel(
            count, OnlineServices.Current, MainThread.BeginInvokeOnMainThread,
            allowBots, startImmediately, rulesVersion, timeControl,
            DominoInputPreferences.ManualDraw)
        {
            Dialogs = new PageDialogs(this)
        };
        BindingContext = _model;
        // Sounds and announcements are dropped while the page is not visible, so a search left
        // behind another page stays silent.
        _model.SoundRequested += sound =>
        {
            if (_visible) SocialSoundSession.Play(sound);
        };
        _model.AnnouncementRequested += announcement =>
        {
            if (_visible) SemanticScreenReader.Default.Announce(announcement);
        };
        // Attention: a match found while the player is still on this page
        // means they expected to land in the game — never strand them here.
        _model.OpenMatchRequested += session => _visible
            ? OnlineGameNavigation.Navigate(Navigation, session)
            : Task.CompletedTask;

        // Vertically centered; the pulse sits above the title so motion
        // orients the eyes before anything is read.
        Body.Spacing = 12;
        Body.VerticalOptions = LayoutOptions.Center;
        // The pulse shows the art of the game family resolved from the rules version.
        _pulse = new SearchPulse(GameStyle.GameArt(family));
        Body.Add(_pulse);
        // The pulse beats each time the ticker loop starts.
        _ticker.LoopStarted += _pulse.Resume;
        var titleLabel = GameStyle.Title(PrivateTableViewModel.NameForRules(rulesVersion), 24);
        titleLabel.TextColor = GameStyle.GameTitle;
        var search = GameStyle.Label(string.Empty, 22, Colors.White, bold: true);
        LiveLanguage.SetLocalizedBinding(search, Label.TextProperty, nameof(OnlineDominoViewModel.Status));
        _details = GameStyle.Label(string.Empty, 15, GameStyle.OnFelt);
        LiveLanguage.SetLocalizedBinding(_details, Label.TextProperty, nameof(OnlineDominoViewModel.Details));
        _feedback = GameStyle.Label(string.Empty, 15, Colors.White, bold: true);
        LiveLanguage.SetLocalizedBinding(_feedback, Label.TextProperty, nameof(OnlineDominoViewModel.Feedback));
        // The four labels stack under the pulse in this order: title, status, details, feedback.
        foreach (var label in new[] { titleLabel, search, _details, _feedback })
        {
            label.HorizontalTextAlignment = TextAlignment.Center;
            Body.Add(label);
        }

        var actions = new VerticalStackLayout { Spacing = 10, Margin = new Thickness(0, 12, 0, 0), MaximumWidthRequest = 420 };

        // Command-backed actions show and relabel themselves from the view model.
        void AddCommand(string text, string suffix, ICommand command, string visibleWhen, string? textProperty = null, bool primary = false)
        {
            // The click handler is empty because the bound Command does the work; the automation
            // id joins id and suffix, so OnlineRacePage's Search again button gets "race_again".
            var button = GameStyle.Button(text, $"{id}_{suffix}", () => { }, !primary, primary, false);
            // Only the primary action keeps the game button look; every other action gets the
            // translucent style.
            if (!primary) Quick(button);
            button.Command = command;
            // visibleWhen names a boolean view-model property such as ShowSearch, so the model
            // alone decides when each command button appears.
            button.SetBinding(VisualElement.IsVisibleProperty, visibleWhen);
            if (textProperty != null) LiveLanguage.SetLocalizedBinding(button, Button.TextProperty, textProperty);
            actions.Add(button);
        }

        // Search again is the only primary action added here.
        AddCommand(L.Search_Again, "again", _model.JoinCommand, nameof(OnlineDominoViewModel.ShowSearch), nameof(OnlineDominoViewModel.SearchText), primary: true);
        var gold = Quick(GameStyle.Button(
            L.Search_GetGold, $"{id}_gold", () => Open(new RewardsPage())));
        gold.SetBinding(VisualElement.IsVisibleProperty, nameof(OnlineDominoViewModel.ShowGetGold));
        actions.Add(gold);
        // Cancel has no command or visibility binding; its click goes through CancelSearchAsync
        // and RefreshChrome sets its visibility.
        _cancel = Quick(GameStyle.Button(
            L.Search_CancelWaiting, $"{id}_cancel", () => CancelSearchAsync()));
        LiveLanguage.SetLocalizedBinding(_cancel, Button.TextProperty, nameof(OnlineDominoViewModel.CancelText));
        actions.Add(_cancel);
        AddCommand(L.Search_Resume, "resume", _model.ResumeCommand, nameof(OnlineDominoViewModel.ShowResume), nameof(OnlineDominoViewModel.ResumeText));
        AddCommand(L.Search_Reconnect, "reconnect", _model.RefreshCommand, nameof(OnlineDominoViewModel.ShowRefresh), nameof(OnlineDominoViewModel.RefreshText));
        var home = Quick(GameStyle.Button(
            L.Search_OpenAccount, $"{id}_account", () => Open(new AccountPage())));
        home.SetBinding(VisualElement.IsVisibleProperty, nameof(OnlineDominoViewModel.ShowAccount));
        actions.Add(home);

        // Back is hidden while searching, so during a search the page is left through Cancel,
        // hardware back or a Shell pop.
        _back = Quick(GameStyle.Button(
            L.Common_Back, $"{id}_back", () =>
        {
            _ = LeaveAsync();
        }));
        actions.Add(_back);
        Body.Add(actions);
        // Any model property change re-evaluates the chrome; the direct call sets the initial
        // state before the first change arrives.
        _model.PropertyChanged += (_, _) => RefreshChrome();
        RefreshChrome();
    }

    /// <summary>Translucent white styling for the secondary search actions.</summary>
    private static Button Quick(Button b)
    {
        // The same colours are given for light and dark themes, so the buttons look alike in both.
        var quick = Colors.White.WithAlpha(0.16f);
        var tabBar = Colors.White.WithAlpha(0.6f);
        b.SetAppThemeColor(VisualElement.BackgroundColorProperty, quick, quick);
        b.SetAppThemeColor(Button.TextColorProperty, Colors.White, Colors.White);
        b.SetAppThemeColor(Button.BorderColorProperty, tabBar, tabBar);
        return b;
    }

    private void RefreshChrome()
    {
        // Example: Searching false, ShowCancel true and Details non-empty shows details, cancel
        // and back; Searching true hides details and back and shows cancel.
        var searching = _model.Searching;
        _details.IsVisible = !searching && !string.IsNullOrEmpty(_model.Details);
        _feedback.IsVisible = !string.IsNullOrEmpty(_model.Feedback);
        _cancel.IsVisible = searching || _model.ShowCancel;
        _back.IsVisible = !searching;
        RefreshSearchMotion();
    }

    /// <summary>
    /// The waiting animation runs exactly while the player is looking at a
    /// searching page. It stops off-screen, when backgrounded (including the
    /// Stopped/Resumed pair Android uses instead of Deactivated), and the
    /// moment searching ends.
    /// </summary>
    private void RefreshSearchMotion()
    {
        // Example: visible and searching, but the window was Stopped, gives wanted false, so a
        // running pulse and ticker are stopped.
        var wanted = _visible && _foreground && _model.Searching;
        // Repeated PropertyChanged calls with no change in the three flags leave the running loop
        // alone.
        if (wanted == _ticking) return;
        _ticking = wanted;
        if (wanted)
        {
            _pulse.Start();
            // The loop gets a callback that reads _ticking when called, not a copy of its current
            // value.
            _ticker.PlayLoop(GameSound.SocialSearchTick, TickVolume, () => _ticking);
        }
        else
        {
            _ticker.Stop();
            _pulse.Stop();
        }
    }

    private async Task CancelSearchAsync()
    {
        // While searching, Cancel leaves the page entirely; otherwise it runs the model's cancel
        // command and stays on this page.
        if (_model.Searching) await LeaveAsync();
        else await _model.CancelCommand.ExecuteAsync();
    }

    private async Task LeaveAsync()
    {
        if (_leaving) return;
        _leaving = true;
        try
        {
            // Only back out if this page is still the one on screen: the user
            // may already have continued into a matched game.
            if (await _model.CancelSearchAsync() && _visible) await Navigation.PopAsync();
        }
        catch (Exception error)
        {
            // Errors are logged and not rethrown because every caller discards the returned task;
            // finally clears the guard so a later leave can still run.
            AppFaultLog.Record(AppEvents.NavigationAction, error);
        }
        finally { _leaving = false; }
    }

    /// <summary>
    /// Hardware back cancels the search and returns to the previous screen
    /// while a search or a cancellable wait is pending.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // With no search or cancellable wait, default back handling applies; otherwise returning
        // true consumes the press while LeaveAsync runs.
        if (!_model.Searching && !_model.ShowCancel) return base.OnBackButtonPressed();
        _ = LeaveAsync();
        return true;
    }

    /// <summary>
    /// A Shell pop or pop-to-root while searching is cancelled and routed
    /// through the same leave path as the Back button.
    /// </summary>
    private void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Only Pop and PopToRoot are intercepted; pushes and other Shell navigation pass through
        // untouched.
        var accepted = e.Source is ShellNavigationSource.Pop or ShellNavigationSource.PopToRoot;
        // The _leaving check lets the PopAsync issued by LeaveAsync itself through, and hidden
        // pages, non-cancellable navigation and pages with nothing pending are not intercepted
        // either.
        if (!accepted || _leaving || !_visible || !e.CanCancel || (!_model.Searching && !_model.ShowCancel)) return;
        e.Cancel();
        _ = LeaveAsync();
    }

    private void OnWindowForeground(object? sender, EventArgs e)
    {
        // Foreground alone does not start motion; RefreshSearchMotion still requires visibility
        // and an active search.
        _foreground = true;
        RefreshSearchMotion();
    }

    /// <summary>Stopped/Deactivated both mean "off screen".</summary>
    private void OnWindowBackground(object? sender, EventArgs e)
    {
        _foreground = false;
        RefreshSearchMotion();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Foreground is assumed on appearing because the window events only report later changes.
        _visible = _foreground = true;
        _window = Window;
        // Window can be null, in which case no window events are attached and _foreground stays
        // true.
        if (_window is { } w)
        {
            w.Stopped += OnWindowBackground;
            w.Deactivated += OnWindowBackground;
            w.Resumed += OnWindowForeground;
            w.Activated += OnWindowForeground;
        }
        // Shell may be absent; then only Back, Cancel and hardware back reach the leave path.
        if (AppShell.Current is { } shell) shell.Navigating += OnShellNavigating;
        // Ticker preparation is started before the model enters, so the first tick loop has its
        // sound ready sooner.
        _ticker.PrepareAsync();
        await _model.EnterAsync();
    }

    protected override void OnDisappearing()
    {
        // Clearing _visible first makes RefreshSearchMotion stop the motion and makes later sound,
        // announcement and match events be ignored.
        _visible = false;
        RefreshSearchMotion();
        // The model is told to leave before the Shell and window handlers are detached.
        _model.Leave();
        if (AppShell.Current is { } shell) shell.Navigating -= OnShellNavigating;
        if (_window is { } w)
        {
            w.Stopped -= OnWindowBackground;
            w.Deactivated -= OnWindowBackground;
            w.Resumed -= OnWindowForeground;
            w.Activated -= OnWindowForeground;
        }
        // Clearing the reference keeps a later OnDisappearing from detaching from a stale window.
        _window = null;
        base.OnDisappearing();
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // Release the ticker once the page has left the navigation stack.
        if (!Navigation.NavigationStack.Contains(this)) _ticker.Dispose();
    }
}

/// <summary>Maps rules versions and live sessions to their game pages.</summary>
internal static partial class OnlineGameNavigation
{
    public static string DisplayName(string rulesVersion) => GameDisplayName.ForRules(rulesVersion);

    /// <summary>
    /// Every kind other than Ludo maps to "snakes".
    /// </summary>
    public static string RulesFor(RaceGameKind kind) =>
        kind == RaceGameKind.Ludo ? "ludo" : "snakes";

    /// <summary>
    /// Picks the search page for a rules version; an unknown rules version
    /// asks the player to update the app.
    /// </summary>
    public static Page CreatePage(string rulesVersion, int count, bool allowBots = false, bool startImmediately = false, string? timeControl = null) =>
        OnlineRaceRules.IsLudoTeams(rulesVersion) ? new OnlineRacePage(RaceGameKind.Ludo, 4, allowBots, startImmediately, rulesVersion, timeControl)
        : OnlineRaceRules.IsLudoSolo(rulesVersion) ? new OnlineRacePage(RaceGameKind.Ludo, count, allowBots, startImmediately, rulesVersion, timeControl)
        : OnlineRaceRules.IsSnakes(rulesVersion) ? new OnlineRacePage(RaceGameKind.Snakes, count, allowBots, startImmediately, rulesVersion, timeControl)
        : rulesVersion == OnlineChessRules.Version ? new OnlineChessPage(startImmediately, timeControl)
        : (OnlineMilleBornesRules.Supports(rulesVersion)
           || OnlineNinetyNineRules.Supports(rulesVersion)
           || OnlineScopaRules.Supports(rulesVersion)
           || OnlineEstimationRules.Supports(rulesVersion)
           || BackgammonRules.Supports(rulesVersion)) ? new OnlineRacePage(RaceGameKind.Ludo, BackgammonRules.Supports(rulesVersion) ? 2 : count, allowBots, startImmediately, rulesVersion, timeControl)
        : OnlineFarkleRules.Supports(rulesVersion) ? new OnlineRacePage(RaceGameKind.Ludo, count, allowBots, startImmediately, rulesVersion, timeControl)
        : DominoRules.Supports(rulesVersion) ? new OnlineDominoPage(count, allowBots, startImmediately, rulesVersion, timeControl)
        : OnlineJackarooRules.Supports(rulesVersion) ? new OnlineRacePage(RaceGameKind.Ludo, count, allowBots, startImmediately, rulesVersion, timeControl)
        : throw UserFacingError.Create(L.Errors_GameUpdateRequired);

    public static Task Navigate(INavigation navigation, PlatformSession session)
    {
        var online = OnlineServices.Current;
        // Only the current platform session with a signed-in player may open a game; any other
        // session raises a user-facing error.
        if (!ReferenceEquals(session, online.Platform) || online.Player is not { } player)
            throw UserFacingError.Create(L.Errors_OpenCurrentAccount);
        try
        {
            // Only exceptions thrown while building the page or starting the push are logged here;
            // the push task itself is returned unawaited to the caller.
            return navigation.PushAsync(CreatePage(session, player));
        }
        catch (Exception error)
        {
            AppFaultLog.Record(AppEvents.OnlineNavigation, error);
            throw;
        }
    }

    /// <summary>
    /// Snapshots are checked in a fixed order and the first one viewed by this player wins; for
    /// example, a session holding both a Farkle and a domino snapshot for the player opens
    /// FarkleGamePage, and the domino page takes its seat count from the snapshot's player list.
    /// </summary>
    private static Page CreatePage(PlatformSession session, AccountProfile player) =>
        // The first snapshot that belongs to this player decides which game
        // page opens.
        session.MilleBornesSnapshot is { } mille && mille.View.ViewerId == player.PlayerId ? new MilleBornesGamePage(session)
        : session.FarkleSnapshot is { } farkle && farkle.View.ViewerId == player.PlayerId ? new FarkleGamePage(session)
        : session.SplendorSnapshot is { } splendor && splendor.View.ViewerId == player.PlayerId ? new SplendorGamePage(session)
        : session.ScopaSnapshot is { } scopa && scopa.View.ViewerId == player.PlayerId ? new ScopaGamePage(session)
        : session.EstimationSnapshot is { } estimation && estimation.View.ViewerId == player.PlayerId ? new EstimationGamePage(session)
        : session.NinetyNineSnapshot is { } ninety && ninety.View.ViewerId == player.PlayerId ? new NinetyNineGamePage(session)
        : session.BackgammonSnapshot is { } backgammon && backgammon.View.ViewerId == player.PlayerId ? new BackgammonGamePage(session)
        : session.JackarooSnapshot is { } jackaroo && jackaroo.View.ViewerId == player.PlayerId ? new JackarooGamePage(session)
        : session.RaceSnapshot is { } race && race.View.ViewerId == player.PlayerId ? new RaceGamePage(session)
        : session.ChessSnapshot is { } chess && chess.View.ViewerId == player.PlayerId ? new ChessLabPage(session, ChessTrainingMode.HumanWhite)
        : session.Snapshot is { } domino && domino.View.ViewerId == player.PlayerId ? new DominoLabPage(domino.View.Players.Count, session, "domino")
        : throw UserFacingError.Create(L.Errors_MatchViewMissing);
}

/// <summary>Search page for online race games and the other rules routed through it.</summary>
public sealed class OnlineRacePage(RaceGameKind kind, int count, bool allowBots = false, bool startImmediately = true, string? rulesVersion = null, string? timeControl = null)
    : MatchSearchPage(rulesVersion is null ? kind == RaceGameKind.Ludo ? L.Search_LudoTitle : L.Search_SnakesTitle : OnlineGameNavigation.DisplayName(rulesVersion), "race",
        count, allowBots, startImmediately, rulesVersion ?? OnlineGameNavigation.RulesFor(kind), timeControl);
