using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Client;
using Alsatix.Client.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    private async Task BrowsePeopleAsync(string kind)
    {
        var layout = new VerticalStackLayout { Spacing = 10 };
        var search = new SearchBar
        {
            Placeholder = L.LoungePeople_Search,
            MaxLength = 64,
            AutomationId = SearchAutomationId
        };
        SemanticProperties.SetDescription(search, L.LoungePeople_SearchSpeech);
        layout.Add(search);
        var rows = new VerticalStackLayout { Spacing = 8 };
        layout.Add(rows);
        var status = GameStyle.Label("", 14, GameStyle.Muted);
        layout.Add(status);
        var loaded = new HashSet<Guid>();
        Guid? next = null;
        var loading = false;
        var loadMore = new Func<Task>(() => Task.CompletedTask);
        var more = CouncilVisual.Button(L.LoungePeople_More, MoreAutomationId, () => loadMore(), secondary: false, full: false);
        layout.Add(more);

        ShowSheet(kind == CouncilPeopleKinds.Registered ? L.LoungePeople_Registered : kind == CouncilPeopleKinds.Banned ? L.LoungeRoom_Banned : L.LoungePeople_Present, layout);
        var generation = _sheetGeneration;
        loadMore = async () =>
        {
            if (loading || generation != _sheetGeneration)
            {
                return;
            }

            loading = true;
            more.IsEnabled = false;
            var snapshot = await _session.GetCouncilPageAsync(kind, search.Text, next);
            if (generation != _sheetGeneration)
            {
                loading = false;
                return;
            }

            if (snapshot is null)
            {
                status.Text = L.LoungePeople_Failed;
                loading = false;
                more.IsEnabled = next is not null;
                return;
            }

            foreach (var member in snapshot.Members)
            {
                if (!loaded.Add(member.PlayerId))
                {
                    continue;
                }

                var typed = GameStyle.Entry(member.Name, false);
                typed.IsReadOnly = true;
                typed.AutomationId = $"MemberName{member.PlayerId:N}";
                var menu = GameStyle.PillButton(L.LoungeCouncil_ItemMenu(member.Name), true);
                menu.AutomationId = $"MemberMenu{member.PlayerId:N}";
                menu.Clicked += async (_, _) =>
                {
                    var actions = await _session.GetCouncilActionsAsync(member.PlayerId);
                    if (generation != _sheetGeneration)
                    {
                        return;
                    }

                    if (actions is null || actions.Count == 0)
                    {
                        status.Text = L.LoungeCouncil_Empty;
                        return;
                    }

                    var sheet = new VerticalStackLayout { Spacing = 10 };
                    foreach (var action in actions)
                    {
                        var label = $"CouncilAction_{action}";
                        var activate = GameStyle.Button(L.Get(label), true);
                        activate.AutomationId = $"Member{action}{member.PlayerId:N}";
                        activate.Clicked += async (_, _) => await ActivateCouncilMemberActionAsync(snapshot, member, action);
                        sheet.Add(activate);
                    }

                    ShowSheet(member.Name, sheet);
                };
                rows.Add(CouncilVisual.Row(
                    "\uD83D\uDC64",
                    typed,
                    null,
                    CouncilMemberDetail(kind, member),
                    menu,
                    L.LoungeCouncil_Item(member.Name)));
            }

            if (snapshot.Members.Count == 0 && loaded.Count == 0)
            {
                rows.Add(GameStyle.Label(L.LoungePeople_Empty, 15, GameStyle.Muted));
            }

            status.Text = snapshot.TotalCount == 0
                ? L.LoungePeople_Empty
                : L.LoungePeople_Count(snapshot.Members.Count, snapshot.TotalCount);
            more.Text = L.LoungePeople_Count(snapshot.Members.Count, snapshot.TotalCount);
            more.AutomationId = snapshot.NextCursor is null ? EndAutomationId : MoreAutomationId;
            next = snapshot.NextCursor;
            more.IsEnabled = next is not null;
            loading = false;
        };
        search.SearchButtonPressed += (_, _) => _ = RefreshSheetAsync(PermissionGeneration);
        await loadMore();
    }

    private async Task ActivateCouncilMemberActionAsync(CouncilSnapshot snapshot, CouncilMember member, PersonAction action)
    {
        switch (action)
        {
            case PersonAction.Admit:
                if (member.RequestedSeatIndex is not int requestedSeat)
                {
                    SemanticScreenReader.Default.Announce(L.LoungeAction_ChooseAgain);
                    return;
                }

                if ((await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.SetApprovalState, member.PlayerId, requestedSeat))) is { Success: true })
                {
                    _ = RefreshSheetAsync(PermissionGeneration);
                }
                break;
            case PersonAction.Deny:
                await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.DenyApproval, member.PlayerId));
                _ = RefreshSheetAsync(PermissionGeneration);
                break;
            case PersonAction.StepDown:
                await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.StepDown, null));
                _ = RefreshSheetAsync(PermissionGeneration);
                break;
            case PersonAction.Report:
                await SafetyActions.ReportAsync(member.PlayerId, member.Name, member.Name);
                _ = RefreshSheetAsync(PermissionGeneration);
                break;
            case PersonAction.Block:
                if (await SafetyActions.BlockAsync(member.PlayerId, member.Name))
                {
                    if (_voice is not null)
                    {
                        await _voice.MutePeerAsync(member.PlayerId, true);
                    }

                    _pendingBlocks.Add(member.PlayerId);
                    _blockedPeers.Add(member.PlayerId);
                    _ = RefreshSheetAsync(PermissionGeneration);
                    RefreshPeople();
                }
                break;
            case PersonAction.CommonGames:
                await ShowCommonGamesAsync(snapshot, member);
                break;
            case PersonAction.MessagePrivately:
                await ShowPrivateMessageAsync(member.PlayerId, false, member);
                break;
            case PersonAction.MuteMicrophone:
                var wasBlocked = _blockedPeers.Contains(member.PlayerId);
                var muted = wasBlocked || !_mutedPeers.Contains(member.PlayerId);
                if (_voice is not null)
                {
                    await _voice.MutePeerAsync(member.PlayerId, muted);
                }

                if (!wasBlocked)
                {
                    if (muted)
                    {
                        _mutedPeers.Add(member.PlayerId);
                    }
                    else
                    {
                        _mutedPeers.Remove(member.PlayerId);
                    }
                }

                _ = RefreshSheetAsync(PermissionGeneration);
                SemanticScreenReader.Default.Announce(muted ? L.LoungeAction_LocalMute(member.Name) : L.LoungeAction_LocalUnmute(member.Name));
                RefreshPeople();
                break;
            case PersonAction.Remove when member.Seat is int seat:
                if ((await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.RemovePresence, member.PlayerId, seat))) is { Success: true })
                {
                    _ = RefreshSheetAsync(PermissionGeneration);
                    SemanticScreenReader.Default.Announce(L.LoungeAction_Removed(member.Name));
                }
                break;
            case PersonAction.Unmute:
                await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.SetEmbodiedMute, member.PlayerId, null, false));
                _ = RefreshSheetAsync(PermissionGeneration);
                break;
            case PersonAction.MuteVoice:
                if ((await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.SetEmbodiedMute, member.PlayerId, null, !member.VoiceMuted, null, CouncilMuteChannels.Voice))) is { Success: true })
                {
                    _ = RefreshSheetAsync(PermissionGeneration);
                    SemanticScreenReader.Default.Announce(member.VoiceMuted ? L.LoungeAction_VoiceRestored(member.Name) : L.LoungeAction_VoiceMuted(member.Name));
                }
                break;
            case PersonAction.MuteText:
                if ((await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.SetEmbodiedMute, member.PlayerId, null, !member.TextMuted, null, CouncilMuteChannels.Text))) is { Success: true })
                {
                    _ = RefreshSheetAsync(PermissionGeneration);
                    SemanticScreenReader.Default.Announce(member.TextMuted ? L.LoungeAction_TextRestored(member.Name) : L.LoungeAction_TextMuted(member.Name));
                }
                break;
            case PersonAction.Privilege:
                await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.SetCouncillor, member.PlayerId, null, member.Role != LoungeRoomRoles.Councillor));
                _ = RefreshSheetAsync(PermissionGeneration);
                break;
            case PersonAction.Deputy:
                await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.SetDeputy, member.PlayerId, null, !member.IsDeputy));
                _ = RefreshSheetAsync(PermissionGeneration);
                break;
            case PersonAction.Seat:
                await ChooseSeatAsync(member, null);
                break;
            case PersonAction.BanSheet:
                await RemoveAndPreserveBanSheetAsync(member);
                break;
            case PersonAction.Ban:
                if (!await DisplayAlertAsync(L.LoungeAction_BanTitle, L.LoungeAction_BanConfirm(member.Name), L.LoungeAction_Ban, L.Common_Cancel))
                {
                    return;
                }

                if ((await _session.ExecuteCouncilAsync(new CouncilRequest(CouncilAction.BanMember, member.PlayerId))) is { Success: true })
                {
                    _ = RefreshSheetAsync(PermissionGeneration);
                    SemanticScreenReader.Default.Announce(L.LoungeAction_Banned(member.Name));
                }
                break;
        }
    }
}
