/*
 * Builds a page that loads the signed-in player's notification preferences and groups from the
 * server, shows one switch per category, one for message previews and one per owned group, and
 * saves each change. Every load makes a new CancellationTokenSource stored in _life. Each await,
 * token fetch and UI update checks Active against that source, so results from an older load,
 * another player or server, or an expired login are dropped. _busy lets only one load or save run
 * at a time, and _settings stays disabled while one runs.
 */
using System.Net.Http.Json;
using Microsoft.Maui.ApplicationModel;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class NotificationSettingsPage : ClubPage
{
    private readonly Label _status;
    private readonly VerticalStackLayout _settings;
    private readonly Button _retry;
    private CancellationTokenSource? _life;
    private Guid _actor;
    private Uri? _server;
    private bool _busy;

    public NotificationSettingsPage() : base(L.Notifications_Title)
    {
        Title = L.Notifications_Title;
        var title = GameStyle.Label(L.Notifications_Title, 38, null, true);
        title.Margin = new Thickness(0, 8, 0, 0);
        _status = GameStyle.Label(L.Notifications_Loading, 20);
        _retry = GameStyle.Button(L.Common_Retry, "Notifications.Retry", async () => await LoadAsync());
        _retry.Margin = new Thickness(0, 0, 0, 24);
        _retry.IsVisible = false;
        _settings = new() { Spacing = 8, IsEnabled = false };
        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(24), Spacing = 14,
                Children = { title, _status, _retry, _settings }
            }
        };
    }

    /// <summary>
    /// True only while life is the current source, is not cancelled, and the player id and server
    /// still match those LoadAsync captured with a login that has not expired. After a sign-out,
    /// for example, Player is null, so the id check fails.
    /// </summary>
    private bool Active(CancellationTokenSource life) => ReferenceEquals(life, _life) &&
                                                        !life.IsCancellationRequested &&
                                                        _actor == OnlineServices.Current.Player?.PlayerId &&
                                                        OnlineServices.Current.Server == _server &&
                                                        !OnlineServices.Current.LoginExpired;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Subscribing before the load means identity changes during the load are seen.
        OnlineServices.Current.Changed += OnIdentityChanged;
        await LoadAsync();
    }

    protected override void OnDisappearing()
    {
        OnlineServices.Current.Changed -= OnIdentityChanged;
        // Cancelling stops in-flight requests, and the Active guards discard their results. _busy
        // is cleared here so a later OnAppearing can start a load even if the cancelled task's
        // finally has not run yet.
        _life?.Cancel();
        _busy = false;
        _settings.IsEnabled = false;
        base.OnDisappearing();
    }

    /// <summary>
    /// Marshalled to the main thread because it changes controls. It does nothing when _actor is
    /// Empty, which means no signed-in load has captured an identity.
    /// </summary>
    private void OnIdentityChanged() => MainThread.BeginInvokeOnMainThread(() =>
    {
        if (_actor != Guid.Empty && _life is not null && !Active(_life))
        {
            _life.Cancel();
            _settings.Clear();
            _status.Text = L.Notifications_SignIn;
        }
    });

    /// <summary>
    /// The token provider checks Active before and after awaiting the token. It returns null rather
    /// than hand out a token once the load it belongs to is stale.
    /// </summary>
    private SocialClient Client(CancellationTokenSource life) =>
        new(_server!, async () =>
        {
            if (!Active(life))
                return null;
            var token = await OnlineServices.Current.AccessTokenAsync(life.Token);
            return Active(life) ? token : null;
        });

    /// <summary>
    /// When group has a value, saves go to the group endpoint. category is then prefix plus group
    /// id, and it is also used as the automation id suffix.
    /// </summary>
    private void Add(string description, string category, bool enabled, CancellationTokenSource life,
        Guid? group = null)
    {
        var toggle = new Switch
        {
            IsToggled = enabled,
            AutomationId = UiAutomationIds.NotificationToggle + category,
            VerticalOptions = LayoutOptions.Center
        };
        SemanticProperties.SetDescription(toggle, description);
        var label = GameStyle.Label(description, 17);
        SemanticProperties.SetDescription(label, L.Notifications_Description);
        // The switch carries the spoken description, and the label is kept out of the
        // accessibility tree so the text is not announced twice.
        AutomationProperties.SetIsInAccessibleTree(label, false);
        var row = new Grid { ColumnSpacing = 12 };
        row.ColumnDefinitions.Add(new(GridLength.Star));
        row.ColumnDefinitions.Add(new(GridLength.Auto));
        row.Add(label);
        row.Add(toggle, 1);
        _settings.Add(GameStyle.Surface(row));
        toggle.Toggled += async (_, args) =>
        {
            // Returns without saving while another load or save runs or when this row's load is
            // stale.
            if (!Active(life) || _busy)
                return;
            _busy = true;
            _settings.IsEnabled = false;
            _status.Text = L.Notifications_Saving;
            try
            {
                using var client = Client(life);
                var result = group.HasValue
                    ? await client.SetGroupNotificationPreferenceAsync(new(group.Value, args.Value), life.Token)
                    : await client.SetNotificationPreferenceAsync(new(category, args.Value), life.Token);
                if (Active(life))
                {
                    // The server's returned preferences replace the cached copy for this player.
                    NotificationPreferencesStore.Save(_actor, result);
                    _status.Text = L.Notifications_Saved;
                    _settings.IsEnabled = true;
                }
            }
            catch (OperationCanceledException) when (life.IsCancellationRequested) { }
            catch (Exception ex)
            {
                AppFaultLog.Report("notifications.update", ex);
                // After a failed save, _settings stays disabled, and only Retry, which reloads the
                // page, enables it again.
                if (Active(life))
                {
                    _status.Text = L.Notifications_Failed;
                    _retry.IsVisible = true;
                }
            }
            finally
            {
                // Only the current load may clear _busy, so an older call that finishes late
                // cannot unlock a newer load.
                if (ReferenceEquals(life, _life))
                    _busy = false;
            }
        };
    }

    private async Task LoadAsync()
    {
        if (_busy) return;
        // Identity is cleared before any await, so Active stays false until it is captured below.
        _life?.Cancel();
        var life = _life = new();
        _busy = true;
        _settings.Clear();
        _settings.IsEnabled = false;
        _retry.IsVisible = false;
        _actor = Guid.Empty;
        _server = null;
        _status.Text = L.Notifications_Loading;
        try
        {
            await OnlineServices.Current.InitializeAsync(life.Token);
            // InitializeAsync may return after the page has disappeared or a new load has started.
            if (life.IsCancellationRequested) return;
            var profile = OnlineServices.Current.Player;
            if (profile is null || OnlineServices.Current.Server is null || OnlineServices.Current.LoginExpired)
            {
                _status.Text = L.Notifications_SignIn;
                return;
            }
            _actor = profile.PlayerId;
            _server = OnlineServices.Current.Server;
            using var client = Client(life);
            var preferences = await client.NotificationPreferencesAsync(life.Token);
            var groups = await client.GroupsAsync(life.Token);
            // Both requests have finished. Nothing is cached or built if the identity changed
            // while they ran.
            if (!Active(life)) return;
            NotificationPreferencesStore.Save(_actor, preferences);
            foreach (var category in NotificationKinds.Categories)
                Add(Alsatix.Presentation.Services.NotificationText.Category(category), category,
                    preferences.Enabled(category), life);
            _settings.Add(GameStyle.Label(L.Notifications_OwnerHelp, 17, GameStyle.Muted));
            Add(L.Notifications_Preview, NotificationKinds.Preview, preferences.MessagePreview, life);
            _settings.Add(GameStyle.Label(L.Notifications_PreviewHelp, 17, GameStyle.Muted));
            // The group heading appears only when the player owns at least one group.
            if (groups.Any(group => group.Membership == GroupMemberships.Owner))
            {
                _settings.Add(GameStyle.SectionTitle(L.Notifications_GroupControls, 22));
                foreach (var group in groups.Where(group => group.Membership == GroupMemberships.Owner))
                    Add(group.Name, UiAutomationIds.GroupCategoryPrefix + group.Id,
                        preferences.Enabled(UiAutomationIds.GroupCategoryPrefix + group.Id), life, group.Id);
            }
            _status.Text = L.Notifications_Description;
            _settings.IsEnabled = true;
        }
        catch (OperationCanceledException) when (life.IsCancellationRequested) { }
        catch (Exception ex)
        {
            AppFaultLog.Report("notifications.render", ex);
            // A cancelled load leaves the status as it is, because a newer load or the sign-in
            // message owns it.
            if (!life.IsCancellationRequested)
            {
                _status.Text = L.Notifications_LoadFailed;
                _retry.IsVisible = true;
            }
        }
        finally
        {
            if (ReferenceEquals(life, _life))
                _busy = false;
        }
    }
}
