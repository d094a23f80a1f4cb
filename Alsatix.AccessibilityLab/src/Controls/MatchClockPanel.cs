/*
 * Shows a game clock for the table that was bound when the panel was built. While the page is
 * shown, it is rebuilt from the session's snapshots on each session change and re-timed every 250
 * ms by a dispatcher timer. Render takes the clock from the first game snapshot that has one, and
 * stamps a local timestamp whenever the clock object changes so that Now can advance the server
 * time by locally measured elapsed time. Refresh formats the remaining time, colours the border
 * and plays warning and tick cues on the viewer's own turn, while Announce speaks the label text.
 * The Appearing and Disappearing handlers pair the subscription and timer start with their
 * removal.
 */
using System.Diagnostics;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A live server-clock display for the game of the current table, with a button that reads the
/// time aloud. It is rendered from the platform session while its page is visible.</summary>
public sealed class MatchClockPanel : Border
{
    private readonly Label _time = GameStyle.Label(string.Empty, 18, GameStyle.OnFelt, bold: true);
    private readonly Button _read;
    private readonly PlatformSession _session;
    private readonly IDispatcherTimer _timer;
    /// <summary>
    /// Captured once; Owns compares them with the session's live binding so the panel hides as soon
    /// as the table changes.
    /// </summary>
    private readonly Guid? _match;
    private readonly Guid? _viewer;
    private GameClock? _clock;
    /// <summary>
    /// Stopwatch timestamp taken when _clock was last replaced; Now adds the time elapsed since
    /// then.
    /// </summary>
    private long _received;
    /// <summary>
    /// Deadline whose warning has already played, so each deadline warns at most once.
    /// </summary>
    private DateTimeOffset? _warned;
    private DateTimeOffset? _tickDeadline;
    /// <summary>
    /// Together with _tickDeadline, this limits ticks to one per whole second per deadline.
    /// </summary>
    private int _tickSecond;
    private bool _visible;
    /// <summary>
    /// A quiet panel stays hidden, but Refresh still plays its cues and sets the description, and
    /// Announce still speaks.
    /// </summary>
    private readonly bool _quiet;

    public MatchClockPanel(Page page, PlatformSession session, bool quiet = false)
    {
        _quiet = quiet;
        _session = session;
        _match = session.TableBinding?.MatchId;
        _viewer = session.TableBinding?.ViewerId;
        Padding = new Thickness(10, 6);
        Stroke = GameStyle.Gold;
        StrokeThickness = 1;
        IsVisible = false;
        var grid = new Grid { ColumnSpacing = 8 };
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        _time.MinimumHeightRequest = 52;
        _time.VerticalTextAlignment = TextAlignment.Center;
        grid.Add(_time);
        _read = GameStyle.Button(L.MatchClock_Read, "matchClockRead", Announce, true, false, false);
        grid.Add(_read, 1, 0);
        Content = grid;
        // Created from the page's dispatcher, so Tick runs Refresh on that dispatcher.
        _timer = page.Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(250);
        _timer.Tick += (_, _) => Refresh();
        page.Appearing += (_, _) =>
        {
            _visible = true;
            // Added on Appearing and removed on Disappearing, so a hidden page gets no renders.
            session.Changed += Render;
            Render();
            _timer.Start();
        };
        page.Disappearing += (_, _) =>
        {
            _visible = false;
            session.Changed -= Render;
            _timer.Stop();
        };
    }

    /// <summary>
    /// True only while the page is shown, this session is still the current platform session, and
    /// the match and viewer match the ones captured at construction.
    /// </summary>
    private bool Owns => _visible
        && ReferenceEquals(OnlineServices.Current.Platform, _session)
        && _session.TableBinding?.MatchId == _match
        && _session.TableBinding?.ViewerId == _viewer;

    private GameClock? CurrentClock()
        => _session.Snapshot?.View.Clock
           ?? _session.ChessSnapshot?.View.Clock
           ?? _session.RaceSnapshot?.View.Clock
           ?? _session.BackgammonSnapshot?.View.Clock
           ?? _session.JackarooSnapshot?.View.Clock
           ?? _session.NinetyNineSnapshot?.View.Clock
           ?? _session.ScopaSnapshot?.View.Clock
           ?? _session.EstimationSnapshot?.View.Clock
           ?? _session.MilleBornesSnapshot?.View.Clock
           ?? _session.SplendorSnapshot?.View.Clock
           ?? _session.FarkleSnapshot?.View.Clock;

    private void Render()
        => MainThread.BeginInvokeOnMainThread(() =>
        {
            if (!Owns)
            {
                IsVisible = false;
                return;
            }
            var clock = CurrentClock();
            // A different clock object means a new snapshot arrived, so only then is the receive
            // time reset; repeated Changed events with the same clock keep counting from the same
            // point.
            if (!ReferenceEquals(clock, _clock))
            {
                var previous = _clock;
                _clock = clock;
                _received = Stopwatch.GetTimestamp();
                // The timeout cue needs two consecutive clocks with a rising AutomaticMoves count,
                // so the first clock never plays it, and it is skipped while a chess snapshot
                // exists.
                if (clock is not null && previous is not null && clock.AutomaticMoves > previous.AutomaticMoves
                    && _session.ChessSnapshot is null)
                {
                    SocialSoundSession.Play(GameSound.CueClockTimeout);
                    GameInteractionSession.Current?.Report(L.MatchClock_Timeout);
                }
            }
            Refresh();
        });

    /// <summary>
    /// Takes the server's now, else the anchor, else local UTC, and adds local elapsed time: with
    /// ServerNow T and 1.5 s since receipt, Now is T + 1.5 s.
    /// </summary>
    private DateTimeOffset Now
        => (_clock?.ServerNow ?? _clock?.Anchor ?? DateTimeOffset.UtcNow)
            .Add(Stopwatch.GetElapsedTime(_received));

    private void Refresh()
    {
        var visible = Owns && _clock is not null;
        IsVisible = visible && !_quiet;
        if (!visible || _clock is not { } clock) return;
        // While play is suspended, the paused text is shown and the method returns before any cue
        // can play.
        if (_session.PrivatePlaySuspended) { _time.Text = L.MatchClock_Paused; SemanticProperties.SetDescription(_time, _time.Text); return; }
        var now = Now;
        // Chess lists both sides with their remaining times, joined by " · " and marking the
        // viewer; without a chess snapshot, only the control's label is shown.
        if (clock.Control.StartsWith("chess", StringComparison.Ordinal))
        {
            var players = _session.ChessSnapshot?.View.Players;
            _time.Text = players is null ? LocalizedTimeControls.Label(clock.Control) : string.Join(" · ", players.Select(p => (p.Side == ChessColor.White ? L.MatchClock_White : L.MatchClock_Black)
                    + (p.ParticipantId == _viewer ? L.MatchClock_You : "") + "  " + GameClockDisplay.Format(GameClockDisplay.Remaining(clock, p.ParticipantId, now))));
        }
        else
            _time.Text = clock.ActivePlayer is { } active
                ? (active == _viewer ? L.MatchClock_YourTime : L.MatchClock_TurnTime) + "  " + GameClockDisplay.Format(GameClockDisplay.Remaining(clock, active, now))
                : LocalizedTimeControls.Label(clock.Control);
        // With no active player, long.MaxValue keeps the border mint and skips every cue below.
        var remaining = clock.ActivePlayer is { } p ? GameClockDisplay.Remaining(clock, p, now) : long.MaxValue;
        Stroke = remaining <= 10000 ? GameStyle.Gold : GameStyle.Mint;
        // The warning sounds for the viewer's own turn only, once remaining drops to 10000 or less
        // but is still above zero.
        if (remaining is > 0 and <= 10000 && clock.ActivePlayer == _viewer && clock.Deadline != _warned)
        {
            _warned = clock.Deadline;
            SocialSoundSession.Play(GameSound.CueClockWarning);
            GameInteractionSession.Current?.Report(L.MatchClock_Warning);
        }
        if (remaining is > 0 and <= 5000 && clock.ActivePlayer == _viewer)
        {
            // Rounds up to whole seconds: 4200 gives 5 and 3999 gives 4, so a deadline yields at
            // most five ticks, one each for 5 down to 1.
            var second = (int)Math.Ceiling(remaining / 1000d);
            if (clock.Deadline != _tickDeadline || second != _tickSecond)
            {
                _tickDeadline = clock.Deadline;
                _tickSecond = second;
                SocialSoundSession.Play(GameSound.CueClockTick);
            }
        }
        SemanticProperties.SetDescription(_time, _time.Text);
    }

    private void Announce()
    {
        // Refresh runs first so the spoken text is current, and a note is appended whenever the
        // connection is not Connected.
        if (!Owns) return;
        Refresh();
        SemanticScreenReader.Default.Announce(_time.Text + (_session.ConnectionState != SessionConnectionState.Connected
            ? L.MatchClock_Disconnected
            : ""));
    }
}
