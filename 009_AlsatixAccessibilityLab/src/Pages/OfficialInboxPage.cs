using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using L = Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class OfficialInboxPage : ClubPage
{
    private readonly Label _status;
    private readonly VerticalStackLayout _messages;
    private readonly Button _older;
    private OfficialInboxClient? _client;
    private PlatformSession? _platform;
    private CancellationTokenSource? _life;
    private Guid _actor;
    private Uri? _server;
    private bool _busy;
    private long? _before, _next;
    private Guid? _pendingMessage;
    private OfficialReply? _pendingReply;
    private Guid? _selected;

    private bool Current =>
        _life is { IsCancellationRequested: false } &&
        OnlineServices.Current.Player?.PlayerId == _actor &&
        OnlineServices.Current.Server == _server;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _life?.Cancel(); _life = new();
        var life = _life;
        try
        {
            var services = OnlineServices.Current;
            await services.InitializeAsync();
            if (life.IsCancellationRequested) return;
            var actor = services.Player; var uri = services.Server;
            if (actor is null || uri is null)
            {
                _status.Text = L.OfficialInbox_SignIn;
                return;
            }
            if (_actor != actor.PlayerId || _server != uri)
            {
                _messages.Clear();
                _before = null;
                _pendingMessage = null;
                _pendingReply = null;
            }
            _actor = actor.PlayerId; _server = uri;
            _client = new(uri, async () =>
            {
                if (!Current || !ReferenceEquals(_life, life)) return null;
                var token = await services.AccessTokenAsync();
                return Current && ReferenceEquals(_life, life) ? token : null;
            });
            services.Changed += BeginRefresh;
            _platform = services.Platform;
            if (_platform is not null)
                _platform.OfficialChanged += BeginNotification;
            await ReloadAsync();
        }
        catch (Exception ex) { if (!life.IsCancellationRequested) _status.Text = ex.Message; }
    }

    protected override void OnDisappearing()
    {
        _life?.Cancel();
        OnlineServices.Current.Changed -= BeginRefresh;
        if (_platform is not null)
            _platform.OfficialChanged -= BeginNotification;
        _client?.Dispose();
        _client = null;
        _platform = null;
        _busy = false;
        base.OnDisappearing();
    }

    private void BeginRefresh() => MainThread.BeginInvokeOnMainThread(Refresh);
    private void BeginNotification() => MainThread.BeginInvokeOnMainThread(Notice);
    private void Refresh()
    {
        if (Current) return;
        _life?.Cancel();
        _messages.Clear();
        _pendingReply = null;
        _pendingMessage = null;
        _status.Text = L.OfficialInbox_AccountChanged;
    }

    private void Notice()
    {
        if (Current)
            _status.Text = L.OfficialInbox_NewMessage;
    }

    private async void Load()
    {
        _before = null; _selected = null;
        await ReloadAsync();
    }

    private async Task Reply(OfficialMessage? message, CancellationTokenSource life)
    {
        if (_busy || !Current || _client is null) return;
        var id = message?.Id ?? Guid.Empty;
        if (_pendingReply is not null && _pendingMessage != id)
        {
            _status.Text = L.OfficialInbox_RetryPrevious;
            return;
        }
        if (_pendingReply is null)
        {
            var text = await DisplayPromptAsync(L.OfficialInbox_ReplyTitle,
                message?.Title ?? L.OfficialInbox_SupportPrompt,
                L.OfficialInbox_Send, L.OfficialInbox_Back, null,
                1000);
            if (string.IsNullOrWhiteSpace(text) || !Current ||
                !ReferenceEquals(life, _life)) return;
            if (text.Trim().Length < 2)
            {
                _status.Text = L.OfficialInbox_TooShort;
                return;
            }
            _pendingReply = new(Guid.NewGuid(), text.Trim());
            _pendingMessage = id;
        }
        _busy = true;
        try
        {
            await _client.Reply(message?.Id, _pendingReply, life.Token);
            if (Current && ReferenceEquals(life, _life))
            {
                _pendingReply = null;
                _pendingMessage = null;
                _status.Text = L.OfficialInbox_Sent;
            }
        }
        catch (Exception ex)
        {
            if (Current && ReferenceEquals(life, _life))
                _status.Text = ex.Message + L.OfficialInbox_RetryHint;
        }
        finally { if (ReferenceEquals(life, _life)) _busy = false; }
    }

    private async void Support()
    {
        var life = _life;
        if (life is null) return;
        await Reply(null, life);
    }

    private async void Older()
    {
        _before = _next;
        await ReloadAsync();
    }
}
