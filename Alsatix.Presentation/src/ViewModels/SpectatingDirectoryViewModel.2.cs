/*
 * View model for listing spectatable tables, joining one as a spectator, and sending a pending
 * table gift. Enter and Leave switch an active flag, and they, like AccountChanged, bump a visit
 * counter. Each async operation snapshots that counter, sets Busy, obtains a session from the
 * connect delegate, and applies its result only if the view is still active, the counter is
 * unchanged and the session is still current. On success it moves the SocialChanged subscription
 * to that session, so social updates trigger a refresh while the view is active.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class SpectatingDirectoryViewModel : ObservableViewModel
{
    private readonly Func<Task<PlatformSession>> _connect;
    private readonly Func<PlatformSession, bool> _current;
    private readonly Guid? _target;
    private bool _active;
    /// <summary>
    /// Generation counter for stale-result checks. Example: a refresh starts at visit 3, the user
    /// leaves (visit 4), and the late result is discarded.
    /// </summary>
    private int _visit;

    public SpectatingDirectoryViewModel(
        Func<Task<PlatformSession>> connect,
        Func<PlatformSession, bool> current,
        Guid? target = null)
    {
        _connect = connect;
        _current = current;
        _target = target;
        Status = L.Spectating_Empty;
        Tables = [];
    }

    public bool Busy { get; private set; }
    public string Status { get; private set; }
    public IReadOnlyList<SpectatingTable> Tables { get; private set; }
    public PlatformSession? Session { get; private set; }
    public event Action<PlatformSession>? OpenRequested;

    public void Enter()
    {
        _active = true;
        _visit++;
    }

    public void AccountChanged()
    {
        // Only a session that is no longer current is dropped; a missing or still-current session
        // leaves the state untouched.
        if (Session is null || _current(Session))
        {
            return;
        }
        _visit++;
        Session.SocialChanged -= SocialChanged;
        Session = null;
        Tables = [];
        Status = L.Spectating_Empty;
        Raise();
    }

    public void Leave()
    {
        _active = false;
        _visit++;
        if (Session is not null)
        {
            // Session is kept after leaving; the next successful operation re-subscribes.
            Session.SocialChanged -= SocialChanged;
        }
    }

    private void SocialChanged()
    {
        if (_active)
        {
            // Fire-and-forget. RefreshAsync returns early while Busy, so a social change arriving
            // during another operation does not trigger a refresh.
            _ = RefreshAsync();
        }
    }

    public async Task RefreshAsync()
    {
        if (!_active || Busy)
        {
            return;
        }
        var visit = _visit;
        Busy = true;
        Status = L.Spectating_Loading;
        Raise();
        try
        {
            var session = await _connect();
            // With a target match, only that table is looked up; otherwise all spectatable tables
            // are listed.
            var tables = _target is { } match
                ? await session.FindSpectatingTableAsync(match)
                : await session.ListSpectatingTablesAsync();
            // When this check fails, Session and Tables keep their old values, but the finally
            // block still clears Busy.
            if (!_active || visit != _visit || !_current(session))
            {
                return;
            }
            // Unsubscribing first means the same session is never subscribed twice when it is
            // stored again.
            if (Session is not null)
            {
                Session.SocialChanged -= SocialChanged;
            }
            Session = session;
            Session.SocialChanged += SocialChanged;
            Tables = tables;
            // Example: a target was given and zero tables came back, so the friend-unavailable
            // text is shown instead of the empty text.
            Status = tables.Count == 0
                ? _target is null ? L.Spectating_Empty : L.Spectating_FriendUnavailable
                : L.Spectating_Choose;
        }
        catch (Exception exception)
        {
            if (_active && visit == _visit)
            {
                Status = OnlineText.Error(exception);
            }
        }
        finally
        {
            Busy = false;
            Raise();
        }
    }

    public async Task JoinAsync(Guid match)
    {
        if (!_active || Busy)
        {
            return;
        }
        var visit = _visit;
        Busy = true;
        Status = L.Spectating_Joining;
        Raise();
        try
        {
            var session = await _connect();
            if (!_current(session))
            {
                return;
            }
            // A spectator already watching a different match leaves it before joining; rejoining
            // the same match skips this.
            if (session.IsSpectating && session.SpectatorMatchId != match)
            {
                await session.LeaveSpectatingAsync();
            }
            var result = await session.JoinSpectatingAsync(match);
            if (!_active || visit != _visit || !_current(session))
            {
                return;
            }
            if (Session is not null)
            {
                Session.SocialChanged -= SocialChanged;
            }
            Session = session;
            Session.SocialChanged += SocialChanged;
            // Success alone is not enough; a table binding must also exist before the table is
            // opened.
            if (result.Success && session.TableBinding is not null)
            {
                Status = result.Charged ? L.Spectating_Charged : L.Spectating_Returned;
                OpenRequested?.Invoke(session);
            }
            else
            {
                // The result's code takes precedence over the session's error; null or unknown
                // codes map to the generic text.
                Status = Error(result.ErrorCode ?? session.SpectatingError);
            }
        }
        catch (Exception exception)
        {
            if (_active && visit == _visit)
            {
                // The exception may arrive after the join request was sent, so its outcome is
                // unknown.
                Status = L.Spectating_Unconfirmed + OnlineText.Error(exception);
            }
        }
        finally
        {
            Busy = false;
            Raise();
        }
    }

    public async Task VerifyGiftAsync()
    {
        if (!_active || Busy)
        {
            return;
        }
        var visit = _visit;
        Busy = true;
        // Unlike the other operations, no progress status is shown here.
        Raise();
        try
        {
            var session = await _connect();
            // Without a pending gift, it returns quietly and Status is left unchanged.
            if (!_current(session) || session.PendingTableGift is not { } gift)
            {
                return;
            }
            var result = await session.SendTableGiftAsync(gift);
            if (!_active || visit != _visit || !_current(session))
            {
                return;
            }
            if (Session is not null)
            {
                Session.SocialChanged -= SocialChanged;
            }
            Session = session;
            Session.SocialChanged += SocialChanged;
            Status = result.Success ? L.Spectating_GiftConfirmed : L.Spectating_GiftRejected;
        }
        catch
        {
            // Any failure is reported as the gift still pending, not as an error.
            if (_active && visit == _visit)
            {
                Status = L.Spectating_GiftPending;
            }
        }
        finally
        {
            Busy = false;
            Raise();
        }
    }

    /// <summary>
    /// Maps a server error code to localized text; any other code, including null, yields the
    /// unavailable text.
    /// </summary>
    public static string Error(string? code) => code switch
    {
        "PARTICIPANT" => L.Spectating_Playing,
        "FULL" => L.Spectating_Full,
        "INSUFFICIENT_POINTS" => L.Spectating_Insufficient,
        "FINISHED" => L.Spectating_Finished,
        "KICKED" => L.Spectating_Kicked,
        "FORBIDDEN" => L.Spectating_Forbidden,
        "VERSION_UNSUPPORTED" => L.Spectating_Update,
        _ => L.Spectating_Unavailable,
    };
}
