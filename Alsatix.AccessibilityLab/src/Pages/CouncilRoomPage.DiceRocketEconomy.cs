/*
 * Drives the dice, economy and rocket sheets of the council room page. Small scope classes hold
 * the controls and snapshot captured when a sheet is built, and their methods are the callbacks
 * wired to buttons, animations and timers. DicePanelScope.Render rewrites the dice panel from an
 * activities snapshot, animates a newly seen roll and queues a sheet resize when the dice id or
 * revision changes. EconomySheet, UpgradeChoice and RocketPanel refresh control state and send
 * commands, each rereading the page's shared _model for CanAct, Status and the current snapshot.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private sealed partial class DicePanelScope
    {
        /// <summary>
        /// Rebuilds every dice control from the snapshot and may be called repeatedly. It copies
        /// visible text into semantic descriptions so screen readers hear matching content, and a
        /// null Dice hides the roll details.
        /// </summary>
        internal void Render (Alsatix.Contracts.CouncilActivitiesSnapshot activities)
        {
            Alsatix.Contracts.CouncilDice dice = activities.Dice;
            // rolling decides further down whether the per-variant roll buttons or the start
            // button are shown.
            bool rolling = dice?.Phase == ada.ctq.th();
            status.Text = Alsatix.Presentation.ViewModels.CouncilDiceText.Status(dice);
            Microsoft.Maui.Controls.SemanticProperties.SetDescription(status, status.Text);
            last.IsVisible = dice?.LastRoll is not null;
            player.IsVisible = last.IsVisible;
            player.Text = dice?.LastRoll?.PlayerName ?? ada.ctq.an();
            Alsatix.Contracts.CouncilDiceRoll roll = dice?.LastRoll;
            // Builds the visible last-roll line: the variant name, then the values joined by the
            // localized separator, then either the free-roll text or the formatted cost. With a ",
            // " separator, values 2 and 5 read "2, 5".
            last.Text = roll is not null ? string.Concat (new string[] {Alsatix.Presentation.ViewModels.CouncilDiceText.Variant (roll.Variant), ada.ctq.Gk (), string.Join<int> (Alsatix.Localization.L.Common_ListSeparator, roll.Values), ada.ctq.aV (), roll.Free ? Alsatix.Localization.L.LoungeDicePanel_FreeRoll : Alsatix.Localization.L.LoungeDicePanel_Cost (Alsatix.Presentation.Services.GrowthAmountText.Amount (ada.ctq.dW(), roll.Cost))}) : ada.ctq.an();
            // The spoken description is composed separately by CouncilDiceText.Roll from both the
            // dice and the roll, so it can differ from the visible line.
            Microsoft.Maui.Controls.SemanticProperties.SetDescription(last, roll is not null ? Alsatix.Presentation.ViewModels.CouncilDiceText.Roll (dice, roll) : ada.ctq.an());
            bombIcon.IsVisible = dice?.LastRoll?.Variant == ada.ctq.dn();
            // Keeps only values from 1 to 6 and at most three of them, so the faces table only
            // receives drawable faces; {7, 3, 0, 6, 2, 5} becomes {3, 6, 2}. A missing roll yields
            // an empty array, which hides the faces.
            int[] values = System.Linq.Enumerable.ToArray<int> (System.Linq.Enumerable.Take<int> (System.Linq.Enumerable.Where<int> (dice?.LastRoll?.Values ?? System.Array.Empty<int>(), static value => value is >= 1 and <= 6), 3));
            faces.IsVisible = values.Length != 0;
            // Values are replaced and the faces redrawn only when the sequence actually differs,
            // so unchanged snapshots cause no redraw.
            if (!System.MemoryExtensions.SequenceEqual<int> ((System.ReadOnlySpan<int>) table.Values, (System.ReadOnlySpan<int>) values))
            {
                table.Values = values;
                faces.Invalidate();
            }

            Alsatix.Contracts.CouncilDiceRoll currentRoll = dice?.LastRoll;
            string key;
            // shownRoll remembers the (dice id, step) pair last rendered; it is cleared when there
            // is no roll, so the next roll to appear is treated as the first one seen.
            if (currentRoll is not null)
            {
                // The new pair is stored before comparing so the next Render compares against this
                // roll.
                System.Nullable<System.ValueTuple<System.Guid, int>> previous = shownRoll;
                shownRoll = new System.Nullable<System.ValueTuple<System.Guid, int>> (new System.ValueTuple<System.Guid, int> (dice.Id, currentRoll.Step));
                // The first roll seen after opening or after a cleared state does not animate;
                // only a change from one shown roll to another does.
                if (previous.HasValue)
                {
                    System.ValueTuple<System.Guid, int> before = previous.GetValueOrDefault();
                    System.Nullable<System.ValueTuple<System.Guid, int>> now = shownRoll;
                    bool changed;
                    if (!now.HasValue)
                    {
                        changed = true;
                    }
                    else
                    {
                        System.ValueTuple<System.Guid, int> after = now.GetValueOrDefault();
                        // A change in either the dice id or the step counts; (A, 4) to (A, 5)
                        // animates, while (A, 5) to (A, 5) does not.
                        changed = before.Item1 != after.Item1 || !(before.Item2 == after.Item2);
                    }

                    // Runs 420 ms at 16 ms per frame with cubic-out easing, calling AnimateRoll
                    // each frame and FinishRoll at the end; skipped entirely when
                    // CelebrationMotion.Reduced is set.
                    if (changed && !Alsatix.AccessibilityLab.Controls.CelebrationMotion.Reduced)
                        new Microsoft.Maui.Controls.Animation (new System.Action<double> (AnimateRoll), 0.0, 1.0, Microsoft.Maui.Easing.CubicOut, null).Commit (faces, ada.ctq.tI(), 16u, 420u, null, new System.Action<double, bool> (FinishRoll), null);
                }
            }
            else
                shownRoll = new System.Nullable<System.ValueTuple<System.Guid, int>> ();

            // The help text shows only while dice exist but nothing has been rolled yet.
            help.IsVisible = dice is not null && dice.LastRoll is null;
            for (int index = 0; index < buttons.Length; index++)
            {
                // FreeAvailable and Prices are read per button index with ElementAtOrDefault, so
                // shorter arrays yield false and 0. Without dice,
                // CouncilActivityCatalog.DicePrices is indexed directly and must have at least as
                // many entries as buttons.
                bool free = dice is not null ? System.Linq.Enumerable.ElementAtOrDefault<bool> (dice.FreeAvailable, index) : false;
                int price = dice is not null ? System.Linq.Enumerable.ElementAtOrDefault<int> (dice.Prices, index) : Alsatix.Contracts.CouncilActivityCatalog.DicePrices[index];
                // The button text uses a short suffix, while the description on the next line uses
                // fuller spoken wording for the same free or paid state.
                buttons[index].Text = string.Concat (labels[index], free ? Alsatix.Localization.L.LoungeDicePanel_FreeSuffix : Alsatix.Localization.L.LoungeDicePanel_CostSuffix (Alsatix.Presentation.Services.GrowthAmountText.Amount (ada.ctq.dW(), price)));
                Microsoft.Maui.Controls.SemanticProperties.SetDescription (buttons[index], string.Concat (labels[index], free ? Alsatix.Localization.L.LoungeDicePanel_FirstFreeSpeech : Alsatix.Localization.L.LoungeDicePanel_NextCost (Alsatix.Presentation.Services.GrowthAmountText.Amount (ada.ctq.dW(), price))));
                // Roll buttons are visible only during the rolling phase, but enabling follows
                // CanAct alone.
                buttons[index].IsVisible = rolling;
                buttons[index].IsEnabled = page._model.CanAct;
            }

            // Start and stop are shown only to an activity manager and are mutually exclusive on
            // rolling.
            start.IsVisible = !rolling && page.ActivityManager;
            start.IsEnabled = page._model.CanAct;
            stop.IsVisible = rolling && page.ActivityManager;
            stop.IsEnabled = page._model.CanAct;
            page._activityNavigation?.Refresh();

            // The key combines the dice id and revision; a change in either queues RefreshSheet on
            // the dispatcher instead of resizing inline. A null dice gives a key made of the
            // separator alone.
            key = $"{dice?.Id}{ada.ctq.Ii()}{dice?.Revision}";
            if (key != layoutKey)
            {
                layoutKey = key;
                page.Dispatcher.Dispatch (new System.Action (RefreshSheet));
            }
        }

        /// <summary>
        /// Progress runs from 0 to 1: Turn eases from -2.4 to 0 and Scale from 0.55 to 1. At 0.5,
        /// Turn is -1.2 and Scale 0.775.
        /// </summary>
        internal void AnimateRoll (double progress)
        {
            table.Turn = (1.0 - progress) * -2.4;
            table.Scale = (float) (0.55 + 0.45 * progress);
            faces.Invalidate();
        }

        /// <summary>
        /// Resets to the resting values whether or not the animation was cancelled, so an
        /// interrupted roll never leaves the faces turned or shrunk.
        /// </summary>
        internal void FinishRoll (double progress, bool cancelled)
        {
            table.Turn = 0.0;
            table.Scale = 1f;
            faces.Invalidate();
        }

        /// <summary>
        /// Resizes only while the page's _sheetGeneration still equals the generation this scope
        /// captured, so a dispatched call from a replaced sheet does nothing.
        /// </summary>
        internal void RefreshSheet ()
        {
            if (page._sheetGeneration == generation)
                page.SizeActivitySheet();
        }

        internal void Close ()
        {
            page.CloseSheet (true);
        }
    }

    /// <summary>
    /// Binds one roll button's index to its panel so the button's callback requests that variant
    /// through RollDiceAsync.
    /// </summary>
    private sealed class DiceRollChoice
    {
        public int index;

        public CouncilRoomPage.DicePanelScope panel;

        internal System.Threading.Tasks.Task RollAsync ()
        {
            return panel.page.RollDiceAsync (index);
        }
    }

    private sealed class NewChestFilter
    {
        public System.Collections.Generic.HashSet<System.Guid> previous;

        /// <summary>
        /// True for chests whose id was not in the previous id set.
        /// </summary>
        internal bool IsNew (Alsatix.Contracts.CouncilRocketChest chest)
        {
            return !previous.Contains (chest.Id);
        }
    }

    private sealed class MenuSectionScope
    {
        public System.Func<Alsatix.Presentation.Services.PersonActionItem, System.Threading.Tasks.Task> perform;
    }

    private sealed class MenuGroupScope
    {
        public Alsatix.Presentation.Services.PersonActionGroup group;

        public CouncilRoomPage.MenuSectionScope section;

        internal bool IsInGroup (Alsatix.Presentation.Services.PersonActionItem item)
        {
            return item.Group == group;
        }
    }

    /// <summary>
    /// Chains from the item through its group scope to the section's shared perform delegate, so
    /// every menu button runs the same action with its own item.
    /// </summary>
    private sealed class MenuItemScope
    {
        public Alsatix.Presentation.Services.PersonActionItem item;

        public CouncilRoomPage.MenuGroupScope groupScope;

        internal System.Threading.Tasks.Task PerformAsync ()
        {
            return groupScope.section.perform (item);
        }
    }

    private sealed class RocketFlightScope
    {
        public int epoch;

        public CouncilRoomPage page;

        /// <summary>
        /// A flight counts as current only while its epoch matches the page's _rocketEpoch and the
        /// page is visible with rewards in the foreground.
        /// </summary>
        internal bool IsCurrent ()
        {
            if (epoch == page._rocketEpoch && page._visible && page._rewardForeground)
            {
                Alsatix.Contracts.CouncilSnapshot snapshot = page._model.Snapshot;
                // With no snapshot yet, effects are allowed.
                if (snapshot is null)
                    return true;
                System.Nullable<bool> giftEffects = snapshot.Governance?.GiftEffects;
                bool disabled = false;
                // Returns false only when GiftEffects is explicitly false; a null Governance or
                // null GiftEffects counts as enabled.
                return !(giftEffects.GetValueOrDefault() == disabled && giftEffects.HasValue);
            }
            else
                return false;
        }

        internal void Wobble (double progress)
        {
            // Three full swings over the animation, with amplitude 2.2 shrinking linearly to 0; at
            // progress 1/12 the rotation is 2.2 × 11/12 ≈ 2.02.
            page._rocketFlight.Rotation = 2.2 * System.Math.Sin (progress * 3.1415926535897931 * 6.0) * (1.0 - progress);
        }
    }

    private sealed class EconomySheet
    {
        public CouncilRoomPage page;

        public Alsatix.Contracts.CouncilSnapshot snapshot;

        public Alsatix.Contracts.CouncilEconomySnapshot economy;

        public Microsoft.Maui.Controls.Label status;

        public System.Collections.Generic.List<Microsoft.Maui.Controls.Button> buttons;

        /// <summary>
        /// The sheet is closed before the new page is pushed, so the sheet never stays open beneath
        /// it.
        /// </summary>
        internal async void OpenPromotion ()
        {
            this.page.CloseSheet (true);
            await this.page.Navigation.PushAsync (new ProductPreviewPage (ada.ctq.aaU()));
        }

        internal async void OpenSkins ()
        {
            this.page.CloseSheet (true);
            await this.page.Navigation.PushAsync (new StorePage (ada.ctq.hW()));
        }

        /// <summary>
        /// Buttons are enabled only when the model can act and the current snapshot marks the
        /// viewer as owner; a null snapshot disables them.
        /// </summary>
        internal void Refresh ()
        {
            this.status.Text = this.page._model.Status;
            foreach (Microsoft.Maui.Controls.Button button in this.buttons)
            {
                bool enabled;
                if (this.page._model.CanAct)
                {
                    Alsatix.Contracts.CouncilSnapshot current = this.page._model.Snapshot;
                    if (current is null)
                        enabled = false;
                    else
                        enabled = current.IsOwner;
                }
                else
                    enabled = false;
                button.IsEnabled = enabled;
            }
        }
    }

    private sealed class UpgradeChoice
    {
        public Alsatix.Contracts.CouncilUpgradeQuote quote;

        public CouncilRoomPage.EconomySheet sheet;

        internal async System.Threading.Tasks.Task UpgradeAsync ()
        {
            // Checks permission against the captured snapshot before showing the confirmation,
            // then rechecks after it, because the page state may change while the dialog is open.
            if (this.sheet.page._model.CanAct && this.sheet.snapshot.IsOwner && await this.sheet.page.DisplayAlertAsync (Alsatix.Localization.L.LoungeEconomy_Title, Alsatix.Presentation.ViewModels.CouncilEconomyText.UpgradeConfirmation (this.quote), Alsatix.Localization.L.LoungeEconomy_Upgrade, Alsatix.Localization.L.Common_Back))
            {
                // A hidden page gives no viewer, which makes the comparison fail and cancels the
                // upgrade.
                System.Nullable<System.Guid> viewer = this.sheet.page._visible ? this.sheet.page._model.Snapshot?.ViewerId : new System.Nullable<System.Guid>();
                System.Guid viewerId = this.sheet.snapshot.ViewerId;
                if ((viewer.HasValue ? viewer.GetValueOrDefault() == viewerId : false) && this.sheet.page._model.CanAct)
                {
                    Alsatix.Presentation.ViewModels.CouncilViewModel model = this.sheet.page._model;
                    // Each attempt gets a new command id and carries the quote's tier id and
                    // Diamonds together with the sheet's economy Policy.
                    Alsatix.Contracts.CouncilCommand command = new Alsatix.Contracts.CouncilCommand(System.Guid.NewGuid(), Alsatix.Contracts.CouncilAction.Upgrade, this.sheet.page._id, null, null, null, null, this.quote.Tier.Id, 1, null, null, null, null, null, null, null, null, null, null, null, this.sheet.economy.Policy, this.quote.Diamonds, null, null);
                    Alsatix.Contracts.CouncilResult result = await model.PerformAsync(command, false, false, true);
                    // The sheet closes and the page refreshes only on success; a null or failed
                    // result leaves the sheet open.
                    if (result is not null && result.Success)
                    {
                        this.sheet.page.CloseSheet (true);
                        await this.sheet.page.RefreshAfterCommandAsync();
                    }
                }
            }
        }
    }

    private sealed partial class RocketPanel
    {
        public CouncilRoomPage page;

        public Alsatix.Contracts.CouncilSnapshot snapshot;

        public Alsatix.Contracts.CouncilRocketSnapshot rocket;

        public Microsoft.Maui.Controls.Label fuel;

        public Microsoft.Maui.Controls.ProgressBar meter;

        public Microsoft.Maui.Controls.Label reset;

        public Microsoft.Maui.Controls.Label title;

        public Microsoft.Maui.Controls.Button launch;

        public Microsoft.Maui.Controls.Label status;

        public System.Collections.Generic.Dictionary<System.Guid, System.ValueTuple<Microsoft.Maui.Controls.Label, Microsoft.Maui.Controls.Button>> rows;

        public Microsoft.Maui.Controls.VerticalStackLayout chests;

        public Microsoft.Maui.Controls.Label empty;

        public System.Collections.Generic.Dictionary<System.Guid, Microsoft.Maui.Controls.Button> discovered;

        public Microsoft.Maui.Controls.VerticalStackLayout discover;

        public Microsoft.Maui.Controls.Label discoveryEmpty;

        /// <summary>
        /// Reads the rocket from the model's current snapshot rather than the captured field and
        /// returns early without touching any control when it is null.
        /// </summary>
        internal void Refresh ()
        {
            Alsatix.Contracts.CouncilRocketSnapshot current = this.page._model.Snapshot?.Rocket;
            if (current is null)
                return;
            this.fuel.Text = Alsatix.Localization.L.LoungeRocket_Fuel (current.Fuel, current.Launched, Alsatix.Contracts.CouncilEconomy.DailyRockets);
            // The cast to double avoids integer division, and the clamp caps overfill; if
            // RocketFuel were 100 and Fuel 130, the meter shows 1.0.
            this.meter.Progress = System.Math.Clamp ((double) current.Fuel / Alsatix.Contracts.CouncilEconomy.RocketFuel, 0.0, 1.0);
            Microsoft.Maui.Controls.SemanticProperties.SetDescription (this.meter, Alsatix.Localization.L.LoungeRocket_FuelSpeech (current.Fuel, Alsatix.Contracts.CouncilEconomy.RocketFuel));
            System.DateTimeOffset resetsAt = current.ResetsAt;
            // Times are shown at a fixed +3 hour offset, whatever the device's time zone.
            this.reset.Text = Alsatix.Localization.L.LoungeRocket_Reset(resetsAt.ToOffset(System.TimeSpan.FromHours(3.0)));
            System.Nullable<System.DateTimeOffset> titleUntil = current.TitleUntil;
            string text;
            if (titleUntil.HasValue)
                text = Alsatix.Localization.L.LoungeRocket_TitleUntil(titleUntil.GetValueOrDefault().ToOffset(System.TimeSpan.FromHours(3.0)));
            else
                text = ada.ctq.an();
            this.title.Text = text;
            // Launch needs CanAct, a full tank and fewer launches than the daily limit.
            this.launch.IsEnabled = this.page._model.CanAct && current.Fuel >= Alsatix.Contracts.CouncilEconomy.RocketFuel && current.Launched < Alsatix.Contracts.CouncilEconomy.DailyRockets;
            this.status.Text = this.page._model.Status;
            // All rows are hidden first, and only chests still listed are reshown; rows for
            // vanished chests stay in the dictionary and the layout, just invisible.
            foreach (System.ValueTuple<Microsoft.Maui.Controls.Label, Microsoft.Maui.Controls.Button> row in this.rows.Values)
            {
                row.Item1.IsVisible = false;
                row.Item2.IsVisible = false;
            }
            Alsatix.Contracts.CouncilRocketChest[] list = current.Chests;
            for (int index = 0; index < list.Length; ++index)
            {
                Alsatix.Contracts.CouncilRocketChest chest = list[index];
                System.ValueTuple<Microsoft.Maui.Controls.Label, Microsoft.Maui.Controls.Button> tuple;
                if (!this.rows.TryGetValue(chest.Id, out tuple))
                {
                    Microsoft.Maui.Controls.Label label = Alsatix.AccessibilityLab.Controls.GameStyle.Label(ada.ctq.an(), 16.0, null, true);
                    // Rows are created once per chest id, so this callback keeps the snapshot and
                    // chest captured when the row was first built.
                    Microsoft.Maui.Controls.Button button = Alsatix.AccessibilityLab.Controls.CouncilVisual.Button(Alsatix.Localization.L.LoungeRocket_Claim, string.Concat(ada.ctq.ti(), chest.Id.ToString()), () => this.page.OpenRocketChestAsync(current, chest), true, false);
                    tuple = new System.ValueTuple<Microsoft.Maui.Controls.Label, Microsoft.Maui.Controls.Button>(label, button);
                    this.rows.Add(chest.Id, tuple);
                    this.chests.Add(label);
                    this.chests.Add(button);
                }
                tuple.Item1.IsVisible = tuple.Item2.IsVisible = true;
                System.DateTimeOffset expiresAt = chest.ExpiresAt;
                tuple.Item1.Text = Alsatix.Localization.L.LoungeRocket_Chest(chest.LauncherName, chest.Remaining, expiresAt.ToOffset(System.TimeSpan.FromHours(3.0)));
                tuple.Item2.Text = chest.Claimed ? Alsatix.Localization.L.LoungeRocket_Claimed : Alsatix.Localization.L.LoungeRocket_ClaimChest;
                // Expiry is compared with the current time, so it is rechecked only on a later
                // Refresh.
                tuple.Item2.IsEnabled = this.page._model.CanAct && !chest.Claimed && chest.Remaining > 0 && chest.ExpiresAt > System.DateTimeOffset.UtcNow;
            }
            this.empty.IsVisible = current.Chests.Length == 0;
            foreach (Microsoft.Maui.Controls.Button button in this.discovered.Values)
                button.IsVisible = false;
            list = current.Discover;
            for (int index = 0; index < list.Length; ++index)
            {
                Alsatix.Contracts.CouncilRocketChest chest = list[index];
                Microsoft.Maui.Controls.Button button;
                if (!this.discovered.TryGetValue(chest.Id, out button))
                {
                    // Discovery buttons follow the same reuse-by-id scheme as the chest rows, and
                    // their callback keeps the chest captured at creation.
                    button = Alsatix.AccessibilityLab.Controls.CouncilVisual.Button(ada.ctq.an(), string.Concat(ada.ctq.tJ(), chest.Id.ToString()), () => this.page.EnterChestCouncilAsync(chest), false, false);
                    this.discovered.Add(chest.Id, button);
                    this.discover.Add(button);
                }
                button.IsVisible = true;
                button.IsEnabled = this.page._model.CanAct && chest.ExpiresAt > System.DateTimeOffset.UtcNow;
                System.DateTimeOffset expiresAt = chest.ExpiresAt;
                button.Text = Alsatix.Localization.L.LoungeRocket_Visit(chest.RoomName, chest.LauncherName, chest.Remaining, expiresAt.ToOffset(System.TimeSpan.FromHours(3.0)));
            }
            this.discoveryEmpty.IsVisible = current.Discover.Length == 0;
        }

        /// <summary>
        /// Each clock tick runs the page's _economyUpdate callback, if one is set.
        /// </summary>
        internal void OnClockTick (object sender, EventArgs args)
        {
            this.page._economyUpdate?.Invoke();
        }
    }
}
