/*
 * Keeps the signed-in player's invitation inbox for one window up to date while that window is in
 * the foreground, and drives a banner, a sound and a screen-reader announcement for new
 * invitations. Start creates the session, which hooks window, account, preference and page events;
 * most of these call Refresh, which runs RefreshOnMain on the main thread. RefreshOnMain clears
 * state when the account or server changes, then passes a read step, a connect step and two
 * failure handlers to InvitationRefreshFlow.Apply. A revision counter and IsCurrent checks discard
 * results that arrive after the account, the visibility or the inbox has changed. LoadAndOpenAsync
 * and OpenAsync push detail pages or the friends list, and both refuse to run while a modal is
 * open or another open is in progress.
 */
using System;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

internal sealed class InvitationSession
{
    /// <summary>
    /// Set by Start and cleared only when this session's own window is destroyed; static callers
    /// such as Acknowledge and RememberHighlight reach the session through it.
    /// </summary>
    internal static InvitationSession? Current { get; private set; }

    /// <summary>
    /// Static, so a requested highlight outlives a busy or missing session until a refresh with no
    /// modal open consumes it.
    /// </summary>
    private static (Guid Actor, Guid InvitationId)? _pending;

    private readonly Window _window;
    private readonly InvitationBanner _banner;
    private readonly OnlineServices _online = OnlineServices.Current;
    private PlatformSession? _platform;
    /// <summary>
    /// Actor and server that the current Inbox belongs to; RefreshOnMain and OnAccountChanged
    /// compare them with the online services to detect a switch of account.
    /// </summary>
    private Guid? _actor;
    private Uri? _server;
    /// <summary>
    /// Invitation shown in the banner, or null when the banner shows only the unread count.
    /// </summary>
    private Guid? _highlight;
    private volatile bool _foreground;
    /// <summary>
    /// _reading marks a refresh in flight, _again asks for exactly one more refresh when it ends,
    /// and _opening blocks overlapping navigation.
    /// </summary>
    private bool _reading, _again, _opening, _disposed;
    private bool _supported;
    /// <summary>
    /// Earliest time the timer may refresh by itself. It is set 30 seconds ahead when a read starts
    /// and 5 minutes ahead after a 404, and MinValue makes the next tick refresh.
    /// </summary>
    private DateTimeOffset _nextRead;
    /// <summary>
    /// Bumped whenever Inbox is replaced outside the refresh flow. A refresh that captured revision
    /// 4 sees 6 after FindAndOpenAsync and drops its result.
    /// </summary>
    private int _inboxRevision;

    internal InvitationInbox Inbox { get; private set; } =
        new(Array.Empty<PlayerInvitation>(), 0);

    internal string Status { get; private set; } = AppText.Empty;
    internal bool Supported => _supported;

    internal event Action? Changed;

    internal static void Start(Window window)
    {
        Current = new InvitationSession(window);
    }

    private InvitationSession(Window window)
    {
        _window = window;
        // Banner actions, in order: open the invitation list, open the highlighted invitation,
        // dismiss the highlight.
        _banner = new InvitationBanner(window, () => OpenAsync(), () => OpenHighlightedAsync(), Dismiss);
        _banner.Bind();
        window.Created += OnWindowVisible;
        window.Activated += OnWindowVisible;
        window.Resumed += OnWindowVisible;
        window.Deactivated += OnWindowHidden;
        window.Stopped += OnWindowHidden;
        window.Destroying += OnWindowDestroying;
        _online.Changed += OnAccountChanged;
        NotificationPreferencesStore.Changed += OnPreferencesChanged;
        if (Application.Current is not null)
            Application.Current.PageAppearing += OnPageAppearing;
        // Ticks every 5 seconds and stops once the window is destroyed, so with the 30-second
        // spacing automatic reads happen about every 30 to 35 seconds.
        window.Dispatcher.StartTimer(TimeSpan.FromSeconds(5), () =>
        {
            if (_disposed) return false;
            if (_foreground && DateTimeOffset.UtcNow >= _nextRead) Refresh();
            return true;
        });
    }

    /// <summary>
    /// A response still applies only if the same player on the same server is signed in with an
    /// unexpired login.
    /// </summary>
    private bool IsCurrent(Guid actor, Uri server) =>
        !_disposed
        && _online.Player?.PlayerId == actor
        && _online.Server == server
        && !_online.LoginExpired;

    /// <summary>
    /// The token callback returns null instead of the token once the account has changed, so a
    /// client created for an earlier account is not given the new account's token.
    /// </summary>
    private SocialClient CreateClient(Guid actor, Uri server) =>
        new(server, async () =>
        {
            var token = await _online.AccessTokenAsync();
            return IsCurrent(actor, server) ? token : null;
        });

    private void OnWindowVisible(object? sender, EventArgs e)
    {
        _foreground = true;
        // Resetting _nextRead also lets the next timer tick refresh.
        _nextRead = DateTimeOffset.MinValue;
        Refresh();
    }

    private void OnWindowHidden(object? sender, EventArgs e)
    {
        _foreground = false;
        // The banner's visibility depends on _foreground, so hiding the window must update it.
        UpdateBanner();
    }

    private void OnPageAppearing(object? sender, Page e)
    {
        // Retries a deferred highlight when navigation changes, because RefreshOnMain leaves it
        // pending while a modal is open or an open is running.
        if (_pending is not null && _foreground) Refresh();
    }

    private void OnAccountChanged()
    {
        // Refreshes on a change of player or server, on expiry, or when invitations are supported
        // and a different platform session object has replaced the subscribed one.
        if (_actor != _online.Player?.PlayerId || _server != _online.Server ||
            _online.LoginExpired ||
            (_supported && _online.Platform is { } session && !ReferenceEquals(session, _platform))) Refresh();
    }

    private void OnPreferencesChanged()
    {
        // Drops the highlight once notifications for its invitation kind are turned off for this
        // actor.
        if (_actor is { } actor && Inbox.Items.FirstOrDefault(x => x.Id == _highlight) is { } highlighted &&
            !NotificationPreferencesStore.IsEnabled(actor, NotificationKinds.Category(NotificationKinds.Invitation, highlighted.Kind)))
            _highlight = null;
        UpdateBanner();
    }

    internal void Refresh() => MainThread.BeginInvokeOnMainThread(RunRefresh);

    private async void RunRefresh() => await RefreshOnMain();

    /// <summary>
    /// Returns true only after queueing a refresh for a visible, live session owned by the given
    /// actor.
    /// </summary>
    internal static bool Acknowledge(Guid actor)
    {
        var session = Current;
        if (session is not null && session._foreground &&
            !session._disposed && session._actor == actor)
        {
            session.Refresh();
            return true;
        }
        return false;
    }

    internal static void RememberHighlight(Guid actor, Guid invitationId)
    {
        _pending = (actor, invitationId);
        Current?.Refresh();
    }

    /// <summary>
    /// Fetches and dismisses one invitation. The revision is bumped both before and after the
    /// request, so a refresh started earlier or during the request discards its own result.
    /// </summary>
    internal async Task FindAndOpenAsync(Guid id)
    {
        if (_actor is not { } actor || _server is not { } server) return;
        using var client = CreateClient(actor, server);
        _inboxRevision++;
        var inbox = await client.InvitationAsync(id, dismiss: true);
        if (!IsCurrent(actor, server)) return;
        _inboxRevision++;
        Inbox = inbox;
        if (_highlight == id) _highlight = null;
        UpdateBanner();
        Changed?.Invoke();
    }

    /// <summary>
    /// Refreshes only when a sender of a listed invitation changed its public identity.
    /// </summary>
    private void OnPublicIdentityChanged(Guid actor)
    {
        if (Inbox.Items.Any(x => x.SenderId == actor)) Refresh();
    }

    /// <summary>
    /// The banner shows only in the foreground, with invitations supported and a valid login; its
    /// text is filled only while the highlighted id is still in the inbox.
    /// </summary>
    private void UpdateBanner() =>
        _banner.Update(_foreground && _supported && !_online.LoginExpired, Inbox.UnreadCount,
            Inbox.Items.FirstOrDefault(x => x.Id == _highlight) is { } highlighted
                ? InvitationText.Describe(highlighted) : null);

    internal async Task RefreshOnMain()
    {
        if (_disposed) return;
        // On a change of account or server, everything tied to the old account is cleared before
        // any read, and the platform subscriptions are dropped.
        if (_actor != _online.Player?.PlayerId || _server != _online.Server || _online.LoginExpired)
        {
            _actor = _online.Player?.PlayerId;
            _server = _online.Server;
            _supported = false;
            _highlight = null;
            _inboxRevision++;
            Inbox = new InvitationInbox(Array.Empty<PlayerInvitation>(), 0);
            Status = AppText.Empty;
            UnsubscribeSocial();
            UpdateBanner();
            Changed?.Invoke();
            _nextRead = DateTimeOffset.MinValue;
        }
        // Reads happen only when the window shows LabShell.
        if (!_foreground || _window.Page is not LabShell || _online.LoginExpired)
            return;
        if (_actor is not { } actor || _server is not { } server) return;
        // Coalesces overlapping calls: any number of requests during a read produce one rerun from
        // the finally block.
        if (_reading)
        {
            _again = true;
            return;
        }
        _reading = true;
        _nextRead = DateTimeOffset.UtcNow.AddSeconds(30);
        var revision = _inboxRevision;
        // A result applies only if the account, the foreground state and the inbox revision
        // captured above are all unchanged.
        bool ScopeCurrent() => IsCurrent(actor, server) && _foreground && revision == _inboxRevision;
        try
        {
            // The read step's return value reports whether its result still applied; the connect
            // step subscribes and connects; the first handler deals with read failures and the
            // second only records a fault.
            await InvitationRefreshFlow.Apply(
                async () =>
                {
                    using var client = CreateClient(actor, server);
                    var finalInbox = await client.InvitationsAsync();
                    if (!ScopeCurrent())
                        return false;
                    _supported = true;
                    Inbox = finalInbox;
                    Status = AppText.Empty;
                    DeviceDiagnostics.Record(AppText.ServiceName, AppText.InvitationBoxReadKey,
                        fields: [
                            (AppText.InvitationItemCountKey, finalInbox.Items.Count())]);
                    // An invitation alerts only if it can alert now, its kind is enabled for this
                    // actor, and the attention store allows an alert for it.
                    var alertable = finalInbox.Items
                        .Where(x => Presentation.Services.InvitationText.CanAlert(x, DateTimeOffset.UtcNow) &&
                            NotificationPreferencesStore.IsEnabled(actor,
                                NotificationKinds.Category(NotificationKinds.Invitation, x.Kind)) &&
                            InvitationAttentionStore.ShouldAlert(actor, x.Id))
                        .ToArray();
                    if (alertable.Length > 0)
                    {
                        // The first alertable invitation is highlighted; with three alertable
                        // invitations the announcement is the new-count text for 3 followed by the
                        // first one's description.
                        _highlight = alertable[0].Id;
                        SocialSoundSession.Play(alertable[0].Kind == InvitationKind.Table
                            ? GameSound.SocialTableInvite : GameSound.SocialInvite);
                        var announcement = alertable.Length == 1 ? InvitationText.Describe(alertable[0])
                            : L.InvitationSession_NewCount(alertable.Length) + InvitationText.Describe(alertable[0]);
                        SemanticScreenReader.Default.Announce(announcement + L.InvitationSession_OpenHint);
                    }
                    // Clears a highlight that is gone or can no longer alert, including one kept
                    // from an earlier read.
                    if (!finalInbox.Items.Any(x =>
                        x.Id == _highlight && InvitationText.CanAlert(x, DateTimeOffset.UtcNow)))
                        _highlight = null;
                    UpdateBanner();
                    Changed?.Invoke();
                    // A pending highlight is consumed only when no modal is open and no open is
                    // running; it is discarded even when it was recorded for another actor.
                    if (_pending is { } pending && !_opening && _window.Page!.Navigation.ModalStack.Count == 0)
                    {
                        _pending = null;
                        if (pending.Actor == actor)
                            await LoadAndOpenAsync(pending.InvitationId);
                    }
                    return ScopeCurrent();
                },
                async () =>
                {
                    var platform = await _online.GetPlatformAsync();
                    if (!ScopeCurrent()) return;
                    // Subscribes once for each new platform session object, and sets _again so
                    // another read follows the subscription.
                    if (!ReferenceEquals(_platform, platform))
                    {
                        UnsubscribeSocial();
                        _platform = platform;
                        platform.SocialChanged += Refresh;
                        platform.PublicIdentityChanged += OnPublicIdentityChanged;
                        _again = true;
                    }
                    // ConnectAsync is skipped while the session is already reconnecting.
                    if (platform.ConnectionState != SessionConnectionState.Reconnecting)
                        await platform.ConnectAsync();
                    DeviceDiagnostics.Record(AppText.ServiceName, AppText.InvitationConnectKey);
                },
                exception =>
                {
                    if (!ScopeCurrent())
                        return;
                    // A 404 is treated as invitations being unsupported: the banner hides and
                    // automatic reads back off for 5 minutes instead of reporting a failure.
                    if (exception is SocialRequestException { StatusCode: HttpStatusCode.NotFound })
                    {
                        _supported = false;
                        _nextRead = DateTimeOffset.UtcNow.AddMinutes(5);
                        UpdateBanner();
                        return;
                    }
                    AppFaultLog.Record(AppText.InvitationRefreshFaultName, exception);
                    Status = L.InvitationSession_RefreshFailed;
                    Changed?.Invoke();
                },
                exception =>
                {
                    if (ScopeCurrent())
                        AppFaultLog.Record(AppText.ProcessFaultName, exception);
                });
        }
        finally
        {
            _reading = false;
            if (_again)
            {
                _again = false;
                Refresh();
            }
        }
    }

    /// <summary>
    /// Checks the invitation is still available, fetches it without dismissing it, refreshes the
    /// inbox and banner, then pushes the page that matches its kind.
    /// </summary>
    internal async Task LoadAndOpenAsync(Guid id)
    {
        if (_actor is not { } actor || _server is not { } server) return;
        var page = _window.Page;
        if (_opening || !_foreground || page is not LabShell shell) return;
        // With a modal open the user is asked to close it and nothing opens.
        if (await LeaveModalAsync(shell)) return;
        _opening = true;
        try
        {
            using var client = CreateClient(actor, server);
            var availableInbox = await client.FindInvitationAsync(id);
            if (!IsCurrent(actor, server) || !_foreground) return;
            var available = availableInbox.Items.FirstOrDefault(x => x.Id == id);
            // An invitation that is gone is reported to the user, then a refresh drops it from the
            // list.
            if (available is null)
            {
                await shell.CurrentPage!.DisplayAlertAsync(
                    L.InvitationSession_UnavailableTitle,
                    L.InvitationSession_Unavailable, L.InvitationSession_Okay);
                Refresh();
                return;
            }
            // Bumped around the request for the same reason as in FindAndOpenAsync.
            _inboxRevision++;
            var inbox = await client.InvitationAsync(id, dismiss: false);
            if (!IsCurrent(actor, server) || !_foreground) return;
            _inboxRevision++;
            Inbox = inbox;
            _highlight = null;
            UpdateBanner();
            Changed?.Invoke();
            // Table invitations open the private table, Watch invitations open spectating, and
            // every other kind shows the invitation details.
            Page target = available.Kind == InvitationKind.Table
                ? new PrivateTablePage(available.TargetId)
                : available.Kind == InvitationKind.Watch
                    ? new SpectatingPage(available.TargetId)
                    : new CouncilInvitationDetailsPage(available);
            await shell.Navigation.PushAsync(target);
        }
        catch (Exception exception)
        {
            AppFaultLog.Record(AppText.InvitationOpenFaultName, exception);
            // The failure is always logged, but the alert shows only if the same account is still
            // signed in and the window is visible.
            if (IsCurrent(actor, server) && _foreground)
                await shell.CurrentPage!.DisplayAlertAsync(
                    L.InvitationSession_OpenFailedTitle,
                    L.InvitationSession_OpenFailed, L.InvitationSession_Okay);
        }
        finally { _opening = false; }
    }

    /// <summary>
    /// Returns true after showing a close-this-first alert on the topmost modal; false means no
    /// modal is open.
    /// </summary>
    private static async Task<bool> LeaveModalAsync(LabShell shell)
    {
        if (shell.Navigation.ModalStack.LastOrDefault() is not { } modal) return false;
        await modal.DisplayAlertAsync(L.InvitationSession_Title,
            L.InvitationSession_CloseModal, L.InvitationSession_Okay);
        return true;
    }

    private void UnsubscribeSocial()
    {
        if (_platform is not null)
        {
            _platform.SocialChanged -= Refresh;
            _platform.PublicIdentityChanged -= OnPublicIdentityChanged;
        }
        _platform = null;
    }

    /// <summary>
    /// Marks the session disposed first, so running refreshes and timer ticks stop, then detaches
    /// every handler; Current is cleared only if it still refers to this session.
    /// </summary>
    private void OnWindowDestroying(object? sender, EventArgs e)
    {
        _disposed = true;
        _foreground = false;
        UnsubscribeSocial();
        _banner.Dispose();
        _online.Changed -= OnAccountChanged;
        NotificationPreferencesStore.Changed -= OnPreferencesChanged;
        if (Application.Current is not null)
            Application.Current.PageAppearing -= OnPageAppearing;
        _window.Created -= OnWindowVisible;
        _window.Activated -= OnWindowVisible;
        _window.Resumed -= OnWindowVisible;
        _window.Deactivated -= OnWindowHidden;
        _window.Stopped -= OnWindowHidden;
        _window.Destroying -= OnWindowDestroying;
        if (ReferenceEquals(Current, this)) Current = null;
    }

    private Task OpenHighlightedAsync()
    {
        // With nothing highlighted, the banner falls back to the invitation list.
        if (_highlight is not { } id) return OpenAsync();
        return LoadAndOpenAsync(id);
    }

    private void Dismiss()
    {
        _highlight = null;
        UpdateBanner();
    }

    internal async Task OpenAsync()
    {
        var page = _window.Page;
        if (_opening || !_foreground || page is not LabShell shell) return;
        if (await LeaveModalAsync(shell)) return;
        // When the friends page is already current, it switches to its invitations view instead of
        // pushing a second copy.
        if (shell.CurrentPage is FriendsPage current)
        {
            current.ShowInvitations();
            return;
        }
        _opening = true;
        try { await shell.Navigation.PushAsync(new FriendsPage(showInvitations: true)); }
        catch (Exception exception) { AppFaultLog.Report(AppText.InvitationListFaultName, exception); }
        finally { _opening = false; }
    }
}
