/*
 * Keeps one pending notification destination and opens the matching page on the shell once the
 * window, the session and the navigation stack allow it. It also keeps notification preferences in
 * step with the server on a throttled schedule, driven by window lifecycle events and a repeating
 * timer. Set must store a destination before OpenPendingAsync has anything to open. Both parts
 * build a SocialClient whose token callback returns null once the player, server or login has
 * changed, and they recheck that state after each await.
 */
using System.Net.Http;
using System.Net;
using System.Text.Json;
using Microsoft.Maui.Dispatching;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.RaceGames;
using L = Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Services;

internal static class NotificationNavigation
{
    /// <summary>
    /// Only the latest Set survives, and Current compares by reference, so a newer notification
    /// makes an in-flight open give up.
    /// </summary>
    private static Destination? _pending;
    /// <summary>
    /// Blocks a second concurrent open and is reset in finally whatever the outcome.
    /// </summary>
    private static bool _opening;

    internal static void Set(Guid actor, Guid peer, string kind, string target, string search)
        => _pending = new(actor, peer, kind, target, search);

    private sealed record Destination(Guid Actor, Guid Peer, string Kind, string Target, string Search);

    internal static async Task OpenPendingAsync(Window window)
    {
        Destination? pending = _pending;
        // In these cases the destination stays pending, so a later call can still open it.
        if (_opening || pending is null || window.Page is not LabShell shell ||
            shell.Navigation.ModalStack.Count > 0 || (PrivateCallSession.Current?.CallPageVisible ?? false))
            return;
        OnlineServices online = OnlineServices.Current;
        if (!online.Initialized || online.Player is null || online.Server is null || online.LoginExpired)
            return;
        // A notification meant for another account is discarded rather than kept.
        if (online.Player.PlayerId != pending.Actor)
        {
            _pending = null;
            return;
        }
        Uri server = online.Server;
        // True only while this exact record is still pending for the same player and server and
        // the login has not expired.
        bool Current() => ReferenceEquals(_pending, pending) &&
                          online.Player?.PlayerId == pending.Actor &&
                          online.Server == server && !online.LoginExpired;
        _opening = true;
        try
        {
            using SocialClient api = new(server, async () =>
            {
                // Checked before and after awaiting the token, because the session can change
                // while the token is fetched.
                if (!Current())
                    return null;
                string token = await online.AccessTokenAsync();
                return Current() ? token : null;
            });
            Page? page = null;
            // For example, kind "social:group" with a Target that parses as a Guid of a group
            // where the player is Invited opens FriendGroupsPage with that id; any other
            // membership opens it with null. Unknown kinds or unparsable targets leave page null,
            // so the destination is cleared and nothing is pushed.
            if (pending.Kind is "social:chat-message" or "social:read" or "social:typing")
            {
                // If the peer is no longer a friend, the friends list opens instead of a chat.
                AccountProfile? friend = (await api.ReadAsync()).Friends.FirstOrDefault(item => item.PlayerId == pending.Peer);
                page = friend is null ? new FriendsPage(false) : new PrivateChatPage(friend);
            }
            else if (pending.Kind == "social:friend:requested")
                page = new FriendsPage(true);
            else if ((pending.Kind is "social:group-chat" or "social:group") &&
                     Guid.TryParse(pending.Target, out Guid groupId))
            {
                FriendGroupSummary? group = (await api.GroupsAsync()).FirstOrDefault(item => item.Id == groupId);
                page = group?.Membership == GroupMemberships.Invited
                    ? new FriendGroupsPage(groupId)
                    : new FriendGroupsPage(null);
            }
            else if ((pending.Kind is "system" or "social:official") &&
                     Guid.TryParse(pending.Target, out Guid officialId))
                page = new OfficialInboxPage(officialId);
            else if ((pending.Kind is "social:moment" or "social:moment-comment") &&
                     long.TryParse(pending.Target, out long momentId))
                page = new SocialMomentsPageView(momentId);
            else if (pending.Kind is "social:council" or "social:council-proposal")
                page = new CouncilsPage(pending.Search);
            else if (pending.Kind == "wallet:transaction")
                page = new WalletPage();
            // Rechecked after the network calls, because a modal, a call page or a newer
            // notification may have appeared meanwhile.
            if (!Current() || shell.Navigation.ModalStack.Count > 0 ||
                (PrivateCallSession.Current?.CallPageVisible ?? false))
                return;
            _pending = null;
            if (page is not null)
                await shell.Navigation.PushAsync(page);
        }
        catch (Exception ex)
        {
            AppFaultLog.Record("Ouverture d'une notification serveur.", ex);
            // The alert is shown only if this notification is still current; a superseded one
            // fails silently.
            if (Current())
            {
                _pending = null;
                await shell.CurrentPage.DisplayAlertAsync(L.Notifications_Title, L.InvitationSession_OpenFailed, L.Common_Confirm);
            }
        }
        finally
        {
            _opening = false;
        }
    }
}

// Rechargement périodique des préférences sur le serveur. Le réseau
// n’intervient qu’au maximum toutes les deux minutes, ainsi qu’à la
// reprise de l’application.
internal sealed class NotificationPreferencesSession
{
    private readonly OnlineServices _online = OnlineServices.Current;
    /// <summary>
    /// Prevents overlapping refreshes while one request is in flight.
    /// </summary>
    private bool _busy;
    private bool _disposed;
    private bool _foreground = true;
    private Guid? _actor;
    private Uri? _server;
    /// <summary>
    /// Earliest time for the next fetch; MinValue forces an immediate one.
    /// </summary>
    private DateTimeOffset _next;

    internal NotificationPreferencesSession(Window window)
    {
        _online.Changed += Changed;
        window.Resumed += Retry;
        window.Activated += Activated;
        window.Stopped += Stopped;
        window.Deactivated += Deactivated;
        window.Destroying += Destroyed;
        // Ticks every 15 seconds and stops once Destroyed has set _disposed.
        window.Dispatcher.StartTimer(TimeSpan.FromSeconds(15), KeepTimerAlive);
        Changed();
    }

    /// <summary>
    /// Marshals every trigger onto the main thread, so the fields are read and written there.
    /// </summary>
    private void Changed()
        => MainThread.BeginInvokeOnMainThread(Ensure);

    private bool KeepTimerAlive()
    {
        Changed();
        return !_disposed;
    }

    private void Retry(object? sender, EventArgs e)
    {
        _foreground = true;
        // Resuming ignores the two-minute wait and fetches at once.
        _next = DateTimeOffset.MinValue;
        Changed();
    }

    private void Activated(object? sender, EventArgs e)
    {
        _foreground = true;
        Changed();
    }

    private void Stopped(object? sender, EventArgs e)
        => _foreground = false;

    private void Deactivated(object? sender, EventArgs e)
        => _foreground = false;

    private void Destroyed(object? sender, EventArgs e)
    {
        _disposed = true;
        _online.Changed -= Changed;
    }

    private void Ensure()
    {
        AccountProfile? player = _online.Player;
        if (_disposed || !_foreground || !_online.Initialized || player is null ||
            _online.Server is null || _online.LoginExpired)
            return;
        // A change of account or server restarts the schedule at once.
        if (_actor != player.PlayerId || _server != _online.Server)
        {
            _actor = player.PlayerId;
            _server = _online.Server;
            _next = DateTimeOffset.MinValue;
        }
        // Fire and forget; RefreshAsync catches its own exceptions.
        if (!_busy && DateTimeOffset.UtcNow >= _next)
            _ = RefreshAsync(player.PlayerId, _online.Server);
    }

    private async Task RefreshAsync(Guid actor, Uri server)
    {
        bool Current() => !_disposed && _online.Player?.PlayerId == actor &&
                          _online.Server == server && !_online.LoginExpired;
        _busy = true;
        // Set before the request, so a failure still waits two minutes. A refresh at 10:00 makes
        // later ticks skip until 10:02.
        _next = DateTimeOffset.UtcNow.AddMinutes(2);
        // Captured before the request and handed to Save with the result.
        int generation = NotificationPreferencesStore.Revision(actor);
        try
        {
            using CancellationTokenSource timeout = new(TimeSpan.FromSeconds(10));
            using SocialClient api = new(server, async () =>
            {
                if (!Current())
                    return null;
                string token = await _online.AccessTokenAsync(timeout.Token);
                return Current() ? token : null;
            });
            NotificationPreferences value = await api.NotificationPreferencesAsync(timeout.Token);
            // A result that arrives after the session changed is dropped.
            if (Current()) NotificationPreferencesStore.Save(actor, value, generation);
        }
        catch (SocialRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // Le serveur en place ne connaît pas encore cette fonction : ce n’est
            // pas une erreur et le client reste entièrement utilisable.
            if (Current()) _next = DateTimeOffset.UtcNow.AddMinutes(10);
        }
        catch (Exception ex)
        {
            AppFaultLog.Record("Synchronisation des préférences de notifications.", ex);
        }
        finally
        {
            _busy = false;
        }
    }
}
