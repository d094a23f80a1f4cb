/*
 * Builds a searchable, paged people sheet for the council room and carries out the actions offered
 * for each listed member. BrowsePeopleAsync opens the sheet, then a loadMore closure fetches pages
 * from _model.ReadPeopleAsync using a cursor and skips people already shown. Each row's menu opens
 * a second sheet of buttons built from CouncilMemberActions, which call RunMemberActionAsync. The
 * _sheetGeneration value captured at open time is compared after each await, so work from a sheet
 * that has since been replaced is dropped. ActivateCouncilMemberActionAsync maps each PersonAction
 * to a council request, a safety call, navigation or a local voice mute, and most cases then start
 * RefreshAsync without awaiting it.
 */
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage
{
    /// <summary>
    /// Opens a people sheet for the given kind, which selects both the sheet title and the list
    /// requested from the model, and loads its first page.
    /// </summary>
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
        // Ids already rendered, kept across pages; their count drives the status text, and a
        // search clears them.
        var loaded = new HashSet<Guid>();
        // Paging cursor: null asks for the first page, and after a load null means there are no
        // more pages.
        Guid? next = null;
        var loading = false;
        // A placeholder is needed because the button callback must exist before the real closure
        // is built; the button calls loadMore() at click time, so it uses whatever delegate is
        // assigned then.
        var loadMore = new Func<Task>(() => Task.CompletedTask);
        var more = CouncilVisual.Button(L.LoungePeople_More, MoreAutomationId, () => loadMore(), false, false);
        layout.Add(more);

        Sheet(kind == CouncilPeopleKinds.Registered ? L.LoungePeople_Registered : kind == CouncilPeopleKinds.Banned ? L.LoungeRoom_Banned : L.LoungePeople_Present, layout);
        // The generation current once this sheet is shown; if _sheetGeneration changes later, the
        // checks below stop this sheet's stale work.
        var generation = _sheetGeneration;
        loadMore = async () =>
        {
            // The loading flag stops overlapping fetches, so a More click during a load returns
            // without doing anything.
            if (loading || generation != _sheetGeneration)
            {
                return;
            }

            loading = true;
            more.IsEnabled = false;
            var snapshot = await _model.ReadPeopleAsync(kind, search.Text, next);
            // The sheet may have been replaced while the request was awaited, so this is checked
            // again before touching any controls.
            if (generation != _sheetGeneration)
            {
                loading = false;
                return;
            }

            // A null snapshot means the read failed; rows already shown stay, and More is
            // re-enabled only if a cursor exists, so a failed first page leaves it disabled.
            if (snapshot is null)
            {
                status.Text = L.LoungePeople_Failed;
                loading = false;
                more.IsEnabled = next is not null;
                return;
            }

            foreach (var member in snapshot.Members)
            {
                // HashSet.Add returns false for an id already present, so a member returned on two
                // pages gets only one row.
                if (!loaded.Add(member.PlayerId))
                {
                    continue;
                }

                var typed = new Entry { Text = member.Name };
                typed.IsReadOnly = true;
                // The "N" format writes the Guid as 32 hex digits with no hyphens, giving ids such
                // as MemberName followed by those digits.
                typed.AutomationId = $"MemberName{member.PlayerId:N}";
                var menu = new Button { Text = L.LoungeCouncil_ItemMenu(member.Name) };
                menu.AutomationId = $"MemberMenu{member.PlayerId:N}";
                menu.Clicked += async (_, _) =>
                {
                    // Actions come from the room snapshot current at click time, not when the row
                    // was built; with no snapshot the result is null.
                    var actions = _model.Snapshot is { } room ? CouncilMemberActions(room, member) : null;
                    if (generation != _sheetGeneration)
                    {
                        return;
                    }

                    // Null or empty actions are reported through the status label instead of
                    // opening an empty sheet.
                    if (actions is null || actions.Length == 0)
                    {
                        status.Text = L.LoungePeople_Empty;
                        return;
                    }

                    var sheet = new VerticalStackLayout { Spacing = 10 };
                    foreach (var action in actions)
                    {
                        var label = action.Label;
                        var activate = new Button { Text = label };
                        // Combines the action name and the player id, such as MemberBan followed
                        // by the 32 hex digits.
                        activate.AutomationId = $"Member{action.Action}{member.PlayerId:N}";
                        activate.Clicked += async (_, _) => await RunMemberActionAsync(member, action, null);
                        sheet.Add(activate);
                    }

                    Sheet(member.Name, sheet);
                };
                rows.Add(new HorizontalStackLayout
                {
                    Spacing = 8,
                    Children = { typed, menu },
                });
            }

            // The empty placeholder row is added only when nothing has been loaded at all, not
            // when a later page simply comes back empty.
            if (snapshot.Members.Length == 0 && loaded.Count == 0)
            {
                rows.Add(GameStyle.Label(L.LoungePeople_Empty, 15, GameStyle.Muted));
            }

            // The count is cumulative: 3 rows already shown plus a page with 2 new ids shows
            // Loaded(5).
            status.Text = loaded.Count == 0
                ? L.LoungePeople_Empty
                : L.LoungePeople_Loaded(loaded.Count);
            more.Text = L.LoungePeople_More;
            // Switching the id to EndAutomationId when there is no cursor marks the last page for
            // automation.
            more.AutomationId = snapshot.Next is null ? EndAutomationId : MoreAutomationId;
            next = snapshot.Next;
            more.IsEnabled = next is not null;
            loading = false;
        };
        // A new search resets the cursor, the dedupe set and the rows, then starts the first page
        // without awaiting it.
        search.SearchButtonPressed += (_, _) => { next = null; loaded.Clear(); rows.Clear(); _ = loadMore(); };
        await loadMore();
    }

    /// <summary>
    /// Carries out one person action; an action with no matching case, or RemoveFromSeat for a
    /// member without a seat, does nothing.
    /// </summary>
    private async Task ActivateCouncilMemberActionAsync(CouncilSnapshot snapshot, CouncilMember member, PersonAction action)
    {
        switch (action)
        {
            case PersonAction.AcceptSeat:
                // A seat can only be granted for the seat index the member asked for; without one,
                // the user is asked to choose again.
                if (member.RequestedSeatIndex is not int requestedSeat)
                {
                    SemanticScreenReader.Default.Announce(L.LoungeAction_ChooseAgain);
                    return;
                }

                // The refresh runs only when the result is non-null and reports success.
                if ((await PerformAsync(CouncilAction.GrantSeat, member.PlayerId, requestedSeat)) is { Success: true })
                {
                    _ = RefreshAsync();
                }
                break;
            case PersonAction.DenySeat:
                // Unlike the grant, denial refreshes whatever the outcome.
                await PerformAsync(CouncilAction.DenySeat, member.PlayerId);
                _ = RefreshAsync();
                break;
            case PersonAction.LeaveSeat:
                // No player id is sent, so this request does not depend on the chosen member.
                await PerformAsync(CouncilAction.LeaveSeat, null);
                _ = RefreshAsync();
                break;
            case PersonAction.Report:
                await SafetyActions.ReportAsync(member.PlayerId, member.Name);
                _ = RefreshAsync();
                break;
            case PersonAction.Block:
                // Local state changes only after BlockAsync returns true: the peer's voice is
                // muted and the id is recorded in both block sets.
                if (await SafetyActions.BlockAsync(member.PlayerId, member.Name))
                {
                    if (_voice is not null)
                    {
                        await _voice.MutePeerAsync(member.PlayerId, true);
                    }

                    _pendingBlocks.Add(member.PlayerId);
                    _blockedPeers.Add(member.PlayerId);
                    _ = RefreshAsync();
                }
                break;
            case PersonAction.Profile:
                await Navigation.PushAsync(new PublicPlayerPage(member.PlayerId, member.Name));
                break;
            case PersonAction.Gift:
                await RefreshGifts(member.PlayerId, false, member);
                break;
            case PersonAction.MuteLocal:
                // Toggles the local mute, but a blocked peer is always muted and _mutedPeers is
                // left alone. Example: for an unblocked peer not yet in _mutedPeers, muted is true
                // and the id is added; pressing again gives false and removes it.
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

                _ = RefreshAsync();
                SemanticScreenReader.Default.Announce(muted ? L.LoungeAction_LocalMute(member.Name) : L.LoungeAction_LocalUnmute(member.Name));
                break;
            case PersonAction.RemoveFromSeat when member.Seat is int seat:
                if ((await PerformAsync(CouncilAction.RemoveFromSeat, member.PlayerId, seat)) is { Success: true })
                {
                    _ = RefreshAsync();
                    SemanticScreenReader.Default.Announce(L.LoungeAction_Removed(member.Name));
                }
                break;
            case PersonAction.Unmute:
                await PerformAsync(CouncilAction.Mute, member.PlayerId, null, false);
                _ = RefreshAsync();
                break;
            case PersonAction.MuteVoice:
                // Sends the inverse of the current voice state; the announcement reads the
                // pre-request flag, so a member who was muted hears "restored".
                if ((await PerformAsync(CouncilAction.Mute, member.PlayerId, null, !member.VoiceMuted, null, CouncilMute.Voice)) is { Success: true })
                {
                    _ = RefreshAsync();
                    SemanticScreenReader.Default.Announce(member.VoiceMuted ? L.LoungeAction_VoiceRestored(member.Name) : L.LoungeAction_VoiceMuted(member.Name));
                }
                break;
            case PersonAction.MuteText:
                if ((await PerformAsync(CouncilAction.Mute, member.PlayerId, null, !member.TextMuted, null, CouncilMute.Text)) is { Success: true })
                {
                    _ = RefreshAsync();
                    SemanticScreenReader.Default.Announce(member.TextMuted ? L.LoungeAction_TextRestored(member.Name) : L.LoungeAction_TextMuted(member.Name));
                }
                break;
            case PersonAction.Moderator:
                // Passes true only when the member is not already a moderator, so the same action
                // grants or revokes the role.
                await PerformAsync(CouncilAction.Moderator, member.PlayerId, null, member.Role != CouncilRole.Moderator);
                _ = RefreshAsync();
                break;
            case PersonAction.Deputy:
                await PerformAsync(CouncilAction.Deputy, member.PlayerId, null, !member.IsDeputy);
                _ = RefreshAsync();
                break;
            case PersonAction.InviteMic:
                // Seat invites and their cancellation do not trigger a refresh.
                await PerformAsync(CouncilAction.InviteSeat, member.PlayerId);
                break;
            case PersonAction.CancelMicInvite:
                await PerformAsync(CouncilAction.CancelSeatInvite, member.PlayerId);
                break;
            case PersonAction.Ban:
                // Cancelling the confirmation returns before any ban request is sent.
                if (!await DisplayAlertAsync(L.LoungeAction_BanTitle, L.LoungeAction_BanConfirm(member.Name), L.LoungeAction_Ban, L.Common_Cancel))
                {
                    return;
                }

                if ((await PerformAsync(CouncilAction.Ban, member.PlayerId)) is { Success: true })
                {
                    _ = RefreshAsync();
                    SemanticScreenReader.Default.Announce(L.LoungeAction_Banned(member.Name));
                }
                break;
        }
    }
}
