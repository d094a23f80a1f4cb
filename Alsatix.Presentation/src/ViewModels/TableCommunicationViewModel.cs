/*
 * Keeps the table's social layer in step with a PlatformSession for one match and viewer:
 * reactions, the chat transcript, spectator invites and management, gifts, and a child voice view
 * model. Activate subscribes to platform events and starts RefreshAsync. Each pass of RefreshAsync
 * checks protocol support, pulls a reaction snapshot, may move to a private table scope, applies
 * the snapshot, and then refreshes gifts and chat in that order. DeactivateAsync unsubscribes and
 * stops voice. The async methods shown capture _generation first and drop their results once the
 * counter moves or availability is lost, so late replies never touch a reset view. Results reach
 * the UI through announcement, sound and notice events, while Notify and NotifyChat raise property
 * and command-state changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class TableCommunicationViewModel : ObservableViewModel
{
    /// <summary>
    /// _chatSupported holds the last chat capability answer. _chatLoaded marks that a chat page
    /// shorter than 50 has arrived, so later messages count as new. _chatOpen is the panel toggle,
    /// and _chatBusy blocks overlapping sends.
    /// </summary>
    private bool _chatSupported, _chatLoaded, _chatOpen, _chatBusy;
    /// <summary>
    /// Highest chat sequence applied so far. It is sent as `after` so the server returns only newer
    /// messages, and ResetChatTranscript puts it back to 0 so the whole transcript reloads.
    /// </summary>
    private long _chatSequence;
    private string _chatDraft = S.k();
    private string _chatStatus = S.k();
    public event Action? ChatMessageReceived;
    public event Action<TableChatMessage>? MoveCommentReceived;
    public ObservableCollection<TableChatEntry> ChatMessages { get; } = new();
    /// <summary>
    /// Replaces the text of the first transcript entry with that sequence through a `with` copy, so
    /// the collection raises a replace notification. Invalid text, an unavailable table, or a
    /// sequence not in the transcript leaves everything unchanged.
    /// </summary>
    public void SetMoveCommentText(long sequence, string text)
    {
        if (!IsAvailable || !TableChatRules.ValidText(text)) return;
        for (int i = 0; i < ChatMessages.Count; i++)
            if (ChatMessages[i].Sequence == sequence) { ChatMessages[i] = ChatMessages[i] with { Text = text }; return; }
    }
    /// <summary>
    /// The setter re-raises the chat properties because CanSendChat depends on the draft text.
    /// </summary>
    public string ChatDraft { get => _chatDraft; set { if (Set(ref _chatDraft, value)) NotifyChat(); } }
    public string ChatStatus => _chatStatus;
    public bool ChatAvailable => _chatSupported && IsAvailable;
    public bool ShowChat => _chatOpen && ChatAvailable;
    /// <summary>
    /// Writing is blocked while a send is running, and also while the platform holds an unconfirmed
    /// chat for any match. Retry is offered only when that pending chat belongs to this match.
    /// </summary>
    public bool CanWriteChat => ChatAvailable && !_chatBusy && _platform.PendingChat == null;
    public bool CanSendChat => CanWriteChat && TableChatRules.ValidText(ChatDraft);
    public bool ShowChatRetry => ChatAvailable && _platform.PendingChat?.MatchId == _match;
    /// <summary>
    /// AddChatCommands assigns these from the constructor. NotifyChat uses ?. because Notify can
    /// run before they exist.
    /// </summary>
    public AsyncCommand ToggleChatCommand { get; private set; } = null!;
    public AsyncCommand SendChatCommand { get; private set; } = null!;
    public AsyncCommand RetryChatCommand { get; private set; } = null!;
    private void AddChatCommands()
    {
        // Toggle only flips the flag; ShowChat still stays false while chat is unavailable.
        ToggleChatCommand = new(() => { _chatOpen = !_chatOpen; NotifyChat(); return Task.CompletedTask; }, () => ChatAvailable);
        SendChatCommand = new(() => SendChatAsync(false), () => CanSendChat);
        RetryChatCommand = new(() => SendChatAsync(true), () => ShowChatRetry && !_chatBusy);
    }
    public void CloseChat() { if (_chatOpen) { _chatOpen = false; NotifyChat(); } }

    /// <summary>
    /// Clears the transcript and returns the cursor, draft, status, loaded and open flags to their
    /// start values, so the next RefreshChatAsync reloads from sequence 0. _chatSupported is left
    /// as it is.
    /// </summary>
    private void ResetChatTranscript()
    {
        ChatMessages.Clear();
        _chatSequence = 0; _chatDraft = S.k(); _chatStatus = S.k();
        _chatLoaded = false; _chatOpen = false;
        NotifyChat();
    }
    /// <summary>
    /// Asks whether table chat exists, then fetches messages after the cursor. The generation is
    /// checked after each await, so a refresh that was overtaken changes nothing.
    /// </summary>
    private async Task RefreshChatAsync(int generation)
    {
        var supported = await _platform.HasTableChatAsync();
        if (!IsCurrent(generation)) return;
        _chatSupported = supported;
        if (!supported) return;
        // Private sessions pass their own binding as scope; public tables pass null.
        var snapshot = await _platform.GetChatSnapshotAsync(after: _chatSequence, scope: _privateSession ? _binding : null);
        if (!IsCurrent(generation)) return;
        // A null snapshot is treated as chat being unavailable, so support is cleared and the
        // transcript is dropped.
        if (snapshot == null) { _chatSupported = false; ResetChatTranscript(); return; }
        var binding = snapshot.Binding;
        // A snapshot for another match, viewer or rules version, or one older than the cursor, is
        // ignored as a whole and the cursor stays put.
        if (binding.MatchId != _match || binding.ViewerId != _viewer ||
            binding.RulesVersion != _rules || snapshot.Sequence < _chatSequence) return;
        var newMessages = new List<string>();
        // Messages are applied in sequence order. Each must belong to this match, be newer than
        // the cursor, and not go past the snapshot's own sequence.
        foreach (var item in snapshot.Messages.OrderBy(m => m.Sequence))
        {
            if (item.MatchId != _match || item.Sequence <= _chatSequence || item.Sequence > snapshot.Sequence) continue;
            // The viewer's own messages get the shared "you" label instead of the sender name.
            // SenderId is kept so RefreshSenderNames can rename entries later.
            var entry = new TableChatEntry(item.Sequence, item.SenderId == _viewer ? L.Common_You : item.SenderName, item.Text)
            { SenderId = item.SenderId };
            ChatMessages.Add(entry);
            // Messages from others count as new only after the backlog has loaded, or if they were
            // sent after _chatArrived. This keeps history from being read aloud when the view
            // opens.
            if (item.SenderId != _viewer && (_chatLoaded || item.SentAt >= _chatArrived))
            {
                // A move comment sent within the last 15 seconds goes to MoveCommentReceived
                // instead of the spoken batch, but only when someone subscribes and AnnounceSocial
                // is on. A comment sent 20 seconds ago, for example, falls through and is spoken
                // like any other message.
                if (item.IsMoveComment && AnnounceSocial && item.SentAt >= DateTimeOffset.UtcNow.AddSeconds(-15) && MoveCommentReceived != null)
                {
                    MoveCommentReceived?.Invoke(item);
                    continue;
                }
                newMessages.Add(entry.SpokenText);
            }
        }
        // The cursor moves to the snapshot's sequence even when some of its messages were filtered
        // out.
        _chatSequence = snapshot.Sequence;
        while (ChatMessages.Count > 100) ChatMessages.RemoveAt(0);
        if (newMessages.Count > 0)
        {
            ChatMessageReceived?.Invoke();
            if (AnnounceSocial)
                SocialAnnouncementRequested?.Invoke(string.Join(S.gv(), newMessages.TakeLast(3)));
        }
        // A page shorter than 50 marks the backlog as loaded. A page of exactly 50 sets
        // _refreshAgain, so RefreshCoreAsync runs another pass to fetch the next page.
        if (snapshot.Messages.Count < 50) _chatLoaded = true;
        if (snapshot.Messages.Count == 50) _refreshAgain = true;
    }
    /// <summary>
    /// With retry, this resends the platform's pending chat; otherwise it sends the current draft.
    /// Either path is refused unless the matching Can/Show property allows it.
    /// </summary>
    private async Task SendChatAsync(bool retry)
    {
        if (retry ? !ShowChatRetry || _chatBusy : !CanSendChat) return;
        var generation = _generation;
        // The sent text is captured so that edits made during the send survive; the draft is
        // cleared only if it still equals what was sent.
        var text = ChatDraft;
        _chatBusy = true;
        _chatStatus = L.Table_Chat_Sending;
        NotifyChat();
        try
        {
            var result = retry ? await _platform.SendPendingChatAsync() :
                await _platform.SendChatAsync(text, scope: _privateSession ? _binding : null);
            if (!IsCurrent(generation)) return;
            if (result.IsSuccess)
            {
                // On retry the draft is compared with the confirmed message text, because the
                // retried message may not come from the current draft.
                if ((!retry && ChatDraft == text) || (retry && ChatDraft == result.Message?.Text)) ChatDraft = S.k();
                _chatStatus = L.Table_Chat_Sent;
                // The sent message enters the transcript through the normal refresh path, not by
                // being added here.
                await RefreshAsync();
            }
            else
            {
                // Forbidden sets _serverDenied, which makes IsAvailable false until the connection
                // or binding version changes. It also clears the transcript and deactivates voice.
                if (result.Outcome == TableChatOutcome.Forbidden) { _serverDenied = true; ResetChatTranscript(); await Voice.DeactivateAsync(true); }
                _chatStatus = result.Outcome switch
                {
                    TableChatOutcome.RateLimited => L.Table_Chat_RateLimited,
                    TableChatOutcome.Forbidden => L.Table_Chat_Unavailable,
                    TableChatOutcome.InvalidRequest => L.Table_Chat_Invalid,
                    TableChatOutcome.RequestConflict => L.Table_Chat_Conflict,
                    _ => L.Table_Chat_Unconfirmed,
                };
            }
            // The status is announced for both success and failure. A reply that is no longer
            // current returned earlier and is not announced.
            AnnouncementRequested?.Invoke(_chatStatus);
        }
        catch
        {
            // Exceptions are turned into a retry status only when still current; nothing is
            // rethrown.
            if (IsCurrent(generation))
            {
                _chatStatus = L.Table_Chat_Retry;
                AnnouncementRequested?.Invoke(_chatStatus);
            }
        }
        finally
        {
            // Busy is cleared even after a stale return, but notifications are raised only while
            // active.
            _chatBusy = false;
            if (_active) NotifyChat();
        }
    }
    /// <summary>
    /// Raises change notices for the chat property names and re-evaluates the three chat commands'
    /// can-execute state.
    /// </summary>
    private void NotifyChat()
    {
        foreach (var name in new[] { S.NW(), S.Nw(), S.NX(), S.Nx(), S.NY(), S.Ny(), S.NZ() }) Raise(name);
        ToggleChatCommand?.NotifyCanExecuteChanged(); SendChatCommand?.NotifyCanExecuteChanged(); RetryChatCommand?.NotifyCanExecuteChanged();
    }
    /// <summary>
    /// Brings chat and reaction sender names up to date with the current binding. The viewer's own
    /// entries keep their "you" label, and ids with no name in the binding keep their old text.
    /// </summary>
    private void RefreshSenderNames()
    {
        for (int i = 0; i < ChatMessages.Count; i++)
        {
            var message = ChatMessages[i];
            if (message.SenderId == _viewer) continue;
            var name = DisplayNameFor(message.SenderId);
            if (name != null && message.Name != name) ChatMessages[i] = message with { Name = name };
        }
        for (int i = 0; i < Reactions.Count; i++)
        {
            var reaction = Reactions[i];
            if (reaction.SenderId == _viewer) continue;
            var name = DisplayNameFor(reaction.SenderId);
            if (name != null && reaction.SenderName != name) Reactions[i] = reaction with { SenderName = name };
        }
    }
    /// <summary>
    /// Players are searched before the audience; the result is null when the id is in neither list.
    /// </summary>
    private string? DisplayNameFor(Guid id) =>
        _binding.Players.FirstOrDefault(p => p.PlayerId == id)?.DisplayName ??
        _binding.Audience.FirstOrDefault(v => v.PlayerId == id)?.DisplayName;
    public bool JoyStickers { get; private set; }
    public bool AnnounceSocial { get; set; } = true;
    /// <summary>
    /// The last entry is the newest, because ApplySnapshot appends in sequence order and trims from
    /// the front.
    /// </summary>
    public TableReactionEntry? LatestReaction => Reactions.LastOrDefault();
    public bool HasLatestReaction => LatestReaction is not null;
    public TableVoiceViewModel Voice { get; }
    public TableMatchBinding Binding => _binding;
    /// <summary>
    /// A new array is built on each access. ApplySnapshot looks up incoming reactions here by Code,
    /// so codes not listed are dropped.
    /// </summary>
    public static IReadOnlyList<TableReactionChoice> Choices => Array.AsReadOnly(new[]
    {
        new TableReactionChoice(TableReactions.Hello, L.Reaction_Hello, S.na()),
        new TableReactionChoice("smile", L.Reaction_Smile, S.nB()),
        new TableReactionChoice("laugh", L.Reaction_Laugh, S.nb()),
        new TableReactionChoice("clap", L.Reaction_Clap, S.nC()),
        new TableReactionChoice("heart", L.Reaction_Heart, S.nc()),
        new TableReactionChoice("wow", L.Reaction_Wow, S.Ir()),
        new TableReactionChoice("thanks", L.Reaction_Thanks, S.Is()),
        new TableReactionChoice(TableReactions.GoodLuck, L.Reaction_GoodLuck, S.nD()),
        new TableReactionChoice("cheer", L.Reaction_Cheer, S.nE()),
        new TableReactionChoice("trophy", L.Reaction_Trophy, S.nF()),
        new TableReactionChoice("coffee", L.Reaction_Coffee, S.nG()),
        new TableReactionChoice("flower", L.Reaction_Flower, S.nH())
    });
    public ObservableCollection<TableReactionEntry> Reactions { get; } = new();
    public AsyncCommand TogglePickerCommand { get; }
    public AsyncCommand RetryReactionCommand { get; }
    public event Action<string>? AnnouncementRequested;
    public event Action<TableReactionEntry>? ReactionReceived;
    public event Action<GameSound>? SocialSoundRequested;
    public event Action<string>? SpectatorNoticeRequested;
    /// <summary>
    /// Zero names give empty text. With three or more names, only the first two are named in the
    /// "more" message.
    /// </summary>
    public static string SpectatorNotice(IReadOnlyList<string> names) => names.Count switch
    {
        0 => S.k(), 1 => L.Table_Spectator_Joined(names[0]),
        2 => L.Table_Spectator_JoinedTwo(names[0], names[1]), _ => L.Table_Spectator_JoinedMore(names[0], names[1])
    };
    public event Action<string>? SocialAnnouncementRequested;
    /// <summary>
    /// The gate for every social feature: not denied, active, session current, connected, and
    /// either a private session or a platform table binding with the same match, viewer and rules.
    /// The local binding must also allow communication.
    /// </summary>
    public bool IsAvailable => !_serverDenied && _active && _isCurrentSession() &&
        _platform.ConnectionState == SessionConnectionState.Connected &&
        (_privateSession || _platform.TableBinding is { } c && c.MatchId == _match && c.ViewerId == _viewer && c.RulesVersion == _rules) &&
        _binding.CanCommunicate;
    /// <summary>
    /// Sending is blocked while any reaction is pending on the platform, even one from another
    /// match.
    /// </summary>
    public bool CanSend => IsAvailable && _supported && !_busy && _platform.PendingReaction == null;
    public bool ReactionsAvailable => _supported && IsAvailable;
    public bool ShowPicker => _showPicker && ReactionsAvailable;
    public bool ShowRetry => IsAvailable && _platform.PendingReaction?.MatchId == _match;
    public string? Status => _error;
    public bool ShowStatus => !string.IsNullOrWhiteSpace(_error);
    public bool BindingConfirmed => _loaded;
    public Guid? GameMatchId => _gameMatch;
    /// <summary>
    /// True only for a public game (_gameMatch is null in private sessions) whose platform binding
    /// has this viewer and one of four status values.
    /// </summary>
    private bool HasCurrentGame => _gameMatch is { } id &&
        _platform.TableBinding is { } game && game.MatchId == id && game.ViewerId == _viewer &&
        (game.Status == S.MG() || game.Status == S.gs() || game.Status == S.Q() || game.Status == S.dk());
    /// <summary>
    /// The viewer must be a seated, non-spectator player who has not withdrawn or been eliminated.
    /// </summary>
    private bool ActiveGameMember => HasCurrentGame && _platform.TableBinding is { } game &&
        !game.IsSpectator && game.Players.Any(p => p.PlayerId == _viewer && !p.HasWithdrawn && !p.Eliminated);
    public bool CanManageSpectators => ActiveGameMember && Binding.CanManageSpectators;

    /// <summary>
    /// This starts from the constructor argument and can turn true during a refresh when a private
    /// table is found.
    /// </summary>
    private bool _privateSession;
    /// <summary>
    /// Set once: the public match id, or null for private sessions. Invites, gifts and spectator
    /// management keep using it after _match moves to a private table.
    /// </summary>
    private readonly Guid? _gameMatch;
    private TableMatchBinding _binding;
    private readonly PlatformSession _platform;
    private readonly Func<bool> _isCurrentSession;
    private readonly Action<Action> _dispatch;
    /// <summary>
    /// _match and _rules change when the view moves to a private table scope, and every later
    /// snapshot is checked against the new values.
    /// </summary>
    private Guid _match;
    private readonly Guid _viewer;
    private string _rules;
    /// <summary>
    /// Last connection state seen by OnPlatformChanged. A change resets the protocol check and
    /// forces a refresh.
    /// </summary>
    private SessionConnectionState _connection;
    private bool _active, _busy, _refreshing, _refreshAgain, _loaded, _protocolChecked, _supported, _showPicker, _serverDenied;
    /// <summary>
    /// Incremented on Activate, on DeactivateAsync, and when the binding stops belonging to this
    /// viewer, so pending async work sees itself as stale.
    /// </summary>
    private int _generation;
    /// <summary>
    /// Highest reaction sequence applied; it is passed as afterSequence.
    /// </summary>
    private long _sequence;
    private DateTimeOffset _chatArrived = DateTimeOffset.UtcNow;
    private string? _error;
    private Task? _refreshTask;
    private bool _listeningRestored;
    /// <summary>
    /// Last seen public game match, version and status. A change triggers a refresh of a private
    /// session.
    /// </summary>
    private (Guid Match, long Version, string Status) _gameSeen;
    /// <summary>
    /// Audience from the last accepted snapshot, used to work out arrivals and departures.
    /// </summary>
    private IReadOnlyList<SpectatorView> _seenAudience = Array.Empty<SpectatorView>();
    private long _giftSequence;
    private bool _giftsLoaded;
    public string LatestGiftText { get; private set; } = S.k();
    /// <summary>
    /// The binding comes from sessionBinding or the platform's current binding; ArgumentException
    /// is thrown if both are null. By default the session is always current and dispatch runs the
    /// action inline.
    /// </summary>
    public TableCommunicationViewModel(PlatformSession platform, ITableVoiceService voiceService,
        Func<bool>? isCurrentSession = null, Action<Action>? dispatch = null,
        TableMatchBinding? sessionBinding = null)
    {
        _platform = platform;
        _isCurrentSession = isCurrentSession ?? (() => true);
        _dispatch = dispatch ?? (action => action());
        _binding = sessionBinding ?? platform.TableBinding ?? throw new ArgumentException(S.Nz(), S.nA());
        // The session is private only when an explicit sessionBinding says so.
        _privateSession = sessionBinding?.IsPrivateSession == true;
        _gameMatch = _privateSession ? null : _binding.MatchId;
        _match = _binding.MatchId; _viewer = _binding.ViewerId; _rules = _binding.RulesVersion;
        _connection = platform.ConnectionState;
        // Voice may run when the table is available and either a reaction snapshot has loaded or
        // the protocol was found unsupported. In the second case no snapshot will ever arrive.
        Voice = new TableVoiceViewModel(voiceService, _match, () => IsAvailable && (_loaded || (_protocolChecked && !_supported)),
            _dispatch, () => _binding.MicrophoneAllowed, () => TableVoicePreferences.ReadListen(), listen => TableVoicePreferences.WriteListen(listen));
        Voice.AnnouncementRequested += message => AnnouncementRequested?.Invoke(message);
        // Voice events are forwarded only while active with a current session; presence messages
        // also respect AnnounceSocial.
        Voice.PresenceAnnouncementRequested += message => { if (_active && _isCurrentSession() && AnnounceSocial) SocialAnnouncementRequested?.Invoke(message); };
        Voice.SocialSoundRequested += sound => { if (_active && _isCurrentSession()) SocialSoundRequested?.Invoke(sound); };
        TogglePickerCommand = new(() => { _showPicker = !_showPicker; Notify(); return Task.CompletedTask; }, () => CanSend);
        RetryReactionCommand = new(RetryReactionAsync, () => IsAvailable && !_busy && _platform.PendingReaction?.MatchId == _match);
        AddChatCommands();
    }
    public bool ShowInvite => IsAvailable && ActiveGameMember;
    public bool ShowGift => IsAvailable && HasCurrentGame && _binding.IsSpectator;
    public bool CanInvite => ShowInvite && !_busy;
    public bool CanGift => ShowGift && !_busy && _platform.PendingTableGift == null;
    public bool HasPendingGift => _gameMatch is { } id && _platform.PendingTableGift?.MatchId == id;
    /// <summary>
    /// When inviting is not allowed, an empty array is returned without calling the platform.
    /// </summary>
    public Task<AccountProfile[]> InviteFriendsAsync() =>
        CanInvite ? _platform.GetSpectatingListAsync(_gameMatch!.Value) : Task.FromResult(Array.Empty<AccountProfile>());
    /// <summary>
    /// The result text is stored in _error, which doubles as the visible Status. A positive Sent
    /// count picks the counted message, and one error code maps to the closed-table text.
    /// </summary>
    public async Task<bool> InviteAsync(Guid[] friends, bool all = false)
    {
        if (!CanInvite) return false;
        var generation = _generation; _busy = true; Notify();
        try
        {
            var response = await _platform.InviteSpectatingAsync(new SpectatingInvite(_gameMatch!.Value, friends, all));
            if (!IsCurrent(generation)) return false;
            _error = response.Success
                ? response.Sent > 0 ? L.Table_Invite_Sent(response.Sent) : L.Table_Invite_NoNew
                : response.ErrorCode == S.od() ? L.Table_Invite_Closed : L.Table_Invite_Failed;
            if (response.Success && response.Sent > 0) SocialSoundRequested?.Invoke(GameSound.SocialRequestSent);
            AnnouncementRequested?.Invoke(_error);
            return response.Success;
        }
        catch { if (IsCurrent(generation)) { _error = L.Table_Invite_Unconfirmed; AnnouncementRequested?.Invoke(_error); } return false; }
        finally { _busy = false; Notify(); }
    }
    public async Task GiftAsync(Guid recipient, CouncilGift gift)
    {
        if (!CanGift || HasPendingGift) return;
        // Each new gift gets a fresh Guid. RetryGiftAsync resends the platform's pending request,
        // so a retry reuses the same id.
        await SendGiftAsync(new TableGiftRequest(Guid.NewGuid(), _gameMatch!.Value, recipient,
            gift.Id, gift.Price, gift.Currency));
    }
    public async Task RetryGiftAsync()
    {
        if (!ShowGift || _busy || !HasPendingGift || _platform.PendingTableGift is not { } request) return;
        await SendGiftAsync(request);
    }
    private async Task SendGiftAsync(TableGiftRequest request)
    {
        var generation = _generation; _busy = true; Notify();
        try
        {
            var result = await _platform.SendTableGiftAsync(request);
            // This check does not require IsAvailable, unlike IsCurrent. A result is still
            // reported if the view is active in the same generation with a current session.
            if (!_active || generation != _generation || !_isCurrentSession()) return;
            _error = result.Success ? L.Table_Gift_Sent :
                result.ErrorCode == S.oF() ? L.Table_Gift_Insufficient :
                result.ErrorCode == S.Jc() ? L.Growth_Error_GiftLocked :
                result.ErrorCode == S.Jh() ? L.Growth_Error_GiftsFrozen :
                result.ErrorCode == S.JJ() ? L.Table_Gift_PriceChanged :
                result.ErrorCode == S.of() ? L.Table_Gift_Left : L.Table_Gift_Rejected;
            AnnouncementRequested?.Invoke(_error);
            // Gifts are refreshed after both success and rejection, so the latest-gift line
            // reflects the server.
            await RefreshGiftsAsync(generation);
        }
        catch { if (IsCurrent(generation)) _error = L.Table_Gift_Unconfirmed; }
        finally { _busy = false; Notify(); }
    }
    /// <summary>
    /// Runs only for a current public game. Failures are swallowed and leave the gift state as it
    /// was.
    /// </summary>
    private async Task RefreshGiftsAsync(int generation)
    {
        if (!HasCurrentGame || _gameMatch is not { } id) return;
        try
        {
            var gifts = await _platform.GetTableGiftsAsync(id);
            if (!IsCurrent(generation)) return;
            // An empty list only marks the gifts as loaded.
            if (gifts.LastOrDefault() is not { } latest) { _giftsLoaded = true; return; }
            // The last list entry is shown, and its currency picks which text template is used.
            LatestGiftText = latest.Currency == S.bh()
                ? L.Table_Gift_ReceivedGold(latest.SenderName, latest.RecipientName, latest.GiftName, latest.Value)
                : L.Table_Gift_ReceivedDiamonds(latest.SenderName, latest.RecipientName, latest.GiftName, latest.Value);
            // Sounds and announcements wait for the first load and need a newest sequence above
            // the cursor. Each distinct sound plays once: with cursor 4 and new gifts 5 and 6
            // sharing a cue, one sound plays.
            if (_giftsLoaded && latest.Sequence > _giftSequence)
                foreach (var sound in gifts.Where(IsNew).Select(SoundFor).Distinct())
                    SocialSoundRequested?.Invoke(sound);
            if (_giftsLoaded && latest.Sequence > _giftSequence && AnnounceSocial)
                SocialAnnouncementRequested?.Invoke(LatestGiftText);
            // Math.Max keeps the cursor from moving backward if a shorter list arrives.
            _giftSequence = Math.Max(_giftSequence, latest.Sequence); _giftsLoaded = true;
            Raise(S.oe());
        }
        catch { }
    }
    private bool IsNew(TableGiftEntry gift) => gift.Sequence > _giftSequence;
    private GameSound SoundFor(TableGiftEntry gift) => gift.SenderId == _viewer ?
        GameSound.SocialGiftSent : SocialSoundCues.Gift(gift.Currency, gift.GiftName);

    private async Task RestorePrivateListeningAsync(int generation)
    {
        // Runs at most once per activation, because Activate clears the flag. The call made before
        // ApplySnapshot on a scope switch sees _loaded false and returns without setting the flag,
        // so the later call after ApplySnapshot can still run.
        if (_listeningRestored || !_loaded) return;
        _listeningRestored = true;
        try
        {
            // Waits for the voice stop registered by an earlier DeactivateAsync, so rejoining does
            // not race the disconnect.
            await _platform.PendingPrivateVoiceStop;
            if (!IsCurrent(generation) || !_privateSession || !_platform.PrivateListeningRequested(_match) ||
                Voice.Joined) return;
            await Voice.JoinCommand.ExecuteAsync();
        }
        catch { }
    }

    public void AnnounceSession(string text)
    {
        if (_active && _isCurrentSession()) AnnouncementRequested?.Invoke(text);
    }
    /// <summary>
    /// Does nothing if already active. It bumps the generation and resets the load flags, so the
    /// first snapshot afterwards becomes a silent baseline. It then subscribes, activates voice,
    /// evaluates platform state at once, and starts a refresh without awaiting it.
    /// </summary>
    public void Activate()
    {
        if (_active) return;
        _chatArrived = DateTimeOffset.UtcNow;
        _active = true; _generation++; _loaded = false; _listeningRestored = false; _giftsLoaded = false;
        _chatLoaded = false; _error = null;
        _platform.Changed += OnPlatformChanged; _platform.CommunicationChanged += OnCommunicationChanged;
        _platform.PublicIdentityChanged += OnPublicIdentityChanged;
        Voice.Activate();
        OnPlatformChanged(); _ = RefreshAsync();
        Notify();
    }

    public async Task DeactivateAsync()
    {
        if (!_active) return;
        // For private sessions, whether voice was joined is stored before teardown so
        // RestorePrivateListeningAsync can rejoin later.
        if (_privateSession) _platform.RememberPrivateListening(_match, Voice.Joined);
        _active = false; _generation++; _showPicker = false; _chatLoaded = false;
        _platform.Changed -= OnPlatformChanged; _platform.CommunicationChanged -= OnCommunicationChanged;
        _platform.PublicIdentityChanged -= OnPublicIdentityChanged;
        var disconnecting = Voice.DeactivateAsync(true);
        // The voice stop task is registered with the platform so a later restore awaits it.
        if (_privateSession) _platform.RegisterPrivateVoiceStop(disconnecting);
        await disconnecting;
        Notify();
    }

    public void AccountChanged() => OnPlatformChanged();

    /// <summary>
    /// All work runs through _dispatch and is skipped when inactive.
    /// </summary>
    private void OnPlatformChanged() => _dispatch(() =>
    {
        if (!_active) return;
        // Private sessions compare against their own binding, because the platform binding
        // describes the public game.
        var platformBinding = _privateSession ? _binding : _platform.TableBinding;
        var connectionChanged = _connection != _platform.ConnectionState;
        if (connectionChanged) { _protocolChecked = false; _supported = false; _chatLoaded = false; }
        _connection = _platform.ConnectionState;
        var game = _platform.TableBinding is { } activeGame ?
            (activeGame.MatchId, activeGame.Version, activeGame.Status) : default((Guid, long, string));
        var gameChanged = game.Item1 != _gameSeen.Match ||
            game.Item2 != _gameSeen.Version || game.Item3 != _gameSeen.Status;
        _gameSeen = game;
        // A binding is taken only if it has the same match, viewer and rules and a version no
        // older than the current one. A version change counts like a connection change and
        // triggers a refresh.
        if (platformBinding is { } b && b.MatchId == _match && b.ViewerId == _viewer &&
            b.RulesVersion == _rules && b.Version >= _binding.Version)
        {
            connectionChanged |= b.Version != _binding.Version;
            // If the incoming binding has no spectator list, spectators, host and visibility are
            // carried over from the current binding.
            _binding = b.Spectators == null ? b with
            {
                Spectators = _binding.Spectators, HostId = _binding.HostId,
                Visibility = _binding.Visibility
            } : b;
        }
        // Denial is lifted after a connection or version change, so the server is asked again.
        if (connectionChanged) _serverDenied = false;
        if (!IsAvailable)
        {
            _showPicker = false; _ = Voice.DeactivateAsync(true);
            // A full reset happens only when the session is stale or the binding belongs to
            // another match or viewer. An unavailable but same table, such as during a disconnect,
            // keeps its history.
            if (!_isCurrentSession() || platformBinding == null ||
                platformBinding.MatchId != _match || platformBinding.ViewerId != _viewer)
            {
                _generation++; Reactions.Clear(); ResetChatTranscript();
                _sequence = 0; _loaded = false; _giftSequence = 0; _giftsLoaded = false;
                LatestGiftText = S.k(); _error = null;
            }
        }
        else
        {
            Voice.Activate();
            // Refreshes only on a change; private sessions also refresh when the public game
            // changed.
            if (connectionChanged || (_privateSession && gameChanged)) _ = RefreshAsync();
        }
        Notify();
    });
    private void OnCommunicationChanged() => _dispatch(() => { if (_active) _ = RefreshAsync(); });
    private void OnPublicIdentityChanged(Guid player)
    {
        // IdentityChanged is raised through the dispatcher. A refresh follows only when the player
        // sits at or watches this table, so names can be updated.
        _dispatch(() => { if (_active) IdentityChanged?.Invoke(player); });
        if (_binding.Players.Any(p => p.PlayerId == player) || _binding.Audience.Any(v => v.PlayerId == player))
            OnCommunicationChanged();
    }
    public event Action<Guid>? IdentityChanged;
    /// <summary>
    /// Single-flight: a call during a running refresh sets _refreshAgain and returns the running
    /// task, so the loop runs one more pass instead of starting a second one.
    /// </summary>
    public Task RefreshAsync()
    {
        if (!IsAvailable) return Task.CompletedTask;
        if (_refreshing) { _refreshAgain = true; return _refreshTask ?? Task.CompletedTask; }
        return _refreshTask = RefreshCoreAsync();
    }
    private async Task RefreshCoreAsync()
    {
        var generation = _generation; _refreshing = true;
        try
        {
            do
            {
                // Cleared at the start of each pass, so requests arriving mid-pass cause exactly
                // one more pass.
                _refreshAgain = false;
                // Protocol support is checked once until a connection change clears
                // _protocolChecked.
                if (!_protocolChecked)
                {
                    var supported = await _platform.HasTableCommunicationAsync();
                    if (!IsCurrent(generation)) return;
                    _supported = supported; _protocolChecked = true;
                }
                if (!_supported) return;
                var snapshot = await _platform.GetTableReactionsAsync(afterSequence: _sequence,
                    scope: _privateSession ? _binding : null);
                if (!IsCurrent(generation)) return;
                // A null reaction snapshot means access was denied, so all social state and voice
                // are shut down.
                if (snapshot == null)
                {
                    _serverDenied = true; _showPicker = false; Reactions.Clear(); ResetChatTranscript();
                    await Voice.DeactivateAsync(false); return;
                }
                // A public spectator whose binding names a private table probes that table with a
                // scope built locally. The switch happens only if the returned binding confirms a
                // private spectator session for that table and viewer, with the viewer in the
                // audience and communication allowed.
                if (!_privateSession && snapshot.Binding is { IsSpectator: true, PrivateTableId: { } spectated })
                {
                    var spectator = await _platform.GetTableReactionsAsync(afterSequence: 0,
                        scope: snapshot.Binding with
                        {
                            MatchId = spectated, RulesVersion = S.oE(),
                            Status = S.gs()
                        });
                    if (!IsCurrent(generation)) return;
                    var privateBinding = spectator?.Binding;
                    if (privateBinding is { IsPrivateSession: true, IsSpectator: true } &&
                        privateBinding.MatchId == spectated && privateBinding.PrivateTableId == spectated &&
                        privateBinding.RulesVersion == S.oE() && privateBinding.ViewerId == _viewer &&
                        privateBinding.Audience.Any(value => value.PlayerId == _viewer) &&
                        privateBinding.CanCommunicate)
                    {
                        // The platform records the mapping, then cursors and lists are reset
                        // because sequences restart on the private table. The snapshot returned by
                        // the probe is then applied.
                        _platform.RecordPrivateTable(_match, spectated);
                        _match = spectated; _rules = privateBinding.RulesVersion; _privateSession = true;
                        _binding = privateBinding; _sequence = 0; _loaded = false; Reactions.Clear();
                        ResetChatTranscript();
                        await Voice.ChangeScopeAsync(spectated, false);
                        if (!IsCurrent(generation)) return;
                        snapshot = spectator;
                        await RestorePrivateListeningAsync(generation);
                    }
                    spectator = null;
                }
                // A seated player whose table has a private id switches directly. Version 0 on the
                // locally built binding lets ApplySnapshot accept the next snapshot of any
                // version, which is then loaded from sequence 0.
                if (!_privateSession && snapshot.Binding.PrivateTableId is { } privateId &&
                    !snapshot.Binding.IsSpectator)
                {
                    _platform.RecordPrivateTable(_match, privateId);
                    _match = privateId; _rules = S.oE(); _privateSession = true;
                    _binding = snapshot.Binding with
                    {
                        MatchId = privateId, RulesVersion = _rules,
                        Status = S.gs(), IsPrivateSession = true, Version = 0
                    };
                    _sequence = 0; _loaded = false; Reactions.Clear(); ResetChatTranscript();
                    await Voice.ChangeScopeAsync(privateId, true);
                    if (!IsCurrent(generation)) return;
                    snapshot = await _platform.GetTableReactionsAsync(afterSequence: 0, scope: _binding);
                    if (!IsCurrent(generation)) return;
                    if (snapshot == null) { _serverDenied = true; await Voice.DeactivateAsync(false); return; }
                    await RestorePrivateListeningAsync(generation);
                }
                // For a seated private session that can communicate, the voice scope is confirmed
                // on each pass.
                if (_privateSession && snapshot.Binding is { } bound &&
                    !bound.IsSpectator && bound.CanCommunicate &&
                    bound.MatchId == _match && bound.ViewerId == _viewer && bound.RulesVersion == _rules)
                    await Voice.ChangeScopeAsync(_match, true);
                if (!IsCurrent(generation)) return;
                // The snapshot is applied before gifts and chat are refreshed; chat runs last, and
                // its page check can request another pass.
                ApplySnapshot(snapshot);
                if (_privateSession) _ = RestorePrivateListeningAsync(generation);
                await RefreshGiftsAsync(generation);
                if (!IsCurrent(generation)) return;
                await RefreshChatAsync(generation);
            } while (_refreshAgain && IsCurrent(generation));
        }
        catch { if (IsCurrent(generation)) _error = L.Reaction_RefreshFailed; }
        finally { _refreshing = false; if (_active) Notify(); }
    }
    /// <summary>
    /// The guard rejects snapshots for another identity, with an older binding version, behind the
    /// cursor, or not allowing communication.
    /// </summary>
    private void ApplySnapshot(TableReactionSnapshot snapshot)
    {
        if (snapshot.Binding.MatchId != _match || snapshot.Binding.ViewerId != _viewer ||
            snapshot.Binding.RulesVersion != _rules || snapshot.Binding.Version < _binding.Version ||
            snapshot.Sequence < _sequence || !snapshot.Binding.CanCommunicate)
            return; // A lagging successful reconciliation must not roll back the public model.
        JoyStickers = snapshot.JoyStickers;
        var previousAudience = _seenAudience;
        _seenAudience = snapshot.Binding.Audience;
        _binding = snapshot.Binding;
        RefreshSenderNames();
        if (snapshot.Binding.PrivateRuntime is { } saved)
            _platform.RecordPrivateRuntime(saved);
        // Arrivals and departures are reported only after the first load, so the audience present
        // at open is not announced. The viewer is never counted as an arrival.
        if (_loaded)
        {
            var arrivals = snapshot.Binding.Audience
                .Where(value => value.PlayerId != _viewer &&
                    !previousAudience.Any(previous => previous.PlayerId == value.PlayerId)).ToArray();
            var departures = previousAudience.Where(previous =>
                !snapshot.Binding.Audience.Any(value => value.PlayerId == previous.PlayerId)).ToArray();
            if (arrivals.Length > 0)
            {
                SocialSoundRequested?.Invoke(GameSound.SocialMemberJoin);
                SpectatorNoticeRequested?.Invoke(SpectatorNotice(arrivals.Select(value => value.DisplayName).ToArray()));
            }
            if (departures.Length > 0) SocialSoundRequested?.Invoke(GameSound.SocialSpectatorLeave);
            // One combined announcement is capped at three parts. With one arrival and four
            // departures, for example, it has the arrival notice plus the first two departures.
            var notices = (arrivals.Length == 0 ? Array.Empty<string>() : new[] { SpectatorNotice(arrivals.Select(value => value.DisplayName).ToArray()) })
                .Concat(departures.Select(value => L.Table_Spectator_Left(value.DisplayName))).Take(3).ToArray();
            if (notices.Length > 0 && AnnounceSocial) SocialAnnouncementRequested?.Invoke(string.Join(S.gv(), notices));
        }
        var received = new List<TableReactionEntry>();
        foreach (var reaction in snapshot.Reactions.OrderBy(r => r.Sequence))
        {
            // Reactions must belong to this match and sit between the cursor and the snapshot
            // sequence, and sequences already listed are skipped.
            if (reaction.MatchId != _match || reaction.Sequence <= _sequence || reaction.Sequence > snapshot.Sequence) continue;
            if (Reactions.Any(e => e.Sequence == reaction.Sequence)) continue;
            // The sender must be a human player or an audience member, and the code must be in
            // Choices; anything else is dropped.
            var player = snapshot.Binding.Players.FirstOrDefault(p => p.PlayerId == reaction.SenderId && !p.IsBot);
            var choice = Choices.FirstOrDefault(c => c.Code == reaction.Code);
            var spectator = snapshot.Binding.Audience.FirstOrDefault(value => value.PlayerId == reaction.SenderId);
            if (player == null && spectator == null) continue;
            if (choice == null) continue;
            // The audience name is preferred over the player name, with a generic label as
            // fallback.
            var text = reaction.SenderId == _viewer ? L.Common_You : spectator?.DisplayName ?? player?.DisplayName ?? L.Common_Player;
            var entry = new TableReactionEntry(reaction.Sequence, reaction.SenderId, text, choice);
            Reactions.Add(entry); received.Add(entry);
            while (Reactions.Count > 12) Reactions.RemoveAt(0);
        }
        _sequence = snapshot.Sequence;
        // Events and sounds fire only after the initial load; a sound plays only for codes that
        // have a cue.
        if (_loaded)
            foreach (var entry in received)
            {
                ReactionReceived?.Invoke(entry);
                if (SocialSoundCues.Reaction(entry.Choice.Code) is { } sound) SocialSoundRequested?.Invoke(sound);
            }
        if (_loaded && received.Count != 0 && AnnounceSocial)
            SocialAnnouncementRequested?.Invoke(string.Join(S.gv(), received.TakeLast(3).Select(e => e.DisplayText)));
        // The first accepted snapshot sets the baseline, so later ones count as news.
        _loaded = true;
    }
    /// <summary>
    /// The action and visibility strings are passed through unchanged. A refresh follows both
    /// success and rejection.
    /// </summary>
    public async Task ManageSpectatorsAsync(string action, Guid? target = null, string? visibility = null)
    {
        if (!IsAvailable || !CanManageSpectators || _gameMatch is not { } gameMatch || _busy) return;
        _busy = true; Notify();
        try
        {
            if (!(await _platform.ManageSpectatingAsync(new SpectatingManagement(gameMatch, action, target, visibility))).Success)
                AnnouncementRequested?.Invoke(L.Reaction_SettingRejected);
            await RefreshAsync();
        }
        catch { AnnouncementRequested?.Invoke(L.Reaction_SettingUnconfirmed); }
        finally { _busy = false; Notify(); }
    }
    /// <summary>
    /// Private sessions send with their binding as scope; public tables send with none.
    /// </summary>
    public Task SendReactionAsync(string code) => SendReactionAsync(() => _platform.SendReactionAsync(code,
        scope: _privateSession ? _binding : null));
    private Task RetryReactionAsync() => SendReactionAsync(() => _platform.SendPendingReactionAsync(), true);
    private async Task SendReactionAsync(Func<Task<TableReactionResult>> action, bool retry = false)
    {
        // Retry skips CanSend, because CanSend refuses whenever a reaction is pending, which is
        // exactly when a retry is needed.
        if (retry ? !IsAvailable || _busy || _platform.PendingReaction == null : !CanSend) return;
        var generation = _generation;
        _busy = true; _error = null; _showPicker = false; Notify();
        try
        {
            var result = await action();
            if (!IsCurrent(generation)) return;
            if (!result.IsSuccess)
            {
                // One specific error code takes precedence over the outcome mapping.
                _error = result.ErrorCode == S.LW() ? L.Reaction_NotOwned : result.Outcome switch
                {
                    TableReactionOutcome.RateLimited => L.Reaction_RateLimited,
                    TableReactionOutcome.VersionConflict => L.Reaction_Changed,
                    TableReactionOutcome.Forbidden => L.Reaction_Left,
                    _ => L.Reaction_Unconfirmed
                };
                // On a version conflict the platform refreshes before the announcement, so the
                // newer binding arrives through OnPlatformChanged.
                if (result.Outcome == TableReactionOutcome.VersionConflict)
                    await _platform.RefreshAsync();
                if (IsCurrent(generation)) AnnouncementRequested?.Invoke(_error);
                if (result.Outcome == TableReactionOutcome.Forbidden)
                {
                    _serverDenied = true; Reactions.Clear(); ResetChatTranscript(); await Voice.DeactivateAsync(true);
                }
            }
            else await RefreshAsync();
        }
        catch { if (IsCurrent(generation)) { _error = L.Reaction_RetryUnconfirmed; AnnouncementRequested?.Invoke(_error); } }
        finally { _busy = false; if (_active) Notify(); }
    }

    /// <summary>
    /// Stale when the generation has moved, or when the table is no longer available.
    /// </summary>
    private bool IsCurrent(int generation) => generation == _generation && IsAvailable;

    private void Notify()
    {
        // Voice permissions are refreshed first. The empty property name then follows the
        // INotifyPropertyChanged convention for "all properties changed".
        Voice.RefreshPermissions();
        Raise(string.Empty);
        TogglePickerCommand.NotifyCanExecuteChanged();
        RetryReactionCommand.NotifyCanExecuteChanged();
        NotifyChat();
    }
}
