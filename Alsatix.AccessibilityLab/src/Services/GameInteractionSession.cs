/*
 * Keeps one session per attached game page and tracks whether that page is visible, in the
 * foreground and free of modal pages. It sends turn readings, summaries and queued social news
 * through the page's announce callback or the diagnostics announcer. Appearing and disappearing
 * add and remove the session in a static list, and the last visible, foreground entry becomes
 * Current. The static Speak acts only on Current, raising a time gate sized to the text. Queued
 * social news waits behind that gate and behind any presenting domino or race model. Every
 * visibility, foreground or model property change ends in ForegroundScreenSession.Apply.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.UI.Xaml.Automation.Peers;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using WindowsAutomation = Microsoft.UI.Xaml.Automation.Peers;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Routes game speech, keyboard reading and social news to the game page
/// that is visible in the foreground.</summary>
public sealed class GameInteractionSession {
    /// <summary>
    /// Reading time is estimated at nine characters a second. With a live-region listener, a
    /// 90-character text holds the gate 10 seconds and ducks CouncilCarrySession for 10. An
    /// 18-character text gives 2 and 3 seconds, because the duck is clamped to 3 to 45 seconds and
    /// the gate to 1 to 20. Without a listener the gate is reset to now, so nothing waits.
    /// </summary>
    internal static void Speak(string text) {
        if (Current is not { } session) return;
        session._speechUntil = CurrentScreenReaderDispatches()
            ? DateTime.UtcNow.AddSeconds(Math.Clamp(text.Length / 9.0, 1, 20))
            : DateTime.UtcNow;
        if (CurrentScreenReaderDispatches()) {
            CouncilCarrySession.Current?.DuckAsync(TimeSpan.FromSeconds(
                Math.Clamp(text.Length / 9.0, 3, 45)));
        }
    }

    /// <summary>
    /// Asks UI Automation whether any client listens for LiveRegionChanged events; the answer
    /// decides whether Speak holds the gate and ducks audio.
    /// </summary>
    internal static bool CurrentScreenReaderDispatches()
        => WindowsAutomation.AutomationPeer.ListenerExists(WindowsAutomation.AutomationEvents.LiveRegionChanged);

    /// <summary>
    /// Unlike Announce, this sends the text straight out without raising the speech gate.
    /// </summary>
    internal void Report(string text) {
        if (!CanRead || string.IsNullOrWhiteSpace(text)) return;
        if (_announce is not null) _announce(text);
        else ScreenReaderAnnouncementDiagnostics.Announce(text, null);
    }

    /// <summary>
    /// At most three items stay pending, so a fourth pushes out the oldest. Only one drain loop
    /// runs at a time, and a new one starts only when no cancellation source is held.
    /// </summary>
    internal void AnnounceSocial(string text) {
        if (!CanRead || string.IsNullOrWhiteSpace(text)) return;
        while (_social.Count >= 3) _social.Dequeue();
        _social.Enqueue(text);
        if (_socialCancellation is null) {
            CancellationTokenSource cancellation = new();
            _socialCancellation = cancellation;
            _ = AnnounceSocialAsync(cancellation);
        }
    }

    /// <summary>
    /// Clearing the field lets the next AnnounceSocial start a fresh drain loop at once instead of
    /// queueing behind the cancelled one.
    /// </summary>
    internal void FlushSocial() {
        _social.Clear();
        _socialCancellation?.Cancel();
        _socialCancellation = null;
    }

    private readonly Queue<string> _social = new();

    private async Task AnnounceSocialAsync(CancellationTokenSource cancellation) {
        try {
            // Hold social news until game speech and any presentation on the table have finished.
            while (DateTime.UtcNow < _speechUntil || TurnWaits) await Task.Delay(400, cancellation.Token);
            // If the page stopped being readable while waiting, the queue is discarded rather than
            // spoken.
            if (!CanRead) _social.Clear();
            while (_social.Count > 0) {
                string text = _social.Dequeue();
                // Speak raises the gate first, so the wait below covers this item before the next
                // one is taken.
                Speak(text);
                if (_announce is not null) _announce(text); else ScreenReaderAnnouncementDiagnostics.Announce(text, null);
                while (DateTime.UtcNow < _speechUntil || TurnWaits) await Task.Delay(400, cancellation.Token);
            }
        } catch (OperationCanceledException) {
        } finally {
            // A flush followed by a new AnnounceSocial installs a newer source; this check keeps
            // the ending loop from clearing it.
            if (_socialCancellation == cancellation) _socialCancellation = null;
            cancellation.Dispose();
        }
    }

    /// <summary>
    /// Social news also waits while a domino or race model is presenting.
    /// </summary>
    private bool TurnWaits =>
        _model is DominoViewModel { IsPresenting: true } or RaceGameViewModel { IsPresenting: true };

    private readonly Page _page;
    private readonly INotifyPropertyChanged _model;
    private readonly Func<string> _turn, _summary;
    private readonly Func<bool> _playing, _allowGestures;
    private readonly Action<string>? _announce;
    private Window? _window;
    private bool _visible, _foreground;
    private DateTime _speechUntil;
    private CancellationTokenSource? _socialCancellation;
    private GameInteractionSession(Page page, INotifyPropertyChanged model, Func<string> describeTurn,
        Func<bool> isPlaying, Func<string>? describeSummary, Func<bool>? allowGestures, Action<string>? announce)
    {
        _page = page; _model = model; _turn = describeTurn; _playing = isPlaying;
        BackgroundMusicSession.BlockOn(page);
        // Null is kept: CanReadSummary reports it, and the summary path in Announce then yields
        // null and returns false.
        _summary = describeSummary!;
        // A null gesture check counts as allowed in CanRead.
        _allowGestures = allowGestures!;
        _announce = announce;
        // These handlers reference the session, so the page keeps it alive after Attach discards
        // the new instance.
        page.Appearing += OnAppearing;
        page.Disappearing += OnDisappearing;
    }

    /// <summary>Announces the turn or the table summary. Skips when there is nothing
    /// to say.</summary>
    internal bool Announce(GameReadingDirection direction, bool keyboard = false) {
        // Keyboard requests skip the gesture check, so keys still read when gestures are
        // disallowed.
        if (!(keyboard ? CanUseKeyboard : CanRead)) return false;
        string text = direction == GameReadingDirection.Turn ? _turn() : _summary?.Invoke();
        // Models implementing ITableSpeech rewrite the text and are told whether this is a summary
        // rather than the turn.
        if (text is not null && _model is ITableSpeech tableSpeech)
            text = TableSpeech.SpeechText(tableSpeech, text,
                direction != GameReadingDirection.Turn);
        if (string.IsNullOrWhiteSpace(text)) return false;
        // Update the narration gate before submitting. Otherwise a long announcement can return before
        // the gate is raised and ride over the next hand or result.
        Speak(text);
        if (_announce is not null) _announce(text);
        else ScreenReaderAnnouncementDiagnostics.Announce(text, null);
        return true;
    }

    /// <summary>Whether game speech and social news may be read now.</summary>
    internal bool CanRead => _visible && _foreground && _page.Navigation.ModalStack.Count == 0 && (_allowGestures?.Invoke() ?? true);
    internal bool CanReadSummary => _summary is not null;

    internal Page Page => _page;
    internal bool CanUseKeyboard => _visible && _foreground && _page.Navigation.ModalStack.Count == 0;

    public static void Attach(Page page, INotifyPropertyChanged model, Func<string> describeTurn,
        Func<bool> isPlaying, Func<string>? describeSummary = null, Func<bool>? allowGestures = null,
        Action<string>? announce = null)
        => new GameInteractionSession(page, model, describeTurn, isPlaying, describeSummary, allowGestures,
            announce);

    // The newest visible game page in the foreground receives speech and keys.
    private static readonly List<GameInteractionSession> VisibleSessions = [];
    /// <summary>
    /// Searching from the end picks the most recently appeared page that is still visible and in
    /// the foreground.
    /// </summary>
    internal static GameInteractionSession? Current =>
        VisibleSessions.LastOrDefault(candidate => candidate._visible && candidate._foreground);

    /// <summary>
    /// True while Current's speech gate lies in the future or its model is presenting; false when
    /// no page is current.
    /// </summary>
    internal static bool SpeechPending
        => Current is { } session && (DateTime.UtcNow < session._speechUntil || session.TurnWaits);

    private void OnAppearing(object? sender, EventArgs e) {
        // Stops a second Appearing from adding the session to the list twice or doubling the
        // subscriptions.
        if (_visible) return;
        _visible = _foreground = true; VisibleSessions.Add(this);
        _model.PropertyChanged += OnModelPropertyChanged;
        // The window is stored so the same window subscribed here is the one unsubscribed on
        // disappearing.
        _window = _page.Window;
        if (_window is not null) {
            _window.Activated += OnForeground; _window.Resumed += OnForeground;
            // Destroying the window is handled as the page disappearing.
            _window.Deactivated += OnBackground; _window.Stopped += OnBackground; _window.Destroying += OnDisappearing;
        }
        Refresh();
    }

    private void OnDisappearing(object? sender, EventArgs e) {
        _visible = _foreground = false;
        // Pending news is dropped, not held for the page's return.
        FlushSocial();
        VisibleSessions.Remove(this);
        _model.PropertyChanged -= OnModelPropertyChanged;
        if (_window is not null) {
            _window.Activated -= OnForeground; _window.Resumed -= OnForeground;
            _window.Deactivated -= OnBackground; _window.Stopped -= OnBackground; _window.Destroying -= OnDisappearing;
            _window = null;
        }
        Refresh();
    }

    private void OnForeground(object? sender, EventArgs e) {
        _foreground = true; Refresh();
    }
    private void OnBackground(object? sender, EventArgs e) {
        // Going to the background drops pending social news as well.
        _foreground = false; FlushSocial(); Refresh();
    }

    // A model property can change on a background thread, so every refresh is
    // marshalled to the main thread.
    private void OnModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        => MainThread.BeginInvokeOnMainThread(Refresh);

    private static void Refresh() => ForegroundScreenSession.Apply();
}
