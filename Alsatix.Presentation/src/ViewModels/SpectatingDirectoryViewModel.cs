/*
 * Drives a screen that lists the tables a viewer may watch, or only one chosen table, and joins
 * one as a spectator. Every load, join and gift send captures the visit counter `_visit` before
 * awaiting and publishes its reply only if the screen is still active and the counter is
 * unchanged. Failed loads retry on their own after waits of 2, 4, 8 and then 15 seconds. A
 * separate counter, `_retry`, lets any later event silently cancel a retry that is still waiting.
 * Loaded sessions feed `SocialChanged` pushes back into reloads, and a change in connection state
 * can drop a session that is no longer current.
 */
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// The spectator directory. Completely separate from seat reconnection: it lists
/// the tables that can be watched (or only the one target table) and joins one
/// as a spectator before the table screen attaches.
/// </summary>
public sealed class SpectatingDirectoryViewModel : ObservableViewModel
{
    /// <summary>
    /// The shortest time that must pass after a failed load before a change in the
    /// connection state may ask for a quiet reload.
    /// </summary>
    public static readonly TimeSpan NudgeFloor = TimeSpan.FromSeconds(3);

    /// <summary>The longest wait the recovery backoff reaches.</summary>
    public static readonly TimeSpan LongestRetry = TimeSpan.FromSeconds(15);

    private Func<Task<PlatformSession>> _connect;
    private Func<PlatformSession, bool> _current;
    private Guid? _target;
    private readonly System.TimeProvider _clock;
    private readonly Func<TimeSpan, Task> _delay;
    private bool _active;
    private bool _failed;
    /// <summary>
    /// Generation counter for the visit: every asynchronous operation compares its captured copy
    /// with this to detect that the visit has since changed.
    /// </summary>
    private int _visit;
    /// <summary>
    /// Count of consecutive failed loads, used as the exponent of the backoff wait and capped at
    /// 16.
    /// </summary>
    private int _failures;
    /// <summary>
    /// Cancellation token for the backoff: a waiting retry only proceeds if this value still equals
    /// the number it took when it started waiting.
    /// </summary>
    private int _retry;
    /// <summary>
    /// Raw timestamp from `_clock.GetTimestamp()`, read back through `GetElapsedTime` so that
    /// `OnlineChanged` can enforce `NudgeFloor`.
    /// </summary>
    private long _failedAt;

    /// <param name="connect">Returns the connected session (the caller owns it).</param>
    /// <param name="current">Confirms the session is still the current signed-in one.</param>
    /// <param name="target">When set, the only table this screen offers.</param>
    /// <param name="clock">
    /// The clock the reload floor measures against; injected so its behaviour is
    /// testable without ambient time. Defaults to the system clock.
    /// </param>
    /// <param name="delay">
    /// The recovery backoff's wait, injectable for the same reason.
    /// Defaults to <see cref="Task.Delay(TimeSpan)"/>.
    /// </param>
    public SpectatingDirectoryViewModel(
        Func<Task<PlatformSession>> connect,
        Func<PlatformSession, bool> current,
        Guid? target = null,
        System.TimeProvider? clock = null,
        Func<TimeSpan, Task>? delay = null)
    {
        _connect = connect;
        _current = current;
        _target = target;
        // Falling back to the system clock and `Task.Delay` keeps the timing real when no test
        // clock or delay is supplied.
        _clock = clock ?? System.TimeProvider.System;
        _delay = delay ?? Task.Delay;
        Status = string.Empty;
        Tables = System.Array.Empty<SpectatingTable>();
    }

    /// <summary>Fires when a join has succeeded, carrying the now-spectator session.</summary>
    public event Action<PlatformSession>? OpenRequested;

    /// <summary>Gets a value indicating whether a load or a join is in flight.</summary>
    public bool Busy { get; private set; }

    /// <summary>Gets the shown notice or error.</summary>
    public string Status { get; private set; }

    /// <summary>Gets the offered tables, best first.</summary>
    public IReadOnlyList<SpectatingTable> Tables { get; private set; }

    /// <summary>
    /// Gets the connected spectator-side session once <see cref="OpenRequested"/> fires,
    /// exposed so the screen can honour its type contract before constructing the table
    /// view model that will borrow it.
    /// </summary>
    public PlatformSession? Session { get; private set; }

    /// <summary>
    /// Begins a visit. A load left running at the previous <see cref="Leave"/>
    /// cannot be recalled (<see cref="RefreshAsync"/> holds no cancellation token), so
    /// rather than trying to cancel it the generation is advanced: its own guards then
    /// refuse to retitle this visit. A backoff still inside its wait refuses reloading
    /// for the same reason. The failure state is cleared too, since this is a new visit.
    /// </summary>
    public void Enter()
    {
        _active = true;
        _visit++;
        _failed = false;
        _failures = 0;
        // Bumping `_retry` makes any backoff still waiting from an earlier visit find a mismatch
        // and skip its reload.
        _retry++;
    }

    /// <summary>Ends the visit: stops recovery and push-driven refreshes.</summary>
    public void Leave()
    {
        _active = false;
        _visit++;
        _retry++;
        // Unsubscribing stops `SocialChanged` pushes from reaching `OnRefreshSignal` after the
        // screen is left.
        if (Session is not null)
            Session.SocialChanged -= this.OnRefreshSignal;
    }

    /// <summary>
    /// Reacts to the social stream signalling that the directory may have changed
    /// while this screen is showing it.
    /// </summary>
    private void OnRefreshSignal()
    {
        // The returned task is not awaited. If a load is already running, `RefreshAsync` returns
        // at once, so a signal that arrives mid-load is dropped rather than queued.
        if (_active)
            this.RefreshAsync();
    }

    /// <summary>
    /// Reacts to the connection state. If the held session is no longer the current
    /// signed-in one, it is dropped and the listing reloaded; the method then returns
    /// <c>true</c>. Otherwise asks for one quiet reload if the last load failed at
    /// least <see cref="NudgeFloor"/> ago.
    /// </summary>
    public bool OnlineChanged()
    {
        if (!_active)
            return false;
        // A held session that `_current` rejects belongs to an older sign-in, so its listing
        // cannot stay on screen.
        if (this.Session is not null && !this._current(this.Session))
        {
            // The visit and retry counters advance so that loads and backoffs started for the old
            // session neither publish nor retry.
            this._visit++;
            this._retry++;
            this._failed = false;
            this._failures = 0;
            this.Session.SocialChanged -= this.OnRefreshSignal;
            this.Session = null;
            this.Tables = System.Array.Empty<SpectatingTable>();
            this.Status = string.Empty;
            this.Raise(null);
            this.RefreshAsync();
            return true;
        }

        // Example: a load fails at time T. A state change at T+2s asks for nothing, while one at
        // T+3s or later starts a quiet reload, provided no load is already busy.
        if (this._failed && !this.Busy && this._clock.GetElapsedTime(this._failedAt) >= NudgeFloor)
            this.RefreshAsync(true);
        return false;
    }

    /// <summary>
    /// Waits, then retries quietly, but only if no later event has bumped `_retry` and the screen
    /// is still active and failed.
    /// </summary>
    private async Task ResendAfterAsync(TimeSpan wait)
    {
        int retry = ++this._retry;
        await this._delay(wait);
        if (retry == this._retry && this._active && this._failed)
            await this.RefreshAsync(quiet: true);
    }

    /// <summary>
    /// Loads or reloads the offered listing. Each call remembers the visit it began
    /// in, so a reply that lands after the visit has changed is not published.
    /// </summary>
    public Task RefreshAsync()
        => this.RefreshAsync(false);

    /// <summary>
    /// When <paramref name="quiet"/> is set (used by the recovery backoff) the
    /// loading notice is left exactly as it is, so silent retries stop strobing.
    /// </summary>
    private async Task RefreshAsync(bool quiet)
    {
        // Only one load runs at a time, and nothing loads while the screen is inactive or a join
        // or gift send is in progress.
        if (!_active || Busy)
            return;
        // Captured before any await so the replies below can tell whether `Enter`, `Leave` or a
        // session drop happened meanwhile.
        int visit = _visit;
        Busy = true;
        if (!quiet)
            Status = Alsatix.Localization.L.Spectating_Loading;
        Raise(null);
        bool loaded = false;
        Exception? ignored = null;
        try
        {
            PlatformSession session = await _connect();
            if (_target is { } match)
            {
                IReadOnlyList<SpectatingTable> single = await session.RefreshSpectatableTablesAsync(match);
                // A changed visit jumps to the rerun below; otherwise returning here skips the retry
                // scheduling further down, although the `finally` block still records the attempt as failed.
                if (!_active || visit != _visit || !_current(session))
                {
                    if (visit != _visit)
                        goto Rerun;
                    return;
                }
                loaded = true;
                _failed = false;
                _failures = 0;
                // A successful load cancels any backoff still waiting.
                ++_retry;
                // Moves the subscription to the new session so that only one session ever feeds
                // refresh signals.
                if (Session is not null)
                    Session.SocialChanged -= this.OnRefreshSignal;
                Session = session;
                Session.SocialChanged += this.OnRefreshSignal;
                Tables = single;
                // An empty result for the target table means that friend's table cannot be watched
                // right now.
                Status = single.Count == 0 ? Alsatix.Localization.L.Spectating_FriendUnavailable : Alsatix.Localization.L.Spectating_Choose;
            }
            else
            {
                IReadOnlyList<SpectatingTable> listed = await session.ListSpectatingTablesAsync();
                if (!_active || visit != _visit || !_current(session))
                {
                    if (visit != _visit)
                        goto Rerun;
                    return;
                }
                loaded = true;
                _failed = false;
                _failures = 0;
                ++_retry;
                if (Session is not null)
                    Session.SocialChanged -= this.OnRefreshSignal;
                Session = session;
                Session.SocialChanged += this.OnRefreshSignal;
                Tables = listed;
                Status = listed.Count == 0 ? Alsatix.Localization.L.Spectating_Empty : Alsatix.Localization.L.Spectating_Choose;
            }
        }
        catch (Exception failure)
        {
            ignored = failure;
            // The error text is shown only if the visit is unchanged, so a failure from an old
            // visit never overwrites the new visit's status.
            if (_active && visit == _visit)
                Status = Alsatix.Presentation.Services.OnlineText.Error(failure);
        }
        finally
        {
            // Any outcome other than a published result counts as a failure, and the time is
            // stamped for the `NudgeFloor` check.
            if (!loaded)
            {
                _failed = true;
                _failedAt = _clock.GetTimestamp();
            }
            Busy = false;
            Raise(null);
        }
    Rerun:
        if (loaded || !_active)
            return;
        // The visit changed during a failed load, and any refresh the new visit asked for was
        // refused because `Busy` was still true, so one quiet reload is run for it here.
        if (visit != _visit)
        {
            await this.RefreshAsync(true);
        }
        else if (ignored is not Alsatix.Client.AccountSessionExpiredException)
        {
            // Example: failures 1, 2 and 3 wait 2, 4 and 8 seconds, and failure 4 would be 16 but
            // is capped at `LongestRetry` (15 seconds). The cap of 16 keeps the exponent bounded.
            int failures = Math.Min(_failures + 1, 16);
            _failures = failures;
            // This call is awaited, so the task returned by `RefreshAsync` completes only after
            // the wait and any retry it triggers.
            await this.ResendAfterAsync(
                TimeSpan.FromSeconds(Math.Min(LongestRetry.TotalSeconds, Math.Pow(2, failures))));
        }
    }

    /// <summary>
    /// Joins the given match as a spectator and, on success, raises
    /// <see cref="OpenRequested"/>. A reply that lands after the visit has changed
    /// is ignored.
    /// </summary>
    public async Task JoinAsync(Guid match)
    {
        // Shares the `Busy` guard with loading, so a join cannot overlap a load or a gift send.
        if (!_active || Busy)
            return;
        int visit = _visit;
        Busy = true;
        Status = Alsatix.Localization.L.Spectating_Joining;
        Raise(null);
        try
        {
            PlatformSession session = await _connect();
            // A session that is no longer current returns without changing the status, which stays
            // on the joining notice.
            if (!_current(session))
                return;
            // Leave a previous spectator seat before taking this one, but only for
            // a different match: rejoining the match already held needs no leave.
            if (session.IsSpectating && session.SpectatorMatchId != match)
                await session.LeaveSpectatingAsync();
            SpectatingResult result = await session.RequestSpectatingAsync(match);
            // A late reply is dropped here, even though the server may already have accepted the
            // join.
            if (!_active || visit != _visit || !_current(session))
                return;
            // The session is recorded even when the join is refused, but it is not subscribed to
            // `SocialChanged` here.
            if (Session is not null && !ReferenceEquals(Session, session))
                Session.SocialChanged -= this.OnRefreshSignal;
            Session = session;
            // Success alone is not enough: the session must also carry a table binding before the
            // table screen is opened.
            if (result.Success && session.TableBinding is not null)
            {
                Status = result.Charged ? Alsatix.Localization.L.Spectating_Charged : Alsatix.Localization.L.Spectating_Returned;
                this.OpenRequested?.Invoke(session);
            }
            else
            {
                // The reply's own error code is preferred, with the session's spectating error as
                // the fallback; if both are null, `Error` returns the generic unavailable text.
                Status = Error(result.ErrorCode ?? session.SpectatingError);
            }
        }
        catch (Exception failure)
        {
            if (_active && visit == _visit)
                Status = Alsatix.Localization.L.Spectating_Unconfirmed + Alsatix.Presentation.Services.OnlineText.Error(failure);
        }
        finally
        {
            Busy = false;
            Raise(null);
        }
    }

    /// <summary>
    /// Sends the session's pending table gift, if there is one, and shows whether it
    /// was confirmed. A reply that lands after the visit has changed is ignored.
    /// </summary>
    public async Task VerifyGiftAsync()
    {
        if (!_active || Busy)
            return;
        int visit = _visit;
        Busy = true;
        Raise(null);
        try
        {
            PlatformSession session = await _connect();
            // With no pending gift, the method returns and leaves `Status` as it was.
            if (!_current(session) || session.PendingTableGift is not { } request)
                return;
            TableGiftResult result = await session.SendTableGiftAsync(request);
            if (!_active || visit != _visit || !_current(session))
                return;
            if (Session is not null && !ReferenceEquals(Session, session))
                Session.SocialChanged -= this.OnRefreshSignal;
            Session = session;
            Status = result.Success
                ? Alsatix.Localization.L.Spectating_GiftConfirmed
                : Alsatix.Localization.L.Spectating_GiftRejected;
        }
        catch
        {
            // Any exception is shown as the gift still pending, since its delivery is unconfirmed.
            if (_active && visit == _visit)
                Status = Alsatix.Localization.L.Spectating_GiftPending;
        }
        finally
        {
            Busy = false;
            Raise(null);
        }
    }

    /// <summary>Maps a spectating refusal to a player-facing notice.</summary>
    public static string Error(string? code)
    {
        // Seated-elsewhere and playing-elsewhere map to the same notice, and a null or unknown
        // code falls through to the generic unavailable text.
        return code switch
        {
            SpectatingErrorCodes.InsufficientChips => Alsatix.Localization.L.Spectating_Insufficient,
            SpectatingErrorCodes.PoolFull => Alsatix.Localization.L.Spectating_Full,
            SpectatingErrorCodes.MatchNotPlaying => Alsatix.Localization.L.Spectating_Finished,
            SpectatingErrorCodes.SeatedElsewhere => Alsatix.Localization.L.Spectating_Playing,
            SpectatingErrorCodes.PlayingElsewhere => Alsatix.Localization.L.Spectating_Playing,
            SpectatingErrorCodes.Forbidden => Alsatix.Localization.L.Spectating_Kicked,
            SpectatingErrorCodes.BlockedPair => Alsatix.Localization.L.Spectating_Forbidden,
            SpectatingErrorCodes.ButtonUnobservable => Alsatix.Localization.L.Spectating_Update,
            _ => Alsatix.Localization.L.Spectating_Unavailable,
        };
    }
}
