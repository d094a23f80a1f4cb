/*
 * View model for one private game table. It lets the user pick rules, player count and clock to
 * create a table, invite friends, accept, decline, start with or without bots, leave or cancel,
 * and open the started match. It also manages session options such as ready, reconfigure, partner
 * choice, replay and pauses. Each SocialSnapshot reaches OnSnapshot, which settles _tableId and
 * _current, records the table on the platform and compares the new table with the previous one to
 * pick sounds and announcements. Display properties are all derived from Table. After every await,
 * actions recheck Visible, LifecycleVersion and the table's identity before going on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
namespace Alsatix.Presentation.ViewModels;
public sealed class PrivateTableViewModel : SocialViewModel
{
    /// <summary>
    /// _pendingCreate holds the id of a create request still in flight; a repeated press with the
    /// same count reuses it. _forMatch locates the table by match on the first snapshot.
    /// _autoCreated and _autoInvited make ContinueAsync's automatic steps run once, and _continuing
    /// blocks re-entry.
    /// </summary>
    private Guid? _tableId, _pendingCreate; private readonly Guid? _forMatch; private readonly int? _preferredCount; private bool _autoCreated, _autoInvited, _continuing;
    /// <summary>
    /// _startedMatch is set when a snapshot shows this table going from Open to Started, and
    /// _openedMatch is the last match OpenMatchAsync tried. _pendingManualDraw is captured once per
    /// pending create, so retries send the same flag. A _timeControlIndex of 0 sends no clock.
    /// </summary>
    private Guid? _startedMatch, _openedMatch; private int _pendingCount; private bool _pendingManualDraw; private readonly Func<bool> _manualDominoDraw; private string _rulesVersion; private int _timeControlIndex;
    /// <summary>
    /// Player and server seen at the last reset; OnReset compares them to decide whether the table
    /// and preferred friend still belong to the current identity.
    /// </summary>
    private AccountProfile? _preferredFriend; private Guid? _routeActor; private Uri? _routeServer;
    /// <summary>
    /// _soundEpoch starts at -1 so the first snapshot has no previous table to compare against.
    /// While _announcedState is null, the next State is stored without being announced.
    /// </summary>
    private PrivateTableSnapshot? _current; private long _soundEpoch = -1; private bool _opening, _showRecovery; private string? _announcedState;
    /// <summary>
    /// The list differs between chess and other games, so TimeControlIndex and Create index into
    /// whichever list matches the current rules.
    /// </summary>
    public string[] TimeControlLabels => GameTimeControls.Codes(RulesVersion == TableRulesVersion.Chess).Select(LocalizedTimeControls.Label).ToArray();
    public int TimeControlIndex
    {
        get => _timeControlIndex;
        // Out-of-range values, or any change while rules are locked, are ignored without raising a
        // change.
        set { if (!CanChooseRules || value < 0 || value >= TimeControlLabels.Length) return; _timeControlIndex = value; Raise(nameof(TimeControlIndex)); }
    }
    /// <summary>
    /// A table with no clock shows the label for null; otherwise the wording depends on whether the
    /// clock is a chess clock or a per-move clock.
    /// </summary>
    public string TimeDescription => Table?.TimeControl is null ? LocalizedTimeControls.Label(null)
        : RulesVersion == TableRulesVersion.Chess ? L.Private_Time_Chess(LocalizedTimeControls.Label(Table.TimeControl))
        : L.Private_Time_Move(LocalizedTimeControls.Label(Table.TimeControl));
    /// <summary>
    /// Once a table exists, its own rules take precedence over the locally chosen _rulesVersion.
    /// </summary>
    public string RulesVersion => Table?.RulesVersion ?? _rulesVersion;
    public string GameName => NameForRules(RulesVersion);
    public string GameBadge => L.Private_Badge(GameName);

    public static string NameForRules(string rules) => GameDisplayName.ForRules(rules, L.Games_Domino);

    /// <summary>
    /// Arms are tested top to bottom, so chess is matched before the rule families. An unknown
    /// rules string is returned as is, and null becomes an empty string.
    /// </summary>
    public static string GameFamily(string rules) => rules switch
    {
        TableRulesVersion.Chess => L.Games_Chess,
        _ when OnlineRaceRules.IsLudo(rules) => L.Games_Ludo,
        _ when OnlineRaceRules.IsSnakes(rules) => L.Games_RaceGames,
        _ when DominoRules.Supports(rules) => L.Games_Domino,
        _ when BackgammonRules.Supports(rules) => L.Games_Backgammon,
        _ when OnlineMilleBornesRules.Supports(rules) => L.Games_MilleBornes,
        _ when OnlineNinetyNineRules.Supports(rules) => L.Games_NinetyNine,
        _ when OnlineScopaRules.Supports(rules) => L.Games_Scopa,
        _ when OnlineEstimationRules.Supports(rules) => L.Games_Estimation,
        _ when OnlineSplendorRules.Supports(rules) => L.Games_Splendor,
        _ when OnlineFarkleRules.Supports(rules) => L.Games_Farkle,
        _ when OnlineJackarooRules.Supports(rules) => L.Games_Jackaroo,
        _ => rules ?? string.Empty
    };

    /// <summary>
    /// Rules and clock can only change before a table is selected and while no create request is
    /// pending.
    /// </summary>
    public bool CanChooseRules => ShowCreate && CanAct && _pendingCreate is null;

    /// <summary>
    /// Excludes every estimation variant, race team variants and all Jackaroo variants except the
    /// classic one; this agrees with Counts, which gives those only four seats.
    /// </summary>
    public bool SupportsTwo => !OnlineEstimationRules.Supports(RulesVersion) && RulesVersion != TableRulesVersion.EstimationTeams
        && !OnlineRaceRules.IsTeams(RulesVersion)
        && (!OnlineJackarooRules.Supports(RulesVersion) || RulesVersion == TableRulesVersion.JackarooClassic);
    /// <summary>
    /// Backgammon-family rules, chess and classic Jackaroo are two-seat only.
    /// </summary>
    public bool SupportsFour => !BackgammonRules.Supports(RulesVersion)
        && RulesVersion is not (TableRulesVersion.Chess or TableRulesVersion.JackarooClassic);
    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, the last clause admits race rules only when they
    /// are not a team variant.
    /// </summary>
    public bool SupportsThree => RulesVersion == TableRulesVersion.MilleBorneseDuel
        || OnlineFarkleRules.Supports(RulesVersion) || OnlineSplendorRules.Supports(RulesVersion)
        || OnlineNinetyNineRules.Supports(RulesVersion) || OnlineScopaRules.Supports(RulesVersion)
        || DominoRules.Supports(RulesVersion)
        || OnlineRaceRules.Supports(RulesVersion) && !OnlineRaceRules.IsTeams(RulesVersion);

    /// <summary>
    /// Maps _rulesVersion to a position in Games. A rules string missing from the list falls back
    /// by family: a Ludo-solo variant gives 1, a snakes variant 2, an all-fives domino variant 3,
    /// anything else 0. These indices match the LudoSolo, SnakesLadders and DominoAllFives entries
    /// in Games.
    /// </summary>
    public int RulesIndex
    {
        get
        {
            int index = Games.ToList().FindIndex(game => game.Rules == _rulesVersion);
            return index < 0 ? (OnlineRaceRules.IsLudoSolo(_rulesVersion) ? 1
                : OnlineRaceRules.IsSnakes(_rulesVersion) ? 2
                : DominoRules.IsAllFives(_rulesVersion) ? 3 : 0) : index;
        }
        set
        {
            // Assigns the field directly and resets the clock, because switching between chess and
            // other games swaps the time-control list.
            if (!CanChooseRules || value < 0 || value >= Games.Count) return;
            _rulesVersion = Games[value].Rules;
            _timeControlIndex = 0;
            Raise();
        }
    }

    public PrivateTableSnapshot? Table => _current;
    /// <summary>
    /// The create buttons appear only once a snapshot has arrived and no table is selected.
    /// </summary>
    public bool ShowCreate => Snapshot is not null && _tableId is null;
    /// <summary>
    /// Non-empty when a table id is known but the latest snapshot no longer contains that table.
    /// </summary>
    public string Missing => Snapshot is not null && _tableId is not null && Table is null ? L.Private_Missing : string.Empty;
    /// <summary>
    /// Prefers the friend's name from the current friend list over the name stored when the view
    /// was opened.
    /// </summary>
    public string PreferredHint => _preferredFriend is null ? string.Empty
        : L.Private_Preferred((Snapshot?.Friends.FirstOrDefault(friend => friend.PlayerId == _preferredFriend.PlayerId)
            ?.Name ?? _preferredFriend.Name));
    /// <summary>
    /// While a create with this count is pending, the button text switches to its check variant;
    /// Create refuses other counts until that request settles.
    /// </summary>
    public string TwoText => _pendingCreate is not null && _pendingCount == 2 ? L.Private_CheckTwo : L.Private_Two;
    public string ThreeText => _pendingCreate is not null && _pendingCount == 3 ? L.Private_CheckThree : L.Private_Three;
    public string FourText => _pendingCreate is not null && _pendingCount == 4 ? L.Private_CheckFour : L.Private_Four;
    public string Title => Table is null ? L.Private_OwnTitle(GameName) : L.Private_HostTitle(GameName, Table.Host.Name);
    private bool IsHost => Table?.Host.PlayerId == ActorId;
    private bool IsOpen => Table?.Status == PrivateTableStates.Open;
    private string? Membership => Table?.Members.FirstOrDefault(member => member.Player.PlayerId == ActorId)?.Status;
    public bool ShowAccept => IsOpen && Membership == TableMembershipStates.Invited;
    public bool ShowLeave => IsOpen && !IsHost && Membership == TableMembershipStates.Joined;
    public bool ShowCancel => IsOpen && IsHost;
    /// <summary>
    /// Every seat must hold a joined member. When the table has session options, each must also be
    /// ready, except the host, because StartAsync readies the host first. Example: four seats and
    /// four joined, two guests ready and one not: 2 ready + host = 3 ≠ 4, so Start stays hidden.
    /// </summary>
    public bool ShowStart => IsOpen && IsHost && Table!.Members.Count(member => member.Status == TableMembershipStates.Joined
        && (Table.Options is null || member.Ready || member.Player.PlayerId == ActorId)) == Table.PlayerCount;
    /// <summary>
    /// Offered while joined members fill fewer seats than PlayerCount, and, with session options,
    /// every joined member other than the host is ready.
    /// </summary>
    public bool ShowStartWithBots => IsOpen && IsHost && Table is { } table && table.Members.Count(member
        => member.Status == TableMembershipStates.Joined) < table.PlayerCount
        && table.Members.Where(member => member.Status == TableMembershipStates.Joined && member.Player.PlayerId != ActorId).All(member => table.Options is null || member.Ready);

    /// <summary>
    /// True only for a non-spectator binding that is pending or active, belongs to the same match
    /// and viewer, and lists the actor as withdrawn or eliminated.
    /// </summary>
    internal static bool HasParticipationEnded(TableMatchBinding? binding, Guid? matchId, Guid? actorId) =>
        binding is { Status: TablePollStates.Pending or TablePollStates.Active, IsSpectator: false } state
            && state.MatchId == matchId && state.ViewerId == actorId && state.Players.Any(player =>
                player.PlayerId == actorId && (player.HasWithdrawn || player.Eliminated));
    private bool ParticipationEnded => HasParticipationEnded(Services.Platform?.TableBinding, Table?.MatchId, ActorId);
    /// <summary>
    /// True when the platform binding marks this viewer as an eliminated observer of this table's
    /// match.
    /// </summary>
    private bool CanObserve => Services.Platform?.TableBinding is { IsEliminatedObserver: true } state
        && state.MatchId == Table?.MatchId && state.ViewerId == ActorId;
    /// <summary>
    /// A joined member of a started table may enter while still playing or observing, or while the
    /// platform holds a pending command that still needs to be resolved.
    /// </summary>
    public bool ShowOpen => Table?.Status == PrivateTableStates.Started && Membership == TableMembershipStates.Joined
        && (CanObserve || !ParticipationEnded || Services.Platform?.PendingCommand is not null);
    public string OpenText => CanObserve ? L.Search_WatchMatch : L.Private_Enter;
    public bool ShowNew => Table is not null && !IsOpen;
    public bool ShowInvite => IsOpen && IsHost && Table!.Members.Count(member
        => member.Status is TableMembershipStates.Joined or TableMembershipStates.Invited) < Table.PlayerCount;
    public bool ShowRecovery => _showRecovery;
    /// <summary>
    /// Falls back from the checkpoint's pending join to the table and then to 2; CaptureCheckpoint
    /// runs again on every read.
    /// </summary>
    public int RecoveryPlayerCount => Services.Platform?.CaptureCheckpoint().PendingJoin?.Preferences.PlayerCount ?? Table?.PlayerCount ?? 2;
    public string RecoveryRulesVersion => Services.Platform?.CaptureCheckpoint().PendingJoin?.Preferences.RulesVersion
        ?? Services.Platform?.Queue?.Preferences?.RulesVersion ?? RulesVersion;
    public IReadOnlyList<PrivateTableMember> Members => Table?.Members ?? [];
    /// <summary>
    /// Friends already joined or invited are dropped. OrderByDescending on a bool puts the
    /// preferred friend first and keeps the rest in list order.
    /// </summary>
    public IReadOnlyList<AccountProfile> InviteCandidates => !ShowInvite ? [] : Snapshot!.Friends
        .Where(friend => !Table!.Members.Any(member => member.Player.PlayerId == friend.PlayerId
            && member.Status is TableMembershipStates.Joined or TableMembershipStates.Invited))
        .OrderByDescending(friend => friend.PlayerId == _preferredFriend?.PlayerId)
        .ToArray();
    /// <summary>
    /// Watching and ended participation take precedence over the table status. An open table shows
    /// joined seats, or, with session options, ready seats, against PlayerCount, for example 2 of
    /// 4.
    /// </summary>
    public string State => Table is null ? string.Empty : CanObserve ? L.Private_State_Watching
        : ParticipationEnded ? L.Search_ParticipationEnded : Table.Status switch
    {
        PrivateTableStates.Started => L.Private_State_Started,
        PrivateTableStates.Completed => L.Search_MatchEnded,
        PrivateTableStates.Cancelled => L.Private_State_Cancelled,
        PrivateTableStates.Expired => L.Private_State_Expired,
        _ => Table.Options is null ? L.Private_AcceptedCount(Table.Members.Count(member => member.Status == TableMembershipStates.Joined),
            Table.PlayerCount) : L.Private_ReadyCount(Table.Members.Count(member => member.Status == TableMembershipStates.Joined
            && member.Ready), Table.PlayerCount)
    };
    /// <summary>
    /// Uses the same precedence as State; an open table adds its expiry in local time and the
    /// user's role, and a completed table with a session shows replay text for host or guest.
    /// </summary>
    public string Detail => Table is null ? string.Empty : CanObserve ? L.Private_Detail_Watching
        : ParticipationEnded ? L.Private_Detail_ParticipationEnded
        : IsOpen ? L.Private_OpenDetail(Table.ExpiresAt.ToLocalTime(), IsHost ? L.Private_Detail_Host
            : Membership == TableMembershipStates.Invited ? L.Private_Detail_Invited : L.Private_Detail_Joined)
        : Table.Status == PrivateTableStates.Started ? L.Private_Detail_Started
        : Table.Status == PrivateTableStates.Completed && ShowSession ? IsHost ? L.Private_Detail_ReplayHost
            : L.Private_Detail_ReplayGuest : L.Private_Detail_New;
    public AsyncCommand CreateTwoCommand { get; }
    public AsyncCommand CreateThreeCommand { get; }
    public AsyncCommand CreateFourCommand { get; }
    public AsyncCommand AcceptCommand { get; }
    public AsyncCommand DeclineCommand { get; }
    public AsyncCommand StartCommand { get; }
    public AsyncCommand StartWithBotsCommand { get; }
    public AsyncCommand LeaveCommand { get; }
    public AsyncCommand CancelCommand { get; }
    public AsyncCommand OpenCommand { get; }
    public AsyncCommand NewCommand { get; }
    /// <summary>
    /// OpenMatchRequested is awaited with the platform client once the match is ready;
    /// PreparingMatchNavigation fires with the table id before the platform is fetched.
    /// </summary>
    public event Func<PlatformSession, Task>? OpenMatchRequested;
    public event Action<Guid>? PreparingMatchNavigation;
    /// <summary>
    /// Rules default to standard domino. The manual-draw callback defaults to false and is read
    /// again at each action, not once here.
    /// </summary>
    public PrivateTableViewModel(IOnlineServices services, IUserDialogs dialogs, Guid? tableId = null, AccountProfile? preferredFriend = null,
        Action<Action>? dispatch = null, TimeSpan? pollInterval = null, string rulesVersion = DominoRules.Version,
        Guid? matchId = null, Func<bool>? manualDominoDraw = null, int? preferredCount = null)
        : base(services, dialogs, dispatch, pollInterval)
    {
        _rulesVersion = rulesVersion; _forMatch = matchId; _preferredCount = preferredCount;
        _manualDominoDraw = manualDominoDraw ?? (() => false);
        PropertyChanged += OwnPropertyChanged;
        _tableId = tableId; _preferredFriend = preferredFriend;
        // Captured so OnReset can tell whether the account or server changed.
        _routeActor = services.Player?.PlayerId; _routeServer = services.Server;
        CreateTwoCommand = Command(() => Create(2)); CreateFourCommand = Command(() => Create(4));
        CreateThreeCommand = Command(() => Create(3));
        AcceptCommand = Command(AcceptAsync);
        DeclineCommand = Command(() => Do("decline", L.Private_Declined));
        StartCommand = Command(StartAsync); StartWithBotsCommand = Command(StartWithBotsAsync); LeaveCommand = Command(() => ConfirmExitAsync(TableActions.Leave)); CancelCommand = Command(() => ConfirmExitAsync(TableActions.Cancel));
        OpenCommand = Command(OpenMatchAsync); NewCommand = Command(NewTable);
    }
    /// <summary>
    /// Counts the rules do not support are ignored silently. A different count while a create is
    /// pending asks the user to check that request first.
    /// </summary>
    private Task Create(int count)
    {
        if (count == 2 && !SupportsTwo) return Task.CompletedTask;
        if (count == 4 && !SupportsFour) return Task.CompletedTask;
        if (count == 3 && !SupportsThree) return Task.CompletedTask;
        if (_pendingCreate is not null && _pendingCount != count) { Say(L.Private_CheckCreationFirst); return Task.CompletedTask; }
        if (_pendingCreate is null) _pendingManualDraw = _manualDominoDraw();
        // The first press creates and stores a new id; later presses with the same count reuse it,
        // together with the manual-draw flag captured beside it.
        var id = _pendingCreate ?? (_pendingCreate = Guid.NewGuid()).Value;
        _pendingCount = count;
        Raise();
        // Copied so a later rules change cannot alter the request being sent.
        var rules = _rulesVersion;
        // Clock index 0 sends null; for example, index 2 sends the third code of the list for the
        // current rules.
        return PerformAsync((c, token) => c.CreateTableAsync(id, count, token, rules,
            _timeControlIndex == 0 ? null : GameTimeControls.Codes(rules == TableRulesVersion.Chess)[_timeControlIndex], _pendingManualDraw), L.Private_CreationChecked, snapshot =>
        {
            // On success the table becomes selected and the pending create is cleared. The room
            // sound plays only when the returned snapshot shows the table open and the current
            // Snapshot does not contain it yet.
            _tableId = id;
            _pendingCreate = null;
            if (snapshot.Tables.Any(table => table.TableId == id && table.Status == PrivateTableStates.Open)
                && Snapshot?.Tables.All(table => table.TableId != id) == true) SocialSound(GameSound.SocialRoom);
        });
    }
    /// <summary>
    /// After accepting, the member is marked ready at once when the table uses session options, but
    /// only if the view, lifecycle and table have not changed during the await.
    /// </summary>
    private async Task AcceptAsync()
    {
        var id = _tableId;
        var epoch = LifecycleVersion;
        await Do(TableActions.Accept, L.Private_Accepted);
        if (!Visible || LifecycleVersion != epoch || _tableId != id) return;
        if (ShowReady && CanAct && !HasPendingSession) await SessionActionAsync(TableActions.Ready);
    }
    /// <summary>
    /// Performs at most one automatic step per call, in this order: create with the preferred count
    /// (2 to 4), invite the preferred friend, then open a match this view saw start. Each step runs
    /// once, and the call returns after taking it.
    /// </summary>
    public async Task ContinueAsync()
    {
        if (_continuing || !CanAct) return;
        _continuing = true; try
        {
            if (ShowCreate && !_autoCreated && _pendingCreate is null && _preferredCount is { } count && count is >= 2 and <= 4)
            { _autoCreated = true; await Create(count); return; }
            if (!_autoInvited && _preferredFriend is { } friend && InviteCandidates.FirstOrDefault(candidate
                => candidate.PlayerId == friend.PlayerId) is { } preferred)
            { _autoInvited = true; await InviteAsync(preferred); return; }
            // Opens only the match seen starting in OnSnapshot, only if it was not already
            // attempted, and only while the user can still take part.
            if (_startedMatch is { } match && Table?.MatchId == match && _openedMatch != match && ShowOpen && !ParticipationEnded) await OpenMatchAsync();
        }
        finally { _continuing = false; }
    }
    /// <summary>
    /// Without session options a single start action is sent. With them, the host readies itself
    /// first. If readiness changed in the meantime, the user is told to review instead of starting.
    /// Once the table reports Started, the match is opened.
    /// </summary>
    private async Task StartAsync()
    {
        if (!ShowStart || Table is not { } table) return;
        var epoch = LifecycleVersion;
        if (table.Options is null) await Do(TableActions.Start, L.Private_StartChecked);
        else
        {
            if (ShowReady) await SessionActionAsync(TableActions.Ready);
            // Stops if the view, lifecycle or table changed, or the ready command is still
            // pending.
            if (!Current(table, epoch) || HasPendingSession) return;
            if (!ShowStart) { Say(L.Private_ReviewChanged); return; }
            await SessionActionAsync(TableActions.Start);
        }
        if (Current(table, epoch) && Table?.Status == PrivateTableStates.Started && !HasPendingSession) await OpenMatchAsync();
    }

    /// <summary>
    /// Confirmation is asked only while invitations are outstanding. Visibility, table and
    /// eligibility are all rechecked after the dialog.
    /// </summary>
    private async Task StartWithBotsAsync()
    {
        if (!ShowStartWithBots || Table is not { } table) return;
        var epoch = LifecycleVersion;
        var invited = table.Members.Any(member => member.Status == TableMembershipStates.Invited);
        if (invited && (!await Dialogs.ConfirmAsync(L.Private_StartWithBots, L.Private_StartWithBotsConfirm,
            L.Common_Confirm, L.Common_Back) || !Current(table, epoch) || !ShowStartWithBots)) return;
        if (table.Options is null) await Do(TableActions.StartWithBots, L.Private_StartChecked);
        else
        {
            if (ShowReady) await SessionActionAsync(TableActions.Ready);
            if (!Current(table, epoch) || HasPendingSession || !ShowStartWithBots) return;
            await SessionActionAsync(TableActions.StartWithBots);
        }
        if (Current(table, epoch) && Table?.Status == PrivateTableStates.Started && !HasPendingSession) await OpenMatchAsync();
    }
    /// <summary>
    /// Does nothing unless the table is open; the success message uses the name from the friend
    /// list when the friend is in it.
    /// </summary>
    public Task InviteAsync(AccountProfile person)
    {
        var table = Table;
        return table?.Status == PrivateTableStates.Open ? PerformAsync((c, token) => c.InviteAsync(table.TableId, person.PlayerId, token),
            L.Private_InvitedPlayer(Snapshot?.Friends.FirstOrDefault(friend => friend.PlayerId == person.PlayerId)?.Name
                ?? person.Name), snapshot => SocialSound(GameSound.SocialRequestSent), true) : Task.CompletedTask;
    }
    /// <summary>
    /// Does nothing without a selected table; each action carries the current manual-draw flag.
    /// </summary>
    private Task Do(string action, string success) => _tableId is { } id ? PerformAsync((c, token) => c.TableActionAsync(id, action, token,
        _manualDominoDraw()), success) : Task.CompletedTask;
    /// <summary>
    /// Actor, server, lifecycle and table id are captured before the dialog, and the action is
    /// dropped if any of them changed while it was open, so it cannot hit another account, server
    /// or table.
    /// </summary>
    private async Task ConfirmExitAsync(string action)
    {
        if (_tableId is not { } id || !CanAct) return;
        var actorId = ActorId;
        var server = Services.Server;
        bool cancel = action == TableActions.Cancel;
        var epoch = LifecycleVersion;
        bool confirmed = await Dialogs.ConfirmAsync(cancel ? L.Private_Cancel : L.Private_LeaveWaiting,
            cancel ? L.Private_CancelConfirm : L.Private_LeaveConfirm, L.Common_Yes, L.Common_Back);
        if (!confirmed || !Visible || epoch != LifecycleVersion || actorId != Services.Player?.PlayerId || server != Services.Server || _tableId != id) return;
        await Do(action, cancel ? L.Private_Cancelled : L.Private_Left);
    }
    /// <summary>
    /// Keeps the finished table's rules as the next choice, forgets the table and any pending
    /// requests, then applies the held snapshot again so the view is rebuilt for creating a table.
    /// </summary>
    private Task NewTable()
    {
        _rulesVersion = RulesVersion;
        _tableId = null;
        _pendingCreate = null;
        _pendingSession = null;
        if (Snapshot is { } snapshot) Apply(snapshot);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The view is still visible, no reset has happened since the epoch was taken, and the same
    /// table is shown.
    /// </summary>
    private bool Current(PrivateTableSnapshot table, long epoch) => Visible && epoch == LifecycleVersion && Table?.TableId == table.TableId;

    /// <summary>
    /// _opening prevents overlapping attempts. _openedMatch is set first, so ContinueAsync will not
    /// retry the same match. Every later step is skipped once the view, table or match changes.
    /// </summary>
    private async Task OpenMatchAsync()
    {
        if (_opening || Table?.MatchId is not { } match || !Visible) return; _openedMatch = match;
        var version = LifecycleVersion;
        var tableId = _tableId;
        _opening = true;
        try
        {
            if (tableId is { } id) PreparingMatchNavigation?.Invoke(id);
            var client = await Services.GetPlatformAsync();
            if (!Current(tableId, match, version)) return;
            try
            {
                // For domino and Ninety-Nine a room mismatch falls back to observing as an
                // eliminated player. For other rules, and if that fallback throws the same error,
                // the outer handler reports it.
                await client.ResumeMatchAsync(match);
            }
            catch (InvalidOperationException error) when (error.Message == OnlinePlatformErrors.RoomMismatch
                && (DominoRules.Supports(RulesVersion) || OnlineNinetyNineRules.Supports(RulesVersion)))
            {
                await client.ObserveEliminatedAsync(match, RulesVersion);
            }

            if (!Current(tableId, match, version)) return;
            _showRecovery = false; Raise(nameof(ShowRecovery));
            var binding = client.TableBinding;
            // Navigation requires that the fetched client is still the live platform and its
            // binding is a player binding for this match and viewer.
            if (!Visible || !ReferenceEquals(client, Services.Platform) || binding is null || binding.IsSpectator
                || binding.MatchId != match || binding.ViewerId != ActorId)
                return;
            // A player who is out, cannot observe and has no pending command is told so instead of
            // being sent into the match.
            if (ParticipationEnded && !CanObserve && client.PendingCommand is null)
            {
                Raise(); Say(L.Private_MatchParticipationEnded); return;
            }
            if (OpenMatchRequested is not null) await OpenMatchRequested(client);
            client = null;
        }
        catch (InvalidOperationException error) when (error.Message == OnlinePlatformErrors.RoomMismatch)
        { if (Current(tableId, match, version)) Say(L.Private_NotCurrent); }
        catch (InvalidOperationException error) when (error.Message is OnlinePlatformErrors.MatchResolutionRequired or OnlinePlatformErrors.FindCheckRequired)
        {
            if (!Current(tableId, match, version)) return;
            _showRecovery = true; Raise(nameof(ShowRecovery));
            Say(error.Message == OnlinePlatformErrors.FindCheckRequired ? L.Private_ResolveSearch : L.Private_ResolveMove);
        }
        catch (Exception error) { if (Current(tableId, match, version)) ReportError(error); }
        finally { _opening = false; }
    }
    /// <summary>
    /// Adds a check that the table's match has not changed since the attempt began.
    /// </summary>
    private bool Current(Guid? tableId, Guid match, long version) => Visible && version == LifecycleVersion && _tableId == tableId && Table?.MatchId == match;
    /// <summary>
    /// Any status other than joined or invited is shown as declined; the host's entry is wrapped
    /// with the host label.
    /// </summary>
    public string MemberDetail(PrivateTableMember member)
    {
        var status = member.Status == TableMembershipStates.Joined ? L.Private_Member_Joined : member.Status == TableMembershipStates.Invited ? L.Private_Member_Invited : L.Private_Member_Declined;
        return member.Player.PlayerId == Table?.Host.PlayerId ? L.Private_HostMember(status) : status;
    }
    public string FriendDetail(AccountProfile friend) => friend.PlayerId == _preferredFriend?.PlayerId ? L.Private_SelectedFriend : string.Empty;
    /// <summary>
    /// Forwards every change of Missing as a change of CanAct.
    /// </summary>
    private void OwnPropertyChanged(object? sender, PropertyChangedEventArgs e) { if (e.PropertyName == nameof(Missing)) Raise(nameof(CanAct)); }
    protected override void OnSnapshot(SocialSnapshot snapshot)
    {
        // Runs only while no table is selected. With a match id it picks the table bound to that
        // match; otherwise it adopts the user's own open table with the same rules. A table
        // already chosen is never replaced here.
        _tableId ??= _forMatch is { } match ? snapshot.Tables.FirstOrDefault(table => table.MatchId == match)?.TableId
            : snapshot.Tables.FirstOrDefault(table => table.Host.PlayerId == ActorId && table.Status == PrivateTableStates.Open
                && table.RulesVersion == _rulesVersion)?.TableId;
        // The previous table is used only if it was captured in the same lifecycle, so the first
        // snapshot after a reset triggers no transition sounds.
        var previous = _soundEpoch == LifecycleVersion ? _current : null; _soundEpoch = LifecycleVersion;
        _current = snapshot.Tables.FirstOrDefault(table => table.TableId == _tableId);
        if (_current?.MatchId is { } observedMatch) Services.Platform?.RecordPrivateTable(observedMatch, _current.TableId);
        if (_current?.Runtime is { } runtime) Services.Platform?.RecordPrivateRuntime(runtime);
        // Transitions are compared only when both snapshots show the same table.
        if (previous is not null && _current is { } current && previous.TableId == current.TableId)
        {
            // A pause toggle is announced as started or resumed; only otherwise is a newly
            // appearing pause request announced.
            if (previous.Runtime?.Paused != current.Runtime?.Paused && current.Runtime is { } paused) Announce(paused.Paused ? L.Private_PauseStarted : L.Private_Resumed);
            else if (previous.Runtime?.PauseRequestedBy is null && current.Runtime?.PauseRequestedBy is not null) Announce(L.Private_PauseRequested);
            // Open to Started plays the start sound and remembers the match for ContinueAsync.
            // Otherwise, any member who is joined now but was not joined before plays the accepted
            // sound.
            if (previous.Status == PrivateTableStates.Open && current.Status == PrivateTableStates.Started)
            { SocialSound(GameSound.SocialTableStarted); _startedMatch = current.MatchId; }
            else if (current.Members.Any(member => member.Status == TableMembershipStates.Joined
                && !previous.Members.Any(old => old.Player.PlayerId == member.Player.PlayerId && old.Status == TableMembershipStates.Joined)))
                SocialSound(GameSound.SocialAccepted);
            // Fires on the transition into a full table, for example 3 of 4 joined becoming 4 of
            // 4, not on every snapshot while full.
            if (current.Status == PrivateTableStates.Open && current.Members.Count(member => member.Status == TableMembershipStates.Joined) == current.PlayerCount
                && previous.Members.Count(member => member.Status == TableMembershipStates.Joined) < current.PlayerCount) SocialSound(GameSound.SocialTableReady);
            if (previous.Status == PrivateTableStates.Open && current.Status == PrivateTableStates.Expired) SocialSound(GameSound.SocialExpired);
            // Plays when someone who was invited in the previous snapshot now shows as declined.
            if (current.Members.Any(member => member.Status == TableMembershipStates.Declined
                && previous.Members.Any(old => old.Player.PlayerId == member.Player.PlayerId && old.Status == TableMembershipStates.Invited))) SocialSound(GameSound.SocialDeclined);
        }
        // State is announced only when it changes after the first snapshot.
        if (_announcedState is not null && _announcedState != State) Announce(State);
        _announcedState = State;
        Raise();
    }
    /// <summary>
    /// A change of account or server drops the selected table and preferred friend. Transient
    /// state, including pending requests and the recovery panel, is cleared on every reset.
    /// </summary>
    protected override void OnReset()
    {
        if (_routeActor != Services.Player?.PlayerId || _routeServer != Services.Server)
        {
            _tableId = null;
            _preferredFriend = null;
        }
        _routeActor = Services.Player?.PlayerId;
        _routeServer = Services.Server;
        _current = null; _announcedState = null; _pendingCreate = null; _pendingSession = null; _showRecovery = false; Raise(); }
    public sealed record GameChoice(string Rules, string Label);
    /// <summary>
    /// A new array is built on each access. The order is what RulesIndex returns, and
    /// ConfigureAsync maps a chosen label back to its entry. The three Farkle entries differ only
    /// in the argument passed to OnlineFarkleRules.Current.
    /// </summary>
    public static IReadOnlyList<GameChoice> Games => new[]
    {
        new GameChoice(TableRulesVersion.Domino, NameForRules(TableRulesVersion.Domino)),
        new GameChoice(TableRulesVersion.LudoSolo, NameForRules(TableRulesVersion.LudoSolo)),
        new GameChoice(TableRulesVersion.SnakesLadders, NameForRules(TableRulesVersion.SnakesLadders)),
        new GameChoice(TableRulesVersion.DominoAllFives, NameForRules(TableRulesVersion.DominoAllFives)),
        new GameChoice(TableRulesVersion.Ludo, NameForRules(TableRulesVersion.Ludo)),
        new GameChoice(TableRulesVersion.LudoTeams, NameForRules(TableRulesVersion.LudoTeams)),
        new GameChoice(TableRulesVersion.SnakesLaddersTeams, NameForRules(TableRulesVersion.SnakesLaddersTeams)),
        new GameChoice(TableRulesVersion.Backgammon, NameForRules(TableRulesVersion.Backgammon)),
        new GameChoice(TableRulesVersion.LongNardy, NameForRules(TableRulesVersion.LongNardy)),
        new GameChoice(TableRulesVersion.MilleBornese, NameForRules(TableRulesVersion.MilleBornese)),
        new GameChoice(TableRulesVersion.MilleBorneseDuel, NameForRules(TableRulesVersion.MilleBorneseDuel)),
        new GameChoice(TableRulesVersion.EstimationTeams, NameForRules(TableRulesVersion.EstimationTeams)),
        new GameChoice(TableRulesVersion.Chess, NameForRules(TableRulesVersion.Chess)),
        new GameChoice(TableRulesVersion.Estimation, NameForRules(TableRulesVersion.Estimation)),
        new GameChoice(TableRulesVersion.NinetyNine, NameForRules(TableRulesVersion.NinetyNine)),
        new GameChoice(TableRulesVersion.DominoTeams, NameForRules(TableRulesVersion.DominoTeams)),
        new GameChoice(TableRulesVersion.Scopa, NameForRules(TableRulesVersion.Scopa)),
        new GameChoice(TableRulesVersion.Splendor, NameForRules(TableRulesVersion.Splendor)),
        new GameChoice(OnlineFarkleRules.Current(1000), NameForRules(OnlineFarkleRules.Current(1000))),
        new GameChoice(OnlineFarkleRules.Current(1500), NameForRules(OnlineFarkleRules.Current(1500))),
        new GameChoice(OnlineFarkleRules.Current(2000), NameForRules(OnlineFarkleRules.Current(2000))),
        new GameChoice(TableRulesVersion.Jackaroo, NameForRules(TableRulesVersion.Jackaroo)),
        new GameChoice(TableRulesVersion.JackarooDuel, NameForRules(TableRulesVersion.JackarooDuel)),
        new GameChoice(TableRulesVersion.JackarooTeams, NameForRules(TableRulesVersion.JackarooTeams)),
        new GameChoice(TableRulesVersion.JackarooSolo, NameForRules(TableRulesVersion.JackarooSolo)),
        new GameChoice(TableRulesVersion.JackarooClassic, NameForRules(TableRulesVersion.JackarooClassic))
    };

    /// <summary>
    /// Session controls apply only to tables with options, while open, started or completed, and
    /// only for joined members.
    /// </summary>
    public bool ShowSession
    {
        get
        {
            var state = Table;
            return state?.Status is PrivateTableStates.Open or PrivateTableStates.Started or PrivateTableStates.Completed
                && state.Options is not null
                && Membership == TableMembershipStates.Joined;
        }
    }
    public bool ShowRematch => IsHost && Membership == TableMembershipStates.Joined && Table?.Status == PrivateTableStates.Completed;
    public bool CanReviewReplay => ShowRematch || CanConfigure;
    /// <summary>
    /// Rebuilds the table's current setup. Joined players are ordered by seat index, and missing
    /// options default to waiting on disconnect.
    /// </summary>
    public PrivateTableConfiguration? ReplayConfiguration => Table is { } table ? new PrivateTableConfiguration(table.PlayerCount,
        table.RulesVersion, table.TimeControl, table.Members.Where(member => member.Status == TableMembershipStates.Joined)
            .OrderBy(member => member.SeatIndex).Select(member => member.Player.PlayerId).ToArray(), table.Options ?? new(TableOptionWire.DisconnectWait)) : null;
    /// <summary>
    /// On a completed table the host first requests a rematch, which must leave the table open. If
    /// the requested setup differs from the table's, it is sent and then checked again; a mismatch
    /// after that stops without starting. The host then readies, starts and opens the match,
    /// rechecking state after each await.
    /// </summary>
    public async Task StartReplayAsync(PrivateTableConfiguration configuration)
    {
        if (!CanAct || !CanReviewReplay || Table is not { } table) return;
        long visit = LifecycleVersion;
        if (ShowRematch) await SessionActionAsync(TableActions.ReplayRematch);
        if (!Current(table, visit) || Table?.Status != PrivateTableStates.Open || HasPendingSession) return;
        var review = ReplayConfiguration!;
        // A null time control counts as None on both sides, and seat order must match element by
        // element.
        if (configuration.PlayerCount != review.PlayerCount || configuration.RulesVersion != review.RulesVersion
            || (configuration.TimeControl ?? TableOptionWire.None) != (review.TimeControl ?? TableOptionWire.None)
            || configuration.Options != review.Options || !configuration.SeatOrder.SequenceEqual(review.SeatOrder))
        {
            await SessionActionAsync(TableActions.ReplayConfigure, configuration: configuration);
            if (!Current(table, visit) || HasPendingSession) return;
            review = ReplayConfiguration!;
            if (review.PlayerCount != configuration.PlayerCount || review.RulesVersion != configuration.RulesVersion
                || (review.TimeControl ?? TableOptionWire.None) != (configuration.TimeControl ?? TableOptionWire.None)
                || review.Options != configuration.Options || !review.SeatOrder.SequenceEqual(configuration.SeatOrder)) return;
        }
        if (ShowReady) await SessionActionAsync(TableActions.Ready);
        if (!Current(table, visit) || HasPendingSession) return;
        if (!ShowStart) { Say(L.Private_ReviewChanged); return; }
        await SessionActionAsync(TableActions.Start);
        if (Current(table, visit) && Table?.Status == PrivateTableStates.Started && !HasPendingSession) await OpenMatchAsync();
    }
    /// <summary>
    /// True until this user's member entry is marked ready.
    /// </summary>
    public bool ShowReady => ShowSession && IsOpen && Table?.Members.FirstOrDefault(member => member.Player.PlayerId == ActorId)?.Ready != true;
    public bool CanConfigure => ShowSession && IsHost && IsOpen && CanAct;
    /// <summary>
    /// Four-seat tables of these families are played in teams; MemberSessionDetail then labels
    /// seats by team rather than number.
    /// </summary>
    public bool TeamPlay => Table is { PlayerCount: 4 } && (DominoRules.Supports(RulesVersion)
        || OnlineRaceRules.IsTeams(RulesVersion) || RulesVersion == TableRulesVersion.EstimationTeams || OnlineJackarooRules.Supports(RulesVersion) || OnlineScopaRules.Supports(RulesVersion));
    /// <summary>
    /// Any policy other than the bot option is described as waiting; the breaks text is always
    /// appended after a space.
    /// </summary>
    public string SessionPolicy => string.Join(' ', Table?.Options?.DisconnectPolicy == TableOptionWire.DisconnectBot ? L.Private_Policy_BotDescription : L.Private_Policy_WaitDescription,
        L.Private_Policy_Breaks);
    /// <summary>
    /// A timed pause comes first, then a pending pause request, then completion; otherwise the
    /// string is empty.
    /// </summary>
    public string SessionState => Table is { Runtime.Paused: true, Runtime.PauseUntil: { } until }
        ? L.Private_Session_PausedUntil(until.ToLocalTime())
        : Table?.Runtime?.PauseRequestedBy is not null
            ? L.Private_Session_PausePending
            : Table?.Status == PrivateTableStates.Completed ? L.Private_Session_Completed : string.Empty;
    /// <summary>
    /// The actor holds a human seat that has not withdrawn and is not eliminated, in a pending or
    /// active binding for this table's match.
    /// </summary>
    private bool ActiveSeat => Services.Platform?.TableBinding is { Status: TablePollStates.Pending or TablePollStates.Active } state
        && state.MatchId == Table?.MatchId && state.Players.Any(player => player.PlayerId == ActorId
            && !player.HasWithdrawn && !player.Eliminated && !player.IsBot);
    /// <summary>
    /// Pauses require a started, unpaused table with no open request and fewer than two pauses
    /// used; with PauseCount at 2 this is false.
    /// </summary>
    public bool CanPause => ShowSession && ActiveSeat && Table?.Status == PrivateTableStates.Started
        && Table.Runtime is { Paused: false, PauseRequestedBy: null } runtime && runtime.PauseCount < 2;
    /// <summary>
    /// Approval is offered only to actors not yet listed in the approvals for the open request.
    /// </summary>
    public bool CanApprovePause => ShowSession && ActiveSeat && Table?.Runtime is { Paused: false, PauseRequestedBy: not null } runtime
        && ActorId is { } actor && !runtime.PauseApprovals.Contains(actor);
    public bool CanResume => ShowSession && ActiveSeat && Table?.Runtime?.Paused == true;
    /// <summary>
    /// True when a temporary bot currently holds the actor's seat.
    /// </summary>
    public bool CanReclaim => ShowSession && ActorId is Guid actor && Table?.Runtime?.TemporaryBots.Contains(actor) == true;
    /// <summary>
    /// At most one session command is in flight. It is kept so RetrySessionAsync can resend the
    /// same command with its id and revision.
    /// </summary>
    private PrivateTableSessionCommand? _pendingSession;
    public bool HasPendingSession => _pendingSession is not null;
    public bool ShowSessionLeave => ShowSession && Table?.Status is PrivateTableStates.Open or PrivateTableStates.Completed;
    public bool CanManageMember(PrivateTableMember member) => CanConfigure && member.Status == TableMembershipStates.Joined
        && member.Player.PlayerId != ActorId;
    /// <summary>
    /// The action is matched by its localized label. After each dialog the request is dropped if
    /// the table revision changed, so it applies only to the table state the user saw.
    /// </summary>
    public async Task ManageMemberAsync(PrivateTableMember member)
    {
        if (!CanManageMember(member) || Table is not { } table) return;
        var epoch = LifecycleVersion; var action = await Dialogs.ChooseAsync(member.Player.Name, L.Common_Back,
            [L.Private_Session_Transfer, L.Private_Session_Remove]);
        if (!Visible || LifecycleVersion != epoch || Table?.Revision != table.Revision || !CanManageMember(member) || action is null || action == L.Common_Back) return;
        if (!await Dialogs.ConfirmAsync(action, L.Private_Session_ConfirmAction(action, member.Player.Name), L.Common_Confirm, L.Common_Back)
            || !Visible || LifecycleVersion != epoch || Table?.Revision != table.Revision) return;
        await SessionActionAsync(action == L.Private_Session_Transfer ? TableActions.Transfer : TableActions.Remove, member.Player.PlayerId);
    }
    public async Task LeaveSessionAsync()
    {
        if (!ShowSessionLeave || Table is not { } table) return; var epoch = LifecycleVersion;
        if (!await Dialogs.ConfirmAsync(L.Private_Session_Leave, L.Private_Session_LeaveConfirm, L.Common_Leave, L.Common_Back) || !Visible || epoch != LifecycleVersion || Table?.TableId != table.TableId) return;
        await SessionActionAsync(TableActions.Leave);
    }
    /// <summary>
    /// Non-joined members show status only. In team play, seats 0 and 2 are team one and seats 1
    /// and 3 team two; otherwise seat index 3 is shown as seat 4. Open tables add readiness, and
    /// started ones add a bot marker.
    /// </summary>
    public string MemberSessionDetail(PrivateTableMember member)
    {
        if (member.Status != TableMembershipStates.Joined) return MemberDetail(member);
        var parts = new List<string> { MemberDetail(member), TeamPlay ? member.SeatIndex % 2 == 0 ? L.Private_TeamOne : L.Private_TeamTwo : L.Private_Seat(member.SeatIndex + 1) };
        if (IsOpen) parts.Add(member.Ready ? L.Private_Member_Ready : L.Private_Member_NotReady);
        else if (Table?.Runtime?.TemporaryBots.Contains(member.Player.PlayerId) == true) parts.Add(L.Private_Member_Bot);
        return string.Join(L.Common_ListSeparator, parts);
    }
    /// <summary>
    /// Requires session controls, except that a rematch may be sent from a completed table. A
    /// second command while one is pending is refused with a message. The manual-draw flag is
    /// attached only to Ready.
    /// </summary>
    public Task SessionActionAsync(string action, Guid? target = null, PrivateTableConfiguration? configuration = null)
    {
        if (!CanAct || Table is not { } current || !(ShowSession || action == TableActions.ReplayRematch && ShowRematch)) return Task.CompletedTask;
        if (_pendingSession is not null) { Say(L.Private_Session_Pending); return Task.CompletedTask; }
        _pendingSession = new(Guid.NewGuid(), current.Revision, action, target, configuration,
            action == TableActions.Ready ? _manualDominoDraw() : null);
        Raise(nameof(HasPendingSession));
        return WriteSessionAsync(current.TableId, _pendingSession);
    }
    public Task RetrySessionAsync() => Table is { } current && _pendingSession is { } command
        ? WriteSessionAsync(current.TableId, command) : Task.CompletedTask;
    /// <summary>
    /// Only a SocialRequestException clears the pending command before rethrowing; other failures
    /// keep it so the user can retry. Success clears it as well.
    /// </summary>
    private Task WriteSessionAsync(Guid tableId, PrivateTableSessionCommand command) => PerformAsync(async (c, token) =>
        {
            try { return await c.TableSessionAsync(tableId, command, token); }
            catch (SocialRequestException) { _pendingSession = null; Raise(nameof(HasPendingSession)); throw; }
        },
        L.Private_Session_Updated, _ => { _pendingSession = null; Raise(nameof(HasPendingSession)); });
    /// <summary>
    /// Steps through four dialogs: game, player count allowed by Counts, clock, and disconnect
    /// policy. Active() after each await aborts if the table, revision, lifecycle or host rights
    /// changed. Cancelling any dialog gives a value not in its list, which also aborts.
    /// </summary>
    public async Task ConfigureAsync()
    {
        if (!CanConfigure || Table is not { } current) return; var epoch = LifecycleVersion; long revision = current.Revision;
        bool Active() => Visible && LifecycleVersion == epoch && Table?.TableId == current.TableId && Table.Revision == revision && CanConfigure;
        var game = await Dialogs.ChooseAsync(L.Private_NextGame, L.Common_Back, Games.Select(item => item.Label).ToArray());
        if (!Active() || Games.FirstOrDefault(item => item.Label == game) is not { } chosen) return;
        int[] supported = Counts(chosen.Rules);
        string[] countLabels = supported.Select(PlayerCountLabel).ToArray();
        game = await Dialogs.ChooseAsync(L.Private_PlayerCount, L.Common_Back, countLabels);
        int countIndex = Array.IndexOf(countLabels, game);
        if (!Active() || countIndex < 0) return;
        int count = supported[countIndex];
        var joined = current.Members.Where(member => member.Status == TableMembershipStates.Joined).OrderBy(member => member.SeatIndex).ToArray();
        // Example: four joined members and a chosen count of 2 asks the host to reduce seats
        // first.
        if (joined.Length > count) { Say(L.Private_ReduceSeats); return; }
        string[] clocks = GameTimeControls.Codes(chosen.Rules == TableRulesVersion.Chess);
        string[] clockLabels = clocks.Select(LocalizedTimeControls.Label).ToArray();
        game = await Dialogs.ChooseAsync(L.MatchStart_ChessTime, L.Common_Back, clockLabels);
        string? clock = game;
        if (!Active() || Array.IndexOf(clockLabels, clock) < 0) return;
        string? disconnect = await Dialogs.ChooseAsync(L.Private_Disconnection, L.Common_Back,
            [L.Private_Policy_Wait, L.Private_Policy_Bot]);
        if (!Active() || disconnect != L.Private_Policy_Wait && disconnect != L.Private_Policy_Bot) return;
        // The chosen clock label is mapped back to the code at the same index; joined members keep
        // their seat order.
        var configuration = new PrivateTableConfiguration(count, chosen.Rules,
            clocks[Array.IndexOf(clockLabels, clock!)],
            [.. joined.Select(member => member.Player.PlayerId)],
            new(disconnect == L.Private_Policy_Bot ? TableOptionWire.DisconnectBot : TableOptionWire.DisconnectWait));
        await SessionActionAsync("configure", configuration: configuration);
    }
    /// <summary>
    /// Needs exactly three other joined members. Labels are numbered so players with identical
    /// names still yield distinct labels for IndexOf.
    /// </summary>
    public async Task ChoosePartnerAsync()
    {
        if (!CanConfigure || !TeamPlay || Table is not { } current || ActorId is not { } actor) return;
        var people = current.Members.Where(member => member.Status == TableMembershipStates.Joined && member.Player.PlayerId != actor)
            .ToArray();
        if (people.Length != 3) { Say(L.Private_PartnerWait); return; }
        long revision = current.Revision; var epoch = LifecycleVersion;
        var labels = people.Select((member, index) => $"{index + 1}. {member.Player.Name}").ToArray();
        var selected = await Dialogs.ChooseAsync(L.Private_Partner, L.Common_Back, labels);
        int selectedIndex = Array.IndexOf(labels, selected);
        if (!Visible || epoch != LifecycleVersion || Table?.Revision != revision || !CanConfigure || selectedIndex < 0) return;
        var partner = people[selectedIndex].Player.PlayerId; var others = people.Where(member => member.Player.PlayerId != partner).Select(member => member.Player.PlayerId).ToArray();
        // Seat order [actor, other, partner, other] places actor and partner on seats 0 and 2, the
        // same team under MemberSessionDetail's parity rule.
        var configuration = new PrivateTableConfiguration(current.PlayerCount, current.RulesVersion, current.TimeControl,
            [actor, others[0], partner, others[1]], current.Options ?? new(TableOptionWire.DisconnectWait));
        await SessionActionAsync("configure", configuration: configuration);
    }
    /// <summary>
    /// Only 2, 3 and 4 are valid; any other count throws.
    /// </summary>
    public static string PlayerCountLabel(int count) => count switch
    {
        2 => L.GameEntry_TwoPlayers,
        3 => L.GameEntry_ThreePlayers,
        4 => L.GameEntry_FourPlayers,
        _ => throw new ArgumentOutOfRangeException(nameof(count))
    };
    /// <summary>
    /// Team race rules, every estimation variant and Jackaroo except classic allow only 4 seats.
    /// Backgammon-family rules, chess and classic Jackaroo allow only 2. Everything else allows 2,
    /// 3 or 4.
    /// </summary>
    public static int[] Counts(string rules) => OnlineRaceRules.IsTeams(rules)
        || OnlineEstimationRules.Supports(rules) || rules == TableRulesVersion.EstimationTeams
        || OnlineJackarooRules.Supports(rules) && rules != TableRulesVersion.JackarooClassic ? [4]
        : BackgammonRules.Supports(rules) || rules is TableRulesVersion.Chess or TableRulesVersion.JackarooClassic ? [2] : [2, 3, 4];
}
