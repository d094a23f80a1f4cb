/*
 * Shows another player's public profile (identity header, badges, per-game stats, friend controls,
 * and report and block buttons), loaded from the online services for the signed-in player and
 * server. Each load creates a new CancellationTokenSource in _lifetime. After every await, the
 * code checks that source, page visibility, the actor and the server before it touches the UI, so
 * results from an earlier load or account are dropped. OnAppearing subscribes to online-service
 * and platform events that trigger reloads, and OnDisappearing unsubscribes, cancels the current
 * load and clears remote state. Friend actions run through one busy-guarded helper that replaces
 * the social snapshot and redraws the relation controls.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Storage;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class PublicPlayerPage : ClubPage
{
    /// <summary>
    /// The viewed player: PlayerId keys every request and event filter, and Name is the fallback
    /// display name until a profile loads.
    /// </summary>
    readonly SocialPerson _person;
    /// <summary>
    /// The callback writes to _status only when invoked, after construction has assigned _status,
    /// and also announces the text to screen readers.
    /// </summary>
    readonly PlayerSafetyActions _safety;
    readonly VerticalStackLayout _safetyButtons, _stats;
    readonly Label _status;
    readonly PlayerProfileHeader _identity;
    readonly BadgeCollection _badges;
    readonly Button _gifts, _retry, _allGames;
    readonly VerticalStackLayout _relation;
    readonly Label _relationText;
    readonly Button _friendPrimary, _friendSecondary, _unblock;
    /// <summary>
    /// Guards UnblockAsync against re-entry; LoadStatusAsync reads it so a re-shown unblock button
    /// stays disabled while a call is running.
    /// </summary>
    bool _unblockBusy;
    /// <summary>
    /// Latest social snapshot, null until LoadRelationshipAsync or a friend action succeeds;
    /// Current maps null to Relation.None.
    /// </summary>
    SocialSnapshot? _social;
    bool _friendBusy;
    /// <summary>
    /// Token source of the newest load; besides cancelling, it serves as an identity check so older
    /// continuations can tell they are stale.
    /// </summary>
    CancellationTokenSource? _lifetime;
    PlayerProfileView? _profile;
    /// <summary>
    /// Player id recorded at the start of the last load; OnlineChanged compares it with the current
    /// player to decide whether to reload.
    /// </summary>
    Guid? _actor;
    Uri? _server;
    /// <summary>
    /// When _showAllGames is false, RenderStats hides games with zero matches played.
    /// </summary>
    bool _visible, _showAllGames;
    /// <summary>
    /// Kept only so OnDisappearing can detach the event handlers.
    /// </summary>
    PlatformSession? _platform;

    public PublicPlayerPage(SocialPerson person) : base(L.PublicProfile_Title)
    {
        _person = person;
        _safety = new PlayerSafetyActions(this, () => _visible, text =>
        {
            _status.Text = text;
            SemanticScreenReader.Default.Announce(text);
        });
        _identity = new PlayerProfileHeader();
        _status = GameStyle.Label(L.PublicProfile_Loading, 17);
        _retry = GameStyle.Button(L.PublicProfile_Refresh, "PublicProfile_Refresh", async () => await LoadAsync(), true);
        _relationText = GameStyle.Label(string.Empty, 17);
        _friendPrimary = GameStyle.Button(string.Empty, "PublicProfile_Friend", async () => await FriendActionAsync());
        _friendSecondary = GameStyle.Button(string.Empty, "PublicProfile_FriendSecondary", async () => await RemoveFriendAsync(), true);
        // Hidden until UpdateRelationship has both a profile and a social snapshot.
        _relation = new VerticalStackLayout { Spacing = 12, IsVisible = false, Children = { _relationText, _friendPrimary, _friendSecondary } };
        _unblock = GameStyle.Button(L.Friends_Unblock, "PublicProfile_Unblock", async () => await UnblockAsync(), true);
        _unblock.IsVisible = false;
        _gifts = GameStyle.Button(L.PublicProfile_Gifts, "PublicProfile_Gifts", () => Open(new ProfileGiftsPage(_person.PlayerId)), true);
        // Enabled only after a profile has loaded for the current account.
        _gifts.IsEnabled = false;
        _badges = new BadgeCollection();
        _stats = new VerticalStackLayout { Spacing = 8 };
        _allGames = GameStyle.Button(L.PublicProfile_AllGames, "PublicProfile_AllGames", () =>
        {
            _showAllGames = !_showAllGames;
            RenderStats();
        }, true);
        _allGames.IsVisible = false;
        _safetyButtons = new VerticalStackLayout
        {
            Spacing = 12, IsVisible = false,
            Children =
            {
                GameStyle.Button(L.PersonAction_Report, "PublicProfile_Report",
                    async () => await _safety.ReportAsync(_person.PlayerId, _profile?.DisplayName ?? _person.Name), true),
                GameStyle.Button(L.PersonAction_Block, "PublicProfile_Block", async () =>
                {
                    // Reloads only when the block succeeded; if the profile request then fails,
                    // LoadStatusAsync can detect the block and offer unblock.
                    if (await _safety.BlockAsync(_person.PlayerId, _profile?.DisplayName ?? _person.Name)) await LoadAsync();
                }, danger: true)
            }
        };
        // The order of these Add calls sets the vertical order on screen.
        Body.Add(_identity);
        Body.Add(_status);
        Body.Add(_retry);
        Body.Add(_relation);
        Body.Add(_unblock);
        Body.Add(_gifts);
        Body.Add(GameStyle.SectionTitle(L.PublicProfile_Badges));
        Body.Add(_badges);
        Body.Add(_stats);
        Body.Add(_allGames);
        Body.Add(_safetyButtons);
    }

    /// <summary>
    /// Fills the remaining SocialPerson fields with zero, empty, false and null values; this page
    /// reads only PlayerId and Name.
    /// </summary>
    public PublicPlayerPage(Guid playerId, string name)
        : this(new SocialPerson(playerId, 0, "", name, "", 0, "", false, null))
    {
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _visible = true;
        // Subscribed before loading so an account change during the first load still triggers
        // OnlineChanged.
        OnlineServices.Current.Changed += OnlineChanged;
        await LoadAsync();
        // Captured after LoadAsync so the platform connection is tied to the token source of that
        // load.
        var lifetime = _lifetime;
        try
        {
            var platform = await OnlineServices.Current.GetPlatformAsync();
            // Skips subscribing if the page has gone, a newer load replaced the source, or the
            // source is null or cancelled; the `!= false` test covers both null and true.
            if (!_visible || !ReferenceEquals(lifetime, _lifetime)
                || lifetime?.IsCancellationRequested != false)
                return;
            _platform = platform;
            platform.PublicIdentityChanged += PublicContentChanged;
            platform.GrowthChanged += PublicContentChanged;
            // The connection uses this load's token, so cancelling that source also cancels the
            // connect call.
            await platform.ConnectAsync(lifetime.Token);
        }
        catch
        {
        }
    }

    void PublicContentChanged(Guid playerId)
    {
        // Platform events concern any player; only events for the viewed player cause a reload.
        if (playerId == _person.PlayerId)
            PublicContentChanged();
    }

    /// <summary>
    /// Marshals onto the main thread because the handler changes UI, and reloads only while the
    /// page is visible.
    /// </summary>
    void PublicContentChanged() => MainThread.BeginInvokeOnMainThread(() =>
    {
        if (_visible) _ = LoadAsync();
    });

    void OnlineChanged() => MainThread.BeginInvokeOnMainThread(() =>
    {
        if (!_visible) return;
        var services = OnlineServices.Current;
        // Reloads only on a different signed-in player, a different server, or an expired login;
        // other service changes are ignored.
        if (_actor != services.Player?.PlayerId
            || _server != services.Server || services.LoginExpired)
        {
            // Cancelled before the reset so in-flight continuations see cancellation and do not
            // repopulate the cleared UI.
            _lifetime?.Cancel();
            ResetRemoteState();
            _ = LoadAsync();
        }
    });

    /// <summary>
    /// Clears everything derived from remote data but leaves _status and _retry for the caller to
    /// set.
    /// </summary>
    void ResetRemoteState()
    {
        _safetyButtons.IsVisible = false;
        _profile = null;
        _identity.Update(null);
        _stats.Clear();
        _badges.Set(null);
        _gifts.IsEnabled = false;
        _allGames.IsVisible = false;
        _social = null;
        _relation.IsVisible = false;
        _unblock.IsVisible = false;
    }

    async Task LoadAsync()
    {
        if (_visible)
        {
            // Cancelling the previous source makes its pending requests and checks abandon their
            // results.
            _lifetime?.Cancel();
            _lifetime?.Dispose();
            var lifetime = _lifetime = new CancellationTokenSource();
            var services = OnlineServices.Current;
            _actor = services.Player?.PlayerId;
            _server = services.Server;
            // Local copies, because a later load can overwrite _actor and _server while this one
            // awaits.
            var actor = _actor;
            var server = _server;
            ResetRemoteState();
            if (actor is null || server is null || services.LoginExpired)
            {
                _status.Text = L.PublicProfile_SignIn;
                _retry.IsEnabled = true;
            }
            else
            {
                _status.Text = L.PublicProfile_Loading;
                _retry.IsEnabled = false;
                try
                {
                    // The token provider returns null once the signed-in player, server or login
                    // state no longer match the start of this load.
                    using var growth = new GrowthClient(server, async () =>
                    {
                        var token = await services.AccessTokenAsync();
                        return services.Player?.PlayerId == actor && services.Server == server
                               && !services.LoginExpired ? token : null;
                    });
                    var profile = await growth.ProfileAsync(_person.PlayerId, lifetime.Token);
                    // Re-checks identity after the await, since the account may have changed while
                    // the request was running.
                    if (!lifetime.IsCancellationRequested && _visible &&
                        services.Player?.PlayerId == actor && services.Server == server &&
                        !services.LoginExpired)
                    {
                        // Report and block are hidden when viewing one's own profile.
                        _safetyButtons.IsVisible = _person.PlayerId != actor;
                        _profile = profile;
                        _identity.Update(profile);
                        _badges.Set(profile);
                        _gifts.IsEnabled = true;
                        // Not awaited; it shares this load's token source, so a newer load makes
                        // it discard its result.
                        _ = LoadRelationshipAsync(lifetime);
                        // For example, TotalXp 12345 formats as "12,345" under an English culture
                        // with "N0", and played counts 3 and 4 across games give "7".
                        _status.Text = profile.StatsComplete
                            ? L.PublicProfile_Summary(
                                profile.TotalXp.ToString("N0", UiText.Culture),
                                profile.Stats.Sum(s => s.Played).ToString("N0", UiText.Culture))
                            : L.PublicProfile_StatsIncomplete;
                        RenderStats();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch
                {
                    // Only the current, uncancelled load reports failure, so a superseded load
                    // cannot overwrite a newer status.
                    if (_visible && ReferenceEquals(_lifetime, lifetime)
                                 && !lifetime.IsCancellationRequested)
                    {
                        _status.Text = L.PublicProfile_Unavailable;
                        // The profile may be unreadable because the viewer blocked this player, so
                        // the block list is checked to offer unblock.
                        if (_person.PlayerId != actor)
                            _ = LoadStatusAsync(lifetime);
                    }
                }
                finally
                {
                    // Retry is re-enabled only by the latest load; a newer load manages the button
                    // itself.
                    if (_visible && ReferenceEquals(_lifetime, lifetime))
                        _retry.IsEnabled = true;
                }
            }
        }
    }

    async Task LoadRelationshipAsync(CancellationTokenSource lifetime)
    {
        // No relationship exists with oneself, so the panel stays hidden.
        if (_person.PlayerId == OnlineServices.Current.Player?.PlayerId) return;
        try
        {
            var social = await OnlineServices.Current.GetSocialClient().ReadAsync(lifetime.Token);
            if (!lifetime.IsCancellationRequested && _visible
                && ReferenceEquals(_lifetime, lifetime))
            {
                _social = social;
                UpdateRelationship();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
        }
    }

    async Task LoadStatusAsync(CancellationTokenSource lifetime)
    {
        try
        {
            var social = await OnlineServices.Current.GetSocialClient().ReadAsync(lifetime.Token);
            // Stops unless this load is still current and the viewed player is in the viewer's
            // block list.
            if (lifetime.IsCancellationRequested || !_visible
                || !ReferenceEquals(_lifetime, lifetime)
                || social.BlockedPlayers.All(p => p.PlayerId != _person.PlayerId))
                return;
            _status.Text = L.PublicProfile_YouBlocked;
            _unblock.IsVisible = true;
            _unblock.IsEnabled = !_unblockBusy;
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
        }
    }

    async Task UnblockAsync()
    {
        if (_unblockBusy || !_visible) return;
        var services = OnlineServices.Current;
        var actor = services.Player?.PlayerId;
        var server = services.Server;
        _unblockBusy = true;
        _unblock.IsEnabled = false;
        try
        {
            // Passes no cancellation token, so leaving the page does not cancel the unblock
            // request.
            await services.GetSocialClient().FriendActionAsync(_person.PlayerId, "unblock", default);
            // Skips the reload if the page closed or the account or server changed during the
            // call.
            if (!_visible || services.Player?.PlayerId != actor || services.Server != server)
                return;
            SemanticScreenReader.Default.Announce(L.Friends_Unblocked);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            if (_visible)
            {
                _status.Text = OnlineText.Error(ex);
                SemanticScreenReader.Default.Announce(_status.Text);
            }
        }
        finally
        {
            // Runs on every path, including the early return, so the busy flag never sticks.
            _unblockBusy = false;
            _unblock.IsEnabled = true;
        }
    }

    enum Relation { None, Friend, Incoming, Outgoing, Blocked }
    /// <summary>
    /// Checks run in a fixed order: Friend, then Incoming, then Outgoing, then Blocked; the first
    /// list containing the player wins.
    /// </summary>
    Relation Current => _social is null ? Relation.None
        : _social.Friends.Any(f => f.PlayerId == _person.PlayerId) ? Relation.Friend
        : _social.IncomingRequests.Any(f => f.PlayerId == _person.PlayerId) ? Relation.Incoming
        : _social.OutgoingRequests.Any(f => f.PlayerId == _person.PlayerId) ? Relation.Outgoing
        : _social.BlockedPlayers.Any(f => f.PlayerId == _person.PlayerId) ? Relation.Blocked
        : Relation.None;

    void UpdateRelationship()
    {
        if (_social is null || _profile is null)
        {
            _relation.IsVisible = false;
            return;
        }
        var relation = Current;
        // A blocked player gets no friend panel; the separate _unblock button handles that state.
        _relation.IsVisible = relation != Relation.Blocked;
        (_relationText.Text, _friendPrimary.Text) = relation switch
        {
            Relation.Friend => (L.PublicProfile_Friend, L.PublicProfile_Chat),
            Relation.Incoming => (L.PublicProfile_Incoming, L.PublicProfile_Accept),
            Relation.Outgoing => (L.PublicProfile_Outgoing, L.PublicProfile_CancelRequest),
            _ => ("", L.PublicProfile_SendRequest)
        };
        // Relation.None maps to empty text, which hides the label and leaves only the send-request
        // button.
        _relationText.IsVisible = _relationText.Text.Length > 0;
        _friendSecondary.IsVisible = relation is Relation.Friend or Relation.Incoming;
        _friendSecondary.Text = relation == Relation.Friend
            ? L.PublicProfile_Unfriend : L.PublicProfile_Reject;
        // Both buttons stay disabled while a friend action runs, so one request cannot overlap
        // another.
        _friendPrimary.IsEnabled = _friendSecondary.IsEnabled = !_friendBusy;
    }

    async Task FriendActionAsync()
    {
        // The meaning of the primary button follows from Current: cancel, chat, accept or send.
        switch (Current)
        {
            case Relation.Outgoing:
                await FriendRequestActionAsync("cancel", L.PublicProfile_Cancelled);
                break;
            case Relation.Friend:
                if (_profile is { } chat)
                    Open(new PrivateChatPage(
                        new(chat.PlayerId, chat.UserName, chat.DisplayName)));
                break;
            case Relation.Incoming:
                await FriendRequestActionAsync("accept", L.PublicProfile_Accepted);
                break;
            default:
                // Sending a request needs the UserName from the loaded profile, so nothing happens
                // before a profile arrives.
                if (_profile is not { } target) return;
                await FriendRequestActionAsync(
                    ap => ap.RequestFriendAsync(target.UserName, default),
                    L.PublicProfile_Sent);
                break;
        }
    }

    async Task RemoveFriendAsync()
    {
        // The secondary button rejects an incoming request or, after confirmation, unfriends.
        if (Current == Relation.Incoming)
        {
            await FriendRequestActionAsync("reject", L.PublicProfile_Rejected);
        }
        else if (Current == Relation.Friend && !_friendBusy)
        {
            var name = _profile?.DisplayName ?? _person.Name;
            // Re-checks visibility and relation after the dialog, since either can change while it
            // is open.
            if (!await DisplayAlertAsync(L.PublicProfile_Unfriend,
                    L.PublicProfile_UnfriendQuestion(name), L.PublicProfile_Unfriend,
                    L.PublicProfile_Back) || !_visible || Current != Relation.Friend)
                return;
            await FriendRequestActionAsync("remove", L.PublicProfile_Removed);
        }
    }

    Task FriendRequestActionAsync(string action, string done) => FriendRequestActionAsync(
        ap => ap.FriendActionAsync(_person.PlayerId, action, default), done);

    async Task FriendRequestActionAsync(
        Func<SocialClient, Task<SocialSnapshot>> action, string done)
    {
        // Allows one friend action at a time; the UpdateRelationship call right after disables the
        // buttons.
        if (_friendBusy) return;
        _friendBusy = true;
        UpdateRelationship();
        try
        {
            var social = await action(OnlineServices.Current.GetSocialClient());
            // If the page closed meanwhile, the returned snapshot is discarded.
            if (!_visible) return;
            _social = social;
            SemanticScreenReader.Default.Announce(done);
        }
        catch (Exception ex)
        {
            if (!_visible) return;
            // The error goes into the relation label and is announced so screen-reader users hear
            // the failure.
            _relationText.Text = OnlineText.Error(ex);
            _relationText.IsVisible = true;
            SemanticScreenReader.Default.Announce(_relationText.Text);
        }
        finally
        {
            _friendBusy = false;
            // Redraws from the new or unchanged snapshot with the buttons enabled again.
            if (_visible) UpdateRelationship();
        }
    }

    void RenderStats()
    {
        _stats.Clear();
        if (_profile is null) return;
        // Example: with Chess at 3 played and Go at 0, the default view lists only Chess and the
        // all-games view lists both.
        foreach (var g in _profile.Stats.Where(g => _showAllGames || g.Played > 0))
            _stats.Add(GameStyle.Label(L.PublicProfile_Stats(
                GrowthVisual.GameName(g.GameCode), g.Played, g.Wins, g.Draws,
                g.Losses, g.Withdrawals), 17));
        // The "no matches" note appears only when the stats are complete and every game has zero
        // plays.
        if (!_showAllGames && _profile.StatsComplete &&
            _profile.Stats.All(g => g.Played == 0))
            _stats.Add(GameStyle.Label(L.PublicProfile_NoMatches, 16,
                GameStyle.Muted));
        // The toggle shows only if some game has zero plays, because otherwise both views would be
        // identical.
        _allGames.IsVisible = _profile.Stats.Any(g => g.Played == 0);
        _allGames.Text = _showAllGames ? L.PublicProfile_PlayedGames : L.PublicProfile_AllGames;
    }

    protected override void OnDisappearing()
    {
        // Clearing _visible before detaching events and cancelling makes pending continuations
        // skip their UI updates.
        _safety.Cancel();
        _visible = false;
        OnlineServices.Current.Changed -= OnlineChanged;
        if (_platform is not null)
        {
            _platform.PublicIdentityChanged -= PublicContentChanged;
            _platform.GrowthChanged -= PublicContentChanged;
            _platform = null;
        }
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        ResetRemoteState();
        base.OnDisappearing();
    }
}
