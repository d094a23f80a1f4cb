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
using CommunityToolkit.Mvvm.Input;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class PrivateTablePage : SocialPage
{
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
    TableVoiceService? _sessionVoice;
    TableCommunicationViewModel? _sessionCommunication;
    Guid? _conversationTable;
    bool _creatingConversation;
    readonly PrivateReplayOptions _replayOptions;
    readonly bool _replayVisit;
    Guid? _openedReplay;
    PrivateTableViewModel Model => (PrivateTableViewModel)ViewModel;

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
        _leave.IsVisible = Model.ShowLeave && !Model.ShowSession;
        _cancel.IsVisible = Model.ShowCancel;
        _start.IsVisible = Model.ShowStart;
        _startWithBots.IsVisible = Model.ShowStartWithBots;
        _open.IsVisible = Model.ShowOpen; _open.Text = Model.OpenText;
        _ready.IsVisible = Model.ShowReady; _rematch.IsVisible = Model.ShowRematch;
        _replayOptions.Apply();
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
        _ = RenderSessionCommunicationAsync();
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
                AppFaultLog.Capture("Private table continue", exception);
            }
        });
        if (Model.ShowInvite && Model.Table is { } invited && _lastInvitationTable != invited.TableId)
        {
            _lastInvitationTable = invited.TableId;
            Dispatcher.Dispatch(async () =>
            {
                if (!Model.Visible || !Model.ShowInvite) return;
                if (Model.Table?.TableId != invited.TableId || _invite.Handler is null) return;
                await PageScroll.ScrollToAsync(_invite, ScrollToPosition.Start, false);
                if (Model.Visible && Model.ShowInvite && Model.Table?.TableId == invited.TableId
                    && _invite.Children.FirstOrDefault() is View inviteHeading)
                    ModalAccessibilityScope.Focus(inviteHeading);
            });
        }
    }

    async Task RenderSessionCommunicationAsync()
    {
        if (_creatingConversation) return;
        if (!Model.Visible || !Model.ShowSession || Model.Table is not { } table || Model.ActorId is not { } actor)
        {
            if (_sessionCommunication is not null) await _sessionCommunication.DeactivateAsync();
            return;
        }
        if (_conversationTable == table.TableId && _sessionCommunication is not null)
        {
            if (Model.Visible) _sessionCommunication.Activate();
            return;
        }
        _creatingConversation = true;
        try
        {
            if (_sessionCommunication is not null) await _sessionCommunication.DeactivateAsync();
            if (_sessionVoice is not null) await _sessionVoice.DisposeAsync();
            _conversation.Clear();
            var client = await OnlineServices.Current.GetPlatformAsync();
            if (!Model.Visible || Model.Table?.TableId != table.TableId || Model.ActorId != actor) return;
            _sessionVoice = new TableVoiceService(OnlineServices.Current);
            var binding = new TableMatchBinding(table.TableId, "private-session:",
                table.Revision, actor, "private-session-game",
                table.Members.Where(member => member.Status == "Active")
                    .Select(member => new TableParticipantView(member.Player.PlayerId, member.SeatIndex, false,
                        member.Ready, false, false, member.Player.Name, null, null)).ToArray(),
                null, table.Host.PlayerId, "private-session-instance", false, false, table.TableId, true, null);
            _sessionCommunication = new TableCommunicationViewModel(client, _sessionVoice,
                () => Model.Visible && Model.ActorId == actor && Model.Table?.TableId == table.TableId && Model.ShowSession,
                MainThread.BeginInvokeOnMainThread, binding);
            _sessionCommunication.AnnouncementRequested += text =>
            {
                if (Model.Visible) SemanticScreenReader.Default.Announce(text);
            };
            _conversation.Add(_sessionVoice.Host);
            _conversation.Add(new TableCommunicationPanel(_sessionCommunication, true, true));
            _conversationTable = table.TableId;
            _sessionCommunication.Activate();
        }
        catch (Exception exception) { AppFaultLog.Capture("Private table conversation", exception); }
        finally { _creatingConversation = false; }
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (_sessionCommunication is not null) _ = _sessionCommunication.DeactivateAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        if (Navigation.NavigationStack.Contains(this)) return;
        if (_sessionCommunication is not null) await _sessionCommunication.DeactivateAsync();
        if (_sessionVoice is not null) await _sessionVoice.DisposeAsync();
        _sessionCommunication = null;
        _sessionVoice = null;
        _conversationTable = null;
    }

    protected override void ClearSnapshot()
    {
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
