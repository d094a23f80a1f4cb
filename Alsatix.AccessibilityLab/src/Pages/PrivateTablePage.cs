/*
 * Builds an accessible page for creating, joining and running a private domino table on top of a
 * PrivateTableViewModel. The constructor lays out a creation section, a table section, an
 * invitation section and a recovery button, and wires them to model commands and bindings.
 * RenderSnapshot copies the model's current state into text and visibility on each snapshot. It
 * then either auto-opens a replay match or dispatches ContinueAsync, and scrolls to the invitation
 * section once per table. Session voice and chat objects are built lazily per table by
 * RenderSessionCommunicationAsync, deactivated when the page disappears and disposed once the page
 * leaves the navigation stack.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using CommunityToolkit.Mvvm.Input;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class PrivateTablePage : SocialPage
{
    /// <summary>
    /// Table id whose invitation section has already been scrolled to and focused, so that happens
    /// once per table; ClearSnapshot resets it so the next table triggers it again.
    /// </summary>
    Guid? _lastInvitationTable;
    readonly Label _preferredHint;
    readonly VerticalStackLayout _create, _table, _invite;
    readonly Label _title, _state, _detail, _missing;
    readonly Button _two, _four, _accept, _decline, _leave, _cancel, _start, _startWithBots, _open, _recover, _new;
    readonly StableSocialList<PrivateTableMember> _members;
    readonly StableSocialList<AccountProfile> _friends;
    readonly Button _ready, _rematch, _configure, _partner, _sessionRetry, _sessionLeave;
    readonly Label _policy;
    readonly Grid _conversation;
    /// <summary>
    /// Voice service and communication view model for the in-session conversation; they are
    /// replaced together whenever the session table changes.
    /// </summary>
    TableVoiceService? _sessionVoice;
    TableCommunicationViewModel? _sessionCommunication;
    /// <summary>
    /// Table the current conversation objects were built for; it stays null until a build fully
    /// succeeds, so the next render retries a failed build.
    /// </summary>
    Guid? _conversationTable;
    /// <summary>
    /// Guards against overlapping builds, because RenderSnapshot starts
    /// RenderSessionCommunicationAsync without awaiting it.
    /// </summary>
    bool _creatingConversation;
    readonly PrivateReplayOptions _replayOptions;
    /// <summary>
    /// Taken from managementFocus; when true, RenderSnapshot opens the table's match automatically.
    /// </summary>
    readonly bool _replayVisit;
    /// <summary>
    /// Match id already auto-opened, so later renders of the same match do not open it again.
    /// </summary>
    Guid? _openedReplay;
    PrivateTableViewModel Model => (PrivateTableViewModel)ViewModel;

    /// <summary>
    /// The base class receives a factory that builds the view model from its dialog service;
    /// callbacks are marshalled to the main thread, and the rules version defaults to
    /// DominoRules.Version.
    /// </summary>
    public PrivateTablePage(Guid? tableId = null, AccountProfile? friend = null, int? playerCount = null,
        string? rulesVersion = null, bool managementFocus = false)
        : base(dialogs => new PrivateTableViewModel(OnlineServices.Current, dialogs, tableId, friend,
            action => MainThread.BeginInvokeOnMainThread(action), null, rulesVersion ?? DominoRules.Version,
            preferredCount: playerCount))
    {
        Title = L.Private_Page_Title;
        _replayVisit = managementFocus;
        Model.OpenMatchRequested += session => OnlineGameNavigation.Navigate(Navigation, session);
        Model.PreparingMatchNavigation += TableVoiceService.PrepareHandoff;
        // Creates a styled button with a no-op click action, then assigns the command so the
        // ICommand both runs the action and drives the button's enabled state through CanExecute.
        Button Command(string text, string id, System.Windows.Input.ICommand command, bool secondary = false)
        {
            var button = GameStyle.Button(text, id, static () => { }, secondary);
            button.Command = command;
            return button;
        }

        AddCentered(GameStyle.Title(L.Private_Page_Heading));
        var intro = Label(L.Private_Page_Intro);
        StyleMessage(intro);
        AddCentered(intro);
        // Starts empty; RenderSnapshot and ClearSnapshot fill it in and show it only when the
        // model's hint is non-empty.
        _preferredHint = Label("");
        StyleMessage(_preferredHint);
        AddCentered(_preferredHint);
        _missing = Label("");
        _missing.IsVisible = false;
        AddCentered(_missing);

        // Items come from Games in order, and the selected index is two-way bound to RulesIndex,
        // so positions in the picker must match positions in Games.
        var game = new Picker { Title = L.Private_TableGame, ItemsSource = PrivateTableViewModel.Games.Select(choice => choice.Label).ToArray() };
        game.SetBinding(Picker.SelectedIndexProperty, nameof(PrivateTableViewModel.RulesIndex), BindingMode.TwoWay);
        var clock = new Picker { Title = L.Private_OptionalClock };
        clock.SetBinding(Picker.ItemsSourceProperty, nameof(PrivateTableViewModel.TimeControlLabels));
        clock.SetBinding(Picker.SelectedIndexProperty, nameof(PrivateTableViewModel.TimeControlIndex), BindingMode.TwoWay);
        // Visibility of the count buttons is bound to the Supports flags; the text of the two- and
        // four-player buttons is set in RenderSnapshot, while the three-player text is bound.
        _two = Command(L.Private_Two, "PrivateTable_Two", Model.CreateTwoCommand);
        _two.SetBinding(IsVisibleProperty, nameof(PrivateTableViewModel.SupportsTwo));
        var three = Command(L.Private_Three, "PrivateTable_Three", Model.CreateThreeCommand);
        three.SetBinding(IsVisibleProperty, nameof(PrivateTableViewModel.SupportsThree));
        three.SetBinding(Button.TextProperty, nameof(PrivateTableViewModel.ThreeText));
        _four = Command(L.Private_Four, "PrivateTable_Four", Model.CreateFourCommand);
        _four.SetBinding(IsVisibleProperty, nameof(PrivateTableViewModel.SupportsFour));
        var creationHint = Label(L.Private_CreationHint);
        StyleMessage(creationHint);
        _create = new VerticalStackLayout
        {
            Spacing = Spacing,
            Children = { GameStyle.SectionTitle(L.Private_YourTable), game, clock, Label(L.Private_HowMany), _two, three, _four, creationHint }
        };
        // _create is wrapped in a surface, so RenderSnapshot and ClearSnapshot hide the wrapper
        // through _create.Parent as well as _create itself.
        AddCentered(GameStyle.Surface(_create));

        _title = GameStyle.SectionTitle("");
        _state = Label("");
        _detail = Label("");
        StyleMessage(_detail);
        _policy = Label("");
        StyleMessage(_policy);
        // Cards are keyed by player id; the factory creates a card once per key and the update
        // callback refreshes its text, showing session detail while a session is shown.
        _members = new StableSocialList<PrivateTableMember>(L.Private_NoPlayers, member => member.Player.PlayerId, member =>
        {
            var card = new SocialCard("PrivateTable_Member_" + member.Player.PlayerId);
            card.SetPrimary(L.Private_ManageSeat, () => Model.ManageMemberAsync(member));
            return card;
        }, (card, member) => card.Update(member.Player.Name,
            Model.ShowSession ? Model.MemberSessionDetail(member) : Model.MemberDetail(member)));
        _accept = Command(L.Private_Accept, "PrivateTable_Accept", Model.AcceptCommand);
        _decline = Command(L.Private_Decline, "PrivateTable_Decline", Model.DeclineCommand, true);
        _ready = ActionButton(L.Private_Ready, "PrivateTable_Ready", () => Model.SessionActionAsync(TableActions.Ready));
        _start = Command(L.Private_Start, "PrivateTable_Start", Model.StartCommand);
        _startWithBots = Command(L.Private_StartWithBots, "PrivateTable_StartWithBots", Model.StartWithBotsCommand, true);
        _open = Command(L.Private_Enter, "PrivateTable_Open", Model.OpenCommand);
        // Does nothing when the model has no replay configuration.
        _rematch = ActionButton(L.Private_Replay, "PrivateTable_Rematch",
            () => Model.ReplayConfiguration is { } configuration ? Model.StartReplayAsync(configuration) : Task.CompletedTask);
        _replayOptions = new PrivateReplayOptions(Model);
        _configure = ActionButton(L.Private_Configure, "PrivateTable_Configure", Model.ConfigureAsync);
        _partner = ActionButton(L.Private_ChoosePartner, "PrivateTable_Partner", Model.ChoosePartnerAsync);
        _sessionRetry = ActionButton(L.Private_CheckSession, "PrivateTable_SessionRetry", Model.RetrySessionAsync);
        _leave = Command(L.Private_LeaveWaiting, "PrivateTable_Leave", Model.LeaveCommand, true);
        _cancel = Command(L.Private_Cancel, "PrivateTable_Cancel", Model.CancelCommand, true);
        _sessionLeave = ActionButton(L.Private_LeaveWaiting, "PrivateTable_SessionLeave", Model.LeaveSessionAsync, true);
        _new = Command(L.Private_New, "PrivateTable_New", Model.NewCommand, true);
        _conversation = new Grid();
        // Hidden until the model has a table.
        _table = new VerticalStackLayout
        {
            Spacing = Spacing, IsVisible = false,
            Children = { _title, _state, _detail, _policy, _members, _accept, _decline, _ready, _start, _startWithBots, _open,
                _rematch, _replayOptions, _configure, _partner, _sessionRetry, _leave, _cancel, _sessionLeave, _conversation, _new }
        };
        AddCentered(_table);

        var inviteHint = Label(L.Private_InviteHint);
        StyleMessage(inviteHint);
        _friends = new StableSocialList<AccountProfile>(L.Private_NoCandidates, person => person.PlayerId, person =>
        {
            var card = new SocialCard("PrivateTable_Invite_" + person.PlayerId);
            card.SetPrimary(L.Private_InvitePlayer(person.Name), () => Model.InviteAsync(person));
            return card;
        }, (card, person) => card.Update(person.Name, Model.FriendDetail(person)));
        _invite = new VerticalStackLayout
        {
            Spacing = Spacing, IsVisible = false,
            Children = { GameStyle.SectionTitle(L.Private_InviteFriends), inviteHint, _friends }
        };
        AddCentered(_invite);
        // Navigates to a new online game using the model's recovery rules version and player
        // count.
        _recover = GameStyle.Button(L.Private_Recover, "PrivateTable_Recover",
            () => Open(OnlineGameNavigation.Create(Model.RecoveryRulesVersion, Model.RecoveryPlayerCount)), true);
        _recover.IsVisible = false;
        AddCentered(_recover);
        AddCentered(SecondaryActions());
    }

    protected override void RenderSnapshot(SocialSnapshot snapshot)
    {
        _create.IsVisible = Model.ShowCreate;
        if (_create.Parent is View createSurface) createSurface.IsVisible = Model.ShowCreate;
        _table.IsVisible = Model.Table is not null;
        _missing.Text = Model.Missing; _missing.IsVisible = Model.Missing.Length > 0;
        _preferredHint.Text = Model.PreferredHint; _preferredHint.IsVisible = Model.PreferredHint.Length > 0;
        _two.Text = Model.TwoText; _four.Text = Model.FourText;
        _title.Text = Model.Title; _state.Text = Model.State; _detail.Text = Model.Detail;
        _accept.IsVisible = _decline.IsVisible = Model.ShowAccept;
        // During a session the plain leave button stays hidden because _sessionLeave takes its
        // place.
        _leave.IsVisible = Model.ShowLeave && !Model.ShowSession;
        _cancel.IsVisible = Model.ShowCancel;
        _start.IsVisible = Model.ShowStart;
        _startWithBots.IsVisible = Model.ShowStartWithBots;
        _open.IsVisible = Model.ShowOpen; _open.Text = Model.OpenText;
        _ready.IsVisible = Model.ShowReady; _rematch.IsVisible = Model.ShowRematch;
        _replayOptions.UpdateFromModel();
        // When replay options are shown they replace start, start-with-bots and rematch whatever
        // the model flags say; this must follow the assignments above to override them.
        if (_replayOptions.IsVisible)
        {
            _start.IsVisible = false;
            _startWithBots.IsVisible = false;
            _rematch.IsVisible = false;
        }
        _configure.IsVisible = Model.CanConfigure; _partner.IsVisible = Model.CanConfigure && Model.TeamPlay;
        _sessionRetry.IsVisible = Model.HasPendingSession;
        _sessionLeave.IsVisible = Model.ShowSessionLeave;
        _policy.Text = Model.SessionPolicy; _policy.IsVisible = Model.ShowSession;
        _new.IsVisible = Model.ShowNew; _invite.IsVisible = Model.ShowInvite; _recover.IsVisible = Model.ShowRecovery;
        _members.Update(Model.Members);
        _friends.Update(Model.InviteCandidates);
        // Fire-and-forget; the method catches and logs its own failures.
        _ = RenderSessionCommunicationAsync();
        // Auto-opens only on a replay visit when the match can be entered and differs from the
        // last one opened; for example, match A opens once, later snapshots of A are skipped, and
        // a new match B opens again.
        if (_replayVisit
            && Model.ShowOpen
            && Model.Table?.MatchId is Guid replayId
            && (!_openedReplay.HasValue || _openedReplay.Value != replayId)
            && Model.CanAct)
        {
            _openedReplay = replayId;
            Dispatcher.Dispatch(async () =>
            {
                await Model.OpenCommand.ExecuteAsync();
            });
        }
        else Dispatcher.Dispatch(async () =>
        {
            try
            {
                await Model.ContinueAsync();
            }
            catch (Exception exception)
            {
                AppFaultLog.Report("Private table continue", exception);
            }
        });
        // Runs once per table id; the dispatched callback rechecks visibility and table id because
        // the model may change before it runs, and a null Handler means the section is not yet
        // attached to the platform.
        if (Model.ShowInvite && Model.Table is { } invited && _lastInvitationTable != invited.TableId)
        {
            _lastInvitationTable = invited.TableId;
            Dispatcher.Dispatch(async () =>
            {
                if (!Model.Visible || !Model.ShowInvite) return;
                if (Model.Table?.TableId != invited.TableId || _invite.Handler is null) return;
                await PageScroll.ScrollToAsync(_invite, ScrollToPosition.Start, false);
                // Rechecks state after the scroll await before moving accessibility focus to the
                // first child, the section title.
                if (Model.Visible && Model.ShowInvite && Model.Table?.TableId == invited.TableId
                    && _invite.Children.FirstOrDefault() is View inviteHeading)
                    ModalAccessibilityScope.Focus(inviteHeading);
            });
        }
    }

    async Task RenderSessionCommunicationAsync()
    {
        if (_creatingConversation) return;
        // Outside a visible session only deactivates the conversation, keeping it for reuse if the
        // same table returns.
        if (!Model.Visible || !Model.ShowSession || Model.Table is not { } table || Model.ActorId is not { } actor)
        {
            if (_sessionCommunication is not null) await _sessionCommunication.DeactivateAsync();
            return;
        }
        // Same table as the existing conversation: only reactivate it.
        if (_conversationTable == table.TableId && _sessionCommunication is not null)
        {
            if (Model.Visible) _sessionCommunication.Activate();
            return;
        }
        _creatingConversation = true;
        try
        {
            // Rebuild path: deactivate and dispose the old objects and clear the fields before
            // creating new ones.
            if (_sessionCommunication is not null) await _sessionCommunication.DeactivateAsync();
            if (_sessionVoice is not null) await _sessionVoice.DisposeAsync();
            _conversation.Clear();
            _sessionCommunication = null; _sessionVoice = null; _conversationTable = null;
            var client = await OnlineServices.Current.GetPlatformAsync();
            // The platform call awaits, so state is checked again; returning here leaves every
            // field null and the next render retries.
            if (!Model.Visible || Model.Table?.TableId != table.TableId || Model.ActorId != actor) return;
            _sessionVoice = new TableVoiceService(OnlineServices.Current);
            // Participants include only members whose status is "Active", seated by their seat
            // index, with the table host as host.
            var binding = new TableMatchBinding(table.TableId, "private-session:",
                table.Revision, actor, "private-session-game",
                table.Members.Where(member => member.Status == "Active")
                    .Select(member => new TableParticipantView(member.Player.PlayerId, member.SeatIndex, false,
                        member.Ready, false, false, member.Player.Name, null, null)).ToArray(),
                null, table.Host.PlayerId, "private-session-instance", false, false, table.TableId, true, null);
            // The activation predicate repeats the render guard so the conversation stays inactive
            // once the page or table no longer matches.
            _sessionCommunication = new TableCommunicationViewModel(client, _sessionVoice,
                () => Model.Visible && Model.ActorId == actor && Model.Table?.TableId == table.TableId && Model.ShowSession,
                MainThread.BeginInvokeOnMainThread, binding);
            _sessionCommunication.AnnouncementRequested += text =>
            {
                // Announcements reach the screen reader only while the page is visible.
                if (Model.Visible) SemanticScreenReader.Default.Announce(text);
            };
            _conversation.Add(_sessionVoice.Host);
            _conversation.Add(new TableCommunicationPanel(_sessionCommunication, true, true));
            // Recorded last so that an exception above leaves it null and forces a rebuild.
            _conversationTable = table.TableId;
            _sessionCommunication.Activate();
        }
        catch (Exception exception) { AppFaultLog.Report("Private table conversation", exception); }
        finally { _creatingConversation = false; }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Deactivates without disposing, so a later render for the same table can reactivate the
        // existing conversation.
        if (_sessionCommunication is not null) _ = _sessionCommunication.DeactivateAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        // While the page remains on the navigation stack, for example under a pushed match page,
        // resources are kept; they are released only once the page is removed.
        if (Navigation.NavigationStack.Contains(this)) return;
        if (_sessionCommunication is not null) await _sessionCommunication.DeactivateAsync();
        if (_sessionVoice is not null) await _sessionVoice.DisposeAsync();
        _sessionCommunication = null;
        _sessionVoice = null;
        _conversationTable = null;
    }

    protected override void ClearSnapshot()
    {
        // Hides every section and clears both lists, but keeps the preferred-count hint visible
        // from the model.
        _replayOptions.IsVisible = false;
        _lastInvitationTable = null;
        _table.IsVisible = _create.IsVisible = _missing.IsVisible = false;
        if (_create.Parent is View createSurface) createSurface.IsVisible = false;
        _members.ClearItems();
        _friends.ClearItems();
        _recover.IsVisible = false;
        _preferredHint.Text = Model.PreferredHint;
        _preferredHint.IsVisible = Model.PreferredHint.Length > 0;
    }
}
