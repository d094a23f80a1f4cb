/*
 * Runs a reviewer's queue of reports, from the access check through cursor paging to saving a
 * review decision. EnterAsync creates a fresh lifetime token and social client, confirms the
 * player may review, and loads the first page. Paging, reviewing, retrying and evidence reads all
 * capture that client and lifetime before awaiting. Afterwards IsCurrent decides whether the
 * result may still touch state. Leave, or a change of player, server or login seen through
 * services.Changed, cancels the lifetime and disposes the client, so in-flight calls finish
 * without effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>Reviewer report queue.</summary>
public sealed class ReportsViewModel : ObservableViewModel
{
    private readonly IOnlineServices services;
    private readonly IUserDialogs dialogs;
    private readonly Action<Action> dispatch;
    /// <summary>
    /// One source per visit. Visible needs it non-null and uncancelled, and async work compares it
    /// by reference to reject results from an earlier visit.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    private SocialClient? _client;
    /// <summary>
    /// Player and server the queue was loaded for. A mismatch with the services clears the pending
    /// review on entry and forces Leave on a service change.
    /// </summary>
    private Guid? _actor;
    private Uri? _server;
    private bool _busy;
    private bool _allowed;
    private string _feedback = "";
    private string _filter = ReportStatuses.Open;
    /// <summary>
    /// Cursor of the page now shown; null means the first page.
    /// </summary>
    private string? _cursor;
    private string? _next;
    /// <summary>
    /// Cursors of earlier pages, newest on top; a null entry stands for the first page.
    /// </summary>
    private readonly Stack<string?> _previous = new();
    private SocialReport[] _reports = [];
    /// <summary>
    /// A confirmed review not yet acknowledged by the server. Leave does not clear it, so after
    /// re-entry with the same player and server RetryAsync can resend it with its original Guid.
    /// </summary>
    private (Guid Id, SocialReportReview Review)? _pending;

    public event Action<string>? AnnouncementRequested;
    /// <summary>
    /// Incremented by every Leave.
    /// </summary>
    public long ContextVersion { get; private set; }

    public ReportsViewModel(IOnlineServices services, IUserDialogs dialogs, Action<Action>? dispatch = null)
    {
        this.services = services;
        this.dialogs = dialogs;
        this.dispatch = dispatch ?? CallerDispatch;
    }

    public bool Visible => _lifetime is { IsCancellationRequested: false };
    public bool CanAct => Visible && _allowed && !_busy && !services.LoginExpired;
    /// <summary>
    /// Blocks a new review while an earlier one still waits to be resent.
    /// </summary>
    public bool CanReview => CanAct && _pending is null;
    public bool HasPending => _pending is not null;
    public bool HasNext => _next is not null;
    public bool HasPrevious => _previous.Count > 0;
    public bool Allowed => _allowed;
    public string Feedback => _feedback;
    public string Filter => _filter;
    public SocialReport[] Reports => _reports;
    public async Task<ReportedMomentEvidence?> ReadMomentEvidenceAsync(Guid id)
    {
        var client = _client;
        var lifetime = _lifetime;
        // Any unknown id yields a null report, so the moment endpoint is used rather than the
        // content endpoint.
        if (!CanAct || client is null || lifetime is null) return null;
        try
        {
            var report = Reports.FirstOrDefault(candidate => candidate.Id == id);
            var evidence = report?.HasContent == true
                ? await client.ContentReportEvidenceAsync(id, lifetime.Token)
                : await client.ReportMomentAsync(id, lifetime.Token);
            // Evidence that arrives after Leave or an identity change is dropped and null is
            // returned.
            return IsCurrent(client, lifetime) ? evidence : null;
        }
        catch (Exception error)
        {
            if (IsCurrent(client, lifetime)) Finish(error);
            return null;
        }
    }

    /// <summary>
    /// Without a dispatcher, service-change handling runs on the raising thread.
    /// </summary>
    private static void CallerDispatch(Action work) => work();

    public async Task EnterAsync()
    {
        // Ends any previous visit first, so its client is disposed and its pending awaits fail
        // IsCurrent.
        Leave();
        var lifetime = _lifetime = new CancellationTokenSource();
        services.Changed += OnServicesChanged;
        _busy = true;
        _allowed = false;
        _reports = [];
        _feedback = Alsatix.Localization.L.Reports_CheckingAccess;
        Changed();
        try
        {
            await services.InitializeAsync();
            // InitializeAsync takes no token, so a newer visit is detected by comparing lifetimes.
            if (!ReferenceEquals(_lifetime, lifetime)) return;
            // A pending review survives only if the same player on the same server comes back.
            if (_actor != services.Player?.PlayerId || _server != services.Server) _pending = null;
            _actor = services.Player?.PlayerId;
            _server = services.Server;
            if (_actor is null || services.LoginExpired)
            {
                Announce(Alsatix.Localization.L.Reports_SignIn);
                return;
            }
            var client = _client = services.GetSocialClient();
            var social = await client.ReadAsync(lifetime.Token);
            if (!IsCurrent(client, lifetime)) return;
            _allowed = social.CanReviewReports;
            if (!_allowed)
            {
                _pending = null;
                Announce(Alsatix.Localization.L.Reports_Forbidden);
                return;
            }
            // First page of the current filter; paging history is reset only once it succeeds.
            var page = await client.ReportsAsync(_filter, null, lifetime.Token);
            if (!IsCurrent(client, lifetime)) return;
            _cursor = null;
            _previous.Clear();
            ReplacePage(page);
        }
        catch (Exception error)
        {
            if (ReferenceEquals(_lifetime, lifetime)) Finish(error);
        }
        finally
        {
            // A newer visit owns the busy flag, so only the matching lifetime clears it.
            if (ReferenceEquals(_lifetime, lifetime))
            {
                _busy = false;
                Changed();
            }
        }
    }

    /// <summary>Operational cancellation that does not synchronously block a platform lifecycle callback.</summary>
    public void Leave()
    {
        ContextVersion++;
        services.Changed -= OnServicesChanged;
        // Only signals cancellation and does not wait for the awaiting work to stop.
        _lifetime?.Cancel();
        _lifetime = null;
        _client?.Dispose();
        _client = null;
        _allowed = false;
        _busy = false;
        _reports = [];
        _next = null;
        Changed();
    }

    private void OnServicesChanged()
    {
        // The check runs inside the dispatched action, so it sees state as of when the action
        // executes.
        dispatch(() =>
        {
            // Nothing changed that matters, so the visit continues.
            if (Visible && _actor == services.Player?.PlayerId && _server == services.Server && !services.LoginExpired) return;
            Leave();
            _pending = null;
            _feedback = Alsatix.Localization.L.Reports_SessionChanged;
            Changed();
        });
    }

    private bool IsCurrent(SocialClient client, CancellationTokenSource lifetime) =>
        ReferenceEquals(_client, client) && ReferenceEquals(_lifetime, lifetime) && !lifetime.IsCancellationRequested
        && _actor == services.Player?.PlayerId && _server == services.Server && !services.LoginExpired;

    public Task RefreshAsync() => LoadAsync(_filter, null, 0);
    /// <summary>
    /// A filter outside the known statuses is ignored without any request.
    /// </summary>
    public Task FilterAsync(string filter) => filter is ReportStatuses.Open or ReportStatuses.Actioned or ReportStatuses.Dismissed or ReportStatuses.All
        or ReportStatuses.Urgent or ReportStatuses.Overdue
        ? LoadAsync(filter, null, 0) : Task.CompletedTask;
    public Task NextAsync() { var next = _next; return next is not null ? LoadAsync(_filter, next, 1) : Task.CompletedTask; }
    /// <summary>
    /// Peek rather than Pop, so a failed load leaves the history intact; LoadAsync pops after
    /// success.
    /// </summary>
    public Task PreviousAsync() => _previous.Count > 0 ? LoadAsync(_filter, _previous.Peek(), -1) : Task.CompletedTask;

    private async Task LoadAsync(string filter, string? cursor, int direction)
    {
        var client = _client;
        var lifetime = _lifetime;
        if (!CanAct || client is null || lifetime is null) return;
        _busy = true;
        Changed();
        try
        {
            var page = await client.ReportsAsync(filter, cursor, lifetime.Token);
            if (!IsCurrent(client, lifetime)) return;
            // History is updated only after a successful load. From page A (cursor null), Next
            // pushes null and shows c1; Next again pushes c1 and shows c2; Previous loads c1 and
            // pops it, leaving [null] with _cursor c1. Refresh and filter loads clear the stack.
            if (direction > 0) _previous.Push(_cursor);
            else if (direction < 0) _previous.Pop();
            else _previous.Clear();
            _cursor = cursor;
            _filter = filter;
            ReplacePage(page);
        }
        catch (Exception error)
        {
            if (IsCurrent(client, lifetime)) Finish(error);
        }
        finally
        {
            // Uses IsCurrent so that a load overtaken by Leave or re-entry does not clear the busy
            // state of the newer session.
            if (IsCurrent(client, lifetime))
            {
                _busy = false;
                Changed();
            }
        }
    }

    public async Task ReviewAsync(Guid id, string decision, string? note)
    {
        var client = _client;
        var lifetime = _lifetime;
        var report = _reports.FirstOrDefault(candidate => candidate.Id == id);
        // Anything other than an open, listed report with one of the two decisions returns
        // silently, before the busy state is set.
        if (!CanReview || client is null || lifetime is null || report is null
            || report.Status != ReportStatuses.Open
            || (decision != ReportReviewDecisions.Actioned && decision != ReportReviewDecisions.Dismissed)) return;
        // A null note becomes empty. After trimming, more than 1000 characters or any control
        // character rejects it.
        var cleanNote = note?.Trim() ?? "";
        if (cleanNote.Length > 1000 || cleanNote.Any(char.IsControl))
        {
            Announce(Alsatix.Localization.L.Reports_InvalidNote);
            return;
        }
        _busy = true;
        Changed();
        try
        {
            var confirmed = await dialogs.ConfirmAsync(
                Alsatix.Localization.L.Reports_ConfirmTitle,
                Alsatix.Localization.L.Reports_ConfirmSummary(report.TargetName, StatusText(decision))
                + (cleanNote.Length == 0 ? Alsatix.Localization.L.Reports_NoNote : Alsatix.Localization.L.Reports_Note(cleanNote))
                + Alsatix.Localization.L.Reports_FinalWarning,
                Alsatix.Localization.L.Reports_Save,
                Alsatix.Localization.L.Common_Back);
            // Declining leaves nothing pending; the finally block still clears busy.
            if (!confirmed || !IsCurrent(client, lifetime)) return;
            // The review Guid is created once here and reused by every retry of this decision.
            _pending = (id, new SocialReportReview(Guid.NewGuid(), decision, cleanNote));
            Changed();
            await ApplyPendingAsync(client, lifetime);
        }
        catch (Exception error)
        {
            if (IsCurrent(client, lifetime)) Finish(error);
        }
        finally
        {
            if (IsCurrent(client, lifetime))
            {
                _busy = false;
                Changed();
            }
        }
    }

    public async Task RetryAsync()
    {
        var client = _client;
        var lifetime = _lifetime;
        // Uses CanAct rather than CanReview, because a pending review is exactly what makes
        // CanReview false.
        if (!CanAct || _pending is null || client is null || lifetime is null) return;
        _busy = true;
        Changed();
        try { await ApplyPendingAsync(client, lifetime); }
        catch (Exception error) { if (IsCurrent(client, lifetime)) Finish(error); }
        finally
        {
            if (IsCurrent(client, lifetime))
            {
                _busy = false;
                Changed();
            }
        }
    }

    private async Task ApplyPendingAsync(SocialClient client, CancellationTokenSource lifetime)
    {
        var pending = _pending;
        if (pending is null) return;
        // The server's updated report replaces the entry with the same id. If the page no longer
        // holds it, the array is unchanged.
        var report = await client.ReviewReportAsync(pending.Value.Id, pending.Value.Review, lifetime.Token);
        if (!IsCurrent(client, lifetime)) return;
        _pending = null;
        _reports = _reports.Select(existing => existing.Id == report.Id ? report : existing).ToArray();
        Announce(Alsatix.Localization.L.Reports_Saved(StatusText(report.Status)));
        Changed();
    }

    private void ReplacePage(SocialReportPage page)
    {
        _reports = page.Reports;
        _next = page.Before;
        Announce(Alsatix.Localization.L.Reports_Count(_reports.LongLength));
        Changed();
    }

    private void Finish(Exception error)
    {
        // Cancellation caused by Leave stays silent; a cancellation while still visible is
        // reported.
        if (error is OperationCanceledException && !Visible) return;
        // An expired or stale login drops access, the page and any pending review.
        bool sessionEnded = error is AccountSessionExpiredException
            || (error is SocialRequestException { Code: ServiceErrorCodes.LoginRequired or ServiceErrorCodes.StaleLogin });
        if (sessionEnded)
        {
            _allowed = false;
            _reports = [];
            _next = null;
            _pending = null;
        }
        else if (error is SocialRequestException
            { Code: ServiceErrorCodes.ReportReviewConflict or ServiceErrorCodes.ReportNotFound or ServiceErrorCodes.RateLimited or ServiceErrorCodes.Storage })
        {
            // For these codes resending the same review is abandoned. Other errors keep it, and
            // the retry note is appended to the message.
            _pending = null;
        }
        Announce(OnlineText.Error(error) + (_pending is null ? "" : Alsatix.Localization.L.Reports_RetryNote));
        Changed();
    }

    private void Announce(string text)
    {
        _feedback = text;
        // Feedback is always updated, but listeners hear it only while the queue is visible.
        if (Visible) AnnouncementRequested?.Invoke(text);
        Raise(nameof(Feedback));
    }

    /// <summary>
    /// An empty property name signals that every bound property may have changed.
    /// </summary>
    private void Changed() => Raise("");

    /// <summary>
    /// Turns statuses and decisions into display text; any unmatched value shows the all-reports
    /// text.
    /// </summary>
    public static string StatusText(string status) => status switch
    {
        ReportStatuses.Urgent => Alsatix.Localization.L.Safety_Urgent,
        ReportStatuses.Overdue => Alsatix.Localization.L.Safety_Overdue,
        ReportReviewDecisions.Dismissed => Alsatix.Localization.L.Reports_Dismissed,
        ReportStatuses.Actioned => Alsatix.Localization.L.Reports_Actioned,
        ReportStatuses.Open => Alsatix.Localization.L.Reports_Pending,
        _ => Alsatix.Localization.L.Reports_All
    };
}
