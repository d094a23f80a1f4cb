/*
 * Builds and drives the gifts bottom sheet for the council room. RefreshGifts works out who can
 * receive a gift from the current snapshot. It then lays out recipient chips, source, category and
 * count tabs, a gift grid, and a footer with the balance, top-up and send buttons. Local closures
 * share the mutable selection state (recipient, bag, kind, count), and every tap funnels through
 * Render and Reposition to restyle the sheet. Gift tiles beyond the first sixteen are added in
 * dispatcher batches that stop once _sheetGeneration moves past the epoch captured when the sheet
 * opened. Switching between buying and sending from the bag rebuilds the whole sheet.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// recipientId and selectedMember let a rebuild keep the same person picked, even when that
    /// person is no longer in snapshot.Members; withBag asks for the bag source and only takes
    /// effect when the snapshot has progress data.
    /// </summary>
    Task RefreshGifts(Guid? recipientId = null, bool withBag = false, CouncilMember? selectedMember = null)
    {
        var snapshot = _model.Snapshot;
        if (snapshot is null) return Task.CompletedTask;
        // The viewer is removed so nobody can gift themselves, and duplicate player ids are
        // collapsed; selectedMember goes last, so a listed member's own entry keeps its place.
        var recipients = snapshot.Members.Concat(selectedMember is null ? [] : [selectedMember])
            .Where(member => member.PlayerId != snapshot.ViewerId)
            .DistinctBy(member => member.PlayerId)
            .ToArray();
        var overlay = new VerticalStackLayout { Spacing = 10 };
        // With no one else in the room, the sheet shows only an invite hint, and none of the gift
        // state below is wired.
        if (recipients.Length == 0)
        {
            overlay.Add(GameStyle.Label(L.LoungeRoom_InviteForGifts, 17, GameStyle.Muted, false));
            Sheet(L.LoungeRoom_Gifts, overlay);
            return Task.CompletedTask;
        }
        // FindIndex returns -1 on a miss, which Math.Max turns into 0; for example, if recipientId
        // belongs to someone who left, the first remaining recipient is picked. Without an id, the
        // first member holding a seat is preferred.
        var recipient = Math.Max(0, recipientId is { } id ? Array.FindIndex(recipients, candidate => candidate.PlayerId == id) : Array.FindIndex(recipients, candidate => candidate.Seat is not null));
        var count = 0;
        // count, kind and recipient are indexes into GiftCounts, GiftKinds and recipients; kind 0
        // means every category.
        var bag = withBag && snapshot.Progress is not null;
        var kind = 0;
        CouncilMember? selected = null;
        // Starts as a no-op so closures built before Render exists can capture it; they pick up
        // Render once it is assigned further down, because they capture the variable, not its
        // value.
        Action refresh = () => { };
        var bindings = new List<Action<CouncilProgressSnapshot>>();
        // Remembers display names by player id, so later messages can name a recipient after the
        // sheet is gone.
        foreach (var member in recipients) _giftNames[member.PlayerId] = member.Name;
        var label = GameStyle.Label(L.LoungeRoom_Recipient, 13, GameStyle.Muted, true);
        overlay.Add(label);
        var picker = new HorizontalStackLayout { Spacing = 10 };
        var chips = new List<Action>();
        for (var slot = 0; slot < recipients.Length; slot++)
        {
            // Copies the loop variable so each chip's tap handler keeps its own index.
            var index = slot;
            var person = recipients[index];
            var face = new Microsoft.Maui.Controls.Image
            {
                Source = GrowthVisual.AvatarArt(person.Avatar), WidthRequest = 44, HeightRequest = 44,
                Aspect = Aspect.AspectFill, InputTransparent = true,
                Clip = new EllipseGeometry { Center = new Point(22, 22), RadiusX = 22, RadiusY = 22 }
            };
            var ring = new Border
            {
                Content = face, WidthRequest = 50, HeightRequest = 50,
                Padding = 0, StrokeShape = new Ellipse(), HorizontalOptions = LayoutOptions.Center, InputTransparent = true
            };
            ring.SetAppThemeColor(BackgroundColorProperty, TileLight, TileDark);
            var name = GameStyle.Label(person.Name, 12, GameStyle.Ink, true);
            name.MaxLines = 1;
            name.LineBreakMode = LineBreakMode.TailTruncation;
            name.HorizontalTextAlignment = TextAlignment.Center;
            // An invisible button laid over the avatar and name is the only tappable, accessible
            // element of the chip; its description is set by the chip updater below.
            var touch = CouncilVisual.Button(string.Empty, "gifts.recipient" + person.PlayerId.ToString(), () => { recipient = index; refresh(); return Task.CompletedTask; }, false, false);
            StyleTouch(touch);
            var stack = new Grid { WidthRequest = 66, RowSpacing = 3 };
            stack.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); stack.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            // The touch button spans both rows, so a tap anywhere on the avatar or the name
            // selects the recipient.
            stack.Add(ring); stack.Add(name, 0, 1); stack.Add(touch); stack.SetRowSpan(touch, 2);
            // Hidden from screen readers so each chip is announced once, through the touch button.
            foreach (var exposed in new View[] { face, ring, name })
                AutomationProperties.SetIsInAccessibleTree(exposed, false);
            (bool, bool)? faceShown = null;
            // Each updater caches the last (dark theme, selected) pair it applied and skips
            // restyling when neither has changed.
            chips.Add(() =>
            {
                var next = (IsDark(), index == recipient);
                if (next == faceShown) return;
                ring.Stroke = new SolidColorBrush(next.Item2 ? NeutralLine() : Colors.Transparent);
                name.FontAttributes = next.Item2 ? FontAttributes.Bold : FontAttributes.None;
                SemanticProperties.SetDescription(touch, next.Item2 ? L.Growth_Controls_Selected(person.Name) : person.Name);
                faceShown = next;
            });
            picker.Add(stack);
        }
        overlay.Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Never, Content = picker });
        var sourceTabs = new List<(Button Button, bool Bag)>();
        if (snapshot.Progress is not null)
        {
            var source = new Grid { ColumnSpacing = 6 };
            source.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            source.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            // The bag tab exists only when progress data is present.
            foreach (var (title, fromBag) in new[] { (L.LoungeRoom_BuyAndSend, false), (L.LoungeRoom_FromBag, true) })
            {
                var choice = fromBag;
                var tab = Tab(title, choice ? "gifts-bag" : "gifts-buy", () =>
                {
                    if (bag == choice) return;
                    bag = choice;
                    // Changing the source rebuilds the sheet. The current recipient is passed both
                    // as an id and as selectedMember so the pick survives the rebuild.
                    _ = RefreshGifts(recipients[recipient].PlayerId, bag, recipients[recipient]);
                });
                source.Add(tab, sourceTabs.Count, 0);
                sourceTabs.Add((tab, choice));
            }
            overlay.Add(source);
        }
        var kindGrid = new Grid { ColumnSpacing = 4 };
        var kindTabs = new List<Button>();
        // Tab positions line up with GiftKinds, so the same index drives the automation id and the
        // category filter in Reposition.
        foreach (var (kindTitle, kindIndex) in new[] { L.LoungeRoom_All, L.LoungeRoom_Classic, L.LoungeRoom_Club, L.LoungeRoom_Rocket }.Select((title, index) => (title, index)))
        {
            kindGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            var tab = Tab(kindTitle, "gifts-kind-" + GiftKinds[kindIndex],
                () => { if (kind != kindIndex) { kind = kindIndex; refresh(); } }, true);
            kindGrid.Add(tab, kindIndex, 0);
            kindTabs.Add(tab);
        }
        overlay.Add(kindGrid);
        var grid = new Grid { ColumnSpacing = 8, RowSpacing = 8 };
        // Four equal columns; Reposition places each visible tile by its running index.
        for (var index = 0; index < 4; index++) grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        _giftBadges.Clear();
        var tiles = new List<(CouncilGift Gift, View Cell, Action SetState)>();
        // Gifts not yet turned into tiles wait here in snapshot order.
        var waiting = new Queue<CouncilGift>(snapshot.Gifts);
        // Refreshes every badge first: the gift under the active combo shows its streak, and every
        // other gift shows a heart. Then it turns up to batch queued gifts into tiles; Notify(0)
        // only refreshes badges.
        void Notify(int batch)
        {
            foreach (var (id, badge) in _giftBadges) badge.Text = _giftCombo.Key?.GiftId == id ? _giftCombo.Streak.ToString(UiText.Culture) : IconFont.Heart;
            while (batch-- > 0 && waiting.Count > 0) tiles.Add(Tile(waiting.Dequeue()));
        }
        // The first sixteen tiles are built at once; the rest follow in the background loop below.
        Notify(16);
        overlay.Add(grid);
        var picks = new Grid { ColumnSpacing = 6 };
        var countTabs = new List<Button>();
        for (var slot = 0; slot < GiftCounts.Length; slot++)
        {
            var index = slot;
            picks.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            // A count tab stores the index into GiftCounts, not the amount itself, so Render's
            // clamp can keep it in range.
            var tab = Tab(IconFont.Heart + GrowthVisual.FormatWhole(GiftCounts[index]), L.LoungeGifts_Count(GiftCounts[index]), () => { count = index; refresh(); }, true);
            picks.Add(tab, index, 0);
            countTabs.Add(tab);
        }
        var sent = GameStyle.Label(string.Empty, 15, GameStyle.Ink, true);
        sent.MinimumHeightRequest = 24;
        // Lets later code post a sent message that is both shown and announced to assistive
        // technology.
        _giftSentLine = text => { sent.Text = text; Announce(text); };
        var gold = GameStyle.Label(L.Common_Loading, 14, GameStyle.Ink, true);
        var diamonds = GameStyle.Label(L.Common_Loading, 14, GameStyle.Ink, true);
        gold.VerticalTextAlignment = diamonds.VerticalTextAlignment = TextAlignment.Center;
        var balance = new HorizontalStackLayout
        {
            Spacing = 5, VerticalOptions = LayoutOptions.Center, Children =
            {
                GameStyle.Label(IconFont.Gold, 16), gold,
                new BoxView { WidthRequest = 6, Color = Colors.Transparent },
                GameStyle.Label(IconFont.Diamond, 16), diamonds
            }
        };
        // The balance stays described as unknown until RefreshWalletAsync fills in the gold and
        // diamond labels.
        SemanticProperties.SetDescription(balance, L.LoungeGifts_BalanceUnknown);
        var buy = CouncilVisual.Button(L.LoungeGifts_TopUp, "gifts-top-up", new RoomMenuScope { s = snapshot, page = this }.OpenStoreAsync, false, false);
        buy.FontSize = 13; buy.Padding = new Thickness(12, 4);
        buy.MinimumHeightRequest = 44; buy.CornerRadius = 22;
        // Send flushes whatever the combo has gathered from tile presses; the tiles themselves
        // only add to the combo.
        var send = CouncilVisual.Button(L.LoungeRoom_Send, "gifts-send", _giftCombo.FlushAsync, true, false);
        send.MinimumHeightRequest = 48; send.CornerRadius = 24;
        send.Padding = new Thickness(22, 6); send.FontSize = 17;
        var bottom = new Grid { ColumnSpacing = 8 };
        bottom.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        bottom.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        bottom.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        bottom.Add(balance); bottom.Add(buy, 1, 0); bottom.Add(send, 2, 0);
        var gifting = new VerticalStackLayout { Spacing = 8, Children = { picks, sent, bottom } };
        var notice = GameStyle.Label(string.Empty, 14, GameStyle.Muted, false);
        overlay.Add(notice);
        (bool, int, int)? tabsShown = null;
        // tabsShown and kindShown remember the last applied state so Reposition redoes work only
        // when something changed; -1 forces the first category layout.
        var kindShown = -1;
        Sheet(L.LoungeRoom_Gifts, overlay, footer: gifting);
        _progressStatus = notice;
        _progressBindings = bindings;
        // From here on, every earlier closure that calls refresh runs Render.
        refresh = Render;
        Render();
        UpdateSelection();
        // Ties the background work and the wallet refresh to this sheet; a newer sheet raises
        // _sheetGeneration and the loop stops.
        var epoch = _sheetGeneration;
        if (waiting.Count > 0)
            Dispatcher.Dispatch(() => Task.Run(async () =>
            {
                // At most 60 batches of sixteen, 20 ms apart, so up to 960 more gifts are added.
                // Each batch resets kindShown so the new tiles are filtered and placed.
                for (var frame = 0; frame < 60 && waiting.Count > 0 && epoch == _sheetGeneration; frame++)
                {
                    await Task.Delay(20);
                    await Dispatcher.DispatchAsync(() => { Notify(16); kindShown = -1; refresh(); });
                }
            }));
        // Stored so the wallet can be reloaded later into this sheet's labels, with the same
        // epoch.
        _giftWalletRefresh = () => _ = RefreshWalletAsync(epoch, gold, diamonds, balance);
        _giftWalletRefresh();
        return Task.CompletedTask;

        void Render()
        {
            // Keeps count a valid GiftCounts index before it is used to highlight tabs.
            count = Math.Clamp(count, 0, GiftCounts.Length - 1);
            foreach (var (cell, index) in countTabs.Select((cell, index) => (cell, index)))
                MarkSelected(cell, index == count);
            foreach (var (button, active) in sourceTabs) MarkSelected(button, active == bag);
            // Batch size zero, so only the badges are refreshed; no tiles are added here.
            Notify(0);
            Reposition();
        }

        void UpdateSelection()
        {
            foreach (var chip in chips) chip();
            for (var index = 0; index < kindTabs.Count; index++)
                MarkSelected(kindTabs[index], index == kind);
        }

        void Reposition()
        {
            count = Math.Clamp(count, 0, GiftCounts.Length - 1);
            // The button states depend only on the source, count and category, so they are
            // recomputed only when that tuple changes.
            if ((bag, count, kind) != tabsShown)
            {
                foreach (var cell in countTabs) cell.IsEnabled = _model.CanGift;
                // Sending from the bag needs an item with at least the chosen count; for example,
                // a pick of 10 with a bag item of quantity 5 leaves send disabled unless the model
                // allows gifting anyway.
                var fromBag = bag && snapshot.Progress?.Bag.Any(item => item.Quantity >= GiftCounts[count]) == true;
                var showBalance = snapshot.Progress is not null && !bag;
                buy.IsVisible = showBalance;
                // Send also needs progress data, in either source mode.
                send.IsEnabled = snapshot.Progress is not null && (fromBag || _model.CanGift);
                balance.IsVisible = showBalance;
                tabsShown = (bag, count, kind);
            }
            if (kind != kindShown)
            {
                kindShown = kind;
                var visible = 0;
                foreach (var (gift, cell, _) in tiles)
                {
                    // The category match ignores case, and kind 0 shows every tile.
                    var open = kind == 0 || string.Equals(gift.Category, GiftKinds[kind], StringComparison.OrdinalIgnoreCase);
                    cell.IsVisible = open;
                    if (!open) continue;
                    // Only visible tiles take up grid slots; the sixth visible tile (visible = 5)
                    // goes to column 1, row 1, so the grid closes over hidden ones.
                    Grid.SetColumn(cell, visible % 4);
                    Grid.SetRow(cell, visible / 4);
                    visible++;
                }
            }
            // Tile enablement follows CanGift on every render, outside the cached block above.
            foreach (var tile in tiles) tile.SetState();
            UpdateSelection();
        }

        (CouncilGift Gift, View Cell, Action SetState) Tile(CouncilGift gift)
        {
            var cell = CouncilVisual.Button(GrowthCatalogText.Gift(gift), "gift-" + gift.Id, () =>
            {
                // The key is built at press time from the current recipient, gift and source, so
                // the combo streak is keyed on all three.
                _giftCombo.Press(new GiftComboKey(gift.Id, recipients[recipient].PlayerId, bag), GiftCounts[count]);
                return Task.CompletedTask;
            });
            grid.Add(cell);
            // The state action lets Reposition re-enable or disable the tile without rebuilding
            // it.
            return (gift, cell, () => cell.IsEnabled = _model.CanGift);
        }
    }

    /// <summary>
    /// Without an Application instance, the light theme is assumed.
    /// </summary>
    static bool IsDark()
    {
        var application = Application.Current;
        if (application is null) return false;
        return application.RequestedTheme == AppTheme.Dark;
    }

    static Color NeutralLine()
    {
        if (!IsDark()) return Color.FromArgb(AppColorPalette.Border);
        return Color.FromArgb(AppColorPalette.DarkBorder);
    }

    static Button Tab(string title, string automationId, Action onTap, bool compact = false)
    {
        var tab = GameStyle.Button(title, automationId, onTap, true, false, false);
        tab.FontSize = compact ? 13 : 15;
        tab.Padding = new Thickness(4, compact ? 6 : 8);
        tab.MinimumHeightRequest = 44;
        tab.CornerRadius = 12;
        tab.BorderWidth = 0;
        // The title is kept in ClassId because MarkSelected builds the spoken description from it.
        tab.ClassId = title;
        return tab;
    }

    static void MarkSelected(Button cell, bool selected)
    {
        GameStyle.BindColor(cell, BackgroundColorProperty, selected ? GameStyle.Gold : GameStyle.Panel);
        // In the light theme, text is always Ink; in the dark theme, only the gold selected tab
        // keeps Ink, and the rest use DarkInk.
        cell.SetAppThemeColor(Button.TextColorProperty, GameStyle.Ink, selected ? GameStyle.Ink : GameStyle.DarkInk);
        cell.BorderWidth = selected ? 0 : 1;
        cell.SetAppThemeColor(Button.BorderColorProperty, Color.FromArgb(AppColorPalette.Border), Color.FromArgb(AppColorPalette.DarkBorder));
        // Selected tabs are announced with a selected phrase around their title, so the state is
        // heard, not only seen.
        SemanticProperties.SetDescription(cell, selected ? L.Growth_Controls_Selected(cell.ClassId!) : cell.ClassId!);
    }

    static void StyleTouch(Button touch)
    {
        GameStyle.QuietDisabled(touch);
        touch.SetAppThemeColor(BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        touch.SetAppThemeColor(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        touch.BorderWidth = 0; touch.Padding = 0;
        // A 44-unit minimum keeps the invisible touch target big enough to tap.
        touch.MinimumHeightRequest = touch.MinimumWidthRequest = 44;
        touch.HorizontalOptions = touch.VerticalOptions = LayoutOptions.Fill;
        // Once the native control exists, its tooltip mirrors the semantic description set at that
        // moment.
        touch.HandlerChanged += (_, _) => ToolTipProperties.SetText(touch, SemanticProperties.GetDescription(touch));
    }
}
