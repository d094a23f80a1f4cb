/*
 * Shows either the signed-in player's friend groups or, when given a group id, that group's
 * message log with a composer, and keeps it current by polling. OnAppearing creates a fresh
 * cancellation source, binds a client to the current player and server, refreshes once and starts
 * the poll loop. OnDisappearing cancels that source and disposes the client. Each asynchronous
 * step checks Current and that _life is still the same source before touching the UI, so results
 * from an earlier visit or session are dropped. Group commands go through SubmitAsync, which
 * stores each command in secure storage until the server confirms or rejects it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using AccessibleStorage = Microsoft.Maui.Storage.SecureStorage;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class FriendGroupsPage : ClubPage
{
    /// <summary>
    /// Null selects list mode; a value selects single-group mode for the page's whole lifetime.
    /// </summary>
    private readonly Guid? _groupId;
    private readonly Label _status;
    private readonly GrowthList<FriendGroupSummary> _groups;
    private readonly GrowthList<FriendGroupMessage> _messages;
    private readonly Entry _input; private readonly Button _send, _retry, _older, _options, _latest;
    private readonly TableSoundPlayer _audio;
    /// <summary>
    /// One source per appearance: replaced in OnAppearing and cancelled on disappearing or session
    /// change. Continuations compare it by reference to detect that they are stale.
    /// </summary>
    private CancellationTokenSource? _life;
    private SocialClient? _client;
    private PlatformSession? _platform;
    /// <summary>
    /// _actor and _server record the session the page was bound to; Current compares them with
    /// OnlineServices on every check.
    /// </summary>
    private Guid _actor;
    private Uri? _server;
    /// <summary>
    /// _busy serialises commands, _refreshing drops overlapping refreshes, and _browsingHistory,
    /// once older pages are loaded, makes refreshes merge instead of replace and stops polling.
    /// </summary>
    private bool _busy, _refreshing, _foreground, _browsingHistory;
    private Window? _window;
    private FriendGroupView? _view;
    /// <summary>
    /// Kept deduplicated and ascending by Sequence; it is the list the message views and the
    /// keyboard log read.
    /// </summary>
    private FriendGroupMessage[] _history = [];
    /// <summary>
    /// Highest sequence seen so far, used to tell whether a refresh brought new messages from
    /// others.
    /// </summary>
    private long _last;
    /// <summary>
    /// Stays false until the first successful load, so the initial batch never plays the message
    /// sound.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// One pending-command slot per server and player: the SHA-256 of the server text followed by
    /// the player id, as 64 hex characters.
    /// </summary>
    private string Key => "groups.pending." + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(_server?.ToString() + _actor)));
    public FriendGroupsPage(Guid? groupId = null) : base(L.Groups_Title)
    {
        _groupId = groupId;
        _audio = new TableSoundPlayer([GameSound.ChatMessage]);
        Body.Add(GameStyle.Title(groupId is null ? L.Groups_Title : L.Groups_Group));
        _status = GameStyle.Label(groupId is null ? L.Groups_Help : string.Empty, 17, GameStyle.Muted);
        Body.Add(_status);
        // Hidden at the end of the constructor; SubmitAsync shows it while an unconfirmed command
        // is stored.
        _retry = GameStyle.Button(L.Groups_Retry, "Groups_Retry", OnRetry);
        Body.Add(_retry);
        // The builder's action is a no-op here; the refresh itself is attached through the Clicked
        // event below.
        var refresh = GameStyle.Button(L.Common_Refresh, "Groups_Refresh", static () => { }, true);
        refresh.Clicked += OnRefreshRequested;
        _groups = new GrowthList<FriendGroupSummary>(group => group.Id.ToString(), CreateGroupView, (view, group) => ((GroupCard)view).Show(group));
        // Views are keyed by Sequence text, the same key ToLoggedMessage uses to look a view up
        // again.
        _messages = new GrowthList<FriendGroupMessage>(message => message.Sequence.ToString(), _ => new MessageCard(), BindMessage);
        _options = GameStyle.Button(L.Groups_MembersOptions, "Groups_Options", OnOptions, true);
        _older = GameStyle.Button(L.Chat_Older, "Groups_Older", OnOlder, true);
        _latest = GameStyle.Button(L.Groups_Latest, "Groups_Latest", OnLatest, true);
        _input = new Entry { Placeholder = L.Groups_Draft, MaxLength = CommunityLimits.MessageLength, ReturnType = ReturnType.Send };
        SemanticProperties.SetDescription(_input, L.Groups_InputSpeech);
        _input.Completed += OnSendCompleted;
        _send = GameStyle.Button(L.Chat_Send, "Groups_Send", OnSend);
        if (groupId is null)
        {
            Body.Add(GameStyle.Button(L.Groups_Create, "Groups_Create", OnCreate));
            Body.Add(_groups);
        }
        else
        {
            Body.Add(_options);
            Body.Add(_older);
            Body.Add(_messages);
            Body.Add(_latest);
            Body.Add(_input);
            Body.Add(_send);
            // The keyboard region reads the log through RecentMessages on demand instead of
            // holding a copy.
            WindowsKeyboardRegions.RegisterMessageLog(_messages, RecentMessages);
        }
        Body.Add(refresh);
        // Older, latest and retry stay hidden and the composer disabled until a refresh or submit
        // enables them.
        _retry.IsVisible = _older.IsVisible = _latest.IsVisible = false;
        _input.IsEnabled = _send.IsEnabled = false;
    }

    /// <summary>
    /// Loads either the group list or one page of the group's messages; older asks for the page
    /// before the current view's cursor.
    /// </summary>
    private async Task RefreshAsync(bool older)
    {
        // Silently skipped while another refresh runs, or before OnAppearing has set up a client
        // and token source.
        if (_refreshing || !Current || _client is not { } client || _life is not { } life) return;
        _refreshing = true;
        try
        {
            if (_groupId is not { } id)
            {
                var groups = await client.GroupsAsync(life.Token);
                // The page may have disappeared or switched session during the await; stale
                // results are discarded.
                if (!Current || _life != life) return;
                _groups.Sync(groups);
                _status.Text = groups.Length == 0 ? L.Groups_Empty : L.Groups_Help;
                _loaded = true;
                return;
            }
            // Without a Before cursor there is nothing older to fetch, so the call ends without a
            // request.
            var before = older ? _view?.Before : null;
            if (older && before is null) return;
            var view = await client.GroupAsync(id, before, life.Token);
            if (!Current || _life != life) return;
            _view = view;
            Title = view.Group.Name;
            // Evaluated before _last is raised. Example: _last is 40 and the page holds 39 and 41,
            // with 41 from another player, so the sound is due.
            var heard = _loaded && !older && view.Messages.Any(IsNewFromOthers);
            if (older) _browsingHistory = true;
            // Latest mode replaces the list with this page; history mode appends and deduplicates.
            // Example: history 20–39 plus page 30–49 gives 20–49 once each.
            _history = (older || _browsingHistory ? _history.Concat(view.Messages) : view.Messages)
                .DistinctBy(message => message.Sequence).OrderBy(message => message.Sequence).ToArray();
            // An empty page yields 0 through DefaultIfEmpty, and Math.Max keeps _last from ever
            // moving back.
            _last = Math.Max(_last, view.Messages.Select(message => message.Sequence).DefaultIfEmpty().Max());
            _messages.Sync(_history);
            if (heard && _foreground) _audio.Sounds.Play(GameSound.ChatMessage);
            _older.IsVisible = view.Before is not null;
            _latest.IsVisible = _browsingHistory;
            // The composer stays disabled while a command is in flight.
            _input.IsEnabled = _send.IsEnabled = !_busy;
            _status.Text = L.Groups_HistoryNote(FriendRows.Members(view.Group.Members));
            _loaded = true;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { if (Current && _life == life) _status.Text = SocialErrorText.Message(ex); }
        finally { _refreshing = false; }
    }

    /// <summary>
    /// For an invited membership Open sends Accept; otherwise it opens a page for that group.
    /// Decline always sends Decline. Both use a new command id and empty text.
    /// </summary>
    private GroupCard CreateGroupCard(FriendGroupSummary g) { var card = new GroupCard(); card.Open.Clicked += async (_, _) => { if (card.Value?.Membership == GroupMemberships.Invited) { await SubmitAsync(new (Guid.NewGuid(), g.Id, FriendGroupAction.Accept, "")); } else Open(new FriendGroupsPage(g.Id)); }; card.Decline.Clicked += async (_, _) => await SubmitAsync(new (Guid.NewGuid(), g.Id, FriendGroupAction.Decline, "")); return card; }
    /// <summary>
    /// True only while this visit's source is uncancelled and the signed-in player and server still
    /// match the ones the page was bound to.
    /// </summary>
    private bool Current => _life is { IsCancellationRequested: false } && OnlineServices.Current.Player?.PlayerId == _actor && OnlineServices.Current.Server == _server;
    protected override async void OnAppearing()
    {
        // Any earlier visit's work is cancelled before a new source is created.
        base.OnAppearing(); _life?.Cancel(); var life = _life = new CancellationTokenSource(); _foreground = true;
        // These handlers drive _foreground; OnDisappearing removes the same four.
        _window = Window; if (_window is { } window) { window.Stopped += OnWindowHidden; window.Deactivated += OnWindowHidden; window.Activated += OnWindowShown; window.Resumed += OnWindowShown; }
        // A different player or server since the last visit clears cached messages and groups. The
        // client's token callback returns null unless the page is current with the same player and
        // server both before and after fetching the token. Polling is started without being
        // awaited.
        try { var services = OnlineServices.Current; await services.InitializeAsync(); if (life.IsCancellationRequested) return; services.Changed += OnServicesChanged; var player = services.Player; var server = services.Server; if (player is null || server is null) { _status.Text = L.Groups_SignIn; return; } if (_actor != player.PlayerId || _server != server) { _history = []; _messages.Sync(_history); _groups.Sync([]); _loaded = false; _last = 0; } _actor = player.PlayerId; _server = server; if (_groupId is { } group) NotificationActivity.Visible(this, _actor, NotificationKinds.GroupMessage, group); _client = new(server, async () => { if (!Current || _life != life || services.Player?.PlayerId != player.PlayerId || services.Server != server) return null; var token = await services.AccessTokenAsync(); return Current && _life == life && services.Player?.PlayerId == player.PlayerId && services.Server == server ? token : null; }); await RefreshAsync(false); PollAsync(life.Token);
            _audio.Sounds.PrepareAsync();
            // Failures here are swallowed; the platform connection only feeds name updates through
            // OnPublicIdentityChanged.
            try { var platform = await services.GetPlatformAsync(); if (!Current || _life != life) return; _platform = platform; platform.PublicIdentityChanged += OnPublicIdentityChanged; await platform.ConnectAsync(life.Token); }
            catch { }
        } catch (Exception ex) { if (!life.IsCancellationRequested) _status.Text = SocialErrorText.Message(ex); }
    }
    /// <summary>
    /// Card for one group summary; Value keeps the last shown summary so the Open handler can read
    /// the current membership.
    /// </summary>
    private sealed class GroupCard : ContentView { public FriendGroupSummary? Value { get; private set; }
        private readonly Label name = GameStyle.Label("", 17, null, true), detail = GameStyle.Label("", 13, GameStyle.Muted);
        public Button Open { get; } = GameStyle.Button(L.Groups_Open, "", () => { }); public Button Decline { get; } = GameStyle.Button(L.Groups_Decline, "", () => { }, true);
        public GroupCard()
        {
            var header = new Grid { ColumnSpacing = 10, ColumnDefinitions = { new (48), new (GridLength.Star) } };
            header.Add(GrowthVisual.Art("growth/teen/groups-header-watercolor.png", 48));
            header.Add(new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { name, detail } }, 1);
            foreach (var button in new[] { Open, Decline }) { button.FontSize = 15; button.Padding = new(14, 8); button.MinimumHeightRequest = 48; }
            var actions = new Grid { ColumnSpacing = 8, ColumnDefinitions = { new (GridLength.Star), new (GridLength.Auto) } }; actions.Add(Open); actions.Add(Decline, 1);
            var surface = GameStyle.Surface(new VerticalStackLayout { Spacing = 10, Children = { header, actions } }, null, 12);
            surface.StrokeShape = new RoundRectangle { CornerRadius = 16 };
            Content = surface;
        }
        /// <summary>
        /// Detail text is the pending-invite line, the unread line when Unread is above zero, or
        /// just the member list.
        /// </summary>
        public void Show(FriendGroupSummary g) { Value = g; name.Text = g.Name; var pending = g.Membership == GroupMemberships.Invited; detail.Text = pending ? L.Groups_PendingDetail(FriendRows.Members(g.Members)) : g.Unread > 0 ? L.Groups_Unread(g.Unread, FriendRows.Members(g.Members)) : FriendRows.Members(g.Members);
            // Pending or unread groups get bold teal detail text; the Open button's label turns to
            // Accept when pending.
            detail.FontFamily = pending || g.Unread > 0 ? GameStyle.Fonts.Bold : GameStyle.Fonts.Text; GameStyle.BindColor(detail, Label.TextColorProperty, pending || g.Unread > 0 ? GameStyle.Teal : GameStyle.Muted); Open.Text = pending ? L.Groups_Accept : L.Groups_OpenGroup; Decline.IsVisible = pending;
            // The button speech repeats the group name and the detail text so the card can be
            // understood from the button alone.
            SemanticProperties.SetDescription(Open, L.Groups_OpenSpeech(Open.Text, g.Name, detail.Text)); SemanticProperties.SetDescription(Decline, L.Groups_DeclineSpeech(g.Name));
        } }
    /// <summary>
    /// Message bubble; Show rebinds it, so one card can show a different message after Sync.
    /// </summary>
    private sealed class MessageCard : ContentView { private readonly Border bubble; private readonly Label sender = GameStyle.Label("", 13, GameStyle.Teal, true), text = GameStyle.Label(""), time = GameStyle.Label("", 13, GameStyle.Muted);
        public MessageCard()
        {
            bubble = new() { Padding = new(12, 8), StrokeThickness = 1, MaximumWidthRequest = 440, StrokeShape = new RoundRectangle { CornerRadius = 16 }, Content = new VerticalStackLayout { Spacing = 2, Children = { sender, text, time } } };
            // Sender and time are hidden from the accessibility tree because the message text's
            // description already speaks them.
            foreach (var label in new[] { sender, time }) AutomationProperties.SetIsInAccessibleTree(label, false); Content = bubble;
        }
        /// <summary>
        /// The sender line shows only for other players' messages; time is local time in the UI
        /// culture's short format.
        /// </summary>
        public void Show(FriendGroupMessage g, bool own) { sender.Text = g.SenderName; sender.IsVisible = !own; text.Text = g.Text; time.Text = g.SentAt.ToLocalTime().ToString("t", UiText.Culture);
            // Own messages align to Start with a 36-unit margin on the opposite side; others align
            // to End, mirrored.
            bubble.HorizontalOptions = own ? LayoutOptions.Start : LayoutOptions.End; bubble.Margin = own ? new(0, 0, 36, 0) : new(36, 0, 0, 0);
            if (own) { bubble.SetAppThemeColor(Border.BackgroundColorProperty, Color.FromArgb("#f5e6d6"), Color.FromArgb("#3b3129")); GameStyle.BindBrush(bubble, Border.StrokeProperty, GameStyle.Teal); }
            else { GameStyle.BindColor(bubble, Border.BackgroundColorProperty, GameStyle.Panel); GameStyle.BindBrush(bubble, Border.StrokeProperty, GameStyle.Line); }
            // Speech uses the localized word for "you" in place of the sender name for own
            // messages.
            SemanticProperties.SetDescription(text, L.Groups_MessageSpeech(own ? L.Common_You : g.SenderName, g.Text, time.Text)); } }
    /// <summary>
    /// Polls every 10 seconds in list mode and every 3 seconds in a group, skipping refreshes while
    /// hidden or browsing history; cancellation ends the loop.
    /// </summary>
    private async Task PollAsync(CancellationToken ct) { try { while (!ct.IsCancellationRequested) { var delay = _groupId is null ? 10000 : 3000; await Task.Delay(delay, ct); if (_foreground && !_browsingHistory) await RefreshAsync(false); } } catch (OperationCanceledException) { } }
    /// <summary>
    /// Menu of group actions. Choices are matched against the localized strings, so Back or
    /// dismissal matches nothing and does nothing.
    /// </summary>
    private async Task ShowOptionsAsync()
    {
        if (!Current || _view is not { } view || _busy) return;
        // The owner gets members, invite, rename, remove and close; everyone else only members and
        // leave.
        var owner = view.Group.Owner == _actor;
        string[] choices = owner
            ? [L.Groups_Members, L.Groups_Invite, L.Groups_Rename, L.Groups_RemoveMember, L.Groups_Close]
            : [L.Groups_Members, L.Groups_Leave];
        var choice = await DisplayActionSheetAsync(L.Groups_Options, L.Common_Back, null, choices);
        if (!Current) return;
        if (choice == L.Groups_Members) await DisplayAlertAsync(L.Groups_Members, string.Join(UiText.ListSeparator, view.Members.Select(member => member.Status == GroupMemberships.Invited ? L.Groups_InvitedName(member.Name) : member.Name)), L.Common_Ok);
        else if (choice == L.Groups_Rename)
        {
            // Blank or cancelled input sends no rename.
            var name = await DisplayPromptAsync(L.Groups_Name, L.Groups_ClearName, L.Common_Save, L.Common_Back, maxLength: 40, initialValue: view.Group.Name);
            if (!string.IsNullOrWhiteSpace(name)) await SubmitAsync(new(Guid.NewGuid(), view.Group.Id, FriendGroupAction.Rename, name));
        }
        else if (choice == L.Groups_Invite && _client is { } client)
        {
            try
            {
                var social = await client.ReadAsync(_life!.Token);
                if (!Current) return;
                // Friends already in the member list, invited ones included, are left out.
                var options = social.Friends.Where(p => !view.Members.Any(m => m.PlayerId == p.PlayerId)).ToArray();
                // Names are numbered so two friends with the same name stay distinct for IndexOf;
                // a community name is used when one is known.
                var names = options.Select((p, i) => $"{i + 1}. {social.Community?.People.FirstOrDefault(x => x.PlayerId == p.PlayerId)?.Name ?? p.Name}").ToArray();
                if (options.Length == 0) { await DisplayAlertAsync(L.Groups_Invite, L.Groups_NoInvitees, L.Common_Ok); return; }
                var selected = await DisplayActionSheetAsync(L.Groups_ChooseFriend, L.Common_Back, null, names);
                // Back or dismissal gives an index of -1, so nothing is submitted.
                var index = Array.IndexOf(names, selected);
                if (index >= 0) await SubmitAsync(new(Guid.NewGuid(), view.Group.Id, FriendGroupAction.Invite, "", options[index].PlayerId));
            }
            catch (Exception ex) { if (Current) _status.Text = SocialErrorText.Message(ex); }
        }
        else if (choice == L.Groups_RemoveMember)
        {
            // The acting player is excluded, so the owner cannot pick themselves.
            var members = view.Members.Where(m => m.PlayerId != _actor).ToArray();
            var names = members.Select((m, i) => $"{i + 1}. {m.Name}").ToArray();
            if (names.Length == 0) return;
            var selected = await DisplayActionSheetAsync(L.Groups_RemoveMember, L.Common_Back, null, names);
            var index = Array.IndexOf(names, selected);
            // The confirm dialog appears only after a valid pick; members[index] is never read
            // with -1.
            var confirmed = index >= 0 && await DisplayAlertAsync(L.Groups_RemoveMember, L.Groups_RemoveConfirm(members[index].Name), L.Common_Remove, L.Common_Back);
            if (confirmed) await SubmitAsync(new(Guid.NewGuid(), view.Group.Id, FriendGroupAction.Remove, "", members[index].PlayerId));
        }
        else if (choice == L.Groups_Close || choice == L.Groups_Leave)
        {
            // The chosen label doubles as the dialog title; ownership decides Close or Leave.
            var confirmed = await DisplayAlertAsync(choice, owner ? L.Groups_CloseConfirm : L.Groups_LeaveConfirm, L.Common_Confirm, L.Common_Back);
            if (confirmed) await SubmitAsync(new(Guid.NewGuid(), view.Group.Id, owner ? FriendGroupAction.Close : FriendGroupAction.Leave, ""));
        }
    }
    /// <summary>
    /// Sends one command. It returns false when skipped, blocked by a stored command, or failed,
    /// and true only when the server call completed.
    /// </summary>
    private async Task<bool> SubmitAsync(FriendGroupCommand command, bool retry = false)
    {
        if (!Current || _client is null || _busy) return false;
        // The source and key are captured before any await so later checks and storage refer to
        // the session that started the command.
        _busy = true; _send.IsEnabled = false; var life = _life; var key = Key; var completed = false;
        try
        {
            // A stored command from an earlier attempt blocks new ones until it is retried; retry
            // passes true to bypass this.
            if (await AccessibleStorage.Default.GetAsync(key) is not null && !retry) { _retry.IsVisible = true; _status.Text = L.Groups_Pending; return false; }
            // Written before the request so an interrupted or unanswered send survives for a later
            // retry.
            await AccessibleStorage.Default.SetAsync(key, JsonSerializer.Serialize(command));
            await _client.GroupCommandAsync(command, life!.Token);
            AccessibleStorage.Default.Remove(key); completed = true;
            if (Current && _life == life)
            {
                _retry.IsVisible = false; _status.Text = L.Groups_Done;
                // The draft is cleared only if it still holds the sent text, so edits typed during
                // the send stay.
                if (command.Action == FriendGroupAction.Message && command.GroupId == _groupId && _input.Text?.Trim() == command.Text) _input.Text = "";
                // Leaving or closing the group shown on this page returns to the previous page.
                if (command.GroupId == _groupId && (command.Action == FriendGroupAction.Leave || command.Action == FriendGroupAction.Close)) await Navigation.PopAsync();
            }
        }
        catch (SocialRequestException ex) { AccessibleStorage.Default.Remove(key); if (Current && _life == life) { _retry.IsVisible = false; _status.Text = SocialErrorText.Message(ex); } }
        catch (Exception) { if (Current && _life == life) { _retry.IsVisible = true; _status.Text = L.Groups_Unconfirmed; } }
        finally { _busy = false; if (Current && _life == life) _send.IsEnabled = true; }
        // Runs after finally has reset _busy, so the refresh also re-enables the composer; it runs
        // on failures too, when still current.
        if (Current && _life == life) await RefreshAsync(false);
        return completed;
    }
    private async Task SendAsync()
    {
        if (_groupId is not { } group || string.IsNullOrWhiteSpace(_input.Text)) return;
        var text = _input.Text.Trim();
        // Clearing repeats here against the text captured before submitting, in case it still
        // matches after the refresh.
        if (await SubmitAsync(new(Guid.NewGuid(), group, FriendGroupAction.Message, text)) && _input.Text?.Trim() == text) _input.Text = "";
    }
    /// <summary>
    /// Resends the stored command unchanged, including its original id, with the pending check
    /// bypassed.
    /// </summary>
    private async Task RetryPendingAsync()
    {
        if (!Current) return;
        var stored = await AccessibleStorage.Default.GetAsync(Key);
        if (stored is not null && JsonSerializer.Deserialize<FriendGroupCommand>(stored) is { } command) await SubmitAsync(command, true);
    }
    protected override void OnDisappearing()
    {
        NotificationActivity.Leave(this);
        // Cancelling _life makes every pending continuation stale; the client is disposed and
        // recreated on the next appearance.
        _life?.Cancel(); _client?.Dispose(); _client = null; _foreground = false; _audio.Stop(); OnlineServices.Current.Changed -= OnServicesChanged;
        if (_platform is not null) { _platform.PublicIdentityChanged -= OnPublicIdentityChanged; _platform = null; }
        if (_window is { } window) { window.Stopped -= OnWindowHidden; window.Deactivated -= OnWindowHidden; window.Activated -= OnWindowShown; window.Resumed -= OnWindowShown; _window = null; }
        base.OnDisappearing();
    }
    /// <summary>
    /// The sound player is disposed only once the page has left the navigation stack, since it may
    /// appear again otherwise.
    /// </summary>
    protected override void OnNavigatedFrom(NavigatedFromEventArgs args) { base.OnNavigatedFrom(args); if (!Navigation.NavigationStack.Contains(this)) _audio.Dispose(); }
    private async void OnCreate()
    {
        var name = await DisplayPromptAsync(L.Groups_New, L.Groups_NamePrompt, L.Groups_CreateAction, L.Common_Back, maxLength: 40);
        if (string.IsNullOrWhiteSpace(name)) { return; }
        // The new group's id is generated here and sent inside the command.
        await SubmitAsync(new FriendGroupCommand(Guid.NewGuid(), Guid.NewGuid(), FriendGroupAction.Create, name, null, 0));
    }
    private async void OnRetry() => await RetryPendingAsync();
    private async void OnOlder() => await RefreshAsync(true);
    /// <summary>
    /// Drops loaded history and returns to latest mode, so polling resumes and the next refresh
    /// replaces the list.
    /// </summary>
    private async void OnLatest()
    {
        _browsingHistory = false; _history = [];
        await RefreshAsync(false);
    }
    private async void OnOptions() => await ShowOptionsAsync();
    private async void OnSend() => await SendAsync();
    private async void OnSendCompleted(object? sender, EventArgs e) => await SendAsync();
    private async void OnRefreshRequested(object? sender, EventArgs e) => await RefreshAsync(false);
    /// <summary>
    /// The newest ten messages, newest first.
    /// </summary>
    private IReadOnlyList<WindowsKeyboardRegions.LoggedMessage> RecentMessages() => _history.Reverse().Take(10).Select(ToLoggedMessage).ToArray();
    private WindowsKeyboardRegions.LoggedMessage ToLoggedMessage(FriendGroupMessage g)
    {
        var key = g.Sequence.ToString();
        var description = _messages.ViewFor(key) is { } view ? SemanticProperties.GetDescription(view) : null;
        // Falls back to "sender: text" when no view or description exists yet; the view is looked
        // up again when the region needs it.
        return new(string.IsNullOrEmpty(description) ? $"{g.SenderName}: {g.Text}" : description, () => _messages.ViewFor(key)!);
    }
    private void ResetIfSessionChanged()
    {
        // Nothing happens while the same player and server are signed in and the login has not
        // expired.
        if (OnlineServices.Current.Player?.PlayerId == _actor && OnlineServices.Current.Server == _server && !OnlineServices.Current.LoginExpired) return;
        // Cancelling _life makes Current false, so in-flight work stops updating the UI until the
        // page appears again.
        _life?.Cancel(); _history = []; _view = null;
        _messages.Sync(_history); _groups.Sync([]);
        _input.Text = ""; _input.IsEnabled = _send.IsEnabled = false;
        _status.Text = L.Groups_SessionChanged;
    }
    private void OnPublicIdentityChanged(Guid player) => MainThread.BeginInvokeOnMainThread(async () =>
    {
        if (!Current || _server is not { } server || _life is not { } life) return;
        // Ignored unless the player sent a loaded message or is a member of the shown group.
        if (!_history.Any(g => g.Sender == player) && _view?.Members.Any(m => m.PlayerId == player) != true) return;
        try
        {
            // The token callback returns null once this visit is stale.
            using var growth = new GrowthClient(server, async () => !Current || _life != life ? null : await OnlineServices.Current.AccessTokenAsync());
            var profile = await growth.ProfileAsync(player, life.Token);
            if (!Current || _life != life) return;
            var identity = PublicIdentityState.For(OnlineServices.Current);
            identity.Observe(server, profile);
            var name = identity.Name(server, player);
            // Records are copied with the new name and the views rebound through Sync; errors are
            // swallowed and keep the old names.
            _history = _history.Select(g => g.Sender == player ? g with { SenderName = name } : g).ToArray();
            if (_view is { } view) _view = view with { Members = view.Members.Select(m => m.PlayerId == player ? m with { Name = name } : m).ToArray() };
            _messages.Sync(_history);
        }
        catch { }
    });
    /// <summary>
    /// Service changes may arrive off the UI thread, so the check is marshalled to the main thread.
    /// </summary>
    private void OnServicesChanged() => MainThread.BeginInvokeOnMainThread(ResetIfSessionChanged);
    private void OnWindowShown(object? sender, EventArgs e) => _foreground = true;
    /// <summary>
    /// Hiding the window also stops any playing sound; polling skips refreshes until the window is
    /// shown again.
    /// </summary>
    private void OnWindowHidden(object? sender, EventArgs e) { _foreground = false; _audio.Stop(); }
    private View CreateGroupView(FriendGroupSummary g) => CreateGroupCard(g);
    private void BindMessage(View view, FriendGroupMessage g) => ((MessageCard)view).Show(g, g.Sender == _actor);
    /// <summary>
    /// Counts only messages above the highest sequence already seen and not sent by the acting
    /// player.
    /// </summary>
    private bool IsNewFromOthers(FriendGroupMessage g) => g.Sequence > _last && g.Sender != _actor;
}
