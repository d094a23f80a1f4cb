/*
 * Builds the gift sheet for the council room: a recipient row, tab rows for send count, paying
 * source and gift category, a grid of gift tiles, a send button and a result card. Everything
 * lives in closures inside Gifts, which share the mutable choice state (bag, kind, count,
 * selected, recipient) and the waiting queue. Every choice handler changes that state and then
 * calls Refresh, which redraws chips, tabs, grid and tiles from it. Presses are gathered through
 * the page's combo before one charge, and async follow-ups compare _sheetGeneration with the value
 * captured at build time so a rebuilt sheet drops stale work.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// The council room. The gift sheet names the chosen recipient, shows several
/// gifts at once and gathers repeated sends before charging once.
/// </summary>
public sealed partial class CouncilRoomPage : ContentPage
{
    const int Columns = 4;
    /// <summary>
    /// Tab order matters: index 0 is treated as "all kinds" by the filter in Refresh, and index 3
    /// is tied to the bag source by the kind and source tab handlers.
    /// </summary>
    static readonly string[] GiftKinds = { ada.ctq.cd, CouncilGiftCategories.Frame, CouncilGiftCategories.Entrance, CouncilGiftCategories.Vehicle };
    /// <summary>
    /// Send amounts; count holds an index into this array, not the amount itself.
    /// </summary>
    static readonly int[] GiftCounts = { 1, 99, 999 };
    void Gifts(CouncilSnapshot s)
    {
        var waiting = new Queue<CouncilGift>();
        var bag = false;
        var kind = 0;
        var count = 0;
        string? selected = null;
        var recipient = 0;
        // The viewer is left out, so a room with only the viewer yields an empty array, which
        // disables sending.
        var recipients = s.Members.Where(m => m.PlayerId != s.ViewerId).ToArray();
        Grid grid = new() { ColumnDefinitions = new ColumnDefinitionCollection(Enumerable.Range(0, Columns).Select(_ => new ColumnDefinition(GridLength.Star)).ToArray()), ColumnSpacing = 8, RowSpacing = 8 };
        ScrollView scroll = new() { Content = grid };
        var tiles = new List<(CouncilGift Gift, View Tile, Action Refresh)>();
        var bindings = new List<Action<CouncilProgressSnapshot>>();
        Label sent = GameStyle.Label(null, CouncilVisual.Small, GameStyle.Success, true);
        Button send = GameStyle.Action(ada.ctq.cc, Send);
        Task Send()
        {
            // Re-reads the selection at press time, then checks that the sheet is visible, still
            // belongs to the same viewer, and can gift before pressing.
            var gift = s.Gifts.FirstOrDefault(item => item.Id == selected);
            if (_visible && _model.Snapshot?.ViewerId == s.ViewerId && _model.CanGift && gift is not null && recipients.Length > 0)
            {
                var choice = new GiftComboKey(gift.Id, recipients[recipient].PlayerId, bag);
                // Stock is only looked up when paying from the bag; coin sends skip the stock
                // check entirely.
                var stock = bag ? _model.Snapshot?.Progress?.Bag.FirstOrDefault(item => item.Gift.Id == gift.Id)?.Quantity ?? 0 : 0;
                // Amounts already gathered count against stock only while the key (gift,
                // recipient, source) is unchanged. With stock 100, 99 gathered and count index 0,
                // 99+1=100 passes, but the next press gives 101 and announces insufficient stock
                // instead.
                if (bag && (_giftCombo.Key == choice ? _giftCombo.Gathered : 0) + GiftCounts[count] > stock)
                    _announcements.Enqueue(L.CouncilError_InsufficientStock);
                else _giftCombo.Press(choice, GiftCounts[count]);
            }
            return Task.CompletedTask;
        }
        var chips = new List<Action>();
        // Last (bag, kind, count) painted onto the tabs; null forces the first paint.
        var tabsShown = ((bool Bag, int Kind, int Count)?)null;
        var sourceTabs = new List<(Button Tab, bool Value)>();
        var kindTabs = new List<Button>();
        var countTabs = new List<Button>();
        // Kind whose tiles are in the grid; -1 forces the next Refresh to rebuild the grid.
        var kindShown = -1;
        Border tabRing(Button content)
        {
            // Fill makes each tab stretch to its ring before GameStyle.Tabs wraps it.
            content.HorizontalOptions = LayoutOptions.Fill;
            return GameStyle.Tabs(content);
        }
        void Refresh()
        {
            // Chips include each recipient chip and the wallet balance, so one Refresh updates
            // both.
            foreach (var chip in chips) chip();
            // The tabs keep their look until the choices change.
            if (tabsShown != (bag, kind, count))
            {
                tabsShown = (bag, kind, count);
                foreach (var (t, value) in sourceTabs) SetSelected(t, value == bag);
                for (var i = 0; i < kindTabs.Count; i++) SetSelected(kindTabs[i], i == kind);
                for (var i = 0; i < countTabs.Count; i++) SetSelected(countTabs[i], i == count);
            }
            // Kind 0 keeps every tile; any other kind keeps tiles whose category equals
            // GiftKinds[kind].
            var shown = tiles.Where(t => kind == 0 || t.Gift.Category == GiftKinds[kind]).ToArray();
            // A selection hidden by the filter moves to the first visible tile. With no visible
            // tiles the default tuple has a null Gift, so selected becomes null and sending is
            // disabled.
            if (selected is null || shown.All(t => t.Gift.Id != selected))
                selected = shown.FirstOrDefault().Gift?.Id;
            // Each category tab replaces the palette with its own gifts. Reparenting
            // the existing tiles keeps the ticking bindings and avoids price churn.
            var reflow = kindShown != kind;
            if (reflow)
            {
                kindShown = kind;
                grid.Children.Clear();
                grid.RowDefinitions.Clear();
                for (var i = 0; i < shown.Length; i++)
                {
                    if (i % Columns == 0) grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    // Tiles fill row-major. With 6 tiles and 4 columns, tile 5 lands in column 1
                    // of row 1, and a new auto-height row is added at indices 0 and 4.
                    grid.Add(shown[i].Tile, i % Columns, i / Columns);
                }
            }
            foreach (var tile in tiles) tile.Refresh();
            // Sending needs both a recipient and a selected gift that is still in the snapshot.
            var wearing = recipients.Length == 0 ? null : s.Gifts.FirstOrDefault(gift => gift.Id == selected);
            send.IsEnabled = wearing is not null;
            SemanticProperties.SetDescription(send, wearing is null ? L.LoungeRoom_Send : L.LoungeGifts_SendSpeech(GrowthCatalogText.Gift(wearing), GiftCounts[count], recipients[recipient].Name));
            // Runs after the tiles have been reparented, and only when the grid was rebuilt.
            if (reflow) RefreshGifts();
        }
        async Task OpenWalletAsync()
        {
            // Hides the sheet before leaving for the website or the wallet page.
            HideSheet(true);
            if (WebsiteTopUp.Available) await WebsiteTopUp.OpenAsync();
            else await Navigation.PushAsync(new WalletPage());
        }
        // Builds one pill row of tabs and hands the buttons back through tabs, so Refresh can mark
        // the chosen one. A null note adds nothing to the label.
        Border Seg<T>(IReadOnlyList<T> values, Func<T, string> name, Func<int, string?> note, int value, Action<int> choose, out Button[] tabs)
        {
            HorizontalStackLayout row = new() { Spacing = 6 };
            var buttons = new List<Button>();
            for (var i = 0; i < values.Count; i++)
            {
                // Copied per iteration so each tab's handler passes its own index, not the loop's
                // final value.
                var index = i;
                var tab = GameStyle.Tab(name(values[i]) + note(i), () => choose(index));
                buttons.Add(tab);
                row.Children.Add(tabRing(tab));
            }
            tabs = buttons.ToArray();
            return new Border { Content = row, Padding = new Thickness(8), StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 }, StrokeThickness = 1 };
        }
        // Generation at build time; async steps below stop once the sheet has been rebuilt.
        var giftEpoch = _sheetGeneration;
        // Result-card callback: runs the action, syncs the council, then either redraws from the
        // new snapshot or starts draining queued gifts. It bails out early if the sheet changed,
        // the player or server switched during the awaits, or the page is hidden. It always
        // returns an empty string.
        async Task<string> Do(Func<Task> action)
        {
            this.Show(false);
            await action();
            if (_sheetGeneration != giftEpoch) return string.Empty;
            Alsatix.AccessibilityLab.Services.OnlineServices services = OnlineServices.Shared!;
            AccountProfile? player = services.Player;
            Uri server = services.Server;
            if (player is not null) await _online.RequestAsync(services => services.Council(server, player.PlayerId, CouncilAction.Sync, string.Empty));
            if (_sheetGeneration != giftEpoch) return string.Empty;
            if (!(player is not null && _sheetGeneration == giftEpoch && services.Player?.PlayerId == player.PlayerId && services.Server == server) || !Visible)
                return string.Empty;
            if (waiting.Count == 0)
            {
                // Keeps the old snapshot if the model has none.
                s = _model.Snapshot ?? s;
                Refresh();
                return string.Empty;
            }
            Dispatcher.Dispatch(Drain);
            return string.Empty;
        }
        // Processes one step per dispatcher turn and re-posts itself until the queue is empty or
        // the sheet generation changes. Resetting kindShown makes each Refresh rebuild the grid.
        void Drain()
        {
            if (_sheetGeneration != giftEpoch || waiting.Count == 0) return;
            Kind(12);
            kindShown = -1;
            Refresh();
            Dispatcher.Dispatch(Drain);
        }
        (View Card, Timer? Clock, Action Stop, Action<int> Kind) card = CouncilVisual.ResultCard(o =>
        {
            // The card shares the same queue object, so gifts it enqueues are the ones Do and
            // Drain test.
            o.Gifts = waiting;
            o.ClosesSheet = false;
            o.Do = Do;
            // Produces with the amount chosen when the card finishes, not when it was built.
            o.After = () => Dispatcher.Dispatch(() => Produce(GiftCounts[count]));
        });
        (Label gold, Label diamonds, HorizontalStackLayout balance) = WalletBalance();
        void Balance() => Wallet(gold, diamonds, balance, giftEpoch);
        Balance();
        Lead(gift =>
        {
            ToolbarItem back = new()
            {
                Text = L.Common_Back,
                IconImageSource = MauiAppPlatform.Icon(System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Nav", "Back.png"), 24),
                Command = new Command(() => Show(false))
            };
            SemanticProperties.SetDescription(back, L.Common_Back);
            return [back];
        });
        BackgroundColor = GiftPaper;
        HorizontalStackLayout recipientRow = new() { Spacing = 6 };
        for (var i = 0; i < recipients.Length; i++)
        {
            var index = i;
            var person = recipients[i];
            // Last chosen/theme pair painted on this chip, so the chip is only restyled when one
            // of them changes.
            var faceShown = ((bool Chosen, bool Dark)?)null;
            Label name = GameStyle.Label(person.Name, 12, GameStyle.Ink, true);
            Border ring = new() { Content = name, Padding = new Thickness(10, 4), StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 }, StrokeThickness = 1 };
            // Selecting a recipient only moves the index; the combo key in Send changes with it,
            // so gathering starts again from zero for the new recipient.
            Button touch = CouncilVisual.Action(ada.ctq.an(), ada.ctq.tk() + person.PlayerId, () =>
            {
                recipient = index;
                Refresh();
                return Task.CompletedTask;
            }, false, false);
            Transparent(touch);
            chips.Add(() =>
            {
                var chosen = index == recipient;
                if (faceShown == (chosen, IsDark())) return;
                faceShown = (chosen, IsDark());
                ring.Stroke = chosen ? ChosenStroke : InkBrush();
                ring.StrokeThickness = chosen ? 3 : 1;
                if (chosen) name.SetAppThemeColor(Label.TextColorProperty, PriceLight, GameStyle.Gold);
                else GameStyle.BindColor(name, Label.TextColorProperty, GameStyle.Ink);
                SemanticProperties.SetDescription(touch, chosen ? L.Common_SelectedSpeech(person.Name) : person.Name);
            });
            // The transparent button sits over the ring in one Grid cell and takes the taps.
            recipientRow.Children.Add(new Grid { Children = { ring, touch } });
        }
        Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Margin = new Thickness(14, 0), Content = recipientRow });
        // Refresh calls Balance through the chip list, so the wallet redraws with every choice.
        chips.Add(Balance);
        var countRow = Seg(GiftCounts, value => L.LoungeGifts_Send(value), _ => null, count, value => { count = value; Refresh(); }, out var countButtons);
        countTabs.AddRange(countButtons);
        Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Margin = new Thickness(14, 0), Content = countRow });
        // Index 0 is coin and index 1 is bag. Leaving the bag while kind 3 is shown falls back to
        // kind 0, because kind 3 only makes sense with the bag.
        var sourceRow = Seg(new[] { CouncilMoney.Coin, CouncilMoney.Bag }, k => k == CouncilMoney.Coin ? ada.ctq.fL() : ada.ctq.fk(), i => i == 0 ? null : string.Format(ada.ctq.ab, ada.ctq.dd, s.Gifts.FirstOrDefault(gift => gift.Id == ada.ctq.fi)?.Currency == ada.ctq.GR() ? L.LoungeGifts_LocalBag : L.LoungeGifts_ServerBag), bag ? 1 : 0, i => { bag = i == 1; if (!bag && kind == 3) kind = 0; Refresh(); }, out Button[] sourceButtons);
        sourceTabs.Add((sourceButtons[0], false));
        sourceTabs.Add((sourceButtons[1], true));
        Add(new ScrollView
        {
            Orientation = ScrollOrientation.Horizontal,
            Margin = new Thickness(14, 0),
            Content = sourceRow
        });
        // Choosing kind 3 also switches the source to the bag, the reverse of the rule on the
        // source tabs.
        var kindRow = Seg(GiftKinds, k => k == ada.ctq.cd ? L.LoungeGifts_KindAll : GrowthCatalogText.CategoryPlural(k), _ => null, kind, value => { kind = value; if (kind == 3) bag = true; Refresh(); }, out var kindButtons);
        kindTabs.AddRange(kindButtons);
        Add(new ScrollView { Orientation = ScrollOrientation.Horizontal, Margin = new Thickness(14, 0), Content = kindRow });
        // At most Columns tiles per row. Enough of them outgrow the sixth-height
        // sheet that it becomes scrollable, still without filling all of it.
        scroll.MaximumHeightRequest = DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density / 6;
        Add(scroll);
        Add(send);
        settle = () =>
        {
            // The balance is hidden and ignores input exactly when nothing is queued and the page
            // is visible. Each setter is guarded so an unchanged value is not assigned again.
            var frozen = waiting.Count == 0 && Visible;
            if (balance.InputTransparent != frozen) balance.InputTransparent = frozen;
            if (balance.IsVisible != !frozen) balance.IsVisible = !frozen;
        };
        Add(new ScrollView { Margin = new Thickness(14, 0), Content = sent, IsVisible = false });
        Add(card.Card);
        foreach (CouncilGift gift in s.Gifts)
        {
            // The emblem and text stay out of the reader's tree, so the tile is
            // a single actionable target.
            var required = CouncilProgressCatalog.RequiredLevel(gift.Id);
            var visual = GrowthCatalogText.Gift(gift);
            Grid imageCell = new() { HeightRequest = 52, Children = { CouncilVisual.Asset(gift.Asset + ada.ctq.dj(), 50) } };
            Label badge = GameStyle.Label(ada.ctq.an(), 13, GameStyle.Gold, true);
            badge.IsVisible = false;
            badge.HorizontalOptions = LayoutOptions.End;
            badge.VerticalOptions = LayoutOptions.Start;
            AutomationProperties.SetIsInAccessibleTree(badge, false);
            imageCell.Add(badge);
            // The badge is registered page-wide by gift id, starting hidden and empty.
            _giftBadges.Add((gift.Id, badge));
            Label name = GameStyle.Label(visual, 12, GameStyle.Ink, true);
            name.MaxLines = 1;
            name.LineBreakMode = LineBreakMode.TailTruncation;
            name.HorizontalTextAlignment = TextAlignment.Center;
            Image coin = CouncilVisual.Asset(gift.Currency == ada.ctq.GR() ? ada.ctq.fk() : ada.ctq.fL(), 13);
            Label price = GameStyle.Label(ada.ctq.an(), 12, GameStyle.Gold, true);
            price.VerticalTextAlignment = TextAlignment.Center;
            HorizontalStackLayout stack = new() { Spacing = 3, HorizontalOptions = LayoutOptions.Center, Children = { coin, price } };
            VerticalStackLayout content = new() { Spacing = 3, Children = { imageCell, name, stack } };
            // The tile border ignores input; the overlaid tap button owns the gesture and the
            // spoken description.
            Border tile = new() { Content = content, Padding = new Thickness(4, 6), StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 }, StrokeThickness = 1, InputTransparent = true };
            Button tap = CouncilVisual.Action(ada.ctq.an(), ada.ctq.tk() + gift.Id, async () =>
            {
                // The first tap selects and announces the gift; a second tap on the same gift
                // sends it.
                if (selected == gift.Id) await Send();
                else
                {
                    selected = gift.Id;
                    Refresh();
                    SemanticScreenReader.Default.Announce(L.Common_SelectedSpeech(GrowthCatalogText.Gift(gift)) + ada.ctq.Ch() + L.LoungeGifts_PressToSend);
                }
            }, false, false);
            Transparent(tap);
            Grid cell = new() { Children = { tile, tap } };
            foreach (View part in new View[] { tile, content, imageCell, name, stack, coin, price })
                AutomationProperties.SetIsInAccessibleTree(part, false);
            // Cached last-applied values. Tick writes to a view only when its value differs, which
            // avoids redundant property changes on every refresh.
            var look = ((bool Chosen, bool Dark)?)null;
            var coinShown = (bool?)null;
            var openShown = (bool?)null;
            var enabled = (bool?)null;
            var spoken = (string?)null;
            void Tick()
            {
                var progress = _model.Snapshot?.Progress;
                var has = progress?.Bag.FirstOrDefault(item => item.Gift.Id == gift.Id)?.Quantity ?? 0;
                var level = progress?.Membership?.Level ?? 0;
                var met = level >= required;
                // Sendable only when gifting is allowed and the level is met, plus either the bag
                // with enough stock or a purchasable coin gift. With bag on, 50 in stock and count
                // index 1 (99), the tile fades to 0.5 and its tap is disabled.
                var ok = _model.CanGift && met && (bag || gift.Purchasable) && (!bag || has >= GiftCounts[count]);
                var chose = selected == gift.Id;
                var buying = met && !bag && gift.Purchasable;
                if (coinShown != buying) { coinShown = buying; coin.IsVisible = buying; }
                // Coin mode shows the price, or the reward label if the gift cannot be bought; bag
                // mode shows stock. An unmet level overrides all three.
                var text = !bag ? gift.Purchasable ? gift.Price.ToString(ada.ctq.et(), Alsatix.Localization.UiText.Culture) : L.LoungeRoom_RocketReward : L.LoungeRoom_Stock(has);
                if (!met) text = L.LoungeGifts_Level(required);
                if (price.Text != text) price.Text = text;
                if (openShown != met)
                {
                    openShown = met;
                    if (met) price.SetAppThemeColor(Label.TextColorProperty, PriceLight, GameStyle.Gold);
                    else GameStyle.BindColor(price, Label.TextColorProperty, GameStyle.Muted);
                }
                if (enabled != ok)
                {
                    enabled = ok; tile.Opacity = ok ? 1 : 0.5; tap.IsEnabled = ok;
                }
                var state = (chose, IsDark());
                if (look != state)
                {
                    look = state; tile.Stroke = chose ? ChosenStroke : InkBrush(); tile.StrokeThickness = chose ? 2.5 : 1; tile.Background = chose ? ChosenFill : new SolidColorBrush(IsDark() ? TileDark : TileLight);
                }
                // The spoken description mirrors the visible state: stock or price, the required
                // level, and the selected hint.
                var spoke = bag ? CouncilDisplayText.GiftBag(gift, has) : CouncilDisplayText.GiftPrice(gift);
                if (!met) spoke += ada.ctq.aL() + L.LoungeRoom_RequiredLevel(required);
                if (chose) spoke = L.Common_SelectedSpeech(spoke) + ada.ctq.Ch() + L.LoungeGifts_PressToSend;
                if (spoken != spoke) SemanticProperties.SetDescription(tap, spoken = spoke);
            }
            bindings.Add(_ => Tick());
            // The tile is stored with its gift and Tick, so Refresh can filter, reparent and
            // update it.
            tiles.Add((gift, cell, Tick));
        }
        // The first Refresh paints the tabs and lays out the grid, since kindShown starts at -1.
        Refresh();
    }
    /// <summary>
    /// On the Windows handler, stretches the native button to fill its cell and clears its
    /// background. This lets an overlay button cover the visual beneath it without hiding it.
    /// </summary>
    static void Transparent(Button touch)
    {
        // The native view only exists once a handler is attached, so styling waits for
        // HandlerChanged.
        touch.HandlerChanged += (_, _) =>
        {
            if (touch.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.Button native)
            {
                native.HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch;
                native.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Stretch;
                native.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
            }
        };
    }
}
