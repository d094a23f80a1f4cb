/*
 * Builds the row shown for each council room message and holds the small helpers around it. Bubble
 * picks a layout by message kind, folds long chat text and registers it in _messageFolds by
 * sequence, and ToggleFold later flips that same label and its fold label. DrawCounts turns the
 * current gift combo into a gift-lane update, per-gift ×N badges and a one-shot 2.5-second timer
 * that ends the run. Act wraps PerformAsync with an error prompt, and ShowSeat either forwards to
 * the member sheet, announces a locked seat or opens a seat sheet.
 */
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using GameStyle = Alsatix.AccessibilityLab.Controls.GameStyle;
using Shapes = Microsoft.Maui.Controls.Shapes;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private View Bubble(CouncilMessage message)
    {
        // Author lookup can yield null (no snapshot, or the member has left); every later use of
        // author is null-conditional, so a departed sender still gets a bubble, a default name
        // colour and an empty avatar.
        var author = _model.Snapshot?.Members.FirstOrDefault(m => m.PlayerId == message.PlayerId);
        var fromProprietor = message.Kind == CouncilMessageKinds.Gift;
        // Gift lines get a fixed gold name; everyone else gets NameColor, which is stable per
        // player id.
        var name = GameStyle.Label(message.Name, 13, fromProprietor ? Color.FromArgb("#FFD700") : NameColor(message.PlayerId, author), true);
        name.MaxLines = 1;
        name.LineBreakMode = LineBreakMode.TailTruncation;
        var stack = new VerticalStackLayout { Spacing = 2 };
        stack.Add(name);
        if (fromProprietor)
        {
            var row = new Grid { ColumnSpacing = 6 };
            row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            // The recipient is looked up by message.Target; if they are not in the member list,
            // the localized fallback name goes into the gift line instead.
            var notice = _model.Snapshot?.Members.FirstOrDefault(m => m.PlayerId == message.Target)?.Name ?? L.LoungeRoom_MemberFallback;
            var plaque = GameStyle.Label(CouncilDisplayText.GiftLine(message, notice), 14, Color.FromArgb("#FBE7C6"), true);
            plaque.VerticalTextAlignment = TextAlignment.Center;
            row.Add(plaque);
            // A null governance or null GiftEffects still shows the picture; only an explicit
            // false hides it, which matches the `?? true` test in DrawCounts.
            if (_model.Snapshot?.Governance?.GiftEffects != false)
                row.Add(CouncilVisual.Picture(GiftAsset(message.Item), 36), 1, 0);
            stack.Add(row);
        }
        else if (message.Kind == CouncilMessageKinds.Gift)
        {
            // A gift entry is picture + name, never words of its own: inside a speech bubble the name
            // would render twice, and that noise is exactly what entries are for avoiding.
            var line = new HorizontalStackLayout { Spacing = 6 };
            line.Add(CouncilVisual.Picture(GiftAsset(message.Item), 34));
            var giftName = GameStyle.Label(ItemName(message.Item), 13, CouncilVisual.Cream);
            giftName.VerticalTextAlignment = TextAlignment.Center;
            line.Add(giftName);
            stack.Add(line);
        }
        else
        {
            // A “speaks” person in chat carries the same cutout as on the floor—the yap card was
            // lost from the person when speech moved to the chat column (the speaker, not the bubble).
            var chatYap = RenderQuote(message);
            if (chatYap is not null) stack.Add(chatYap);
            var text = GameStyle.Label(message.Text, 15, CouncilVisual.Cream);
            stack.Add(text);
            // Length, not line count: this label is clipped in place (never wraps), so its lines stay 1.
            if (message.Text.Length > 280 || message.Text.Count(ch => ch is '\n' or '\r') >= 5)
            {
                // Layout limits, never a rewrite: the room owns the full text (screen reader, command log).
                text.MaxLines = 5;
                text.LineBreakMode = LineBreakMode.TailTruncation;
                var fold = GameStyle.Label(L.LoungeRoom_ShowMore, 13, GameStyle.Gold, true);
                // The fold label is a touch affordance only; keeping it out of the accessible tree
                // stops screen readers announcing "show more" on text they can already hear whole.
                AutomationProperties.SetIsInAccessibleTree(fold, false);
                stack.Add(fold);
                // Registering by sequence is what lets the tap handler below and ToggleFold find
                // this label pair again.
                _messageFolds[message.Sequence] = (text, fold);
            }
        }
        var bubble = new Border
        {
            Content = stack,
            Padding = new Thickness(10, 6, 12, 7),
            StrokeThickness = fromProprietor ? 1 : 0,
            StrokeShape = new Shapes.RoundRectangle { CornerRadius = 14 },
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            MaximumWidthRequest = 560
        };
        if (fromProprietor)
        {
            // Gift bubbles get a diagonal gradient from top-left to bottom-right plus a 1-unit
            // stroke; other bubbles have no stroke and follow the light or dark theme.
            bubble.Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(Color.FromArgb("#7B3038"), 0),
                new GradientStop(Color.FromArgb("#4C3338"), 0.6f),
                new GradientStop(Color.FromArgb("#2F5D66"), 1)
            }, new Point(0, 0), new Point(1, 1));
            bubble.Stroke = Color.FromArgb("#132229");
        }
        else
            bubble.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb(AppColorPalette.Window), Color.FromArgb(AppColorPalette.Charcoal));
        // Only folded bubbles become tappable, so short messages carry no gesture recognizer.
        if (_messageFolds.ContainsKey(message.Sequence))
        {
            var fold = new TapGestureRecognizer();
            fold.Tapped += (_, _) => ToggleFold(message.Sequence);
            bubble.GestureRecognizers.Add(fold);
        }
        // Whatever a member has tried on is theirs to show off—here, where everyone reads.
        var style = author?.Cosmetics?.Select(CosmeticCatalog.Find).FirstOrDefault(s => s is not null && s.Slot == "bubble");
        // The cosmetic applies to Chat messages only, replacing the background and recolouring
        // labels directly in the stack and labels nested one Border deep, with the same ink for
        // light and dark themes.
        if (message.Kind == CouncilMessageKinds.Chat && style is not null)
        {
            bubble.Background = new SolidColorBrush(Color.FromArgb(style.Primary));
            foreach (var label in stack.Children.OfType<Label>().Concat(stack.Children.OfType<Border>().Select(b => b.Content).OfType<Label>()))
                label.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb(style.Ink), Color.FromArgb(style.Ink));
        }
        // The clip circle (centre 15,15, radius 15) exactly fills the 30×30 image, so the avatar
        // shows as a round portrait.
        var avatar = new Microsoft.Maui.Controls.Image
        {
            Source = GrowthVisual.AvatarArt(author?.Avatar ?? string.Empty),
            WidthRequest = 30,
            HeightRequest = 30,
            Aspect = Aspect.AspectFill,
            InputTransparent = true,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Clip = new Shapes.EllipseGeometry { Center = new Point(15, 15), RadiusX = 15, RadiusY = 15 }
        };
        // The 36-unit plate matches the fixed 36 first column of row2, so bubbles line up whether
        // or not a badge is present.
        var plate = new Grid { WidthRequest = 36, HeightRequest = 36, VerticalOptions = LayoutOptions.Start, InputTransparent = true, Children = { avatar } };
        var club = author?.Club;
        // A club badge appears only for level 1 and up; it sits in the plate's bottom-right corner
        // over the avatar.
        if (club is not null && club.Level > 0)
        {
            var number = new Label { Text = club.Level.ToString(UiText.Culture), FontSize = 9, FontFamily = Alsatix.Accessibility.AlsatixFonts.Mono, TextColor = Colors.White, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            plate.Add(new Border
            {
                Content = number,
                WidthRequest = 17,
                HeightRequest = 17,
                Padding = 0,
                StrokeThickness = 1.2,
                Stroke = Colors.White,
                StrokeShape = new Shapes.Ellipse(),
                BackgroundColor = LeagueBadgeColor(club.Level),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.End,
                InputTransparent = true
            });
        }

        // Avatar and badge are decorative; the name in the bubble already identifies the sender.
        AutomationProperties.SetIsInAccessibleTree(plate, false);
        AutomationProperties.SetExcludedWithChildren(plate, true);
        var row2 = new Grid { ColumnSpacing = 7 };
        row2.ColumnDefinitions.Add(new ColumnDefinition(36));
        row2.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        row2.Add(plate);
        row2.Add(bubble, 1, 0);
        return row2;
    }

    private Color NameColor(Guid id, CouncilMember? author)
    {
        // The room owner always gets gold, and a moderator gets the accent colour; that order
        // means an owner who is also a moderator stays gold.
        if (id == _model.Snapshot?.Room.OwnerId) return Color.FromArgb("#FFD700");
        if (author?.Role == CouncilRole.Moderator) return Color.FromArgb(AppColorPalette.AccentBorder);
        var hash = 0;
        // Folds the 16 id bytes as hash*31+b; the value may grow past int range, so only the
        // masked result below is used.
        foreach (var b in id.ToByteArray()) hash = hash * 31 + b;
        // Masking with int.MaxValue clears the sign bit, so the modulo index is never negative and
        // the same id always picks the same palette entry.
        return Color.FromArgb(NameColours[(hash & int.MaxValue) % NameColours.Length]);
    }

    /// <summary>
    /// Tiers by level: 30 and up, 20–29, 10–19, and below 10. For example, level 25 takes the
    /// second colour.
    /// </summary>
    private static Color LeagueBadgeColor(int level)
        => Color.FromArgb(level >= 30 ? "#2563EB" : level >= 20 ? "#7C3AED" : level >= 10 ? "#B45309" : "#64748B");

    private void ToggleFold(long sequence)
    {
        // An unregistered sequence is ignored, so a stale tap after the bubbles are rebuilt does
        // nothing.
        if (!_messageFolds.TryGetValue(sequence, out var pair)) return;
        // Touch layout only. The room still owns the complete text for speech and automation.
        var collapsed = pair.Item1.MaxLines > 0;
        pair.Item1.LineBreakMode = collapsed ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
        pair.Item1.MaxLines = collapsed ? -1 : 5;
        pair.Item2.Text = collapsed ? L.LoungeRoom_ShowLess : L.LoungeRoom_ShowMore;
    }

    private async Task<CouncilResult> Act(CouncilAction action, Guid? target = null, int? seat = null, bool? enabled = null,
        string? text = null, string? item = null, int quantity = 1, long? replyTo = null)
    {
        // The result is returned even on failure, so callers can still branch on Success after the
        // error has been shown.
        var result = await PerformAsync(action, target, seat, enabled, text, item, quantity, replyTo);
        if (!result.Success) await ShowError(result.Outcome, L.LoungeDisplay_ActionFailed);
        return result;
    }

    private void DrawCounts()
    {
        var snapshot = _model.Snapshot;
        var key = _giftCombo.Key;
        var streak = _giftCombo.Streak;
        // The lane update needs an active combo, a visible page in the reward foreground and a
        // snapshot; gift effects that are unset count as on.
        if (key is not null && streak > 0 && _visible && _rewardForeground && snapshot is not null
            && (snapshot.Governance?.GiftEffects ?? true))
        {
            // The viewer is the sender of their own combo; if the viewer is missing from the
            // member list, the fallback name is used.
            var sender = snapshot.Members.FirstOrDefault(m => m.PlayerId == snapshot.ViewerId)?.Name ?? L.LoungeRoom_MemberFallback;
            if (Arrival(snapshot, snapshot.ViewerId, sender, key.GiftId, key.Recipient, streak) is { } arrival)
                GiftLane().ShowAdjust(arrival, streak);
        }

        foreach (var (giftId, badge) in _giftBadges)
        {
            // Only the badge of the gift currently in the combo is shown, with its ×streak count;
            // all others are hidden, including every badge once the streak is 0.
            var active = key?.GiftId == giftId && streak > 0;
            badge.IsVisible = active;
            if (active) badge.Text = string.Create(UiText.Culture, $"×{streak}");
        }

        // The timer is created once and reused; each call stops it and re-arms it as a
        // non-repeating 2.5-second timer.
        if (_giftRunEnd is null)
            _giftRunEnd = Dispatcher.CreateTimer();
        _giftRunEnd.Stop();
        _giftRunEnd.Interval = TimeSpan.FromSeconds(2.5);
        _giftRunEnd.IsRepeating = false;
        // Removing the handler before adding it keeps exactly one OnGiftRunEnd subscription
        // however often DrawCounts runs.
        _giftRunEnd.Tick -= OnGiftRunEnd;
        _giftRunEnd.Tick += OnGiftRunEnd;
        // Each new gift in a run restarts the window: gifts at 0 s and 2 s end the run at 4.5 s.
        // With streak 0 the timer stays stopped.
        if (streak > 0) _giftRunEnd.Start();
    }

    private void OnGiftRunEnd(object? sender, EventArgs e) => _giftCombo.EndRun();

    private Task ShowSeat(int seat)
    {
        var snap = _model.Snapshot;
        if (snap is null) return Task.CompletedTask;
        // The focus return target is recorded before branching, so it is set even when the
        // occupant's member sheet opens instead.
        _sheetReturnTarget = _seats[seat].FocusTarget;
        var occupant = snap.Members.FirstOrDefault(m => m.Seat == seat);
        if (occupant is not null) return ShowMember(occupant);
        // Locked seats open nothing for members who cannot manage; they only hear an announcement.
        if (snap.LockedSeats[seat] && !snap.CanManage)
        {
            SemanticScreenReader.Default.Announce(L.LoungeRoom_SeatLocked);
            return Task.CompletedTask;
        }
        var sheet = new VerticalStackLayout { Spacing = 12 };
        var plans = PersonActionPlan.CouncilSeat(snap, seat);
        // The seat actions are listed first, the sit-or-request notice comes next, and the lock
        // action goes in its own section at the end.
        MenuSection(sheet, [.. plans.Where(action => action.Action != PersonAction.LockSeat)], item => ApplySeatActionAsync(seat, item));
        sheet.Add(GameStyle.Label(CanSitDirectly(snap) ? L.LoungeRoom_SitNotice : L.LoungeRoom_RequestNotice, 15, GameStyle.Muted));
        MenuSection(sheet, [.. plans.Where(action => action.Action == PersonAction.LockSeat)], item => ApplySeatActionAsync(seat, item));
        // Seats are zero-based internally, so seat index 0 is titled as seat 1.
        Sheet(L.LoungeRoom_Seat(seat + 1), sheet);
        return Task.CompletedTask;
    }
}
