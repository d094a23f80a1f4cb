/*
 * Runs the client side of a club: a lobby directory, or a single room with its people, messages,
 * media and games, plus the commands sent to it. ActivateAsync sets up a lifetime and an epoch,
 * loads any unconfirmed command from the command store, connects the platform session, refreshes,
 * and starts a one-second polling loop. Every read goes through RefreshAsync, which merges
 * overlapping requests and runs ReadOnceAsync one at a time. ReadOnceAsync applies a directory or
 * room snapshot, compares it with the previous one to raise announcements, sounds and invite
 * events, and keeps older retained messages. PerformAsync sends mutations one at a time per
 * account and server key and stores unconfirmed ones for retry. Each async path captures _epoch
 * and checks Owns before writing state, so Deactivate or an account switch makes in-flight work
 * discard its result.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using CommunityToolkit.Mvvm.Input;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

/// <summary>The player's club: directory, rooms, people, profiles and commands.</summary>
public sealed partial class CouncilViewModel : ObservableViewModel {
    /// <summary>
    /// Poll ticks are one second apart, so with realtime connected a room gets a quiet refresh
    /// every 10th tick. With realtime down it gets one every 2nd tick.
    /// </summary>
    public const int QuietPollSeconds = 10;
    public const int FallbackPollSeconds = 2;
    /// <summary>
    /// Period of the PeriodicTimer in PollAsync; every tick-based count below is in units of this
    /// period.
    /// </summary>
    const int MediaPollSeconds = 1;
    /// <summary>
    /// Every 20th tick sends a heartbeat for the open room and also forces a refresh, so this is
    /// about every 20 seconds.
    /// </summary>
    const int MediaHeartbeatPolls = 20;
    /// <summary>
    /// Upper bound on messages kept when ReadOnceAsync merges preserved older messages with a new
    /// window; LoadOlderAsync does not trim to it.
    /// </summary>
    const int RetainedMessages = 200;

    /// <summary>
    /// Static, so it is shared by every instance: one single-slot semaphore per actor-and-server
    /// key makes PerformAsync calls for the same key run one after another.
    /// </summary>
    static readonly System.Collections.Concurrent.ConcurrentDictionary<string, SemaphoreSlim> Gates = new();

    /// <summary>
    /// Source of the current player, server, login state and access tokens; Owns compares against
    /// it on every check.
    /// </summary>
    readonly IOnlineServices auth;
    /// <summary>
    /// Durable slot per server and actor holding the command whose delivery is unconfirmed;
    /// PerformAsync clears it on success or final failure.
    /// </summary>
    readonly ICouncilCommandStore commands;
    /// <summary>
    /// Caller-supplied marshaller: platform events, timer ticks and background completions pass
    /// their state changes through it instead of applying them directly.
    /// </summary>
    readonly Action<Action> dispatch;
    /// <summary>
    /// Optional; when null, CreateClient constructs a CouncilClient directly with the same server
    /// and token provider.
    /// </summary>
    readonly Func<Uri, Func<Task<string?>>, CouncilClient>? clientFactory;
    /// <summary>
    /// Non-null only between ActivateAsync and Deactivate; its token cancels reads, polling and
    /// commands, and Owns treats null as not owning.
    /// </summary>
    CancellationTokenSource? _lifetime;
    /// <summary>
    /// Session whose CouncilChanged and PublicIdentityChanged events are subscribed during
    /// activation and removed in Deactivate.
    /// </summary>
    PlatformSession? _platform;
    /// <summary>
    /// Player and server captured at activation; Owns and the command paths compare them with auth
    /// to detect an account or server switch.
    /// </summary>
    Guid? _actor;
    Uri? _server;
    /// <summary>
    /// Incremented by each Deactivate; async work captures it and treats any mismatch as proof that
    /// its activation is gone.
    /// </summary>
    int _epoch;
    /// <summary>
    /// True while a command or upload is in flight; it blocks CanAct and makes PerformAsync return
    /// null at once.
    /// </summary>
    bool _busy;
    /// <summary>
    /// Guarded by _refreshGate: true while RunRefreshesAsync holds the current read generation.
    /// </summary>
    bool _refreshing;
    /// <summary>
    /// Task handed to callers whose request started the running read.
    /// </summary>
    TaskCompletionSource? _refreshCompletion;
    /// <summary>
    /// Single task shared by every caller who asked while a read was running; all of them are
    /// served by one extra read.
    /// </summary>
    TaskCompletionSource? _queuedRefresh;
    readonly object _refreshGate = new();
    /// <summary>
    /// Fingerprint of the last applied view; a change raises Snapshot and Effects, while an
    /// unchanged room view only raises Text.
    /// </summary>
    string _fingerprint = "";
    /// <summary>
    /// Set by HandleFailure and cleared by the next successful read; while set, CanAct and CanGift
    /// are false.
    /// </summary>
    bool _connectionProblem;
    /// <summary>
    /// Connection state seen on the previous poll tick; a change from not connected to connected
    /// counts as recovery and forces a refresh.
    /// </summary>
    bool _realtimeHealthy;
    DateTimeOffset _resumeAfter;
    /// <summary>
    /// Stopwatch timestamp taken when the last room read ended; zero means no room sample yet, so
    /// MediaSampleAgeMs reports 0.
    /// </summary>
    long _mediaSampleTimestamp;
    /// <summary>
    /// Duration of that read. For example, a read that took 80 ms and ended 300 ms ago gives a
    /// sample age of 300 + 80 / 2 = 340 ms.
    /// </summary>
    double _mediaRoundTripMs;

    /// <summary>
    /// Only stores dependencies; nothing is loaded or subscribed until ActivateAsync runs.
    /// </summary>
    public CouncilViewModel(IOnlineServices services, ICouncilCommandStore store, Action<Action> dispatch, Func<Uri, Func<Task<string?>>, CouncilClient>? clientFactory = null) {
        auth = services;
        commands = store;
        this.dispatch = dispatch;
        this.clientFactory = clientFactory;
    }

    /// <summary>Recovery after a connection problem is in progress.</summary>
    public bool IsReconnecting { get; private set; }

    /// <summary>Whether the latest communication failure should show a retry action.</summary>
    public bool HasConnectionProblem => _connectionProblem;

    /// <summary>Access to the room has ended.</summary>
    public bool SessionEnded { get; private set; }

    /// <summary>The user-facing text for a result code.</summary>
    public static string ResultText(string? code) => code switch {
        CouncilCode.LifecyclePolicyChanged => L.CouncilError_LifecyclePolicyChanged,
        CouncilCode.RoomNumberMismatch => L.CouncilError_RoomNumberMismatch,
        CouncilCode.RoomAlreadyClosed => L.CouncilError_RoomAlreadyClosed,
        CouncilCode.RoomAlreadyOpen => L.CouncilError_RoomAlreadyOpen,
        CouncilCode.RoomAdministrativelyClosed => L.CouncilError_RoomAdministrativelyClosed,
        CouncilCode.RoomCannotDelete => L.CouncilError_RoomCannotDelete,
        CouncilCode.RoomCannotRestore => L.CouncilError_RoomCannotRestore,
        CouncilCode.RestoreAlreadyRequested => L.CouncilError_RestoreAlreadyRequested,
        CouncilCode.RestoreWindowExpired => L.CouncilError_RestoreWindowExpired,
        CouncilCode.RestoreApprovalRequired => L.CouncilError_RestoreApprovalRequired,
        CouncilCode.PasswordRequired => L.CouncilError_PasswordRequired,
        CouncilCode.Banned => L.CouncilError_Banned,
        CouncilCode.MembershipPriceChanged => L.CouncilError_MembershipPriceChanged,
        CouncilCode.EconomyPolicyChanged => L.CouncilError_EconomyPolicyChanged,
        CouncilCode.NotPresent => L.CouncilError_NotPresent,
        CouncilCode.TierRequired => L.CouncilError_TierRequired,
        CouncilCode.TierFull => L.CouncilError_TierFull,
        CouncilCode.RocketFuelRequired => L.CouncilError_RocketFuelRequired,
        CouncilCode.RocketDailyLimit => L.CouncilError_RocketDailyLimit,
        CouncilCode.RocketAlreadyClaimed => L.CouncilError_RocketAlreadyClaimed,
        CouncilCode.RocketChestEnded => L.CouncilError_RocketChestEnded,
        CouncilCode.RewardDirectOnly => L.CouncilError_RewardDirectOnly,
        CouncilCode.RewardOnly => L.CouncilError_RewardOnly,
        CouncilCode.UpgradeRosterLimit => L.CouncilError_UpgradeRosterLimit,
        CouncilCode.UpgradeUnavailable => L.CouncilError_UpgradeUnavailable,
        CouncilCode.PriceChanged => L.CouncilError_PriceChanged,
        CouncilCode.ActivityPolicyChanged => L.CouncilError_ActivityPolicyChanged,
        CouncilCode.ActivityChanged => L.CouncilError_ActivityChanged,
        CouncilCode.ActivityRunning => L.CouncilError_ActivityRunning,
        CouncilCode.ActivityEnded => L.CouncilError_ActivityEnded,
        CouncilCode.AlreadyVoted => L.CouncilError_AlreadyVoted,
        CouncilCode.AlreadyRegistered => L.CouncilError_AlreadyRegistered,
        CouncilCode.GameStarted => L.CouncilError_GameStarted,
        CouncilCode.GameNotStarted => L.CouncilError_GameNotStarted,
        CouncilCode.PlayersRequired => L.CouncilError_PlayersRequired,
        CouncilCode.NotPlaying => L.CouncilError_NotPlaying,
        CouncilCode.NotYourTurn => L.CouncilError_NotYourTurn,
        CouncilCode.SpyPlayersRequired => L.CouncilError_SpyPlayersRequired,
        CouncilCode.SeatRequired => L.CouncilError_SeatRequired,
        CouncilCode.GuessPlayersRequired => L.CouncilError_GuessPlayersRequired,
        CouncilCode.CrocodilePlayersRequired => L.CouncilError_CrocodilePlayersRequired,
        CouncilCode.BombPlayersRequired => L.CouncilError_BombPlayersRequired,
        CouncilCode.FruitPlayersRequired => L.CouncilError_FruitPlayersRequired,
        CouncilCode.FruitRemoved => L.CouncilError_FruitRemoved,
        CouncilCode.AlreadyProposed => L.CouncilError_AlreadyProposed,
        CouncilCode.FruitProposalChanged => L.CouncilError_FruitProposalChanged,
        CouncilCode.SurpriseHost => L.CouncilError_SurpriseHost,
        CouncilCode.AlreadyReceived => L.CouncilError_AlreadyReceived,
        CouncilCode.BoxOpened => L.CouncilError_BoxOpened,
        CouncilCode.BoxProposalChanged => L.CouncilError_BoxProposalChanged,
        CouncilCode.ToothPressed => L.CouncilError_ToothPressed,
        CouncilCode.AlreadySolved => L.CouncilError_AlreadySolved,
        CouncilCode.ClueContainsAnswer => L.CouncilError_ClueContainsAnswer,
        CouncilCode.ClueLimit => L.CouncilError_ClueLimit,
        CouncilCode.ActivityTooFast => L.CouncilError_ActivityTooFast,
        CouncilCode.CellOccupied => L.CouncilError_CellOccupied,
        CouncilCode.TurnExpired => L.CouncilError_TurnExpired,
        CouncilCode.TopicLimit => L.CouncilError_TopicLimit,
        CouncilCode.AlreadyQueued => L.CouncilError_AlreadyQueued,
        CouncilCode.QueueFull => L.CouncilError_QueueFull,
        CouncilCode.QueueEmpty => L.CouncilError_QueueEmpty,
        CouncilCode.AlreadyDone => L.CouncilError_AlreadyDone,
        CouncilCode.ProgressPolicyChanged => L.CouncilError_ProgressPolicyChanged,
        CouncilCode.ClubLevelRequired => L.CouncilError_ClubLevelRequired,
        CouncilCode.InsufficientStock => L.CouncilError_InsufficientStock,
        CouncilCode.StockFull => L.CouncilError_StockFull,
        CouncilCode.RewardUnavailable => L.CouncilError_RewardUnavailable,
        CouncilCode.Forbidden => L.CouncilError_Forbidden,
        CouncilCode.Full => L.CouncilError_Full,
        CouncilCode.AlreadyOwned => L.CouncilError_AlreadyOwned,
        CouncilCode.VersionConflict => L.CouncilError_VersionConflict,
        CouncilCode.TooFast => L.CouncilError_TooFast,
        CouncilCode.NotFound => L.CouncilError_NotFound,
        CouncilCode.Unauthorized => L.CouncilError_Unauthorized,
        CouncilCode.Muted => L.CouncilError_Muted,
        CouncilCode.RequestChanged => L.CouncilError_RequestChanged,
        CouncilCode.CountryRequired => L.CouncilError_CountryRequired,
        CouncilCode.InsufficientFunds => L.CouncilError_InsufficientFunds,
        CouncilCode.SeatOccupied => L.CouncilError_SeatOccupied,
        CouncilCode.SeatLocked => L.CouncilError_SeatLocked,
        CouncilCode.GiftLocked => L.Growth_Error_GiftLocked,
        CouncilCode.GiftsFrozen => L.Growth_Error_GiftsFrozen,
        CouncilCode.NotSeated => L.CouncilError_NotSeated,
        CouncilCode.SeatChanged => L.CouncilError_SeatChanged,
        CouncilCode.NobodySeated => L.CouncilError_NobodySeated,
        CouncilCode.InviteUnsupported => L.CouncilError_InviteUnsupported,
        CouncilCode.InvitesClosed => L.CouncilError_InvitesClosed,
        CouncilCode.AlreadyInvited => L.CouncilError_AlreadyInvited,
        CouncilCode.InviteCooling => L.CouncilError_InviteCooling,
        CouncilCode.InviteEnded => L.CouncilError_InviteEnded,
        CouncilCode.NoFreeSeat => L.CouncilError_NoFreeSeat,
        CouncilCode.AlreadySeated => L.CouncilError_AlreadySeated,
        CouncilCode.RequestCooling => L.CouncilError_RequestCooling,
        CouncilCode.SeatsInUse => L.CouncilError_SeatsInUse,
        CouncilCode.ChatRestricted => L.CouncilError_ChatRestricted,
        CouncilCode.BlockedWord => L.CouncilError_BlockedWord,
        CouncilCode.GiftsDisabled => L.CouncilError_GiftsDisabled,
        CouncilCode.StickerNotOwned => L.CouncilError_StickerNotOwned,
        CouncilCode.InvalidMedia => L.CouncilError_InvalidMedia,
        CouncilCode.MediaQuota => L.CouncilError_MediaQuota,
        CouncilCode.MediaMissing => L.CouncilError_MediaMissing,
        CouncilCode.MediaChanged => L.CouncilError_MediaChanged,
        CouncilCode.ShareBusy => L.CouncilError_ShareBusy,
        CouncilCode.ShareUnavailable => L.LoungeVoice_Unavailable,
        CouncilCode.MissingSeatRequest => L.CouncilError_MissingSeatRequest,
        CouncilCode.NoRequest => L.CouncilError_MissingSeatRequest,
        CouncilCode.RequestConflict => L.CouncilError_RequestConflict,
        _ => L.CouncilError_Unknown
    };

    /// <summary>The estimated age of the last applied room sample.</summary>
    public double MediaSampleAgeMs => _mediaSampleTimestamp == 0 ? 0
        : System.Diagnostics.Stopwatch.GetElapsedTime(_mediaSampleTimestamp).TotalMilliseconds + _mediaRoundTripMs / 2;

    /// <summary>A command is in flight.</summary>
    public bool IsBusy => _busy;
    /// <summary>A platform identity exists.</summary>
    public bool Authenticated => auth.Player is not null && !auth.LoginExpired;
    /// <summary>Commands may be submitted.</summary>
    public bool CanAct => Authenticated && !_busy && !_connectionProblem && !IsReconnecting && Pending is null && _lifetime is not null;
    /// <summary>Separately completed gifts may be submitted around pending room actions.</summary>
    public bool CanGift => Authenticated && !_connectionProblem && !IsReconnecting && _lifetime is not null && (Pending is null || _busy);
    /// <summary>The player is a member of the open room.</summary>
    public bool Present => _lifetime is not null && Snapshot is { } room && room.Members.Any(IsActor);
    /// <summary>The directory is loaded.</summary>
    public CouncilDirectory? Directory { get; private set; }
    /// <summary>The current room is loaded.</summary>
    public CouncilSnapshot? Snapshot { get; private set; }
    /// <summary>An unconfirmed command awaits retry.</summary>
    public CouncilCommand? Pending { get; private set; }
    /// <summary>The latest action-specific result, where the room snapshot does not carry it.</summary>
    public CouncilResult? LastResult { get; private set; }
    /// <summary>The joined room.</summary>
    public Guid? RoomId { get; private set; }
    /// <summary>Lobby tab.</summary>
    public string Tab { get; set; } = CouncilCode.MyClubs;
    /// <summary>Lobby country filter.</summary>
    public string? Country { get; set; }
    /// <summary>Lobby and people search text.</summary>
    public string Search { get; set; } = "";
    /// <summary>Lobby page.</summary>
    public int Page { get; set; }
    /// <summary>Current status or error.</summary>
    public string Status { get; private set; } = "";
    /// <summary>Number of applied room snapshots.</summary>
    public long Sampled { get; private set; }
    /// <summary>User-facing command results.</summary>
    public event Action<string>? Announcement;
    /// <summary>A valid seat invitation arrived or ended.</summary>
    public event Action<CouncilSeatInvite, bool>? SeatInviteChanged;
    /// <summary>Temporary state for the current lounge message speech.</summary>
    public CouncilSpeech? Speech { get; set; }
    /// <summary>Seat-specific announcements not owned by a temporary observer.</summary>
    public event Action<string>? SeatRequestAnnouncement;
    /// <summary>A valid conversation message arrived.</summary>
    public event Action? ChatMessageReceived;
    /// <summary>A valid social experience cue should be played.</summary>
    public event Action<GameSound>? SocialSoundRequested;
    /// <summary>A player-directed reward change is highly relevant.</summary>
    public event Action<string>? UrgentActivityAnnouncement;
    /// <summary>The server accepted a mutation.</summary>
    public event Action<CouncilCommand>? CommandAccepted;

    /// <summary>Loads identity and the pending command, connects realtime messaging, refreshes and starts polling.</summary>
    public async Task ActivateAsync(Guid? room = null) {
        // Ends any earlier activation first, so its handlers, lifetime and captured epoch are
        // dropped before new state is set.
        Deactivate();
        RoomId = room;
        Snapshot = null;
        Directory = null;
        Pending = null;
        _fingerprint = "";
        // Deactivate has already advanced _epoch, so the value captured next belongs only to this
        // activation.
        _lifetime = new();
        var epoch = _epoch;
        SessionEnded = false;
        _connectionProblem = false;
        _resumeAfter = default;
        // Deactivate removed any earlier subscription, so this handler is never attached twice.
        auth.Changed += OnAccountChanged;
        await auth.InitializeAsync();
        // A raw epoch check: _actor is not set yet, so Owns could not match here; another
        // activation or Deactivate during initialization makes this one quit without touching
        // state.
        if (epoch != _epoch) return;
        // Identity is fixed here for the whole activation; later account changes are found by
        // comparing against these two fields.
        _actor = auth.Player?.PlayerId;
        _server = auth.Server;
        // Without a valid login, only a sign-in status is shown; no store read, connection or
        // polling happens.
        if (!Authenticated) { Status = L.CouncilState_SignIn; RaiseState(); return; }
        try {
            // A command left unconfirmed by an earlier session is restored as Pending, which keeps
            // CanAct false until RetryAsync resolves it.
            Pending = await commands.ReadAsync(_server!, _actor!.Value);
            if (!Owns(epoch)) return;
            var platform = await auth.GetPlatformAsync();
            if (!Owns(epoch)) return;
            _platform = platform;
            // Handlers are attached only after the ownership check, and Deactivate detaches them
            // through the same _platform field.
            _platform.CouncilChanged += OnCouncilChanged;
            _platform.PublicIdentityChanged += OnPublicIdentityChanged;
            if (room is null) {
                // In the directory, the connection is not awaited; if it is still running,
                // AwaitConnectionAsync (started without await) refreshes again once it completes.
                var connecting = _platform.ConnectAsync(_lifetime.Token);
                if (!connecting.IsCompletedSuccessfully) AwaitConnectionAsync(connecting, epoch);
                await RefreshAsync();
                // Polling starts only while this activation still owns the view model and runs
                // until the lifetime token is cancelled.
                if (Owns(epoch)) PollAsync(epoch, _lifetime.Token);
            }
            else {
                // In a room, realtime is connected before the first read; a connection error is
                // ignored while still owning, so the following refresh reports any problem.
                try { await _platform.ConnectAsync(_lifetime.Token); } catch when (Owns(epoch)) { /* a refresh owns the user-visible error */ }
                if (Owns(epoch)) {
                    await RefreshAsync();
                    if (Owns(epoch)) PollAsync(epoch, _lifetime.Token);
                }
            }
        } catch (Exception ex) {
            // Store or platform errors become the status only for the current owner; a stale
            // activation fails silently.
            if (Owns(epoch)) {
                Status = Message(ex);
                RaiseState();
            }
        }
    }

    /// <summary>Refreshes once optional realtime messaging has connected.</summary>
    async Task AwaitConnectionAsync(Task connecting, int epoch) {
        // A failed optional connection ends quietly; success schedules one more refresh through
        // dispatch, re-checking ownership at that moment.
        try { await connecting; } catch { /* the outer authenticated activation owns room visibility */ return; }
        dispatch(() => { if (Owns(epoch)) _ = RefreshAsync(); });
    }

    /// <summary>Stops timers and polling.</summary>
    public void Deactivate() {
        // The epoch moves first, so every continuation already in flight sees itself as stale
        // before any other state changes.
        _epoch++;
        auth.Changed -= OnAccountChanged;
        if (_platform is not null) _platform.CouncilChanged -= OnCouncilChanged;
        if (_platform is not null) _platform.PublicIdentityChanged -= OnPublicIdentityChanged;
        _platform = null;
        // After cancel and dispose, _lifetime is null, which both Owns and the public guards read
        // as inactive. Snapshot and Directory are not cleared here; the callers that need that
        // clear them.
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        _busy = false;
        IsReconnecting = false;
        // Both refresh tasks are completed so awaiters such as ActivateAsync and PerformAsync do
        // not hang; the refresh loop's finally then finds no matching completion and leaves the
        // fields alone.
        lock (_refreshGate) {
            _refreshing = false;
            _refreshCompletion?.TrySetResult();
            _refreshCompletion = null;
            _queuedRefresh?.TrySetResult();
            _queuedRefresh = null;
        }
    }

    /// <summary>The activation still owns this view model.</summary>
    bool Owns(int epoch) => _lifetime is not null && epoch == _epoch && _actor == auth.Player?.PlayerId && _server == auth.Server && !auth.LoginExpired;

    /// <summary>Invalidates an open room after the now-active account changes.</summary>
    void OnAccountChanged() => dispatch(InvalidateAccount);

    /// <summary>Clears all room state when the active account or server no longer matches.</summary>
    void InvalidateAccount() {
        // The same identity test as Owns without the epoch: if the account and server still match
        // and the login is valid, a Changed event leaves the room open.
        if (_actor == auth.Player?.PlayerId && _server == auth.Server && !auth.LoginExpired) return;
        Deactivate();
        Snapshot = null;
        Directory = null;
        Pending = null;
        _fingerprint = "";
        Status = L.CouncilState_AccountChanged;
        RaiseState();
    }

    /// <summary>Creates the authenticated endpoint client used by the account's server coordinator.</summary>
    CouncilClient CreateClient(Guid actor, Uri server) {
        // The token provider checks identity before and after the await, so a token fetched while
        // the account switched yields null instead of belonging to the other player.
        async Task<string?> AccessToken() {
            if (auth.Player?.PlayerId != actor || server != auth.Server || auth.LoginExpired) return null;
            var access = await auth.AccessTokenAsync();
            return auth.Player?.PlayerId == actor && server == auth.Server && !auth.LoginExpired ? access : null;
        }
        // The factory, when supplied, receives the same server and token provider as the direct
        // constructor.
        return clientFactory is null
            ? new CouncilClient(server, AccessToken)
            : clientFactory(server, AccessToken);
    }

    /// <summary>Ends the room on lost access; otherwise records a connection problem.</summary>
    void HandleFailure(Exception ex) {
        // These codes mean access is over: the room is deactivated, marked ended, its snapshot
        // cleared and the reason announced. For every other error, state is kept and only the
        // connection problem flag is set.
        if (ex is CouncilClientException { Code: CouncilCode.Banned or CouncilCode.NotFound or CouncilCode.NotPresent or CouncilCode.Unauthorized or CouncilCode.Full }) {
            Status = Message(ex);
            Deactivate();
            SessionEnded = true;
            Snapshot = null;
            Raise(nameof(Snapshot));
            Announcement?.Invoke(Status);
            return;
        }
        _connectionProblem = true;
        // Inside a room the status is a generic unreachable text; in the directory it is the
        // mapped exception message.
        Status = RoomId.HasValue ? L.CouncilState_Unreachable : Message(ex);
    }

    /// <summary>One authenticated server-paged social list page; null means stale or unavailable.</summary>
    public async Task<CouncilPeoplePage?> ReadPeopleAsync(string kind, string? search = null, Guid? after = null) {
        // Needs an open room and an active lifetime; otherwise returns null without a request.
        if (_actor is not { } actor || _server is not { } server || RoomId is not { } room || _lifetime is null) return null;
        var epoch = _epoch;
        try {
            using var client = CreateClient(actor, server);
            var page = await client.PeopleAsync(room, kind, search, after, _lifetime.Token);
            // The page is dropped when the activation or account changed during the request.
            return Owns(epoch) ? page : null;
        } catch (Exception ex) {
            // Errors set the status only for the current owner, and the method still returns null.
            if (Owns(epoch)) {
                Status = Message(ex);
                RaiseState();
            }
            return null;
        }
    }

    /// <summary>A realtime message invalidates the current bounded room snapshot.</summary>
    void OnCouncilChanged() => dispatch(RefreshNow);

    /// <summary>Refreshes the room when a changed public identity appears in it.</summary>
    void OnPublicIdentityChanged(Guid player) => dispatch(() => {
        // Runs inside dispatch, so it reads the Snapshot current at that moment; with no room
        // loaded, nothing happens.
        if (Snapshot is not { } room) return;
        // Any appearance of the player as member, ranked player, registered member, banned player
        // or owner triggers a refresh; overlapping refreshes merge in RefreshAsync.
        if (room.Members.Any(m => m.PlayerId == player) || room.Ranking.Any(r => r.PlayerId == player)
            || room.RegisteredMembers?.Any(m => m.PlayerId == player) == true
            || room.Banned.Any(m => m.PlayerId == player) || room.Room.OwnerId == player)
            _ = RefreshAsync();
        // Message authors also trigger ApplyIdentityAsync, because older messages kept by the
        // merge in ReadOnceAsync keep the Name they were stored with.
        if (room.Messages.Any(m => m.PlayerId == player)) {
            _ = RefreshAsync();
            // Captures the epoch at dispatch time so the profile result is dropped if the
            // activation ends meanwhile.
            _ = ApplyIdentityAsync(player, _epoch);
        }
    });

    /// <summary>Reads the changed public identity and renames the player's visible messages.</summary>
    async Task ApplyIdentityAsync(Guid player, int epoch) {
        try {
            // ReadProfileAsync already returns null for a stale activation; the checks below
            // repeat this after the await.
            var view = await ReadProfileAsync(player);
            if (!Owns(epoch) || view is null || _server is null) return;
            var identities = PublicIdentityState.For(auth);
            // The fetched view is recorded for this server before the name lookup below reads it
            // back.
            identities.Observe(_server, view);
            dispatch(() => {
                // Applied inside dispatch against whatever Snapshot is current then, not the one
                // seen when the profile was requested.
                if (!Owns(epoch) || Snapshot is not { } d) return;
                var playerName = identities.Name(_server, player)!;
                // Only Name changes, and only on messages from that player; the rest of the
                // snapshot is copied unchanged into a new record.
                Snapshot = d with { Messages = [.. d.Messages.Select(m => m.PlayerId == player ? m with { Name = playerName } : m)] };
                Raise(nameof(Snapshot));
            });
        } catch {
            // Retained names remain available until the next refresh.
        }
    }

    /// <summary>Starts a coalesced refresh.</summary>
    void RefreshNow() => _ = RefreshAsync();

    /// <summary>Requests a coalesced room or directory read.</summary>
    public Task RefreshAsync() {
        // Coalescing: if calls A, B and C arrive while A's read runs, A waits on its own
        // completion while B and C share one queued task. That makes two reads for three calls.
        TaskCompletionSource completion;
        int epoch;
        lock (_refreshGate) {
            // Not activated or not signed in: returns an already completed task and reads nothing.
            if (_actor is null || _server is null || _lifetime is null) return Task.CompletedTask;
            if (_refreshing) {
                // RunContinuationsAsynchronously keeps awaiters from running inline inside
                // TrySetResult, which is called in several places, some under the lock.
                _queuedRefresh ??= new(TaskCreationOptions.RunContinuationsAsynchronously);
                return _queuedRefresh.Task;
            }
            // Claims the read slot under the lock, so only one RunRefreshesAsync loop exists at a
            // time.
            _refreshing = true;
            epoch = _epoch;
            completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
            _refreshCompletion = completion;
        }
        // The loop is started without await; it alone completes the returned task.
        _ = RunRefreshesAsync(epoch, completion);
        return completion.Task;
    }

    /// <summary>Serial request generations; epoch/account reads never cross account boundaries.</summary>
    async Task RunRefreshesAsync(int epoch, TaskCompletionSource completion) {
        try {
            // Each pass does one read, then serves whatever was queued while it ran; ownership
            // loss stops the loop.
            while (Owns(epoch)) {
                await ReadOnceAsync(epoch);
                TaskCompletionSource? queued;
                lock (_refreshGate) {
                    // Under the lock, the queued task becomes the current completion and
                    // _refreshing stays true only if there is more to read; callers arriving after
                    // this queue a fresh task.
                    queued = Owns(epoch) ? _queuedRefresh : null;
                    if (Owns(epoch)) {
                        _queuedRefresh = null;
                        _refreshCompletion = queued;
                        _refreshing = queued is not null;
                    }
                }
                // Awaiters of this generation are released right after their read, before the next
                // generation starts.
                completion.TrySetResult();
                if (queued is null) break;
                completion = queued;
            }
        } finally {
            // Still holding the current completion here means the loop stopped early, for example
            // on lost ownership, so it clears the flags and releases queued callers; after a
            // normal end or a Deactivate nothing matches.
            lock (_refreshGate)
                if (ReferenceEquals(_refreshCompletion, completion)) {
                    _refreshing = false;
                    _refreshCompletion = null;
                    _queuedRefresh?.TrySetResult();
                    _queuedRefresh = null;
                }
            // Always completes the last generation handled, so no awaiter is left waiting.
            completion.TrySetResult();
        }
    }

    /// <summary>Reads the open room.</summary>
    Task<CouncilSnapshot> ReadRoomAsync(CouncilClient client, Guid room, int epoch, CancellationToken ct) => client.ReadAsync(room, null, ct);

    /// <summary>One authenticated endpoint read and immutable state apply.</summary>
    async Task ReadOnceAsync(int epoch) {
        // Every field is captured once so a switch during the awaits cannot mix two accounts in
        // one read.
        if (!Owns(epoch) || _actor is not { } actor || _server is not { } server || _lifetime is not { } lifetime) return;
        try {
            using var client = CreateClient(actor, server);
            // Timestamps around the read give the round trip that MediaSampleAgeMs later adds
            // (halved) to the elapsed time.
            var sampleStarted = System.Diagnostics.Stopwatch.GetTimestamp();
            // A room read when RoomId is set; otherwise the directory is read with the current
            // Tab, Country, Search and Page.
            object view = RoomId is { } room
                ? await ReadRoomAsync(client, room, epoch, lifetime.Token)
                : await client.DirectoryAsync(Tab, Country, Search, Page, lifetime.Token);
            if (!Owns(epoch)) return;
            // Out-of-order responses are dropped: if the current snapshot of the same room and
            // viewer is version 12 and this one is 11, nothing is applied.
            if (view is CouncilSnapshot candidate && Snapshot is { } current && current.Room.Id == candidate.Room.Id
                && current.ViewerId == candidate.ViewerId && candidate.Room.Version < current.Room.Version) return;
            var sampleEnded = System.Diagnostics.Stopwatch.GetTimestamp();
            var elapsed = System.Diagnostics.Stopwatch.GetElapsedTime(sampleStarted, sampleEnded);
            // The fingerprint is computed on the thread pool and can be cancelled with the
            // lifetime.
            var fingerprint = await Task.Run(() => CouncilSnapshotFingerprint.Of(view), lifetime.Token);
            if (!Owns(epoch)) return;
            // Checked again because the await above allowed another apply or LoadOlderAsync to
            // replace Snapshot.
            if (view is CouncilSnapshot candidateForApply && Snapshot is { } currentForApply
                && currentForApply.Room.Id == candidateForApply.Room.Id
                && currentForApply.ViewerId == candidateForApply.ViewerId
                && candidateForApply.Room.Version < currentForApply.Room.Version) return;
            // Any successful read ends recovery and clears the connection problem; the old
            // recovery flag picks the restored announcement below.
            var wasRecovering = IsReconnecting;
            IsReconnecting = false;
            _connectionProblem = false;
            if (view is CouncilSnapshot d) {
                // Timing is recorded only for room snapshots, not directory pages.
                _mediaRoundTripMs = elapsed.TotalMilliseconds;
                _mediaSampleTimestamp = sampleEnded;
                // All diffs are computed against the previous Snapshot before it is replaced;
                // after the assignment below they would compare d with itself.
                var socialSounds = SocialSoundCues.CouncilChanges(Snapshot, d);
                var incomingBubbles = CouncilAnnouncements.IncomingMessages(Snapshot, d).Length != 0;
                var seatRequests = CouncilAnnouncements.SeatRequests(Snapshot, d);
                // With no speech setting, CouncilSpeech.All is passed.
                var events = CouncilAnnouncements.Changes(Snapshot, d, false, false, Speech ?? CouncilSpeech.All);
                var arrivedInvite = CouncilInvites.Arrived(Snapshot, d);
                var endedInvite = CouncilInvites.Ended(Snapshot, d);
                var ticTacToeEvents = CouncilAnnouncements.TicTacToeChanges(Snapshot, d);
                var spyEvents = CouncilSpyText.Changes(Snapshot, d);
                var guessEvents = CouncilGuessText.Changes(Snapshot, d);
                var crocodileEvents = CouncilCrocodileText.Changes(Snapshot, d);
                var bombEvents = CouncilBombText.Changes(Snapshot, d);
                var fruitEvents = CouncilFruitText.Changes(Snapshot, d);
                var diceEvents = CouncilDiceText.Changes(Snapshot, d);
                var surpriseEvents = CouncilSurpriseText.Changes(Snapshot, d);
                var shareEvents = CouncilShareText.Changes(Snapshot, d);
                // Merge only when the new window starts above the old one for the same room, that
                // is, the server's bounded window no longer includes messages the client already
                // holds.
                if (Snapshot is { } preservedOlderMessages
                    && preservedOlderMessages.Room.Id == d.Room.Id
                    && preservedOlderMessages.Messages.Length != 0 && d.Messages.Length != 0
                    && preservedOlderMessages.Messages[0].Sequence < d.Messages[0].Sequence) {
                    // Preserved messages are only those strictly below the lowest sequence in the
                    // new window, so the server's copy wins for any overlap.
                    var window = d.Messages.Min(message => message.Sequence);
                    var preservedMessages = preservedOlderMessages.Messages
                        .Where(message => message.Sequence < window);
                    // Messages at or below ClearedThrough and messages from blocked players are
                    // removed; sequence numbers are made unique and sorted ascending.
                    var mergedMessages = preservedMessages.Concat(d.Messages)
                        .Where(message => message.Sequence > d.ClearedThrough && !(d.BlockedPlayers ?? []).Contains(message.PlayerId))
                        .DistinctBy(message => message.Sequence)
                        .OrderBy(message => message.Sequence).ToArray();
                    // For example, 150 preserved plus 100 new gives 250: the last 200 are kept and
                    // OlderMessages becomes the first kept sequence. With 200 or fewer, the
                    // previous OlderMessages cursor is kept.
                    var bounded = mergedMessages.Length > RetainedMessages;
                    mergedMessages = mergedMessages.TakeLast(RetainedMessages).ToArray();
                    d = d with { Messages = mergedMessages, OlderMessages = bounded ? mergedMessages[0].Sequence : preservedOlderMessages.OlderMessages };
                }
                // The new snapshot is in place before any event fires, so handlers see the applied
                // state.
                Snapshot = d;
                foreach (var sound in socialSounds)
                    SocialSoundRequested?.Invoke(sound);
                // Fires when an invite arrived or one ended; the invite argument can be null when
                // only the end is reported.
                if (arrivedInvite is not null || endedInvite)
                    SeatInviteChanged?.Invoke(arrivedInvite!, endedInvite);
                foreach (var text in seatRequests)
                    SeatRequestAnnouncement?.Invoke(text);
                if (incomingBubbles)
                    ChatMessageReceived?.Invoke();
                // All surprise texts become one announcement, urgent when the viewer is the host,
                // in the queue, or a recipient of a box.
                if (surpriseEvents.Length != 0) {
                    var text = string.Join(UiText.SentenceSeparator, surpriseEvents);
                    if (d.Activities?.Surprise is { } mysterious && (mysterious.Host.PlayerId == d.ViewerId
                        || mysterious.Queue.Any(person => person.PlayerId == d.ViewerId)
                        || mysterious.Boxes.Any(box => box.Recipient?.PlayerId == d.ViewerId)))
                        UrgentActivityAnnouncement?.Invoke(text);
                    else
                        Announcement?.Invoke(text);
                }
                // General room changes are announced one by one, never as urgent.
                foreach (var text in events) Announcement?.Invoke(text);
                // Tic-tac-toe texts are urgent when the viewer holds a player slot; slots can be
                // null, hence the null-conditional.
                if (ticTacToeEvents.Length != 0) {
                    var text = string.Join(UiText.SentenceSeparator, ticTacToeEvents);
                    if (d.Activities?.TicTacToe?.Players.Any(person => person?.PlayerId == d.ViewerId) == true)
                        UrgentActivityAnnouncement?.Invoke(text);
                    else
                        Announcement?.Invoke(text);
                }
                // Spy texts are urgent for any listed player, alive or not.
                if (spyEvents.Length != 0) {
                    var text = string.Join(UiText.SentenceSeparator, spyEvents);
                    if (d.Activities?.Spy?.Players.Any(person => person.PlayerId == d.ViewerId) == true)
                        UrgentActivityAnnouncement?.Invoke(text);
                    else
                        Announcement?.Invoke(text);
                }
                // Guess texts are urgent for any listed player, active or not.
                if (guessEvents.Length != 0) {
                    var text = string.Join(UiText.SentenceSeparator, guessEvents);
                    if (d.Activities?.Guess?.Players.Any(person => person.PlayerId == d.ViewerId) == true)
                        UrgentActivityAnnouncement?.Invoke(text);
                    else
                        Announcement?.Invoke(text);
                }
                // Crocodile texts follow the same rule: urgent for any listed player.
                if (crocodileEvents.Length != 0) {
                    var text = string.Join(UiText.SentenceSeparator, crocodileEvents);
                    if (d.Activities?.Crocodile?.Players.Any(person => person.PlayerId == d.ViewerId) == true)
                        UrgentActivityAnnouncement?.Invoke(text);
                    else
                        Announcement?.Invoke(text);
                }
                // Bomb texts are urgent for any listed player.
                if (bombEvents.Length != 0) {
                    var text = string.Join(UiText.SentenceSeparator, bombEvents);
                    if (d.Activities?.Bomb?.Players.Any(person => person.PlayerId == d.ViewerId) == true)
                        UrgentActivityAnnouncement?.Invoke(text);
                    else
                        Announcement?.Invoke(text);
                }
                // Fruit texts are urgent for the host as well as for listed players.
                if (fruitEvents.Length != 0) {
                    var text = string.Join(UiText.SentenceSeparator, fruitEvents);
                    if (d.Activities?.Fruit is { } selected && (selected.Host.PlayerId == d.ViewerId
                        || selected.Players.Any(person => person.PlayerId == d.ViewerId)))
                        UrgentActivityAnnouncement?.Invoke(text);
                    else
                        Announcement?.Invoke(text);
                }
                // Dice texts are always a normal announcement.
                if (diceEvents.Length != 0)
                    Announcement?.Invoke(string.Join(UiText.SentenceSeparator, diceEvents));
                // Share texts are announced one by one, never urgent.
                foreach (var text in shareEvents) Announcement?.Invoke(text);
                // Counts applied room snapshots only; directory reads and dropped stale versions
                // do not count.
                Sampled++;
            } else { Directory = (CouncilDirectory)view; Raise(nameof(Directory)); }
            // A changed fingerprint raises Snapshot and Effects for either view kind; an unchanged
            // room view raises only Text.
            if (_fingerprint != fingerprint) {
                _fingerprint = fingerprint;
                Raise(nameof(Snapshot));
                Raise("Effects");
            } else if (view is CouncilSnapshot) Raise("Text");
            // A pending command keeps its notice; otherwise the status is cleared unless a command
            // is in flight, so a Sending text is not wiped mid-send.
            if (Pending is not null) Status = L.CouncilState_Pending;
            else if (!_busy) Status = "";
            // After recovery, the announcement depends on whether the actor's member entry lacks a
            // seat and whether a command is still pending.
            if (wasRecovering) {
                var me = Snapshot?.Members.FirstOrDefault(member => member.PlayerId == actor);
                var baseStatus = me?.Seat is null ? L.CouncilState_RestoredSeat : L.CouncilState_Restored;
                Status = Pending is null ? baseStatus : L.CouncilState_RestoredPending;
                Announcement?.Invoke(Status);
            }
            RaiseState();
        } catch (Exception ex) {
            // Failures change state only for the current owner.
            if (Owns(epoch)) {
                HandleFailure(ex);
                RaiseState();
            }
        }
    }

    /// <summary>Ticks every second: sends periodic heartbeats and requests quiet or activity-driven refreshes.</summary>
    async Task PollAsync(int epoch, CancellationToken ct) {
        try {
            var polls = 0;
            // Seeded with the current state so the first tick does not count as recovery unless
            // the connection came up in between.
            _realtimeHealthy = _platform?.ConnectionState == SessionConnectionState.Connected;
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(MediaPollSeconds));
            // The loop ends when the token is cancelled, which surfaces as
            // OperationCanceledException, or when ownership is lost.
            while (await timer.WaitForNextTickAsync(ct) && Owns(epoch)) {
                try {
                    polls++;
                    // Heartbeat on every 20th tick counted from activation.
                    var heartbeat = polls % MediaHeartbeatPolls == 0;
                    var realtime = _platform?.ConnectionState == SessionConnectionState.Connected;
                    // Recovery is the tick on which realtime becomes connected after not being
                    // connected on the previous tick.
                    var recovering = realtime && !_realtimeHealthy;
                    _realtimeHealthy = realtime;
                    // Quiet refreshes apply only to rooms. For example, connected at tick 30 gives
                    // 30 % 10 = 0, so it refreshes; disconnected at tick 7 gives 7 % 2 = 1, so it
                    // does not.
                    var quiet = RoomId.HasValue && (recovering || polls % (realtime ? QuietPollSeconds : FallbackPollSeconds) == 0);
                    // The heartbeat is sent from the timer loop itself; its errors reach the
                    // per-tick catch below.
                    if (heartbeat && RoomId is { } room && _actor is { } actor && _server is { } server) {
                        using var client = CreateClient(actor, server);
                        await client.HeartbeatAsync(room, ct);
                    }
                    // Game states come from the current Snapshot; a game the viewer is actively
                    // playing forces a refresh on every tick.
                    var tictactoe = Snapshot?.Activities?.TicTacToe;
                    var spy = Snapshot?.Activities?.Spy;
                    var guess = Snapshot?.Activities?.Guess;
                    var crocodile = Snapshot?.Activities?.Crocodile;
                    var bomb = Snapshot?.Activities?.Bomb;
                    var fruit = Snapshot?.Activities?.Fruit;
                    // A refresh happens on heartbeat, quiet tick, or when the viewer is a player
                    // in tic-tac-toe, alive in spy clues or voting, active in guess, crocodile or
                    // bomb, or host or playing player in fruit.
                    if (heartbeat || quiet || (tictactoe?.Phase == CouncilCode.PhasePlaying && tictactoe.Players.Any(person => person?.PlayerId == _actor))
                        || (spy?.Phase is CouncilCode.PhaseClues or CouncilCode.PhaseVoting && spy.Players.Any(person => person.PlayerId == _actor && person.Alive))
                        || (guess?.Phase == CouncilCode.PhasePlaying && guess.Players.Any(person => person.PlayerId == _actor && person.Active))
                        || (crocodile?.Phase == CouncilCode.PhasePlaying && crocodile.Players.Any(person => person.PlayerId == _actor && person.Active))
                        || (bomb?.Phase == CouncilCode.PhasePlaying && bomb.Players.Any(person => person.PlayerId == _actor && person.Active))
                        || (fruit?.Phase == CouncilCode.PhasePlaying && (fruit.Host.PlayerId == _actor
                            || fruit.Players.Any(person => person.PlayerId == _actor && person.Status == CouncilCode.PhasePlaying)))) {
                        // The refresh is marshalled through dispatch and checks ownership again at
                        // that point.
                        dispatch(() => { if (Owns(epoch)) _ = RefreshAsync(); });
                    }
                } catch (Exception ex) {
                    // One tick's failure never stops the loop; handling runs through dispatch for
                    // the current owner only.
                    dispatch(() => {
                        if (!Owns(epoch)) return;
                        // NotPresent here triggers a refresh instead of HandleFailure, which would
                        // end the session for that code.
                        if (ex is CouncilClientException { Code: CouncilCode.NotPresent }) {
                            _ = RefreshAsync();
                            return;
                        }
                        HandleFailure(ex);
                        RaiseState();
                    });
                }
            }
        } catch (OperationCanceledException) {
        }
    }

    /// <summary>Submits a mutation with a durable idempotency identifier for retry.</summary>
    public async Task<CouncilResult?> PerformAsync(CouncilCommand command, bool retry = false, bool quiet = false, bool awaitRefresh = true) {
        // One command at a time; a Pending command blocks new ones, and only a retry may proceed.
        if (_busy || _lifetime is null || !retry && Pending is not null) return null;
        if (_actor is not { } actor || _server is not { } server) return null;
        var ct = _lifetime.Token;
        // The key combines actor and the server-derived value, so instances sharing an account and
        // server serialize their commands.
        var gate = Gates.GetOrAdd(actor + ":" + CouncilSpyCode.Room(server), _ => new(1, 1));
        // Waits up to 15 seconds; on timeout the gate was never acquired, so null is returned
        // without releasing it.
        if (!await gate.WaitAsync(TimeSpan.FromSeconds(15), ct)) { Status = L.CouncilState_Pending; return null; }
        // Captured after the gate, so the finally block resets state only if this activation still
        // owns the view model.
        var epoch = _epoch;
        _busy = true;
        Raise("Text");
        Status = retry ? L.CouncilState_Confirming : L.CouncilState_Sending;
        CouncilResult? result = null;
        // RequestId stays fixed across retries for idempotency, while each send gets a new attempt
        // identifier.
        var attemptId = Guid.NewGuid().ToString();
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        // Retries last at least one second in total: a retry finishing in 300 ms waits another 700
        // ms in the finally block.
        var retryAfter = retry ? TimeSpan.FromMilliseconds(1000) : TimeSpan.Zero;
        string? failureCode = null;
        TimeSpan failureRetryAfter = TimeSpan.Zero;
        Exception? endpointError = null;
        try {
            // The store decides: a different stored request replaces the command when retrying;
            // otherwise it becomes Pending and nothing is sent.
            var stored = await commands.ReadAsync(server, actor);
            // After each await, a switched account or server ends the method; the finally block
            // still runs and releases the gate.
            if (_actor != actor || _server != server) return null;
            if (stored is not null && stored.RequestId != command.RequestId) {
                if (retry) {
                    command = stored;
                    attemptId = Guid.NewGuid().ToString();
                }
                else {
                    if (Pending?.RequestId != stored.RequestId) {
                        Pending = stored; Status = L.CouncilState_Pending;
                    }
                    return null;
                }
            }
            using var client = CreateClient(actor, server);
            // RequestedAt is stamped with the current UTC time on every send, including retries.
            result = await client.CommandAsync(command with { RequestedAt = DateTimeOffset.UtcNow }, attemptId, ct);
            if (_actor != actor || _server != server) return null;
            // The stored command is cleared before Pending and the status change, so a crash
            // afterwards cannot resend it.
            await commands.WriteAsync(server, actor, null);
            Pending = null;
            LastResult = result;
            Status = L.CouncilState_Saved;
            // With awaitRefresh, the coalesced refresh finishes first; _busy is still true then,
            // so ReadOnceAsync keeps the Saved status.
            if (awaitRefresh) await RefreshAsync();
            Raise(nameof(Snapshot));
            // Create, Join and Leave raise CommandAccepted; the seat request and invite actions
            // raise SeatInviteChanged with the invite from the result.
            if (command.Action is CouncilAction.Create or CouncilAction.Join or CouncilAction.Leave)
                CommandAccepted?.Invoke(command);
            else if (command.Action is CouncilAction.RequestSeat or CouncilAction.GrantSeat or CouncilAction.DenySeat or CouncilAction.InviteSeat or CouncilAction.CancelSeatInvite or CouncilAction.AnswerSeatInvite)
                SeatInviteChanged?.Invoke(result.SeatInvite!, result.SeatInviteEnded);
            // Create reads once more after the first refresh.
            if (command.Action == CouncilAction.Create) await RefreshAsync();
            // Quiet commands clear the status; without awaitRefresh it stays Saved only when the
            // outcome is the Pending code. The resulting status, possibly empty, is announced.
            if (quiet) Status = "";
            else if (!awaitRefresh) Status = result.Outcome == CouncilCode.Pending ? L.CouncilState_Saved : "";
            Announcement?.Invoke(Status);
            return result;
        } catch (CouncilClientException ex) when (ex.Delivery == CouncilDelivery.Accepted && CouncilClient.IsTransient(ex)) {
            if (_actor != actor || _server != server) return null;
            await commands.WriteAsync(server, actor, new CouncilCommand(command.RequestId, command.Action, command.CouncilId) { AlreadyConfirmed = true });
            Pending = new CouncilCommand(command.RequestId, command.Action, command.CouncilId) { AlreadyConfirmed = true };
            failureCode = ex.Code;
            failureRetryAfter = ex.RetryAfter ?? TimeSpan.FromMilliseconds(1000);
            endpointError = ex;
        } catch (CouncilClientException ex) when (ex.Code is CouncilCode.Full or CouncilCode.IdempotencyMismatch or CouncilCode.CommandAmbiguous
            or CouncilCode.Unauthorized or CouncilCode.Muted or CouncilCode.RequestChanged) {
            if (_actor != actor || _server != server) return null;
            await commands.WriteAsync(server, actor, null);
            Pending = null;
            failureCode = ex.Code;
            failureRetryAfter = ex.RetryAfter ?? TimeSpan.Zero;
            endpointError = ex;
        } catch (Exception ex) when (_actor == actor && _server == server && !ct.IsCancellationRequested) {
            await commands.WriteAsync(server, actor, command);
            Pending = command;
            failureCode = CouncilCode.CommandAmbiguous;
            failureRetryAfter = TimeSpan.FromSeconds(1);
            endpointError = ex;
        } finally {
            // Enforces the minimum retry duration set above.
            var remaining = retryAfter - stopwatch.Elapsed;
            if (remaining > TimeSpan.Zero) await Task.Delay(remaining);
            // Only the activation that started the command resets _busy and the status.
            if (_epoch == epoch) {
                _busy = false;
                if (failureCode is not null) {
                    Status = ResultText(failureCode);
                    // The spoken failure is non-empty only for quiet commands when the spy text
                    // checks for this snapshot and code all pass; the visible status goes through
                    // CouncilSpyText.Visible.
                    var failureSpeech = quiet && CouncilSpyText.DirectlyMentions(Snapshot)
                        && (CouncilSpyText.VoteCode(failureCode) || failureCode is CouncilCode.SpyVoteChanged or CouncilCode.SpyPlayersRequired)
                        ? Status : "";
                    Status = CouncilSpyText.Visible(Status);
                    // Announcement and state refresh wait for the retry-after: the server value,
                    // or 1 second for transient and ambiguous failures, 0 for final ones.
                    if (failureRetryAfter > TimeSpan.Zero) await Task.Delay(failureRetryAfter);
                    if (_epoch == epoch) Announcement?.Invoke(failureSpeech);
                }
                if (_epoch == epoch) {
                    if (endpointError is not null)
                        Announcement?.Invoke(L.CouncilState_ConfirmHint);
                    RaiseState();
                }
            }
            // Reached only after the gate was acquired, so each acquire has exactly one release.
            gate.Release();
        }
        // Reached after one of the three failure catches; the result text is announced again
        // unless the activation changed.
        if (_epoch != epoch) return null;
        Announcement?.Invoke(failureCode is null ? L.CouncilState_NotSent : ResultText(failureCode));
        return null;
    }

    /// <summary>Retries the saved unconfirmed command.</summary>
    public Task<CouncilResult?> RetryAsync() => Pending is { } c ? PerformAsync(c, true) : Task.FromResult<CouncilResult?>(null);

    /// <summary>Applies an image edit to the open room.</summary>
    public Task<CouncilResult?> EditMediaAsync(CouncilMediaEdit edit) => RoomId is { } room
        ? PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.Media, room, null, null, null, null, null, 1, null, null, null, null, null,
            edit, null, null, null, null, null, null, null, null, null))
        : Task.FromResult<CouncilResult?>(null);

    /// <summary>Uploads an image under a content-derived identifier and applies it to the open room.</summary>
    public async Task UploadMediaAsync(Guid viewer, string kind, string name, byte[] bytes) {
        // Guards: commands allowed, viewer is the actor, room and media loaded, and lifetime
        // active.
        if (!CanAct || viewer != _actor || _actor is not { } actor || _server is not { } server || RoomId is not { } room
            || _lifetime is null || Snapshot?.Media is not { } media) return;
        var epoch = _epoch;
        var ct = _lifetime.Token;
        // The media revision seen before the upload is passed into the later edit.
        var revision = media.Revision;
        // The identifier is deterministic: the first 16 bytes of a SHA-256 over actor, room, kind,
        // name and the hex content hash. Uploading the same bytes under the same name gives the
        // same Guid.
        var hash = SHA256.HashData(bytes);
        var key = Encoding.UTF8.GetBytes($"{actor:N}:{room:N}:{kind}:{name}:{Convert.ToHexString(hash)}");
        var id = new Guid(SHA256.HashData(key).AsSpan(0, 16));
        // _busy is set directly, without the gate, so CanAct is false for the whole upload.
        _busy = true;
        Status = L.CouncilState_Uploading;
        RaiseState();
        CouncilMediaItem? uploaded = null;
        try {
            using var client = CreateClient(actor, server);
            uploaded = await client.UploadMediaAsync(room, id, kind, name, bytes, ct);
            // The server must return the same id and kind; a mismatch goes through the failure
            // path as an HttpRequestException.
            if (uploaded.Id != id || uploaded.Kind != kind) throw new HttpRequestException(L.CouncilState_WrongFile);
        } catch (Exception ex) {
            // Any failure discards the upload result, so no edit follows.
            uploaded = null;
            if (Owns(epoch)) {
                Status = Message(ex);
                Announcement?.Invoke(Status);
            }
        } finally {
            // _busy is cleared before the edit because PerformAsync returns null immediately while
            // it is set.
            if (Owns(epoch)) {
                _busy = false;
                RaiseState();
            }
        }
        if (uploaded is not null && Owns(epoch)) {
            // Kind "avatar" edits the avatar; any other kind edits the background, using the
            // uploaded id and the captured revision.
            var result = await EditMediaAsync(new CouncilMediaEdit(kind == "avatar" ? "avatar" : "background", id, 0, revision, null));
            // The review notice appears only when the edit succeeded and the server flagged the
            // upload for review.
            if (Owns(epoch) && result?.Success == true && uploaded.PendingReview) {
                Status = L.Safety_ImagePending;
                Announcement?.Invoke(Status);
                RaiseState();
            }
        }
    }

    /// <summary>Reads one room image; null means unavailable or stale.</summary>
    public async Task<byte[]?> ReadMediaAsync(Guid id) {
        // Returns null when inactive; there is no catch, so request errors reach the caller.
        if (_actor is not { } actor || _server is not { } server || RoomId is not { } room || _lifetime is null) return null;
        var epoch = _epoch;
        using var client = CreateClient(actor, server);
        var bytes = await client.MediaAsync(room, id, _lifetime.Token);
        return Owns(epoch) ? bytes : null;
    }

    /// <summary>Loads one public profile page; null means unavailable or stale.</summary>
    public async Task<PlayerProfileView?> ReadProfileAsync(Guid player) {
        // Needs a signed-in actor, a server and an active lifetime.
        if (_actor is null || _server is not { } server || _lifetime is null) return null;
        var epoch = _epoch;
        // The token provider checks ownership before and after fetching, yielding null once the
        // activation is stale.
        var growth = new GrowthClient(server, async () => {
            if (!Owns(epoch)) return null;
            var access = await auth.AccessTokenAsync();
            return Owns(epoch) ? access : null;
        });
        try {
            var view = await growth.ProfileAsync(player, _lifetime.Token);
            return Owns(epoch) ? view : null;
        } finally { growth.Dispose(); }
    }

    /// <summary>Retains the same latest revision while reading message bounds below the lowest bounded message.</summary>
    public async Task LoadOlderAsync() {
        // Nothing to load without an OlderMessages cursor in the current snapshot.
        if (_actor is not { } actor || _server is not { } server || Snapshot?.OlderMessages is not { } before || _lifetime is null) return;
        var epoch = _epoch;
        try {
            using var client = CreateClient(actor, server);
            // Reads the same room with the cursor as the upper bound for older messages.
            var page = await client.ReadAsync(Snapshot.Room.Id, before, _lifetime.Token);
            if (Owns(epoch) && Snapshot is { } current) {
                // The higher ClearedThrough wins, so a clear seen by either read hides messages
                // from both.
                var cleared = Math.Max(page.ClearedThrough, current.ClearedThrough);
                var merged = current;
                // Older page and current messages are merged, filtered by the cleared mark and
                // blocked players, made unique by sequence and sorted.
                merged = merged with {
                    Messages = [.. page.Messages.Concat(current.Messages).Where(message => message.Sequence > cleared && !(current.BlockedPlayers ?? []).Contains(message.PlayerId))
                    .DistinctBy(message => message.Sequence).OrderBy(message => message.Sequence)],
                    OlderMessages = page.OlderMessages is { } olderBefore && olderBefore > cleared ? page.OlderMessages : null,
                    ClearedThrough = cleared
                };
                Snapshot = merged;
                Raise(nameof(Snapshot));
            }
        } catch (Exception ex) {
            if (Owns(epoch)) {
                Status = Message(ex);
                RaiseState();
            }
        }
    }

    /// <summary>
    /// Raises every derived flag and Text together, since busy, connection and session changes
    /// affect several of them at once.
    /// </summary>
    void RaiseState() {
        Raise(nameof(IsBusy)); Raise(nameof(Authenticated)); Raise(nameof(CanAct)); Raise(nameof(CanGift)); Raise(nameof(Present)); Raise("Text");
        Raise(nameof(HasConnectionProblem)); Raise(nameof(SessionEnded));
    }

    /// <summary>
    /// Client errors map through ResultText, cancellation gives the disconnected text, and any
    /// other exception uses its own message.
    /// </summary>
    static string Message(Exception ex) => ex is CouncilClientException c ? ResultText(c.Code)
        : ex is OperationCanceledException ? L.CouncilState_Disconnected : ex.Message;

    /// <summary>
    /// Used by Present to find the actor among room members.
    /// </summary>
    bool IsActor(CouncilMember c) => c.PlayerId == _actor;
}
