/*
 * Drives the friends screen: player search, friend requests, friend actions behind confirmation
 * dialogs, and listings of friends and private tables, all read from the inherited Snapshot.
 * Searches are tagged with a revision and a lifecycle version, so a reply that arrives after the
 * query changed or the screen's lifecycle moved on is dropped. OnSnapshot compares each new
 * snapshot with the ids remembered from the previous one and plays sounds or announcements only
 * for additions. Dialog-driven actions capture the actor, server and lifecycle version before
 * awaiting the user and abort if any of them changed.
 */
using System.Linq;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class FriendsViewModel : SocialViewModel
{
    private string _userName = "";
    /// <summary>
    /// The remembered-id sets stay null until the first snapshot of a lifecycle, so that first
    /// snapshot becomes the baseline and triggers no sounds.
    /// </summary>
    private HashSet<Guid>? _knownRequests;
    private HashSet<Guid>? _knownInvites;
    private HashSet<Guid>? _knownFriends;
    private Dictionary<Guid, int>? _unread;
    private HashSet<Guid>? _salonInvites;
    /// <summary>
    /// Holds the LifecycleVersion the remembered sets belong to; a mismatch in OnSnapshot discards
    /// them.
    /// </summary>
    private long _announcementEpoch;
    /// <summary>
    /// When this returns true, new table and salon invitations produce no sound or announcement
    /// here, while friend requests still do.
    /// </summary>
    public Func<bool>? InvitationNotificationsHandledGlobally { get; set; }
    public FriendsViewModel(IOnlineServices services, IUserDialogs dialogs, Action<Action>? dispatch = null,
        TimeSpan? pollInterval = null, ICommunityCommandStore? communityStore = null)
        : base(services, dialogs, dispatch, pollInterval, communityStore)
    {
        SearchCommand = Command(SearchAsync);
        RequestCommand = Command(RequestAsync);
    }
    /// <summary>
    /// Incremented by every ClearSearch, so a pending SearchAsync can tell whether its results are
    /// still wanted.
    /// </summary>
    private long _searchRevision;
    public string UserName
    {
        get => _userName;
        set
        {
            // Set returns false when the value is unchanged, so search results survive
            // re-assigning the same text.
            if (!Set(ref _userName, value, nameof(UserName))) return;
            ClearSearch();
        }
    }
    public PlayerSearchResult[] SearchResults { get; private set; } = [];
    public string SearchMessage { get; private set; } = "";
    public bool SearchBusy { get; private set; }
    public AsyncCommand SearchCommand { get; }
    private void ClearSearch()
    {
        _searchRevision++;
        SearchResults = [];
        SearchMessage = "";
        Raise(nameof(SearchResults));
        Raise(nameof(SearchMessage));
    }
    public async Task SearchAsync()
    {
        // Clearing first bumps the revision, which makes any earlier reply that is still arriving
        // stale.
        if (!CanAct || SearchBusy) return;
        ClearSearch();
        long revision = _searchRevision, epoch = LifecycleVersion;
        string query = UserName;
        var words = PlayerSearch.Words(query);
        // && binds tighter than ||: text over 64 characters is always rejected, and other text is
        // rejected only when it is not a player number and has more than six words or no word of
        // two or more characters. For example, "a b" has only one-letter words and gets the
        // minimum-length message without a server call.
        if (query.Length > 64 ||
            PlayerSearch.Number(query) is null &&
            (words.Length > 6 || !words.Any(word => word.Length >= 2)))
        {
            SearchMessage = L.Friends_SearchMinimum;
            Raise(nameof(SearchMessage));
            Say(SearchMessage);
            return;
        }
        SearchBusy = true;
        SearchMessage = L.Friends_Searching;
        Raise(nameof(SearchBusy));
        Raise(nameof(SearchMessage));
        try
        {
            PlayerSearchPage? page = await QueryAsync(
                (c, cancellationToken) => c.SearchPlayersAsync(query, cancellationToken));
            // Results are discarded if the lifecycle changed, the query was cleared or edited, or
            // the screen is hidden.
            if (epoch != LifecycleVersion || revision != _searchRevision || !Visible) return;
            SearchResults = page?.Players ?? [];
            // A null page means the query failed; the failure message is shown but not spoken,
            // unlike the other outcomes.
            SearchMessage = page is null ? L.Friends_SearchFailed :
                page.Players.Length == 0 ? L.Friends_NoPlayer :
                page.HasMore ? L.Friends_SearchLimited : L.Friends_SearchCount(page.Players.Length);
            Raise(nameof(SearchResults));
            Raise(nameof(SearchMessage));
            if (page is not null) Say(SearchMessage);
        }
        finally
        {
            // After a lifecycle change the busy flag is left alone, on the assumption that the new
            // lifecycle owns it.
            if (epoch == LifecycleVersion)
            {
                SearchBusy = false;
                Raise(nameof(SearchBusy));
            }
        }
    }
    /// <summary>
    /// Local snapshot state takes precedence over the relationship reported by the search, checked
    /// in the order friend, incoming, outgoing.
    /// </summary>
    public string? SearchRelationship(PlayerSearchResult player) =>
        Snapshot?.Friends.Any(friend => friend.PlayerId == player.PlayerId) == true ? FriendRelations.Friend :
        Snapshot?.IncomingRequests.Any(friend => friend.PlayerId == player.PlayerId) == true ? FriendRelations.Incoming :
        Snapshot?.OutgoingRequests.Any(friend => friend.PlayerId == player.PlayerId) == true ? FriendRelations.Outgoing :
        player.Relationship;
    public string? Relationship(Guid playerId) =>
        Snapshot?.Friends.Any(friend => friend.PlayerId == playerId) == true ? FriendRelations.Friend :
        Snapshot?.IncomingRequests.Any(friend => friend.PlayerId == playerId) == true ? FriendRelations.Incoming :
        Snapshot?.OutgoingRequests.Any(friend => friend.PlayerId == playerId) == true ? FriendRelations.Outgoing :
        null;
    public Task RequestSearchResultAsync(Guid playerId)
    {
        var result = SearchResults.FirstOrDefault(candidate => candidate.PlayerId == playerId);
        // Players already related to the actor, or no longer in the results, are ignored without a
        // request.
        return !CanAct || result is null || SearchRelationship(result) is not null ? Task.CompletedTask :
            PerformAsync((c, cancellationToken) => c.RequestFriendByIdAsync(playerId, cancellationToken),
                L.Friends_RequestUpdated, snapshot =>
                {
                    // The sound plays only if the snapshot handed to the callback lists the player
                    // as an outgoing request while the current Snapshot does not.
                    if (snapshot.OutgoingRequests.Any(friend => friend.PlayerId == playerId) &&
                        Snapshot?.OutgoingRequests.All(friend => friend.PlayerId != playerId) == true)
                        SocialSound(GameSound.SocialRequestSent);
                }, true);
    }
    /// <summary>
    /// The third count is the number of friends whose community entry reports them online; friends
    /// without an entry count as offline.
    /// </summary>
    public string Summary => L.Friends_Summary(Snapshot?.Friends.Count ?? 0,
        Snapshot?.IncomingRequests.Count ?? 0, Snapshot?.Friends.Count(friend => Person(friend.PlayerId)?.Online == true) ?? 0);
    public SocialPerson? Person(Guid id) => Snapshot?.Community?.People.FirstOrDefault(person => person.PlayerId == id);
    public IReadOnlyList<PrivateTableSnapshot> Tables =>
        Snapshot?.Tables.Where(Relevant).ToArray() ?? Array.Empty<PrivateTableSnapshot>();
    /// <summary>
    /// Started tables appear only when the actor has joined them; open and completed tables always
    /// appear.
    /// </summary>
    private bool Relevant(PrivateTableSnapshot table)
    {
        return table.Status == PrivateTableStates.Open || table.Status == PrivateTableStates.Completed ||
            (table.Status == PrivateTableStates.Started && table.Members.Any(Own));
    }
    private bool Own(PrivateTableMember member) =>
        member.Player.PlayerId == ActorId && member.Status == TableMembershipStates.Joined;
    private bool Awaiting(PrivateTableMember member) =>
        member.Player.PlayerId == ActorId && member.Status == TableMembershipStates.Invited;
    public bool IsInvitation(PrivateTableSnapshot table) =>
        table.Status == PrivateTableStates.Open && table.Members.Any(Awaiting);
    /// <summary>
    /// Table invitations plus salon invitations from the community part of the snapshot.
    /// </summary>
    public int InvitationCount => Tables.Count(IsInvitation) +
        (Snapshot?.Community?.Invitations.Length ?? 0);
    public string TableAction(PrivateTableSnapshot table) => IsInvitation(table) ? L.Friends_JoinInvitation :
        table.Status == PrivateTableStates.Started ? L.Friends_ReturnSession :
        table.Status == PrivateTableStates.Completed ? L.Friends_EnterMatch : L.Friends_OpenWaitingTable;
    /// <summary>
    /// For a person playing some rules inside a council this yields the playing text and the lounge
    /// text joined by the list separator; the online or offline text appears only when neither
    /// applies, and the spectating-unavailable text is added when rules are set but no match id is.
    /// </summary>
    public string Activity(SocialPerson person)
    {
        var parts = new List<string>();
        if (person.PlayingRules is { } rules) parts.Add(L.Friends_Playing(PrivateTableViewModel.NameForRules(rules)));
        if (person.CouncilName is { } council) parts.Add(L.Friends_InLounge(council));
        if (parts.Count == 0) parts.Add(person.Online ? L.Friends_Online : L.Friends_Offline);
        if (person.PlayingRules is not null && person.MatchId is null) parts.Add(L.Friends_SpectatingUnavailable);
        return string.Join(UiText.ListSeparator, parts);
    }
    /// <summary>
    /// A friend matches if the search text fits their community name, display name or user name
    /// joined into one string, or if the text parses as a number equal to their public number.
    /// Online friends sort first, then by current-culture name.
    /// </summary>
    public IReadOnlyList<AccountProfile> VisibleFriends(string search, bool onlineOnly) =>
        (Snapshot?.Friends ?? Array.Empty<AccountProfile>())
        .Where(p => !onlineOnly || Person(p.PlayerId)?.Online == true)
        .Where(p => Alsatix.Contracts.PlayerSearch.Matches($"{Person(p.PlayerId)?.Name}{UiText.ListSeparator}{Person(p.PlayerId)?.DisplayName}{UiText.ListSeparator}{p.UserName}", search) ||
            Alsatix.Contracts.PlayerSearch.Number(search) is { } number && Person(p.PlayerId)?.PublicNumber == number)
        .OrderByDescending(p => Person(p.PlayerId)?.Online == true)
        .ThenBy(p => Person(p.PlayerId)?.Name ?? p.Name,
            StringComparer.CurrentCulture)
        .ToArray();
    public AsyncCommand RequestCommand { get; }
    private Task RequestAsync()
    {
        if (string.IsNullOrWhiteSpace(UserName)) { Say(L.Friends_EnterNameFirst); return Task.CompletedTask; }
        // The typed name is normalized first so a typed public number can be looked up as well.
        string name = PublicPlayerNumber.NormalizeLookup(UserName);
        return PerformAsync((client, cancellationToken) => client.RequestFriendAsync(name, cancellationToken),
            L.Friends_RequestUpdated, snapshot =>
            {
                // Clearing UserName through its setter also clears the search results.
                UserName = "";
                // Plays the sent sound if any outgoing request in the new snapshot is absent from
                // the current Snapshot.
                if (snapshot.OutgoingRequests.Any(friend => Snapshot?.OutgoingRequests.All(
                    known => known.PlayerId != friend.PlayerId) == true))
                    SocialSound(GameSound.SocialRequestSent);
            }, true);
    }
    public Task FriendActionAsync(AccountProfile person, string action, string feedback) =>
        PerformAsync((client, cancellationToken) => client.FriendActionAsync(person.PlayerId, action, cancellationToken),
            feedback, _ =>
            {
                // The declined sound plays only if the person is still an incoming request in the
                // current Snapshot.
                if (action == FriendActions.Decline && (Snapshot?.IncomingRequests.Any(
                    friend => friend.PlayerId == person.PlayerId) ?? false))
                    SocialSound(GameSound.SocialDeclined);
            }, true);
    public Task UnfriendAsync(AccountProfile person) => ConfirmActionAsync(person, L.Friends_Unfriend,
        name => L.Friends_UnfriendConfirm(name), FriendActions.Remove, L.Friends_Unfriended);
    public Task BlockAsync(AccountProfile person) => ConfirmActionAsync(person, L.Friends_Block,
        name => L.Friends_BlockConfirm(name), FriendActions.Block, L.Friends_Blocked);
    private async Task ConfirmActionAsync(AccountProfile person, string title,
        Func<string, string> question, string action, string done)
    {
        if (!CanAct) return;
        // Actor, server and lifecycle version are captured before the dialog, because the user may
        // sign out or switch servers while it is open.
        Guid? actor = ActorId;
        var server = Services.Server;
        long version = LifecycleVersion;
        string name = Person(person.PlayerId)?.Name ?? person.Name;
        bool confirmed = await Dialogs.ConfirmAsync(title, question(name), title, L.Friends_Back);
        if (!confirmed || !Visible || version != LifecycleVersion || actor != Services.Player?.PlayerId || server != Services.Server) return;
        await FriendActionAsync(person, action, done);
    }
    public async Task MoreAsync(AccountProfile person, bool friend)
    {
        if (!CanAct) return;
        Guid? actor = ActorId;
        var server = Services.Server;
        long version = LifecycleVersion;
        string name = Person(person.PlayerId)?.Name ?? person.Name;
        // Non-friends are offered only Block. The chosen text is compared with the localized
        // labels, so any other result, such as backing out, ends here.
        string action = await Dialogs.ChooseAsync(name, L.Friends_Back,
            friend ? new[] { L.Friends_Remove, L.Friends_Block } : new[] { L.Friends_Block });
        if (!Visible || version != LifecycleVersion || actor != Services.Player?.PlayerId ||
            server != Services.Server || (action != L.Friends_Remove && action != L.Friends_Block)) return;
        // The name is read again because the snapshot may have changed while the first dialog was
        // open.
        name = Person(person.PlayerId)?.Name ?? person.Name;
        string question = action == L.Friends_Block ? L.Friends_BlockConfirm(name) : L.Friends_RemoveConfirm(name);
        bool confirmed = await Dialogs.ConfirmAsync(action, question, action, L.Friends_Back);
        if (!confirmed || !Visible || version != LifecycleVersion || actor != Services.Player?.PlayerId || server != Services.Server) return;
        await FriendActionAsync(person, action == L.Friends_Block ? FriendActions.Block : FriendActions.Remove,
            action == L.Friends_Block ? L.Friends_Blocked : L.Friends_Removed);
    }
    public string TableDetail(PrivateTableSnapshot table)
    {
        string game = PrivateTableViewModel.NameForRules(table.RulesVersion);
        string players = L.Friends_PlayerCount(table.PlayerCount);
        // Ended participation takes precedence over the table status; below that the order is
        // started, completed, pending invitation, then waiting.
        string state = PrivateTableViewModel.HasParticipationEnded(Services.Platform?.TableBinding,
            table.MatchId, ActorId) ? L.Friends_ParticipationEnded :
            table.Status == PrivateTableStates.Started ? L.Friends_SessionContinues :
            table.Status == PrivateTableStates.Completed ? L.Friends_MatchStarted :
            table.Members.Any(Awaiting) ? L.Friends_PendingInvitation : L.Friends_WaitingPlayers;
        // An eliminated observer bound to this table's match gets the can-watch text regardless of
        // the state chosen above.
        if (Services.Platform?.TableBinding is { IsEliminatedObserver: true } observed &&
            observed.MatchId == table.MatchId) state = L.Friends_CanWatch;
        return L.Friends_TableDetail(game, players, state);
    }
    protected override void OnSnapshot(SocialSnapshot snapshot)
    {
        // A new lifecycle forgets all remembered ids, so the first snapshot after it is a silent
        // baseline.
        if (_announcementEpoch != LifecycleVersion)
        {
            _announcementEpoch = LifecycleVersion;
            _knownRequests = _knownInvites = _knownFriends = null;
            _unread = null;
            _salonInvites = null;
        }
        var requests = snapshot.IncomingRequests.Select(p => p.PlayerId).ToHashSet();
        // Same test as IsInvitation: open tables where the actor is still only invited.
        var invites = snapshot.Tables.Where(t => t.Status == PrivateTableStates.Open && t.Members.Any(m =>
            m.Player.PlayerId == ActorId && m.Status == TableMembershipStates.Invited))
            .Select(t => t.TableId).ToHashSet();
        bool invitationUiVisible = InvitationNotificationsHandledGlobally?.Invoke() == true;
        // One announcement covers both new friend requests and new table invitations; each kind
        // still plays its own sound.
        if ((_knownRequests is not null && requests.Except(_knownRequests).Any()) ||
            (!invitationUiVisible && _knownInvites is not null && invites.Except(_knownInvites).Any()))
        {
            if (_knownRequests is not null && requests.Except(_knownRequests).Any()) SocialSound(GameSound.SocialFriendRequest);
            if (!invitationUiVisible && _knownInvites is not null && invites.Except(_knownInvites).Any()) SocialSound(GameSound.SocialTableInvite);
            Announce(L.Friends_NewInvitationAnnouncement);
        }
        var friends = snapshot.Friends.Select(p => p.PlayerId).ToHashSet();
        if (_knownFriends is not null && friends.Except(_knownFriends).Any()) SocialSound(GameSound.SocialFriend);
        _knownFriends = friends;
        _knownRequests = requests;
        _knownInvites = invites;
        var currentUnread = (snapshot.Community?.Conversations ?? Array.Empty<PrivateConversation>())
            .ToDictionary(c => c.PlayerId, c => c.Unread);
        var salonInvites = (snapshot.Community?.Invitations ?? Array.Empty<SalonInvitation>())
            .Select(i => i.Id).ToHashSet();
        // A conversation is new if its unread count exceeds the remembered one, with missing
        // entries counting as zero, and the person has not muted notifications. For example,
        // remembered {A: 1} and current {A: 2} triggers the chat notification.
        if (_unread is not null && currentUnread.Any(c => c.Value > _unread.GetValueOrDefault(c.Key) &&
            Person(c.Key)?.NotificationsMuted != true))
        {
            NotifyChatMessage();
            Announce(L.Friends_NewChatAnnouncement);
        }
        if (!invitationUiVisible && _salonInvites is not null && salonInvites.Except(_salonInvites).Any())
        {
            SocialSound(GameSound.SocialCouncilInvite);
            Announce(L.Friends_NewLoungeAnnouncement);
        }
        // The remembered state is replaced only after all comparisons have used the old values.
        _unread = currentUnread;
        _salonInvites = salonInvites;
        Raise(nameof(Summary)); Raise(nameof(Tables)); Raise(nameof(InvitationCount));
    }
    protected override void OnReset()
    {
        // Assigning an empty UserName also clears the search when the name was not already empty.
        UserName = ""; _knownRequests = null; _knownInvites = null; _unread = null; _salonInvites = null;
        Raise(nameof(Summary)); Raise(nameof(Tables)); Raise(nameof(InvitationCount));
    }
    private void OnCatalogChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Acts only on NetworkPresence changes while the screen is hidden; clearing the search
        // bumps the revision, so a search still in flight drops its reply.
        if (e.PropertyName != "NetworkPresence" || Visible) return;
        SearchBusy = false;
        ClearSearch();
        Raise(nameof(SearchBusy));
    }
}
