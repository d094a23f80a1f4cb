/*
 * Drives a three-tab social screen (friends, chats, invitations) from a FriendsViewModel snapshot
 * and a background groups poll. A new or cleared snapshot arrives through RenderSnapshot or
 * ClearSnapshot. RenderSnapshot calls ShowSection, which updates tab badges and visibility and
 * then syncs only the selected tab's lists through RenderSelectedTab. The nested GroupsFeed polls
 * the server every 15 seconds while the page is shown and calls Refresh to re-render on the main
 * thread. OnAppearing and OnDisappearing must pair up, because they subscribe to and unsubscribe
 * from window and invitation-session events and start and stop the poll.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using System.ComponentModel;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class FriendsPage : SocialPage
{
    /// <summary>
    /// Tab indices follow the order of the three labels passed to GrowthTabs in the constructor, so
    /// reordering those labels means renumbering these constants.
    /// </summary>
    const int FriendsTab = 0;
    const int ChatsTab = 1;
    const int InvitationsTab = 2;
    readonly GrowthTabs _tabs;
    /// <summary>
    /// Each tab's section is a separate stack, and ShowSection shows only the one matching the
    /// selected tab.
    /// </summary>
    readonly VerticalStackLayout _content, _friendsSection, _chatsSection, _invitationsSection;
    readonly GrowthBanner _activeTable;
    readonly Entry _filter, _name;
    readonly GrowthList<PlayerSearchResult> _searchResults;
    readonly Label _searchMessage;
    readonly Button _searchButton, _addToggle, _onlineFilter, _reports;
    readonly View _addPanel;
    readonly OnlineStrip _online;
    readonly Label _onlineTitle, _friendsTitle, _summary;
    readonly GrowthList<AccountProfile> _friends;
    readonly View _friendsEmpty;
    readonly Label _friendsEmptyText;
    readonly Label _recentTitle;
    readonly GrowthList<SocialPerson> _recent;
    /// <summary>
    /// Whether the player-search panel is open. ToggleAdd flips it and ShowSection applies it.
    /// ClearSnapshot does not reset it.
    /// </summary>
    bool _showAdd;
    /// <summary>
    /// Online-only filter for the friends list. ToggleOnlineOnly flips it and ClearSnapshot resets
    /// it to false.
    /// </summary>
    bool _onlineOnly;
    readonly GrowthList<ChatEntry> _chats;
    readonly View _chatsEmpty;
    readonly Button _blockedEntry, _blockedToggle;
    readonly GrowthList<PlayerInvitation> _inboxItems;
    readonly GrowthList<AccountProfile> _incoming, _outgoing;
    readonly GrowthList<PrivateTableSnapshot> _tables;
    readonly GrowthList<SalonInvitation> _salonInvites;
    readonly GrowthList<FriendGroupSummary> _groupInvites;
    readonly Label _inboxTitle, _incomingTitle, _tablesTitle, _salonTitle, _groupInvitesTitle, _outgoingTitle;
    readonly View _invitationsEmpty;
    /// <summary>
    /// The session captured in OnAppearing, so OnDisappearing unsubscribes from the same instance
    /// even if InvitationSession.Current has since changed.
    /// </summary>
    InvitationSession? _invitationSession;
    /// <summary>
    /// The window whose lifecycle events start and stop the groups poll, kept so the handlers are
    /// removed from that same window.
    /// </summary>
    Window? _feedWindow;
    /// <summary>
    /// True between OnAppearing and OnDisappearing. RenderSnapshot and StartGroups restart the
    /// groups poll only while it is set.
    /// </summary>
    bool _appeared;
    readonly GroupsFeed _groups;

    FriendsViewModel Model => (FriendsViewModel)ViewModel;

    /// <summary>
    /// The base class receives a factory that builds the view model from its dialogs. The model's
    /// dispatcher queues work onto the main thread, so model callbacks reach the UI safely.
    /// </summary>
    public FriendsPage(bool showInvitations = false)
        : base(dialogs => new FriendsViewModel(OnlineServices.Current, dialogs,
            action => MainThread.BeginInvokeOnMainThread(action), null, CommunityServices.Store))
    {
        Title = L.Friends_PageTitle;
        // Each completed groups poll calls Refresh, which re-renders the current snapshot so chats
        // and group invitations pick up the new groups.
        _groups = new GroupsFeed(Refresh);
        // Only search-related property changes are handled here. ModelChanged filters the rest.
        Model.PropertyChanged += ModelChanged;
        AddCentered(GameStyle.Title(L.Friends_Heading));
        var help = Label(L.Friends_Help);
        StyleMessage(help);
        AddCentered(help);

        // The page can open directly on the invitations tab when the caller passes
        // showInvitations.
        _tabs = new GrowthTabs("Friends", showInvitations ? InvitationsTab : FriendsTab,
            L.Friends_YourFriends, L.Friends_Chats, L.Friends_Invitations);
        _tabs.Changed += ShowSection;
        // Hidden until RenderSnapshot finds an active private table.
        _activeTable = new GrowthBanner("table.png", L.Friends_ActiveTable, "Friends_ActiveTable", OpenActiveTable) { IsVisible = false };

        _addToggle = GameStyle.Button(L.Friends_Add, "Friends_Add", ToggleAdd, true);
        var searchHelp = Label(L.Friends_SearchHelp);
        StyleMessage(searchHelp);
        _name = new Entry { Placeholder = L.Friends_SearchPlaceholder, AutomationId = "Friends_Search", ReturnType = ReturnType.Search, MaxLength = 64 };
        SemanticProperties.SetDescription(_name, L.Friends_SearchSpeech);
        // Two-way binding keeps the entry and the model's UserName in step, so the search and
        // request commands can read the typed name from the model.
        _name.SetBinding(Entry.TextProperty, nameof(FriendsViewModel.UserName), BindingMode.TwoWay);
        _name.Completed += SearchCompleted;
        _searchButton = GameStyle.Button(L.Friends_Search, "Friends_SearchButton", Search);
        _searchMessage = Label("");
        StyleMessage(_searchMessage);
        // Rows are keyed by the player id string. The second delegate builds a row for a new key
        // and the third refreshes an existing row with the current result.
        _searchResults = new GrowthList<PlayerSearchResult>(result => result.PlayerId.ToString(), CreateSearchRow, UpdateSearchRow);
        _addPanel = GameStyle.Surface(new VerticalStackLayout { Spacing = Spacing, Children = { searchHelp, _name, _searchButton, _searchMessage, _searchResults } });
        _onlineTitle = GameStyle.SectionTitle(L.Friends_OnlineHeading);
        _online = new OnlineStrip(OpenFriendChat);
        _friendsTitle = GameStyle.SectionTitle("");
        _summary = Label("");
        StyleMessage(_summary);
        _filter = new Entry { Placeholder = L.Friends_Filter, AutomationId = "Friends_Filter" };
        SemanticProperties.SetDescription(_filter, L.Friends_FilterSpeech);
        _filter.TextChanged += FilterChanged;
        _onlineFilter = GameStyle.Button(L.Friends_OnlineOnly, "Friends_OnlineFilter", ToggleOnlineOnly, true);
        _friendsEmptyText = Label(L.Friends_EmptyFriends);
        StyleMessage(_friendsEmptyText);
        // The empty state and its text are the same label. RenderLists sets visibility through one
        // field and text through the other.
        _friendsEmpty = _friendsEmptyText;
        _friends = new GrowthList<AccountProfile>(person => person.PlayerId.ToString(), CreateFriendRow, UpdateFriendRow);
        _blockedToggle = GameStyle.Button("", "Friends_BlockedCount", OpenBlockedPlayers, true);
        _recentTitle = GameStyle.SectionTitle(L.Friends_Recent);
        _recent = new GrowthList<SocialPerson>(person => person.PlayerId.ToString(), CreateRecentRow, UpdateRecentRow);
        _friendsSection = new VerticalStackLayout
        {
            Spacing = Spacing,
            Children = { _addToggle, _addPanel, _onlineTitle, _online, _friendsTitle, _summary, _filter, _onlineFilter,
                _friendsEmpty, _friends, _blockedToggle, _recentTitle, _recent }
        };

        _chatsEmpty = GrowthVisual.EmptyState(L.Friends_EmptyChats);
        // Group and private-chat ids get different prefixes, so a group and a conversation sharing
        // an Id value still get distinct row keys.
        _chats = new GrowthList<ChatEntry>(entry => (entry.IsGroup ? "Group_" : "Chat_") + entry.Id, CreateChatRow, UpdateChatRow);
        _chatsSection = new VerticalStackLayout
        {
            Spacing = Spacing,
            Children = { GameStyle.Button(L.Friends_Groups, "Friends_GroupList", OpenGroupList, true), _chatsEmpty, _chats }
        };

        // Headings and lists are appended in the order of the AddInvitationSection calls below,
        // which fixes the on-screen order: inbox, requests, games, lounges, groups, sent requests,
        // then the empty state.
        _invitationsSection = new VerticalStackLayout { Spacing = Spacing };
        _inboxItems = new GrowthList<PlayerInvitation>(invitation => invitation.Id.ToString(), CreateInboxRow,
            (view, invitation) => ((SocialCard)view).Update(InvitationText.Describe(invitation), invitation.SenderName ?? ""));
        // Each invitation list gets a heading returned for later visibility toggling, and
        // RenderSelectedTab hides the pair together when its list is empty.
        _inboxTitle = AddInvitationSection(L.Friends_Invitations, _inboxItems);
        _incoming = new GrowthList<AccountProfile>(person => person.PlayerId.ToString(), CreateIncomingRow, UpdateIncomingRow);
        _incomingTitle = AddInvitationSection(L.Friends_Requests, _incoming);
        _tables = new GrowthList<PrivateTableSnapshot>(table => table.TableId.ToString(), CreateTableRow, UpdateTableRow);
        _tablesTitle = AddInvitationSection(L.Friends_GameInvitations, _tables);
        _salonInvites = new GrowthList<SalonInvitation>(invite => invite.Id.ToString(), CreateSalonRow,
            (view, invite) => ((SocialCard)view).Update(invite.CouncilName, L.Friends_InvitedBy(invite.SenderName)));
        _salonTitle = AddInvitationSection(L.Friends_LoungeInvitations, _salonInvites);
        _groupInvites = new GrowthList<FriendGroupSummary>(group => group.Id.ToString(), CreateGroupInviteRow,
            (view, group) => ((SocialCard)view).Update(group.Name, L.Friends_GroupInvitation));
        _groupInvitesTitle = AddInvitationSection(L.Friends_GroupInvitations, _groupInvites);
        _outgoing = new GrowthList<AccountProfile>(person => person.PlayerId.ToString(), CreateOutgoingRow, UpdateOutgoingRow);
        _outgoingTitle = AddInvitationSection(L.Friends_SentRequests, _outgoing);
        _invitationsEmpty = GrowthVisual.EmptyState(L.Friends_EmptyInvitations);
        _invitationsSection.Add(_invitationsEmpty);

        // The reports button stays hidden until a snapshot says the player can review reports.
        _reports = GameStyle.Button(L.Friends_Reports, "Friends_Reports", () => _ = OpenReports(), true);
        _blockedEntry = GameStyle.Button(L.Blocked_Title, "Friends_Blocked", OpenBlocked, true);
        var more = new VerticalStackLayout
        {
            Spacing = Spacing,
            Children =
            {
                GameStyle.Button(L.Friends_PrivateTable, "Friends_NewTable", NewTable),
                GameStyle.Button(L.Friends_Spectating, "Friends_Spectating", OpenSpectating, true),
                GameStyle.Button(L.Friends_ManageGroups, "Friends_Groups", OpenGroups, true),
                GameStyle.Button(L.Friends_OfficialInbox, "Friends_OfficialInbox", OpenOfficialInbox, true),
                _reports, _blockedEntry
            }
        };
        // All content starts hidden. RenderSnapshot shows it and ClearSnapshot hides it again, so
        // nothing interactive appears before the first snapshot.
        _content = new VerticalStackLayout
        {
            Spacing = Spacing, IsVisible = false,
            Children = { _activeTable, _tabs, _friendsSection, _chatsSection, _invitationsSection, more }
        };
        AddCentered(_content);
        AddCentered(SecondaryActions());
        // Applies the initial tab. With no snapshot yet, ShowSection only sets badges and
        // visibility and returns before rendering any list.
        ShowSection();
    }

    /// <summary>
    /// Builds the friend action menu. When the model knows the person, salon and match entries
    /// depend on whether they are currently in a council or a match. An unknown person gets the
    /// plan with both off.
    /// </summary>
    PersonActionItem[] FriendActions(AccountProfile person) => Model.Person(person.PlayerId) is { } known
        ? PersonActionPlan.Friend(known.CouncilId is not null, known.MatchId is not null)
        : PersonActionPlan.Friend(false, false);

    /// <summary>
    /// Polls the player's friend groups until cancelled. It exposes the latest array and whether a
    /// poll run is active.
    /// </summary>
    sealed class GroupsFeed
    {
        /// <summary>
        /// Callback run after each successful fetch. It is invoked from the polling continuation,
        /// which is why the page's Refresh marshals to the main thread.
        /// </summary>
        readonly Action _changed;
        /// <summary>
        /// Token source of the current run. It is null when no run is active, and each Start
        /// replaces it.
        /// </summary>
        System.Threading.CancellationTokenSource? _life;

        public GroupsFeed(Action changed)
        {
            _changed = changed;
            Groups = Array.Empty<FriendGroupSummary>();
        }

        public FriendGroupSummary[] Groups { get; private set; }
        /// <summary>
        /// True only while a run exists and has not been cancelled. A run that ends because no
        /// player or server is available clears its source, so this reads false again and a later
        /// StartGroups or RenderSnapshot can restart it.
        /// </summary>
        public bool Running
        {
            get
            {
                var life = _life;
                return life is not null && !life.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Cancels any earlier run first, so at most one loop polls. Because the method is async
        /// void, every exception is caught inside it.
        /// </summary>
        public async void Start()
        {
            Cancel();
            var life = _life = new System.Threading.CancellationTokenSource();
            try
            {
                var services = OnlineServices.Current;
                await services.InitializeAsync();
                // Cancellation during initialization is treated like having no player, ending the
                // run without polling.
                var player = life.IsCancellationRequested ? null : services.Player;
                var server = player is null ? null : services.Server;
                if (player is null || server is null)
                {
                    Finish(life);
                    return;
                }
                var playerId = player.PlayerId;

                // A fetch result is kept only while this run is uncancelled, the same player is
                // signed in, the server object is unchanged and the login has not expired. A
                // player switch during an await therefore discards the result.
                bool Current() => !life.IsCancellationRequested &&
                    services.Player?.PlayerId == playerId && services.Server == server &&
                    !services.LoginExpired;

                // Once the run is no longer current, the client gets a null token instead of the
                // new session's token.
                async Task<string?> AccessToken() =>
                    Current() ? await services.AccessTokenAsync() : null;

                using var social = new SocialClient(server, AccessToken);
                while (Current())
                {
                    try
                    {
                        // Failures other than cancellation are swallowed and the loop waits and
                        // retries. Cancellation leaves the loop.
                        var groups = await social.GroupsAsync(life.Token);
                        if (!Current()) break;
                        Groups = groups;
                        _changed();
                    }
                    catch (OperationCanceledException) { break; }
                    catch { }
                    // A 15-second wait between fetches. Cancelling the token interrupts the wait,
                    // and the outer catch ends the run.
                    await Task.Delay(TimeSpan.FromSeconds(15), life.Token);
                }
            }
            catch (OperationCanceledException) { }
            catch { }
            Finish(life);
        }

        /// <summary>
        /// Clears the shared source only if it still belongs to this run, so an older run finishing
        /// late cannot null out a newer one started by Start.
        /// </summary>
        void Finish(System.Threading.CancellationTokenSource life)
        {
            if (_life == life) _life = null;
        }

        /// <summary>
        /// Cancels and forgets the current run. Groups are kept until Clear.
        /// </summary>
        public void Cancel()
        {
            _life?.Cancel();
            _life = null;
        }

        public void Clear() => Groups = Array.Empty<FriendGroupSummary>();
    }

    /// <summary>
    /// Appends a heading and its list to the invitations stack and returns the heading so its
    /// visibility can follow the list.
    /// </summary>
    Label AddInvitationSection(string title, View list)
    {
        var heading = GameStyle.SectionTitle(title); heading.Margin = new Thickness(2, 4, 2, 0);
        _invitationsSection.Add(heading); _invitationsSection.Add(list);
        return heading;
    }

    /// <summary>
    /// Prefers the model's live person data for name, flag and avatar, falling back to the
    /// profile's name. The level line is blank when the model does not know the person.
    /// </summary>
    void ShowProfileRow(SocialCard row, AccountProfile profile, string status)
    {
        var person = Model.Person(profile.PlayerId);
        row.Update(PlayerIdentity.Label(person?.Name ?? profile.Name, person?.CountryCode), status,
                   FriendTone.Idle, person is null ? "" : L.Friends_Level(person.Level));
        row.SetPortrait(GrowthVisual.AvatarArt(person?.Avatar));
    }

    /// <summary>
    /// The first table that IsActive accepts: not an invitation and in the Open or Started state.
    /// </summary>
    PrivateTableSnapshot? ActiveTable() => Model.Tables.FirstOrDefault(IsActive);

    /// <summary>
    /// Group entries open the groups page at that group. Private entries open a chat only when the
    /// model knows the person, otherwise nothing happens.
    /// </summary>
    Task OpenChat(ChatEntry entry)
    {
        if (entry.IsGroup) Open(new FriendGroupsPage(entry.Id));
        else if (Model.Person(entry.Id) is { } person)
            Open(new PrivateChatPage(new AccountProfile(person.PlayerId, person.UserName,
                                                        person.Name)));
        return Task.CompletedTask;
    }

    /// <summary>
    /// The automation id combines the action and player id, so each row's button is unique. The
    /// spoken description pairs the label with the person's name.
    /// </summary>
    Button FriendButton(string label, AccountProfile person, string action, string feedback, bool destructive = false)
    {
        var button = ActionButton(label, $"Friend_{action}:{person.PlayerId}",
            () => Model.FriendActionAsync(person, action, feedback), destructive);
        SemanticProperties.SetDescription(button, L.Accessibility_Detail(label, person.Name));
        return button;
    }

    /// <summary>
    /// Gate for row shortcuts and quick actions. While the model cannot act it only announces a
    /// wait message. Exceptions are routed to the model's error report instead of propagating.
    /// </summary>
    async Task Perform(Func<Task> perform)
    {
        if (!((FriendsViewModel)ViewModel).CanAct)
        {
            SemanticScreenReader.Default.Announce(L.Friends_WaitForRequest);
            return;
        }
        try { await perform(); }
        catch (Exception throwable) { ((FriendsViewModel)ViewModel).ReportError(throwable); }
    }

    /// <summary>
    /// Restarts the groups poll if the page is visible and no run is active, for example after a
    /// run ended for lack of a player.
    /// </summary>
    protected override void RenderSnapshot(SocialSnapshot snapshot)
    {
        if (_appeared && !_groups.Running) _groups.Start();
        ShowSection();
        _reports.IsVisible = snapshot.CanReviewReports;
        _content.IsVisible = true;
        var active = ActiveTable();
        _activeTable.IsVisible = active is not null;
        // The banner text is the table action and detail joined by the list separator.
        if (active is not null)
            _activeTable.SetStatus(Model.TableAction(active) + L.Common_ListSeparator + Model.TableDetail(active), false);
        // Runs after ShowSection, which already renders the friends list when that tab is
        // selected. This call refreshes the friends list whichever tab is shown.
        RenderLists();
    }

    /// <summary>
    /// Syncs only the selected tab's lists. The other tabs stay as they were until a tab change
    /// calls ShowSection again.
    /// </summary>
    void RenderSelectedTab(SocialSnapshot snapshot)
    {
        if (_tabs.Selected == FriendsTab)
        {
            RenderLists();
            var community = snapshot.Community;
            // Recent players are the community people whose ids appear in RecentPlayers. With no
            // community data, the section is hidden.
            var people = community is null ? Array.Empty<SocialPerson>()
                : community.People.Where(person => community.RecentPlayers.Contains(person.PlayerId)).ToArray();
            _recent.Sync(people);
            _recentTitle.IsVisible = _recent.IsVisible = people.Length > 0;
        }
        else if (_tabs.Selected == ChatsTab) _chats.Sync(ChatEntries());
        else
        {
            var session = InvitationSession.Current;
            // When the invitation inbox is supported its items replace two other sources:
            // invitation tables are filtered out of the games list and lounge invitations are left
            // empty.
            var inbox = session is { Supported: true } ? session.Inbox.Items : null;
            // Invitation tables sort before others because OrderByDescending puts true first. For
            // example, tables [B open, A invitation] become [A, B] when there is no inbox.
            var tables = Model.Tables.Where(table => inbox is null || !Model.IsInvitation(table))
                .OrderByDescending(Model.IsInvitation).ToArray();
            var salon = inbox is null
                ? snapshot.Community?.Invitations ?? Array.Empty<SalonInvitation>()
                : Array.Empty<SalonInvitation>();
            var groups = FriendRows.GroupInvitations(_groups.Groups);
            _inboxItems.Sync(inbox ?? Array.Empty<PlayerInvitation>());
            _inboxTitle.IsVisible = _inboxItems.IsVisible = inbox is { Length: > 0 };
            _incoming.Sync(snapshot.IncomingRequests);
            _incomingTitle.IsVisible = _incoming.IsVisible = snapshot.IncomingRequests.Count > 0;
            _tables.Sync(tables);
            _tablesTitle.IsVisible = _tables.IsVisible = tables.Length > 0;
            _salonInvites.Sync(salon);
            _salonTitle.IsVisible = _salonInvites.IsVisible = salon.Length > 0;
            _groupInvites.Sync(groups);
            _groupInvitesTitle.IsVisible = _groupInvites.IsVisible = groups.Count > 0;
            _outgoing.Sync(snapshot.OutgoingRequests);
            _outgoingTitle.IsVisible = _outgoing.IsVisible = snapshot.OutgoingRequests.Count > 0;
            // The empty state appears only when all six invitation lists have nothing to show.
            _invitationsEmpty.IsVisible = inbox is not { Length: > 0 } &&
                snapshot.IncomingRequests.Count == 0 && snapshot.OutgoingRequests.Count == 0 &&
                tables.Length == 0 && salon.Length == 0 && groups.Count == 0;
        }
    }

    /// <summary>Opens the Invitations tab from elsewhere in the app.</summary>
    public void ShowInvitations() => _tabs.Select(InvitationsTab);

    /// <summary>
    /// Without a live invitation session this completes immediately and does nothing.
    /// </summary>
    Task OpenInvitation(Guid id) => InvitationSession.Current?.LoadAndOpenAsync(id) ?? Task.CompletedTask;

    /// <summary>
    /// Passes the id to the session's FindAndOpenAsync and announces the hidden message once it
    /// completes. Failures go to the model's error report, and with no session nothing happens.
    /// </summary>
    async Task HideInvitation(Guid id)
    {
        var session = InvitationSession.Current;
        if (session is null) return;
        try
        {
            await session.FindAndOpenAsync(id);
            SemanticScreenReader.Default.Announce(L.Friends_InvitationHidden);
        }
        catch (Exception throwable) { Model.ReportError(throwable); }
    }

    /// <summary>
    /// The Back button or any other choice falls through without acting.
    /// </summary>
    async Task InvitationOptions(Guid id)
    {
        var choice = await DisplayActionSheetAsync(L.Friends_Invitation, L.Friends_Back, null,
            L.Friends_ViewInvitation, L.Friends_HideInvitation);
        if (choice == L.Friends_ViewInvitation) await OpenInvitation(id);
        else if (choice == L.Friends_HideInvitation) await HideInvitation(id);
    }

    /// <summary>
    /// Merges private conversations from the snapshot with the polled groups. A missing snapshot or
    /// community counts as no conversations.
    /// </summary>
    IReadOnlyList<ChatEntry> ChatEntries() => FriendRows.Chats(Model.Snapshot?.Community?.Conversations ??
        Array.Empty<PrivateConversation>(), _groups.Groups);

    /// <summary>
    /// Stops and clears the groups poll so a later player does not see the previous player's
    /// groups, then empties every list and the online strip and hides the content.
    /// </summary>
    protected override void ClearSnapshot()
    {
        _reports.IsVisible = false; _groups.Cancel(); _groups.Clear(); _content.IsVisible = false; _name.Text = _filter.Text = "";
        _onlineOnly = false;
        _friends.Sync(Array.Empty<AccountProfile>()); _incoming.Sync(Array.Empty<AccountProfile>());
        _outgoing.Sync(Array.Empty<AccountProfile>()); _tables.Sync(Array.Empty<PrivateTableSnapshot>());
        _recent.Sync(Array.Empty<SocialPerson>()); _chats.Sync(Array.Empty<ChatEntry>()); _salonInvites.Sync(Array.Empty<SalonInvitation>());
        _groupInvites.Sync(Array.Empty<FriendGroupSummary>()); _online.Update(Array.Empty<(Guid, string, string, string, FriendTone)>()); _inboxItems.Sync(Array.Empty<PlayerInvitation>());
    }

    /// <summary>
    /// The null check covers calls made before the constructor assigns _friends. Without a snapshot
    /// nothing changes.
    /// </summary>
    void RenderLists()
    {
        var snapshot = Model.Snapshot;
        if (_friends is not null && snapshot is not null)
        {
            // A null filter text is treated as empty, so the list falls back to the model's
            // unfiltered view.
            var friends = Model.VisibleFriends(_filter.Text ?? "", _onlineOnly);
            _friends.Sync(friends);
            // The online strip shows known, online friends. Friends with PlayingRules set come
            // first, then the rest are ordered by name under the current culture.
            var people = snapshot.Friends.Select(PersonOf).Where(person => person is not null && person.Online)
                .Select(person => person!)
                .OrderByDescending(person => person.PlayingRules != null).ThenBy(person => person.Name,
                StringComparer.CurrentCulture)
                .Select(OnlineEntry).ToArray();
            _online.Update(people);
            _onlineTitle.IsVisible = people.Length > 0;
            _friendsTitle.Text = L.Friends_CountHeading(snapshot.Friends.Count);
            // Summary rules: no friends gives an empty, hidden summary; friends but none online
            // gives the none-online text; otherwise it gives the online count.
            _summary.Text = snapshot.Friends.Count == 0 ? ""
                : people.Length == 0 ? L.Friends_NoneOnline
                : L.Friends_OnlineCount(people.Length);
            _summary.IsVisible = _summary.Text.Length > 0;
            _onlineFilter.IsVisible = snapshot.Friends.Count > 0;
            _onlineFilter.Text = _onlineOnly ? L.Friends_ShowAll : L.Friends_OnlineOnly;
            SemanticProperties.SetDescription(_onlineFilter, _onlineOnly
                ? L.Friends_FilterActiveSpeech : L.Friends_FilterOnlineSpeech);
            _friendsEmpty.IsVisible = friends.Count == 0;
            // The empty-list text explains the cause: no friends at all, none online under the
            // filter, or no match for the typed filter.
            _friendsEmptyText.Text = snapshot.Friends.Count == 0 ? L.Friends_EmptyFriends
                : _onlineOnly ? L.Friends_EmptyOnline : L.Friends_EmptyFilter;
        }
    }

    /// <summary>
    /// Mirrors the model's search state. The button is disabled while a search runs or the model
    /// cannot act, and results hide when empty.
    /// </summary>
    void RenderSearch()
    {
        _searchMessage.Text = Model.SearchMessage;
        _searchMessage.IsVisible = Model.SearchMessage.Length > 0;
        _searchButton.Text = Model.SearchBusy ? L.Friends_Searching : L.Friends_Search;
        _searchButton.IsEnabled = Model.CanAct && !Model.SearchBusy;
        _searchResults.Sync(Model.SearchResults);
        _searchResults.IsVisible = Model.SearchResults.Length != 0;
    }

    /// <summary>
    /// Applies tab visibility, the search panel state and badges, then renders the selected tab. It
    /// also runs on tab changes and invitation-session changes.
    /// </summary>
    void ShowSection()
    {
        var snapshot = Model.Snapshot;
        _friendsSection.IsVisible = _tabs.Selected == FriendsTab;
        _chatsSection.IsVisible = _tabs.Selected == ChatsTab;
        _invitationsSection.IsVisible = _tabs.Selected == InvitationsTab;
        _addPanel.IsVisible = _showAdd;
        _addToggle.Text = _showAdd ? L.Friends_Close : L.Friends_Add;
        SemanticProperties.SetDescription(_addToggle, _showAdd ? L.Friends_CloseSearchSpeech : L.Friends_AddSearchSpeech);
        var chats = ChatEntries();
        _chatsEmpty.IsVisible = snapshot is not null && chats.Count == 0;
        // The chats badge is the unread count FriendRows computes from the merged chat entries.
        _tabs.SetReady(ChatsTab, FriendRows.UnreadChats(chats));
        var liveInvitations = InvitationSession.Current;
        var hasInbox = liveInvitations is { Supported: true };
        var unread = hasInbox ? InvitationSession.Current!.Inbox.UnreadCount : 0;
        var groupInvitations = FriendRows.GroupInvitations(_groups.Groups).Count;
        // The invitations badge adds incoming requests, pending group invitations, and either the
        // inbox unread count or the model's own invitation count. For example, 2 requests + 1
        // group invite + 3 unread inbox items gives 6.
        var invitations = (snapshot?.IncomingRequests.Count ?? 0) + groupInvitations +
            (hasInbox ? unread : Model.InvitationCount);
        _tabs.SetReady(InvitationsTab, invitations);
        var blocked = snapshot?.BlockedPlayers.Count ?? 0;
        _blockedToggle.IsVisible = blocked > 0;
        _blockedToggle.Text = L.Friends_BlockedCount(blocked);
        _blockedEntry.Text = blocked > 0 ? L.Friends_BlockedCount(blocked) : L.Blocked_Title;
        SemanticProperties.SetDescription(_blockedEntry, L.Blocked_OpenSpeech);
        SemanticProperties.SetDescription(_blockedToggle, L.Blocked_OpenSpeech);
        // Without a snapshot the invitations empty state stays hidden, so it does not flash before
        // data arrives.
        if (snapshot is null) { _invitationsEmpty.IsVisible = false; return; }
        RenderSelectedTab(snapshot);
    }

    /// <summary>
    /// Sets _appeared before starting the poll so window events and snapshots that arrive
    /// afterwards may restart it.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        _appeared = true;
        _invitationSession = InvitationSession.Current;
        if (_invitationSession is not null) _invitationSession.Changed += ShowSection;
        _feedWindow = Window;
        if (_feedWindow is not null)
        {
            // Losing focus or stopping pauses the poll, and activation or resume restarts it.
            // StartGroups is still gated by _appeared and Running.
            _feedWindow.Deactivated += StopGroups;
            _feedWindow.Stopped += StopGroups;
            _feedWindow.Activated += StartGroups;
            _feedWindow.Resumed += StartGroups;
        }
        _groups.Start();
        ShowSection();
    }

    /// <summary>
    /// Clears _appeared first so no handler restarts the poll, then cancels it and detaches
    /// everything OnAppearing attached.
    /// </summary>
    protected override void OnDisappearing()
    {
        _appeared = false;
        _groups.Cancel();
        if (_feedWindow is not null)
        {
            _feedWindow.Deactivated -= StopGroups;
            _feedWindow.Stopped -= StopGroups;
            _feedWindow.Activated -= StartGroups;
            _feedWindow.Resumed -= StartGroups;
            _feedWindow = null;
        }
        if (_invitationSession is not null) _invitationSession.Changed -= ShowSection;
        _invitationSession = null;
        base.OnDisappearing();
    }

    void StopGroups(object? sender, EventArgs args) => _groups.Cancel();

    /// <summary>
    /// Skips restarting when the page is hidden or a run is already active, so repeated Activated
    /// and Resumed events do not start duplicate loops.
    /// </summary>
    void StartGroups(object? sender, EventArgs args)
    {
        if (_appeared && !_groups.Running) _groups.Start();
    }

    (string Label, Func<bool> Activate)[] QuickActions(PersonActionItem[] items, Func<PersonAction, Task> perform) =>
        PersonActionPlan.Quick(items).Select(item => (item.Label, new Func<bool>(() =>
        {
            // Each activation queues the action on the main thread through Perform, so it gets the
            // CanAct gate and error reporting. It returns true at once, before the action
            // finishes.
            MainThread.BeginInvokeOnMainThread(async () =>
                await Perform(() => perform(item.Action)));
            return true;
        }))).ToArray();

    /// <summary>Starts the ordinary direct request to a known player.</summary>
    Task RequestPerson(SocialPerson person)
    {
        // Writes the person's user name into the model, then runs the request command with no
        // parameter, so the command has only the model state to go on.
        Model.UserName = person.UserName;
        Model.RequestCommand.Execute(null);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adapts a recent player to an account profile and supplies RequestPerson as the add-friend
    /// path.
    /// </summary>
    Task PerformAction(SocialPerson person, PersonAction action) =>
        PerformAction(new AccountProfile(person.PlayerId, person.UserName, person.Name), action, () => RequestPerson(person));

    /// <summary>
    /// Handles only request-related actions and Report. AddFriend uses the caller's request
    /// delegate, so search rows and recent rows each send requests their own way. Any other action
    /// completes without doing anything.
    /// </summary>
    Task PerformAction(AccountProfile person, PersonAction action, Func<Task> request)
    {
        switch (action)
        {
            case PersonAction.AddFriend: return request();
            case PersonAction.AcceptFriend: return Model.FriendActionAsync(person, Alsatix.Presentation.FriendActions.Accept, L.Friends_Accepted);
            case PersonAction.RejectFriend: return Model.FriendActionAsync(person, Alsatix.Presentation.FriendActions.Decline, L.Friends_Rejected);
            case PersonAction.Report: return Report(person);
            default: return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The actor and server are captured before the sheet opens. If either has changed, or the
    /// model cannot act, when the sheet closes, the choice is dropped. The chosen label is matched
    /// back to its action, and Back matches nothing.
    /// </summary>
    async Task PersonOptions(SocialPerson person)
    {
        var current = Model.ActorId;
        var server = OnlineServices.Current.Server;
        var actions = PersonActionPlan.RecentPlayer(Model.Relationship(person.PlayerId));
        var option = await DisplayActionSheetAsync(person.Name, L.Friends_Back, null,
            actions.Select(item => item.Label).ToArray());
        if (!Model.CanAct || current != Model.ActorId || server != OnlineServices.Current.Server) return;
        var chosen = actions.FirstOrDefault(item => item.Label == option);
        if (chosen is not null) await PerformAction(person, chosen.Action);
    }

    /// <summary>
    /// Same stale-choice guard as PersonOptions, but dispatches to the friend overload, which
    /// handles profile, play, salon, match, preferences, report, unfriend and block.
    /// </summary>
    async Task FriendOptions(AccountProfile person)
    {
        var current = Model.ActorId;
        var server = OnlineServices.Current.Server;
        var actions = FriendActions(person);
        var option = await DisplayActionSheetAsync(Model.Person(person.PlayerId)?.Name ?? person.Name,
            L.Friends_Back, null, actions.Select(item => item.Label).ToArray());
        if (!Model.CanAct || current != Model.ActorId || server != OnlineServices.Current.Server) return;
        var chosen = actions.FirstOrDefault(item => item.Label == option);
        if (chosen is not null) await PerformAction(person, chosen.Action);
    }

    /// <summary>
    /// Profile, salon and match entries need the model's current data and are skipped when the
    /// person, CouncilId or MatchId is missing. Unlisted actions do nothing.
    /// </summary>
    async Task PerformAction(AccountProfile person, PersonAction action)
    {
        var known = Model.Person(person.PlayerId);
        switch (action)
        {
            case PersonAction.Profile: if (known is not null) Open(new PublicPlayerPage(known)); break;
            case PersonAction.InvitePlay: Open(new PrivateTablePage(null, person)); break;
            case PersonAction.FriendSalon: if (known?.CouncilId is { } council) await CommunityNavigation.EnterCouncilAsync(this, council); break;
            case PersonAction.FriendMatch: if (known?.MatchId is { } match) Open(new SpectatingPage(match)); break;
            case PersonAction.Preferences: await SetPreferences(person); break;
            case PersonAction.Report: await Report(person); break;
            case PersonAction.Unfriend: await Model.UnfriendAsync(person); break;
            case PersonAction.Block: await Model.BlockAsync(person); break;
        }
    }

    /// <summary>
    /// Two dialogs in sequence: a nickname of up to 40 characters, then mute or unmute. After each
    /// dialog the same actor, server and CanAct check runs again. Cancelling either dialog discards
    /// the whole change, and an empty nickname is still sent.
    /// </summary>
    async Task SetPreferences(AccountProfile profile)
    {
        var person = Model.Person(profile.PlayerId);
        if (person is null) return;
        var situation = Model; var current = situation.ActorId;
        var server = OnlineServices.Current.Server;
        var entered = await DisplayPromptAsync(L.Friends_Nickname, L.Friends_NicknameHelp,
            L.Friends_Save, L.Friends_Back, maxLength: 40, initialValue: person.Nickname);
        if (entered is null || !situation.CanAct || current != Model.ActorId || server != OnlineServices.Current.Server) return;
        var mute = await DisplayActionSheetAsync(L.Friends_NotificationsFor(person.Name),
            L.Friends_Back, null, L.Friends_Unmute, L.Friends_Mute);
        if ((mute != L.Friends_Unmute && mute != L.Friends_Mute) ||
            !situation.CanAct || current != Model.ActorId || server != OnlineServices.Current.Server) return;
        // One command carries both settings, with a fresh Guid as its command id.
        await Model.PerformCommunityAsync(new CommunityCommand(Guid.NewGuid(),
            CommunityAction.Preferences, profile.PlayerId, Text: entered,
            Muted: mute == L.Friends_Mute));
    }

    /// <summary>
    /// Asks for a report message of up to 1000 characters and sends it as a Report community
    /// command, unless the dialog is cancelled or the actor or server changed meanwhile.
    /// </summary>
    async Task Report(AccountProfile person)
    {
        var situation = Model; var current = situation.ActorId;
        var server = OnlineServices.Current.Server;
        var message = await DisplayPromptAsync(
            L.Friends_ReportPerson(situation.Person(person.PlayerId)?.Name ?? person.Name),
            L.Friends_ReportHelp, L.Friends_SendReport, L.Friends_Back, maxLength: 1000);
        if (message is null || !situation.CanAct || current != Model.ActorId ||
            server != OnlineServices.Current.Server) return;
        await Model.PerformCommunityAsync(new CommunityCommand(Guid.NewGuid(),
            CommunityAction.Report, person.PlayerId, message));
    }

    /// <summary>
    /// Called from the groups poll off the UI flow. It marshals to the main thread and re-renders
    /// only when a snapshot exists.
    /// </summary>
    void Refresh()
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (Model.Snapshot is { } snapshot) RenderSnapshot(snapshot);
        });
    }

    /// <summary>
    /// Switches to the friends tab and returns the search entry when the add panel is open,
    /// otherwise the filter entry.
    /// </summary>
    View FocusTarget()
    {
        _tabs.Select(FriendsTab);
        return _showAdd ? _name : _filter;
    }

    /// <summary>
    /// Looks up the active table again at tap time, so a table that stopped being active opens
    /// nothing.
    /// </summary>
    void OpenActiveTable()
    {
        if (ActiveTable() is { } active)
            Open(new PrivateTablePage(active.TableId, rulesVersion: active.RulesVersion));
    }

    /// <summary>
    /// ShowSection runs before Focus so the panel is visible when the entry takes focus.
    /// </summary>
    void ToggleAdd()
    {
        _showAdd = !_showAdd;
        ShowSection();
        if (_showAdd) _name.Focus();
    }

    void FilterChanged(object? sender, TextChangedEventArgs args) => RenderLists();
    void SearchCompleted(object? sender, EventArgs args) => Model.SearchCommand.Execute(null);
    void Search() => Model.SearchCommand.Execute(null);

    /// <summary>
    /// Only the profile-opening primary action is fixed at creation. Text, portrait and
    /// relation-based actions are set in UpdateSearchRow.
    /// </summary>
    View CreateSearchRow(PlayerSearchResult result)
    {
        var row = new SocialCard(nameof(PlayerSearchResult) + result.PlayerId);
        row.SetPrimary(L.Friends_OpenProfile, () =>
        {
            Open(new PublicPlayerPage(result.PlayerId, result.DisplayName));
            return Task.CompletedTask;
        });
        return row;
    }

    void UpdateSearchRow(View view, PlayerSearchResult result)
    {
        var row = (SocialCard)view;
        // The relation is read when the row updates, and the shortcut and quick actions below are
        // built from that value.
        var relation = Model.SearchRelationship(result);
        var found = new AccountProfile(result.PlayerId, result.DisplayName, result.DisplayName);
        var state = PersonActionPlan.RelationState(relation);
        // Rows with a non-empty relation state are tinted online, others idle.
        row.Update(PlayerIdentity.Label(result.DisplayName, result.CountryCode), state,
            state.Length > 0 ? FriendTone.Online : FriendTone.Idle,
            L.Friends_PlayerId(PublicPlayerNumber.Format(result.PublicNumber)));
        row.SetPortrait(GrowthVisual.AvatarArt(result.Avatar));
        // For an incoming request the shortcut accepts. Otherwise it sends a request, and its
        // spoken text spells the formatted player number one character at a time joined by the
        // list separator: "123" with separator ", " is read as "1, 2, 3".
        row.SetShortcut(PersonActionPlan.RelationShortcut(relation),
                        relation == FriendRelations.Incoming
                            ? L.Friends_AcceptRequest(result.DisplayName)
                            : L.Friends_SendRequest(result.DisplayName, string.Join(L.Common_ListSeparator,
                                PublicPlayerNumber.Format(result.PublicNumber).Select(digit => digit.ToString()))),
                        () => Perform(() => PerformAction(found,
                            relation == FriendRelations.Incoming ? PersonAction.AcceptFriend : PersonAction.AddFriend,
                            () => Model.RequestSearchResultAsync(result.PlayerId))));
        row.SetQuickActions(result.DisplayName, QuickActions(PersonActionPlan.SearchResult(relation),
            action => PerformAction(found, action, () => Model.RequestSearchResultAsync(result.PlayerId))));
    }

    /// <summary>
    /// CanAct is included because it also enables or disables the search button.
    /// </summary>
    void ModelChanged(object? sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName is nameof(FriendsViewModel.SearchMessage)
            or nameof(FriendsViewModel.SearchBusy) or nameof(FriendsViewModel.SearchResults)
            or nameof(FriendsViewModel.CanAct)) RenderSearch();
    }

    /// <summary>
    /// Opens a chat only for someone still in the snapshot's friend list, using the model's current
    /// name for that person as the display name.
    /// </summary>
    Task OpenFriendChat(Guid id)
    {
        var friend = Model.Snapshot?.Friends.FirstOrDefault(profile => profile.PlayerId == id);
        if (friend is not null)
            Open(new PrivateChatPage(friend with { DisplayName = Model.Person(id)?.Name ?? friend.Name }));
        return Task.CompletedTask;
    }

    void ToggleOnlineOnly() { _onlineOnly = !_onlineOnly; RenderLists(); }

    /// <summary>
    /// Primary and more actions set here are replaced in UpdateFriendRow with the model's current
    /// name.
    /// </summary>
    View CreateFriendRow(AccountProfile person)
    {
        var row = new SocialCard($"Friend_{person.PlayerId}");
        row.SetPrimary(L.Friends_OpenChat, () =>
        {
            Open(new PrivateChatPage(person));
            return Task.CompletedTask;
        });
        row.SetMore(L.Friends_FriendOptions(person.Name), () => FriendOptions(person));
        return row;
    }

    void UpdateFriendRow(View view, AccountProfile profile)
    {
        var row = (SocialCard)view;
        var person = Model.Person(profile.PlayerId);
        var name = person?.Name ?? profile.Name;
        // The status line is the level, plus a muted marker and an unexpired champion title, each
        // joined with a non-breaking space. It is blank for unknown people.
        var status = person is null ? ""
            : L.Friends_Level(person.Level) +
              (person.NotificationsMuted ? "\u00A0" + L.Friends_Muted : "") +
              (person.Champion is { } crown && crown.ExpiresAt > System.DateTimeOffset.UtcNow
                  ? "\u00A0" + crown.Title : "");
        row.Update(PlayerIdentity.Label(name, person?.CountryCode), person is null ? "" : Model.Activity(person),
            FriendRows.Tone(person), status);
        row.SetPortrait(GrowthVisual.AvatarArt(person?.Avatar), person?.Online ?? false);
        row.SetPrimary(L.Friends_OpenChat, () =>
        {
            Open(new PrivateChatPage(profile with { DisplayName = name }));
            return Task.CompletedTask;
        });
        row.SetMore(L.Friends_FriendOptions(name), () => FriendOptions(profile));
        var shortcut = FriendRows.Shortcut(person);
        // The shortcut action is recomputed from the model at tap time, so a row built from older
        // data runs the shortcut that fits the person now, or nothing.
        row.SetShortcut(shortcut?.Label, shortcut?.Spoken,
                        () => Perform(() => FriendRows.Shortcut(Model.Person(profile.PlayerId)) is { } current
                            ? PerformAction(profile, current.Action) : Task.CompletedTask));
        row.SetQuickActions(name, QuickActions(FriendActions(profile), action => PerformAction(profile, action)));
    }

    View CreateRecentRow(SocialPerson person)
    {
        var row = new SocialCard("Recent_" + person.PlayerId);
        row.SetPrimary(L.Friends_OpenProfile, () =>
        {
            Open(new PublicPlayerPage(person));
            return Task.CompletedTask;
        });
        return row;
    }

    void UpdateRecentRow(View view, SocialPerson person)
    {
        // Friends and senders of incoming requests are tinted online, everyone else idle.
        var row = (SocialCard)view; var rel = Model.Relationship(person.PlayerId);
        row.Update(person.Name, PersonActionPlan.RelationState(rel),
                   rel is FriendRelations.Friend or FriendRelations.Incoming
                   ? FriendTone.Online : FriendTone.Idle, L.Friends_Level(person.Level));
        row.SetPortrait(GrowthVisual.AvatarArt(person.Avatar));
        row.SetShortcut(PersonActionPlan.RelationShortcut(rel),
            rel == FriendRelations.Incoming ? L.Friends_AcceptRequest(person.Name) : L.Friends_AddPerson(person.Name),
            () => Perform(() => PerformAction(person,
                Model.Relationship(person.PlayerId) == FriendRelations.Incoming
                    ? PersonAction.AcceptFriend : PersonAction.AddFriend)));
        row.SetMore(L.Friends_PersonOptions(person.Name), () => PersonOptions(person));
        row.SetQuickActions(person.Name, QuickActions(PersonActionPlan.RecentPlayer(rel), action => PerformAction(person, action)));
    }

    void NewTable() => Open(new PrivateTablePage(null));

    void OpenGroups() => Open(new FriendGroupsPage(null));

    void OpenSpectating() => Open(new SpectatingPage(null));

    void OpenOfficialInbox() => Open(new OfficialInboxPage(null));

    /// <summary>
    /// Returns a Task so the reports button can use the same discard-the-task wrapper as other
    /// async actions.
    /// </summary>
    Task OpenReports()
    {
        Open(new ReportsPage());
        return Task.CompletedTask;
    }

    void OpenBlocked() => Open(new BlockedPlayersPage());

    /// <summary>
    /// The row key matches the list key prefix, so group and private rows stay distinct.
    /// </summary>
    View CreateChatRow(ChatEntry entry)
    {
        var row = new SocialCard((entry.IsGroup ? "Group_" : "Chat_") + entry.Id);
        row.SetPrimary(entry.IsGroup ? L.Friends_OpenGroup : L.Friends_OpenChat, () => OpenChat(entry));
        return row;
    }

    void UpdateChatRow(View view, ChatEntry entry)
    {
        var row = (SocialCard)view;
        // One timestamp is taken for the whole update, so the relative time FriendRows.When
        // formats is computed against a single now.
        var now = DateTimeOffset.Now;
        var unread = entry.Unread > 0 ? L.Friends_UnreadCount(entry.Unread) : "";
        if (entry.Group is { } group)
        {
            row.Update(group.Name, FriendRows.Members(group.Members), FriendTone.Idle, "");
            row.SetPortrait("circle.png");
        }
        else if (entry.Conversation is { } conversation)
        {
            var person = Model.Person(conversation.PlayerId);
            row.Update(person?.Name ?? L.Friends_FallbackName, "", FriendTone.Idle, PrivateChatText.Body(conversation));
            row.SetPortrait(GrowthVisual.AvatarArt(person?.Avatar), person?.Online ?? false);
        }
        row.SetActivity(FriendRows.When(entry.UpdatedAt, now), entry.Unread, unread);
        // The primary action is rebound to the latest entry, replacing the one captured when the
        // row was created.
        row.SetPrimary(entry.IsGroup ? L.Friends_OpenGroup : L.Friends_OpenChat, () => OpenChat(entry));
    }

    void ShowFriends() => _tabs.Select(FriendsTab);

    void OpenGroupList() => Open(new FriendGroupsPage(null));

    /// <summary>
    /// The view shortcut and the primary action both open the invitation. Every quick action hides
    /// it, whichever action is chosen.
    /// </summary>
    View CreateInboxRow(PlayerInvitation invitation)
    {
        var row = new SocialCard($"{nameof(PlayerInvitation)}_{invitation.Id}");
        row.SetPrimary(L.Friends_OpenInvitationSpeech, () => OpenInvitation(invitation.Id));
        row.SetShortcut(L.Friends_View, L.Friends_ViewInvitationSpeech, () => OpenInvitation(invitation.Id));
        row.SetMore(L.Friends_InvitationOptions, () => InvitationOptions(invitation.Id));
        row.SetQuickActions(invitation.SenderName, QuickActions(PersonActionPlan.SalonInvitation(), _ => HideInvitation(invitation.Id)));
        return row;
    }

    /// <summary>
    /// Accept and reject buttons send friend actions with their feedback text, and reject is styled
    /// as destructive. The more action goes through Perform to the model's MoreAsync.
    /// </summary>
    View CreateIncomingRow(AccountProfile person)
    {
        var row = new SocialCard($"IncomingRequest_{person.PlayerId}");
        row.SetPrimary(L.Friends_OpenProfile, () =>
        {
            Open(new PublicPlayerPage(person.PlayerId, Model.Person(person.PlayerId)?.Name ?? person.Name));
            return Task.CompletedTask;
        });
        row.AddButton(FriendButton(L.Friends_Accept, person, Alsatix.Presentation.FriendActions.Accept, L.Friends_Accepted));
        row.AddButton(FriendButton(L.Friends_Reject, person, Alsatix.Presentation.FriendActions.Decline, L.Friends_Rejected, true));
        row.SetMore(L.Friends_RequestOptions(person.Name), () => Perform(() => Model.MoreAsync(person, false)));
        return row;
    }

    void UpdateIncomingRow(View view, AccountProfile profile)
    {
        var row = (SocialCard)view;
        var person = Model.Person(profile.PlayerId);
        var name = person?.Name ?? profile.Name;
        row.Update(PlayerIdentity.Label(name, person?.CountryCode), L.Friends_WantsFriendship,
            FriendTone.Online, person is null ? "" : L.Friends_Level(person.Level));
        row.SetPortrait(GrowthVisual.AvatarArt(person?.Avatar), person?.Online ?? false);
        // Quick actions map accept and reject to friend actions. Any other planned action falls
        // back to the model's MoreAsync.
        row.SetQuickActions(name, QuickActions(PersonActionPlan.IncomingRequest(), action => action switch
        {
            PersonAction.AcceptFriend => Model.FriendActionAsync(profile, Alsatix.Presentation.FriendActions.Accept, L.Friends_Accepted),
            PersonAction.RejectFriend => Model.FriendActionAsync(profile, Alsatix.Presentation.FriendActions.Decline, L.Friends_Rejected),
            _ => Model.MoreAsync(profile, false)
        }));
    }

    /// <summary>
    /// The primary label stays empty until UpdateTableRow supplies the table action.
    /// </summary>
    View CreateTableRow(PrivateTableSnapshot table)
    {
        var row = new SocialCard($"Table_{table.TableId}");
        row.SetPrimary("", () =>
        {
            Open(new PrivateTablePage(table.TableId, rulesVersion: table.RulesVersion));
            return Task.CompletedTask;
        });
        row.SetPortrait("table.png");
        return row;
    }

    void UpdateTableRow(View view, PrivateTableSnapshot table)
    {
        var row = (SocialCard)view; var action = Model.TableAction(table);
        // Every table row uses the critical tone. The subtitle marks invitations, and the detail
        // line comes from the model.
        row.Update(L.Friends_TableName(table.Host.Name), Model.IsInvitation(table)
            ? L.Friends_GameInvitation : "", FriendTone.Critical, Model.TableDetail(table));
        row.SetPrimary(L.Friends_Activate(action), () =>
        {
            Open(new PrivateTablePage(table.TableId, rulesVersion: table.RulesVersion));
            return Task.CompletedTask;
        });
        // The shortcut reads Join for invitations and Open otherwise. Both open the same
        // private-table page.
        row.SetShortcut(Model.IsInvitation(table) ? L.Friends_Join : L.Friends_Open, action, () =>
        {
            Open(new PrivateTablePage(table.TableId, rulesVersion: table.RulesVersion));
            return Task.CompletedTask;
        });
    }

    /// <summary>
    /// Entering the lounge and hiding the invitation both act on this invite's council id or
    /// invitation id. Hiding sends a DismissInvitation command with a fresh command id.
    /// </summary>
    View CreateSalonRow(SalonInvitation invite)
    {
        var row = new SocialCard($"{nameof(SalonInvitation)}_{invite.Id}");
        row.SetPrimary(L.Friends_EnterLoungeSpeech, () => CommunityNavigation.EnterCouncilAsync(this, invite.CouncilId));
        row.SetPortrait("mirror.png");
        row.AddButton(ActionButton(L.Friends_EnterLounge, $"OpenSalonInvitation:{invite.Id}",
            () => CommunityNavigation.EnterCouncilAsync(this, invite.CouncilId)));
        row.AddButton(ActionButton(L.Friends_Hide, $"HideSalonInvitation:{invite.Id}",
            () => Model.PerformCommunityAsync(new CommunityCommand(Guid.NewGuid(),
                    CommunityAction.DismissInvitation, invite.Id, "")), true));
        // Any quick action dismisses the invitation, whichever action is chosen.
        row.SetQuickActions(invite.CouncilName, QuickActions(PersonActionPlan.SalonInvitation(),
            action => Model.PerformCommunityAsync(new CommunityCommand(Guid.NewGuid(),
                CommunityAction.DismissInvitation, invite.Id, ""))));
        return row;
    }

    /// <summary>
    /// Both the primary action and the shortcut open the groups page without a selected group,
    /// where the invitation can be handled.
    /// </summary>
    View CreateGroupInviteRow(FriendGroupSummary group)
    {
        var row = new SocialCard("GroupInvitation_" + group.Id);
        row.SetPrimary(L.Friends_OpenGroupInvitationsSpeech, () =>
        {
            Open(new FriendGroupsPage());
            return Task.CompletedTask;
        });
        row.SetPortrait("circle.png");
        row.SetShortcut(L.Friends_Open, L.Friends_OpenGroupInvitations, () =>
        {
            Open(new FriendGroupsPage());
            return Task.CompletedTask;
        });
        return row;
    }

    /// <summary>
    /// Sent requests get only a destructive cancel button. Text and portrait come from
    /// UpdateOutgoingRow.
    /// </summary>
    View CreateOutgoingRow(AccountProfile person)
    {
        var row = new SocialCard($"OutgoingRequest_{person.PlayerId}");
        row.AddButton(FriendButton(L.Friends_CancelRequest, person, Alsatix.Presentation.FriendActions.Cancel,
            L.Friends_RequestCancelled, true));
        return row;
    }

    void UpdateOutgoingRow(View view, AccountProfile person) =>
        ShowProfileRow((SocialCard)view, person, L.Friends_AwaitingAcceptance);

    void OpenBlockedPlayers() => Open(new BlockedPlayersPage());

    /// <summary>
    /// A table counts as active only when the player is not merely invited and its status is Open
    /// or Started.
    /// </summary>
    bool IsActive(PrivateTableSnapshot table) => !Model.IsInvitation(table) &&
        table.Status is PrivateTableStates.Open or PrivateTableStates.Started;
    /// <summary>
    /// Returns null for friends the model has no person data for, and RenderLists drops those from
    /// the online strip.
    /// </summary>
    SocialPerson? PersonOf(AccountProfile profile) => Model.Person(profile.PlayerId);
    (Guid, string, string, string, FriendTone) OnlineEntry(SocialPerson person) => (person.PlayerId, person.Name,
        GrowthVisual.AvatarArt(person.Avatar), Model.Activity(person), FriendRows.Tone(person));
}
