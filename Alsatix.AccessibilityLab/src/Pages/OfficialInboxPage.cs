/*
 * Shows the signed-in player's official messages as a paged list and lets them mark messages read,
 * reply to a message, or send a support request. Each appearance creates a new cancellation source
 * in _life. Every async continuation checks that this source is still _life and that Current holds
 * before it touches the UI, so results from an earlier appearance or another account are dropped.
 * OnAppearing builds the client and subscribes to service events, and OnDisappearing undoes both.
 * Loads and replies share _busy, so only one of them runs at a time.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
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
    /// <summary>
    /// _before is the cursor passed to Read, and null means the first page, which makes ReloadAsync
    /// replace the list instead of appending to it; _next holds the cursor the server returned for
    /// the next older page.
    /// </summary>
    private long? _before, _next;
    /// <summary>
    /// A reply that failed to send stays here with its message id (Guid.Empty for a support
    /// request), so a retry resends the same reply id and text.
    /// </summary>
    private Guid? _pendingMessage;
    private OfficialReply? _pendingReply;
    /// <summary>
    /// When set, ReloadAsync fetches that one message with Find instead of paging, and the Older
    /// button stays hidden.
    /// </summary>
    private Guid? _selected;

    public OfficialInboxPage(Guid? selected = null) : base(L.OfficialInbox_Title)
    {
        _selected = selected;
        Body.Add(GameStyle.Title(L.OfficialInbox_Heading));
        Body.Add(GameStyle.Label(L.OfficialInbox_Intro, 17, GameStyle.Muted));
        _status = GameStyle.Label(L.OfficialInbox_Loading, 17);
        Body.Add(_status);
        Body.Add(GameStyle.Button(L.OfficialInbox_RequestHelp, "OfficialInbox_Support", Support, true));
        Body.Add(GameStyle.Button(L.OfficialInbox_Latest, "OfficialInbox_Latest", Load, true));
        _messages = new VerticalStackLayout { Spacing = 12 };
        Body.Add(_messages);
        _older = GameStyle.Button(L.OfficialInbox_Older, "OfficialInbox_Older", Older, true);
        _older.IsVisible = false;
        Body.Add(_older);
    }

    private async Task ReloadAsync()
    {
        if (_busy || !Current || _client is null || _life is not { } life) return;
        // The finally block clears _busy only while life is still _life, because OnDisappearing
        // already reset it and a newer appearance may own the flag by then.
        _busy = true;
        try
        {
            var inbox = _selected is { } selected
                ? await _client.Find(selected, life.Token)
                : await _client.Read(_before, life.Token);
            if (!Current || !ReferenceEquals(life, _life)) return;
            if (_before is null) _messages.Clear();
            foreach (var message in inbox.Messages) _messages.Add(MessageCard(message, life));
            _next = inbox.NextBefore;
            _older.IsVisible = _selected is null && _next is not null;
            // For example, an empty first page shows the Empty text, while three loaded cards with
            // Unread 1 show the unread text for 1.
            _status.Text = _messages.Count == 0 ? L.OfficialInbox_Empty : L.OfficialInbox_Unread(inbox.Unread);
        }
        catch (Exception ex) { if (Current && ReferenceEquals(life, _life)) _status.Text = ex.Message; }
        finally { if (ReferenceEquals(life, _life)) _busy = false; }
    }

    private View MessageCard(OfficialMessage message, CancellationTokenSource life)
    {
        // Unread titles get NewSuffix, and the mark-read handler puts back the plain title.
        var title = GameStyle.Label(message.ReadAt is null ? message.Title + L.OfficialInbox_NewSuffix : message.Title, 18, null, true);
        var stack = new VerticalStackLayout
        {
            Spacing = 8,
            Children =
            {
                title,
                GameStyle.Label(message.Body, 16),
                GameStyle.Label(message.CreatedAt.ToLocalTime().ToString("g", Alsatix.Localization.UiText.Culture), 14, GameStyle.Muted),
                GameStyle.Button(L.OfficialInbox_Reply, "OfficialInbox_Reply_" + message.Id, async () => await Reply(message, life), true)
            }
        };
        if (message.ReadAt is null)
        {
            Button? read = null;
            // read starts as null so the handler can refer to its own button and hide it. This
            // handler does not set _busy, so it can run while a load is in progress.
            read = GameStyle.Button(L.OfficialInbox_MarkRead, "OfficialInbox_Read_" + message.Id, async () =>
            {
                if (!Current || _client is null) return;
                try
                {
                    await _client.MarkRead(message.Id, life.Token);
                    if (!Current || !ReferenceEquals(life, _life)) return;
                    title.Text = message.Title;
                    read!.IsVisible = false;
                }
                catch (Exception ex) { if (Current && ReferenceEquals(life, _life)) _status.Text = ex.Message; }
            }, true);
            stack.Add(read);
        }
        return GameStyle.Surface(stack);
    }

    /// <summary>
    /// Compares against the player id and server captured in OnAppearing, so it turns false on
    /// sign-out, an account switch or a server change, as well as on cancellation.
    /// </summary>
    private bool Current =>
        _life is { IsCancellationRequested: false } &&
        OnlineServices.Current.Player?.PlayerId == _actor &&
        OnlineServices.Current.Server == _server;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Cancelling the previous source makes work still running from an earlier appearance fail
        // its Current checks.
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
            // A different account or server discards the list, the paging cursor and any pending
            // reply, so none of them carry over.
            if (_actor != actor.PlayerId || _server != uri)
            {
                _messages.Clear();
                _before = null;
                _pendingMessage = null;
                _pendingReply = null;
            }
            _actor = actor.PlayerId; _server = uri;
            // The token callback returns null if the page stopped being current, and it checks
            // both before and after awaiting the token.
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
        // Resets _busy so the next appearance can load even while a cancelled call is still
        // awaiting.
        _busy = false;
        base.OnDisappearing();
    }

    private void BeginRefresh() => MainThread.BeginInvokeOnMainThread(Refresh);
    private void BeginNotification() => MainThread.BeginInvokeOnMainThread(Notice);
    private void Refresh()
    {
        // Does nothing while the session still matches; otherwise it cancels and clears the list
        // but does not reload.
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
        // Clearing both the cursor and the selection makes ReloadAsync read the first page and
        // replace the list.
        _before = null; _selected = null;
        await ReloadAsync();
    }

    private async Task Reply(OfficialMessage? message, CancellationTokenSource life)
    {
        if (_busy || !Current || _client is null) return;
        var id = message?.Id ?? Guid.Empty;
        // Only one reply can be pending, so starting a reply to another message while one is
        // pending asks the player to retry the previous one.
        if (_pendingReply is not null && _pendingMessage != id)
        {
            _status.Text = L.OfficialInbox_RetryPrevious;
            return;
        }
        // The player is prompted only when nothing is pending; a retry skips the prompt and reuses
        // the stored reply.
        if (_pendingReply is null)
        {
            var text = await DisplayPromptAsync(L.OfficialInbox_ReplyTitle,
                message?.Title ?? L.OfficialInbox_SupportPrompt,
                L.OfficialInbox_Send, L.OfficialInbox_Back, null,
                1000);
            if (string.IsNullOrWhiteSpace(text) || !Current ||
                !ReferenceEquals(life, _life)) return;
            // Whitespace is trimmed before counting, so " a " has length 1 and is rejected.
            if (text.Trim().Length < 2)
            {
                _status.Text = L.OfficialInbox_TooShort;
                return;
            }
            // The Guid is created once per reply text, so every retry of this reply sends the same
            // id.
            _pendingReply = new(Guid.NewGuid(), text.Trim());
            _pendingMessage = id;
        }
        _busy = true;
        try
        {
            await _client.Reply(message?.Id, _pendingReply, life.Token);
            // If the page stopped being current, the reply stays pending and can be retried later.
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
        // _life is null before the first appearance, and then there is nothing to send with.
        var life = _life;
        if (life is null) return;
        await Reply(null, life);
    }

    private async void Older()
    {
        // Moves the cursor back one page; because _before is now non-null, ReloadAsync appends the
        // older messages.
        _before = _next;
        await ReloadAsync();
    }
}
