/*
 * Drives the council room's bomb panel and its member, audit and invitation sheets. The BombSheet
 * action methods send activity edits through the page's ApplyActivityEditAsync or its confirmation
 * prompt. Refresh rebuilds the panel's visible state from each activities snapshot against an
 * estimated server clock. The panel caches art, scene, layoutKey and autoJoin between refreshes so
 * that unchanged values skip reassignment, animation restarts and resizing. Its generation is
 * compared with the page's _sheetGeneration so that deferred work stops once the sheet is
 * replaced. The member and audit methods build a stack of labels and pass it to Sheet, which
 * replaces the current content.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
namespace Alsatix.AccessibilityLab.Pages;
public sealed partial class CouncilRoomPage
{
    /// <summary>Groups the presentation fields for the active bomb panel.</summary>
    private sealed partial class BombSheet
    {
        /// <summary>Ends the current bomb activity.</summary>
        internal Task Stop()
        {
            // When the snapshot has no bomb, nothing is sent and a completed task is returned.
            // Otherwise the Stop edit carries the current bomb's id.
            CouncilBomb? bomb = pg._model.Snapshot?.Activities?.Bomb;
            if (bomb is null)
            {
                return Task.CompletedTask;
            }
            return pg.ApplyActivityEditAsync(new CouncilActivityEdit(CouncilActivityCatalog.Bomb, CouncilActivityActions.Stop, bomb.Id, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }

        /// <summary>Asks before leaving registration or withdrawing from play.</summary>
        internal Task Leave() => pg.ConfirmBombActionAsync(CouncilActivityActions.Leave, L.LoungeBombPanel_LeaveTitle, L.LoungeBombPanel_LeaveConfirm, L.LoungeBombPanel_Leave);

        /// <summary>Asks before closing registration and starting play.</summary>
        internal Task Begin() => pg.ConfirmBombActionAsync(CouncilActivityActions.Begin, L.LoungeBombPanel_BeginTitle, L.LoungeBombPanel_BeginConfirm, L.LoungeBombPanel_Begin);

        /// <summary>Opens registration and joins it once it is visible.</summary>
        internal Task Join()
        {
            // The flag is set before the Start edit is sent. The first later Refresh that sees the
            // Registration phase clears it and presses join if that button is visible and enabled.
            autoJoin = true;
            return pg.ApplyActivityEditAsync(new CouncilActivityEdit(CouncilActivityCatalog.Bomb, CouncilActivityActions.Start, null, null, null, null, null, 180, false, 0, null, null, null, null, null, null), null);
        }

        /// <summary>Asks before cancelling the registration.</summary>
        internal Task Cancel() => pg.ConfirmBombActionAsync(CouncilActivityActions.Cancel, L.LoungeBombPanel_CancelTitle, L.LoungeBombPanel_CancelConfirm, L.LoungeBombPanel_Cancel);

        /// <summary>Shows the game rules.</summary>
        internal Task Rules() => pg.DisplayAlertAsync(L.LoungeBombPanel_RyvoRules, L.LoungeBombPanel_RulesJoin + L.LoungeBombPanel_RulesFuse + L.LoungeBombPanel_RulesPass + L.LoungeBombPanel_RulesLeave + L.LoungeBombPanel_RulesInput, L.LoungeBombPanel_Understood);

        /// <summary>Refreshes only fields that remain continuously visible during the countdown.</summary>
        internal void Refresh(CouncilActivitiesSnapshot activities)
        {
            CouncilBomb? bomb = activities.Bomb;
            Guid viewer = pg._model.Snapshot.ViewerId;
            // Countdowns are measured against the estimated server time, so they follow the
            // server's deadlines rather than the local clock alone.
            DateTimeOffset now = pg.EstimatedServerNow(activities);
            bool inRegistration = bomb?.Phase == BombTable.Registration;
            bool playing = bomb?.Phase == BombTable.Live;
            CouncilBombPlayer? viewerPlayer = bomb?.Players.FirstOrDefault(p => p.PlayerId == viewer);
            bool viewerHolds = playing && bomb?.Holder == viewer;

            // The visible status uses the short form below 500 units of height, while screen
            // readers always get the full text.
            status.Text = CouncilBombText.Status(bomb, viewer, pg.Height < 500);
            SemanticProperties.SetDescription(status, CouncilBombText.Status(bomb, viewer));
            // Remaining time is rounded up and floored at zero. A deadline 61.2 seconds away gives
            // 62, which the timer shows as 1 minute and 2 seconds. A past or missing deadline
            // gives 0.
            int registrationRemaining = bomb?.RegistrationEndsAt is { } ends ? Math.Max(0, (int)Math.Ceiling((ends - now).TotalSeconds)) : 0;
            int cooldownRemaining = bomb?.PassAvailableAt is { } available ? Math.Max(0, (int)Math.Ceiling((available - now).TotalSeconds)) : 0;
            timer.IsVisible = inRegistration || playing;
            // During registration the timer shows the countdown. While play is live, the holder
            // sees the pass cooldown or Ready, and everyone else sees the hidden-fuse text.
            timer.Text = inRegistration
                ? L.LoungeBombPanel_RegistrationTime(registrationRemaining / 60, registrationRemaining % 60)
                : viewerHolds
                    ? cooldownRemaining > 0 ? L.LoungeBombPanel_Cooldown(cooldownRemaining) : L.LoungeBombPanel_Ready
                    : L.LoungeBombPanel_HiddenFuse;

            // Artwork is hidden during live play on short windows, the same rule ApplyHeight uses.
            artwork.IsVisible = !playing || pg.Height >= 500;
            string newArt = bomb?.Outcome == BombStatus.Draw ? CouncilBombEmoji.Safe : CouncilBombEmoji.Bomb;
            // The image source is reassigned only when the chosen emoji differs from the cached
            // one.
            if (art != newArt) { art = newArt; artwork.Source = newArt; }
            // A drawn outcome gets the safe art and live play gets holding or held art depending
            // on the viewer. Every other case shows hands.
            string mood = bomb?.Outcome == BombStatus.Draw ? CouncilBombEmoji.SafeArt : playing ? (viewerHolds ? CouncilBombEmoji.HoldingArt : CouncilBombEmoji.HeldArt) : CouncilBombEmoji.Hands;

            // The animation restarts only when the mood changes. first is true on the first mood
            // seen, so a panel that opens on an already safe result does not bounce.
            if (scene != mood)
            {
                bool first = scene == null;
                scene = mood;
                // Aborting and resetting scale and rotation keeps the previous animation from
                // leaving a leftover transform.
                artwork.AbortAnimation(BombArtAnimation);
                artwork.Scale = 1; artwork.Rotation = 0;
                if (!CelebrationMotion.Reduced)
                {
                    // The safe bounce grows from 0.3 to full scale over 520 ms and settles at
                    // scale 1.
                    if (mood == CouncilBombEmoji.SafeArt && !first)
                        new Animation(x => artwork.Scale = x, .3, 1, Easing.SpringOut)
                            .Commit(artwork, BombArtAnimation, 16, 520, finished: (_, _) => artwork.Scale = 1);
                    else if (mood == CouncilBombEmoji.HoldingArt || mood == CouncilBombEmoji.HeldArt)
                    {
                        bool held = mood == CouncilBombEmoji.HoldingArt;
                        // Each 1000 ms cycle swells the scale to a peak at x = 0.5: 1.08 for the
                        // holder and 1.04 for others. Only the holder also rocks up to 5 degrees,
                        // through two full swings per cycle. The cycle repeats while the mood is
                        // unchanged, a sheet is open and the page's sheet generation still matches
                        // this panel's.
                        new Animation(x => { artwork.Scale = 1 + (held ? .08 : .04) * Math.Sin(x * Math.PI); if (held) artwork.Rotation = 5 * Math.Sin(x * Math.PI * 4); },
                            0, 1)
                            .Commit(artwork, BombArtAnimation, 16, 1000, finished: (_, _) => { artwork.Scale = 1; artwork.Rotation = 0; }, repeat: () => scene == mood && pg._sheet != null && pg._sheetGeneration == generation);
                    }
                }
            }
            hint.IsVisible = playing;
            hint.Text = playing ? (viewerHolds ? L.LoungeBombPanel_HoldingHint : L.LoungeBombPanel_WaitingHint) : L.CouncilStaging_Follow;
            targets.IsVisible = bomb != null && !inRegistration;

            // A finished round shows the result text in place of the status and hides the artwork.
            result.IsVisible = bomb?.Phase == BombTable.Finished;
            if (result.IsVisible)
            {
                resultText.Text = CouncilBombText.Status(bomb, viewer);
            }
            status.IsVisible = !result.IsVisible;
            if (result.IsVisible) artwork.IsVisible = false;
            int count = bomb?.Players.Length ?? 0;
            // The grid is rebuilt only when the player count changes. Buttons fill two columns and
            // a row is added at each even index, so players 0 and 1 share row 0 and player 2
            // starts row 1. The count must not exceed buttons.Length.
            if (targets.Children.Count != count)
            {
                targets.Clear();
                targets.RowDefinitions.Clear();
                for (int index = 0; index < count; index++)
                {
                    if (index % 2 == 0)
                    {
                        targets.RowDefinitions.Add(new(GridLength.Auto));
                    }
                    targets.Add(buttons[index], index % 2, index / 2);
                }
            }
            // Every button is visited, so buttons past the current player count are hidden.
            for (int index = 0; index < buttons.Length; index++)
            {
                CouncilBombPlayer? player = bomb?.Players.ElementAtOrDefault(index);
                buttons[index].IsVisible = player != null;
                if (player is not null)
                {
                    // An inactive player shows Left. An active player shows Lost if they are the
                    // loser, Holder if they hold the bomb, or otherwise their seat numbered from
                    // one.
                    string plan = player.Active ? player.PlayerId == bomb!.Loser ? L.LoungeBombPanel_Lost : player.PlayerId == bomb!.Holder ? L.LoungeBombPanel_Holder : L.LoungeBombPanel_Seat(player.Seat + 1) : L.LoungeBombPanel_Left;
                    // While the viewer holds, the other active players' visible text becomes the
                    // pass prompt. The spoken description keeps the plan text.
                    buttons[index].Text = player.Name + UiText.LabelSeparator + (viewerHolds && player.Active && player.PlayerId != viewer ? L.LoungeBombPanel_PassTo : plan);
                    // The thick accent border marks whichever player holds the bomb, not just the
                    // viewer.
                    bool self = playing && player.PlayerId == bomb!.Holder;
                    buttons[index].BorderWidth = self ? 3 : 1;
                    if (self)
                    {
                        buttons[index].SetAppThemeColor(Button.BorderColorProperty, Microsoft.Maui.Graphics.Color.FromArgb(AppColorPalette.AccentBorder), Microsoft.Maui.Graphics.Color.FromArgb(AppColorPalette.AccentDarkBorder));
                    }
                    else
                    {
                        buttons[index].SetAppThemeColor(Button.BorderColorProperty, GameStyle.Teal, GameStyle.DarkAction);
                    }
                    // Players who have left stay listed but are dimmed.
                    buttons[index].Opacity = player.Active ? 1 : .55;
                    SemanticProperties.SetDescription(buttons[index], player.Name + L.Common_ClauseSeparator + plan);
                    // The spoken hint reports the remaining cooldown seconds when a pass is not
                    // yet allowed.
                    SemanticProperties.SetHint(
                        buttons[index],
                        viewerHolds && player.Active && player.PlayerId != viewer
                            ? (cooldownRemaining > 0 ? L.LoungeBombPanel_CooldownSpeech(cooldownRemaining) : L.LoungeBombPanel_PassHint)
                            : L.LoungeBombPanel_Inspect);
                }
            }
            registration.IsVisible = inRegistration;
            // Registrants are numbered from 1 in list order, for example "1" plus the label
            // separator plus the first name.
            registration.Text = bomb is { Registered.Length: > 0 } b ? string.Join(UiText.ListSeparator, b.Registered.Select((p, index) => (index + 1) + UiText.LabelSeparator + p.Name)) : L.LoungeBombPanel_Waiting;
            bool alreadyRegistered = bomb?.Registered.Any(p => p.PlayerId == viewer) == true;
            CouncilMember? seatRef = pg._model.Snapshot.Members.FirstOrDefault(m => m.PlayerId == viewer);
            join.IsVisible = inRegistration && !alreadyRegistered;
            // Joining needs the ability to act, a seat, no mute, fewer registrants than the
            // maximum and registration time left. With no bomb, the lifted length comparison is
            // false.
            join.IsEnabled = pg._model.CanAct
                && seatRef?.Seat != null
                && !seatRef.Muted
                && bomb?.Registered.Length < CouncilActivityCatalog.BombMaximumPlayers
                && registrationRemaining > 0;
            // The flag is cleared whether or not the click happens, so an automatic join is tried
            // only once.
            if (autoJoin && inRegistration)
            {
                autoJoin = false;
                if (join.IsVisible && join.IsEnabled)
                {
                    join.SendClicked();
                }
            }
            seatHint.IsVisible = inRegistration && seatRef?.Seat == null;
            // Registered viewers can cancel during registration, and still-active players can
            // withdraw during play. The button text follows the phase.
            leave.IsVisible = inRegistration && alreadyRegistered || playing && (viewerPlayer?.Active ?? false);
            leave.IsEnabled = pg._model.CanAct;
            leave.Text = playing ? L.LoungeBombPanel_Withdraw : L.LoungeBombPanel_CancelRegistration;
            // Begin is offered to activity managers who organized the round or own the room. It
            // stays disabled until at least two players are registered and time remains.
            begin.IsVisible = inRegistration && pg.ActivityManager && (bomb?.Organizer.PlayerId == viewer || pg._model.Snapshot.IsOwner);
            begin.IsEnabled = pg._model.CanAct && bomb?.Registered.Length >= 2 && registrationRemaining > 0;
            // Start appears when no registration or live play is under way, and it offers a new
            // round after a finished one.
            start.IsVisible = !inRegistration && !playing && pg.ActivityManager;
            start.IsEnabled = pg._model.CanAct;
            start.Text = bomb?.Phase == BombTable.Finished ? L.LoungeGame_NewRound : L.LoungeGame_Open;
            stop.IsVisible = (inRegistration || playing) && pg.ActivityManager;
            stop.IsEnabled = pg._model.CanAct;
            pg._activityNavigation?.Refresh();

            {
                // The key changes with the bomb, its step, the registration count or holding. Only
                // then is a resize queued on the dispatcher, and the resize is skipped if the
                // sheet was replaced in the meantime.
                string key = bomb?.Id + "|" + bomb?.Step + "|" + bomb?.Registered.Length + "|" + viewerHolds;
                if (key != layoutKey) { layoutKey = key; pg.Dispatcher.Dispatch(() => { if (pg._sheetGeneration == generation) pg.SizeActivitySheet(); }); }
            }
        }

        /// <summary>Moves the status and timer for short windows and hides the artwork during play.</summary>
        internal void ApplyHeight()
        {
            // This uses the same 500-unit threshold as Refresh. On short windows the timer moves
            // beside the status in row 0, and the status keeps one column.
            bool shortHeight = pg.Height < 500;
            Grid.SetColumnSpan(status, shortHeight ? 1 : 2);
            Grid.SetColumn(timer, shortHeight ? 1 : 0);
            Grid.SetRow(timer, shortHeight ? 0 : 1);
            status.Text = CouncilBombText.Status(pg._model.Snapshot?.Activities?.Bomb, pg._model.Snapshot.ViewerId, shortHeight);
            artwork.IsVisible = pg._model.Snapshot?.Activities?.Bomb?.Phase != BombTable.Live || !shortHeight;
        }

        /// <summary>Closes the panel.</summary>
        internal void Close() => pg.CloseSheet(true);
    }

    /// <summary>Closes the sheet and opens the room invitation.</summary>
    private async Task ShowInvitation(CouncilSnapshot s)
    {
        // The sheet is closed before the invitation page is pushed.
        CloseSheet(true);
        await Navigation.PushAsync(new CouncilInvitationPage(_id, s.Room.Name));
    }

    /// <summary>Replaces the sheet with member management.</summary>
    private Task ShowMembersSheet(CouncilSnapshot s)
    {
        {
            VerticalStackLayout stack = new() { Spacing = 10 };
            // A null member list is treated as empty. The role suffix prefers owner, then deputy,
            // then moderator.
            foreach (CouncilMember m in s.RegisteredMembers ?? [])
            {
                stack.Add(AccessibilityLab.Controls.GameStyle.Label(m.Name + (m.Role == CouncilRole.Owner ? UiText.LabelSeparator + L.LoungeRoom_OwnerLabel : m.IsDeputy ? UiText.LabelSeparator + L.LoungeDisplay_Deputy : m.Role == CouncilRole.Moderator ? UiText.LabelSeparator + L.LoungeDisplay_Moderator : string.Empty), 17, bold: true));
                // No remove button is offered for the viewer, the room owner or members CanManage
                // rejects. Each button gets its own scope holding that member.
                if (m.PlayerId != s.ViewerId && m.PlayerId != s.Room.OwnerId && CanManage(s, m))
                    stack.Add(AccessibilityLab.Controls.CouncilVisual.Button(L.LoungeCommunity_RemoveNamed(m.Name), "css:" + m.PlayerId, new MemberRemovalScope { member = m, owner = new CommunityActions { page = this } }.RemoveAsync, false, false));
            }
            if ((s.RegisteredMembers?.Length ?? 0) == 0) stack.Add(AccessibilityLab.Controls.GameStyle.Label(L.LoungeCommunity_NoMembers, 17));
            Sheet(L.LoungeCommunity_Members, stack, null, null, null);
        }
        // The sheet is built synchronously, so a completed task is returned.
        return Task.CompletedTask;
    }

    /// <summary>Replaces the sheet with its view of the server-retained moderation log.</summary>
    private Task ShowAuditSheet(CouncilSnapshot s)
    {
        {
            VerticalStackLayout stack = new() { Spacing = 12 };
            // Audit entries are listed in snapshot order, and a null log counts as empty.
            foreach (CouncilAudit a in s.Audit ?? [])
            {
                stack.Add(AccessibilityLab.Controls.GameStyle.Label(CouncilPanelText.AuditEntry(a), 15));
            }
            if ((s.Audit?.Length ?? 0) == 0) stack.Add(AccessibilityLab.Controls.GameStyle.Label(L.LoungeCommunity_NoAudit, 17));
            Sheet(L.LoungeCommunity_Audit, stack, null, null, null);
        }
        return Task.CompletedTask;
    }
}
