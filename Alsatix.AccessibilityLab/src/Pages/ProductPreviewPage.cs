/*
 * Shows a preview page for one catalog product, found by the id given to the constructor. The
 * constructor builds a fixed column of views once. Render looks the product up in Model.Catalog
 * and decides, from inventory, wallet and fragment counts, which previews and action buttons show
 * and which are enabled; it also rebuilds the in-context preview and the list of linked upgrade
 * items. Buy, redeem and upgrade each take a snapshot of player id, catalog policy version and
 * server before a confirmation dialog and do nothing if any of them changed while the dialog was
 * open. Two nested drawables paint the product samples.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class ProductPreviewPage : GrowthPage
{
    /// <summary>
    /// Cache key for ShowContext, built as product id, player id and profile version joined by '|'.
    /// While it matches and content exists, the context view is not rebuilt.
    /// </summary>
    private string? _contextKey;
    private readonly string _id;
    private readonly Label _name = new() { FontSize = 24, FontAttributes = FontAttributes.Bold };
    private readonly Label _description = new();
    private readonly Label _balance = new() { FontAttributes = FontAttributes.Bold };
    private readonly Image _image = new() { HeightRequest=96, Aspect=Aspect.AspectFit, Margin=new(0,8) };
    /// <summary>
    /// Painted by the nested Sample drawable. Render shows it only for dice, piece and chat-bubble
    /// products, and it lets touches pass through.
    /// </summary>
    private readonly GraphicsView _sample = new() { HeightRequest=170, InputTransparent=true };
    /// <summary>
    /// A wrapping row of sticker labels, filled in the constructor. Render shows it only for the
    /// product id cosmetic_social_stickers.
    /// </summary>
    private readonly FlexLayout _stickers = new()
    {
        Direction = FlexDirection.Row,
        Wrap = FlexWrap.Wrap,
        HeightRequest = 118,
        Margin = new Thickness(0, 8)
    };
    /// <summary>
    /// These are assigned in the constructor, as readonly fields must be. Each is made by
    /// GameStyle.Button with its own automation id.
    /// </summary>
    private readonly Button _buy,_redeem,_equip,_upgrade,_entrance;
    private readonly Image _entranceArt = new()
    {
        HeightRequest = 58,
        HorizontalOptions = LayoutOptions.Start
    };
    private readonly Label _entranceText = new()
    {
        FontAttributes = FontAttributes.Bold,
        FontSize = 13,
        LineBreakMode = LineBreakMode.WordWrap,
        MaximumWidthRequest = 112
    };
    /// <summary>
    /// Starts fully transparent and ignores input. PlayEntranceAsync fades it in, and its finally
    /// block sets it back to zero.
    /// </summary>
    private readonly Border _entranceBanner = new()
    {
        InputTransparent = true,
        Opacity = 0,
        HorizontalOptions = LayoutOptions.Start,
        VerticalOptions = LayoutOptions.Start,
        Margin = new Thickness(16, 18, 0, 0),
        Padding = new Thickness(12, 9)
    };
    /// <summary>
    /// Re-entry guard: while an entrance is animating, further replay clicks return at once.
    /// </summary>
    private bool _entrancePlaying;
    private readonly ContentView _context = new();
    private readonly Label _contextTitle = new()
    {
        TextColor = GameStyle.Ink,
        FontAttributes = FontAttributes.Bold
    };
    private readonly VerticalStackLayout _upgradeChoices = new() { Spacing = 8 };
    /// <summary>
    /// Set by Render to the linked upgrade product and read later by UpgradeAsync. It can go stale
    /// if the dialog stays open across a render.
    /// </summary>
    private string? _upgradeTarget;
    /// <summary>
    /// Ids of the linked products joined by '|'. It is null until the first render and after a
    /// missing-product render, so the next render rebuilds the choice buttons.
    /// </summary>
    private string? _upgradeChoiceKey;
    private Grid? _entranceHost;

    public ProductPreviewPage(string id) : base(Alsatix.Localization.L.Preview_Title)
    {
        _id = id;
        BackgroundColor = GameStyle.Paper;
        _context.Margin = new Thickness(0, 0, 0, 8);
        _contextTitle.Text = "";
        // Takes the sticker labels out of the accessible tree, so screen readers skip them.
        AutomationProperties.SetIsInAccessibleTree(_stickers, false);
        _upgradeChoices.BindingContext = null;
        // Buy and redeem start with empty text; Render fills in the localized cost each time it
        // runs.
        _buy = GameStyle.Button("", "preview-buy", OnBuyClicked);
        _buy.MinimumHeightRequest = 64;
        _buy.LineBreakMode = LineBreakMode.WordWrap;
        _redeem = GameStyle.Button("", "preview-redeem", OnRedeemClicked);
        _redeem.FontAttributes = FontAttributes.Bold;
        _redeem.MinimumHeightRequest = 64;
        _equip = GameStyle.Button(Alsatix.Localization.L.Preview_Equip, "preview-equip", OnEquipClicked);
        _equip.FontAttributes = FontAttributes.Bold;
        _equip.MinimumHeightRequest = 64;
        _upgrade = GameStyle.Button(Alsatix.Localization.L.Preview_Upgrade, "preview-upgrade", OnUpgradeClicked);
        _upgrade.FontAttributes = FontAttributes.Bold;
        _upgrade.MinimumHeightRequest = 64;
        // Hidden until Render finds a linked upgrade product.
        _upgrade.IsVisible = false;
        _entrance = GameStyle.Button(Alsatix.Localization.L.Preview_Entrance, "preview-replay", OnReplayClicked);
        _entrance.MinimumHeightRequest = 64;
        foreach (var sticker in new[] { Alsatix.Localization.L.Preview_StickerCheer, Alsatix.Localization.L.Preview_StickerCoffee,
                     Alsatix.Localization.L.Preview_StickerFlower, Alsatix.Localization.L.Preview_StickerTrophy })
            _stickers.Add(GameStyle.Label(sticker, 15));
        _entranceBanner.Content = new HorizontalStackLayout { Spacing = 8, Children = { _entranceArt, _entranceText } };
        _entranceHost = new Grid { HeightRequest = 110, IsVisible = false, Children = { _entranceBanner } };
        // The order of this array is the on-screen order in Body. The last entry is a missions
        // button that opens RewardsPage.
        foreach (var view in new View[] { _name, _description, _balance, _image, _sample, _stickers, _entranceHost, _entrance,
                     _contextTitle, _context, _buy, _redeem, _equip, _upgrade, _upgradeChoices,
                     GameStyle.Button(Alsatix.Localization.L.Preview_Missions, "preview-missions", OpenRewards, true) })
            Body.Add(view);
    }

    /// <summary>
    /// Builds a preview of the product in place. Example: product frame_gold, player p1, profile
    /// version 3 gives the key "frame_gold|p1|3", so a repeat call with the same profile returns
    /// early. With no profile the view is cleared, and because the content stays null, the next
    /// call runs again.
    /// </summary>
    private void ShowContext(Alsatix.Contracts.GrowthProduct product)
    {
        var profile = Model.Profile;
        var key = product.Id + '|' + profile?.PlayerId + '|' + profile?.Version;
        if (_contextKey == key && _context.Content is not null) return;
        _contextKey = key;
        // The view is cleared before the category checks, so categories with no in-context preview
        // leave it empty.
        _context.Content = null;
        _contextTitle.Text = "";
        if (profile is null) return;
        // For profile cosmetics, ids that share the product's equip slot are dropped and the
        // product is added. Example: owned frame_a and title_b, previewing frame_c, gives title_b
        // and frame_c. Ids not found in the catalog have a null slot and are kept when the product
        // has a slot.
        if (product.Category is GrowthCategories.Avatar or GrowthCategories.Frame
            or GrowthCategories.Title or GrowthCategories.Badge)
        {
            var equipped = (profile.Cosmetics ?? [])
                .Where(id => CosmeticCatalog.Find(id)?.Slot != product.EquipSlot)
                .ToList();
            if (CosmeticCatalog.Find(product.Id) is not null) equipped.Add(product.Id);
            // The with expression builds a modified copy for the header, so Model.Profile itself
            // is left unchanged.
            var preview = profile with
            {
                Cosmetics = equipped.ToArray(),
                AvatarId = product.Category == GrowthCategories.Avatar ? product.Id : profile.AvatarId,
                FrameId = product.Category == GrowthCategories.Frame ? product.Id : profile.FrameId
            };
            var header = new Controls.PlayerProfileHeader();
            header.Update(preview);
            _context.Content = GrowthVisual.Card(header, 16);
            _contextTitle.Text = Alsatix.Localization.L.Preview_ProfileContext;
            return;
        }
        // Rooms, boards and domino skins get a ContextSample drawing that screen readers skip. For
        // rooms, the drawing is stacked over the purchase art in a single grid cell, so the seats
        // appear over the background.
        if (product.Category is GrowthCategories.Room or GrowthCategories.Board
            or GrowthCategories.DominoSkin)
        {
            var sample = new GraphicsView
            {
                HeightRequest = 240,
                Drawable = new ContextSample(product.Id, product.Category),
                InputTransparent = true
            };
            AutomationProperties.SetIsInAccessibleTree(sample, false);
            if (product.Category == GrowthCategories.Room)
            {
                var stage = new Grid { HeightRequest = 240 };
                var art = new Image
                {
                    Source = GrowthVisual.PurchaseArt(product.AssetId, product.Category),
                    Aspect = Aspect.AspectFill,
                    InputTransparent = true
                };
                AutomationProperties.SetIsInAccessibleTree(art, false);
                stage.Add(art);
                stage.Add(sample);
                _context.Content = GrowthVisual.Card(stage, 6);
            }
            else _context.Content = GrowthVisual.Card(sample, 6);
            _contextTitle.Text = product.Category == GrowthCategories.Room
                ? Alsatix.Localization.L.Preview_RoomContext
                : product.Category == GrowthCategories.DominoSkin
                    ? Alsatix.Localization.L.Preview_DominoContext
                    : Alsatix.Localization.L.Preview_BoardContext;
        }
    }

    /// <summary>
    /// Replays the entrance banner, but only for Tag or GameEntrance products found in
    /// CosmeticCatalog. The gradient runs from the Secondary color to the same color with its
    /// luminosity capped at 0.16, both at 0.94 alpha. Example: luminosity 0.5 becomes 0.16, while
    /// 0.1 stays 0.1.
    /// </summary>
    private async Task PlayEntranceAsync()
    {
        if (_entrancePlaying) return;
        var style = CosmeticCatalog.Find(_id);
        if (style is null ||
            (style.Category != GrowthCategories.Tag &&
             style.Category != GrowthCategories.GameEntrance))
            return;
        _entrancePlaying = true;
        try
        {
            var text = Color.FromArgb(style.Secondary);
            _entranceBanner.Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(text.WithAlpha(0.94f), 0),
                new GradientStop(text.WithLuminosity(
                    Math.Min(text.GetLuminosity(), 0.16f)).WithAlpha(0.94f), 1)
            }, new Point(0, 0), new Point(0.15, 1));
            _entranceArt.Source = "item_" + style.Id + "";
            _entranceText.Text = Alsatix.Localization.L.Common_You + "  " +
                Alsatix.Presentation.Services.GrowthCatalogText.Title(style.Id, style.Title);
            // A gift sound plays only when the catalog returns one for this entrance.
            var giftSound = Alsatix.Presentation.Services.GiftSoundCatalog.ForEntrance(
                style.Id, 0);
            if (giftSound is { } sound) SocialSoundSession.Play(sound);
            // With reduced motion the art does not move. Otherwise it starts 160 px to the right
            // for GameEntrance or 60 px for Tag, and slides to 0 over 900 or 620 ms while the
            // banner fades in over 300 ms.
            var reduced = CelebrationMotion.Reduced;
            var entrance = style.Category == GrowthCategories.GameEntrance;
            _entranceArt.TranslationX = reduced ? 0 : entrance ? 160 : 60;
            await Task.WhenAll(
                _entranceBanner.FadeToAsync(1, 300),
                reduced
                    ? Task.CompletedTask
                    : _entranceArt.TranslateToAsync(0, 0, entrance ? 900u : 620u, Easing.CubicOut));
            // The banner stays up for 2.6 s. A GameEntrance then slides out 180 px to the left
            // over 480 ms, and the banner fades out over 300 ms.
            await Task.Delay(2600);
            if (!reduced && entrance)
                await _entranceArt.TranslateToAsync(-180, 0, 480, Easing.CubicIn);
            await _entranceBanner.FadeToAsync(0, 300);
        }
        catch (Exception ex)
        {
            // Exceptions are logged here instead of reaching the async void click handler.
            AppFaultLog.Record("", ex);
        }
        finally
        {
            // Resets position, opacity and the guard, so the next replay starts hidden and
            // unshifted even after a failure.
            _entranceBanner.Opacity = 0;
            _entranceArt.TranslationX = 0;
            _entrancePlaying = false;
        }
    }

    protected override void Render()
    {
        // When the product is not in the catalog, previews and texts are cleared. For buy, redeem
        // and equip only enablement is turned off here.
        var product = Model.Catalog?.Products.FirstOrDefault(item => item.Id == _id);
        if (product is null)
        {
            _context.Content = null;
            _contextTitle.Text = "";
            _upgradeChoices.Clear();
            _upgradeChoiceKey = null;
            _upgrade.IsVisible = false;
            _name.Text = Alsatix.Localization.L.Preview_Title;
            _description.Text = "";
            _balance.Text = "";
            _sample.IsVisible = false;
            _image.IsVisible = false;
            _stickers.IsVisible = false;
            _entrance.IsVisible = false;
            if (_entranceHost != null) _entranceHost.IsVisible = false;
            _buy.IsEnabled = _redeem.IsEnabled = _equip.IsEnabled = false;
            return;
        }
        var inventory = Model.Inventory.FirstOrDefault(item => item.ItemId == _id);
        // Owned means quantity above zero; a missing inventory entry compares as false.
        var owned = inventory?.Quantity > 0;
        // Fragments are the inventory item cosmetic_fragments, the currency for redeem and
        // upgrade. A missing entry counts as zero everywhere below.
        var fragments = Model.Inventory.FirstOrDefault(item => item.ItemId == "cosmetic_fragments");
        product = Alsatix.Presentation.Services.GrowthCatalogText.Localize(product);
        // An unavailable product shows its unavailable reason, falling back to the description
        // when no reason is given.
        _name.Text = product.Title; _description.Text = product.Available ? product.Description : product.UnavailableReason ?? product.Description;
        _image.Source = GrowthVisual.PurchaseArt(product.AssetId, product.Category);
        _balance.Text = Alsatix.Localization.L.Preview_Balance(
                GrowthVisual.Amount(GrowthCatalog.Gold, Model.Wallet?.Gold ?? 0),
                GrowthVisual.Amount(GrowthCatalog.Diamonds, Model.Wallet?.Diamonds ?? 0),
                Alsatix.Localization.L.Growth_Fragments(fragments?.Quantity ?? 0));
        _sample.IsVisible = product.Category is GrowthCategories.DiceStyle or GrowthCategories.PieceStyle
            or GrowthCategories.ChatBubble;
        _entrance.IsVisible = product.Category is GrowthCategories.Tag
            or GrowthCategories.GameEntrance;
        if (_entranceHost != null) _entranceHost.IsVisible = _entrance.IsVisible;
        _stickers.IsVisible = product.Id == "cosmetic_social_stickers";
        // The static image shows only when neither the drawn sample nor the sticker row is shown.
        _image.IsVisible = !_sample.IsVisible && !_stickers.IsVisible;
        // A fresh Sample is set on every render, and Invalidate forces a repaint even when the id
        // is unchanged.
        _sample.Drawable = new Sample(product.Id); _sample.Invalidate();
        // Products that have UpgradeFrom set show neither the buy nor the redeem button; they are
        // reached through the upgrade path.
        _buy.IsVisible = product.UpgradeFrom is null;
        _buy.Text = Alsatix.Localization.L.Preview_BuyCost(
            GrowthVisual.Amount(product.Currency, product.Price));
        // Buying needs the action to be allowed, the product to be available and the item not
        // owned; stickers are the exception and can be bought again while owned.
        _buy.IsEnabled = Model.CanAct && product.Available && (!owned || product.Category==GrowthCategories.Sticker);
        _redeem.IsVisible = product.FragmentCost>0 && product.UpgradeFrom is null;
        _redeem.Text=Alsatix.Localization.L.Preview_RedeemCost(
            Alsatix.Localization.L.Growth_Fragments(product.FragmentCost));
        // Redeem also needs enough fragments. Example: a cost of 50 with 30 fragments leaves the
        // button disabled.
        _redeem.IsEnabled=Model.CanAct && !owned && product.Available && (fragments?.Quantity ?? 0)>=product.FragmentCost;
        ShowContext(product);
        // An unowned upgrade product targets itself. Otherwise the target is the first catalog
        // product that upgrades from this one. Example: viewing an owned frame_gold looks for an
        // entry whose UpgradeFrom is frame_gold; if there is none, the upgrade button hides.
        var next = product.UpgradeFrom is not null && !owned
            ? product
            : Model.Catalog?.Products.FirstOrDefault(entry =>
                entry.UpgradeFrom == product.Id);
        _upgradeTarget = next?.Id;
        _upgrade.IsVisible = next is not null;
        var parent = next?.UpgradeFrom;
        var parentOwned = parent is not null
            && Model.Inventory.Any(entry => entry.ItemId == parent && entry.Quantity > 0);
        var nextOwned = next is not null
            && Model.Inventory.Any(entry => entry.ItemId == next.Id && entry.Quantity > 0);
        // Text priority: already owned, then parent missing, then the cost. The
        // insufficient-fragments note is added only when the parent is owned, the target is not,
        // and fragments are short.
        _upgrade.Text = next is null ? ""
            : nextOwned ? Alsatix.Localization.L.Preview_UpgradeOwned
            : !parentOwned ? Alsatix.Localization.L.Preview_ParentRequired
            : Alsatix.Localization.L.Preview_UpgradeCost(
                Alsatix.Presentation.Services.GrowthCatalogText.Title(next.Id, next.Title),
                Alsatix.Localization.L.Growth_Fragments(next.FragmentCost));
        if (next is not null && parentOwned && !nextOwned
            && (fragments?.Quantity ?? 0) < next.FragmentCost)
            _upgrade.Text += "  " + Alsatix.Localization.L.Preview_InsufficientFragments;
        // next! is reached only when parentOwned is true, and that requires next to be non-null.
        _upgrade.IsEnabled = Model.CanAct && parentOwned && !nextOwned
            && (fragments?.Quantity ?? 0) >= next!.FragmentCost;
        // Rebuild only when the linked-item family changes.
        var upgradeLines = Model.Catalog?.Products
            .Where(entry => entry.UpgradeFrom == product.Id || entry.Id == product.UpgradeFrom)
            .ToArray() ?? [];
        // Links are taken in both directions: products upgrading from this one, plus this one's
        // parent. Example: children a_plus and a_max give the key "a_plus|a_max".
        var choiceKey = string.Join('|', upgradeLines.Select(entry => entry.Id));
        if (!string.Equals(_upgradeChoiceKey, choiceKey, StringComparison.Ordinal))
        {
            _upgradeChoices.Clear();
            _upgradeChoiceKey = choiceKey;
            // Each button opens a new preview page for its item. The foreach variable is fresh on
            // each pass, so every lambda keeps its own id.
            foreach (var choice in upgradeLines)
                _upgradeChoices.Add(GameStyle.Button(
                    Alsatix.Localization.L.Preview_Item(
                        Alsatix.Presentation.Services.GrowthCatalogText.Title(choice.Id, choice.Title)),
                    "preview-item-" + choice.Id,
                    () => Open(new ProductPreviewPage(choice.Id))));
        }
        // Equip shows only for owned items that have a slot, and reads Remove while equipped. An
        // equipped avatar cannot be removed through this button, so it is disabled in that case.
        _equip.IsVisible = owned && product.EquipSlot != null; _equip.Text = inventory?.Equipped == true ? Alsatix.Localization.L.Inventory_Remove : Alsatix.Localization.L.Preview_Equip;
        _equip.IsEnabled = Model.CanAct && (product.Category!=GrowthCategories.Avatar || !(inventory?.Equipped ?? false));
    }
    private async void OnReplayClicked() => await PlayEntranceAsync();
    private async void OnBuyClicked() => await PurchaseAsync(false);
    private async void OnRedeemClicked() => await PurchaseAsync(true);
    /// <summary>
    /// Reads the inventory again at click time to choose between unequip and equip.
    /// </summary>
    private async void OnEquipClicked()
    {
        var owned = Model.Inventory.FirstOrDefault(e => e.ItemId == _id);
        if (owned?.Equipped == true) await Model.UnequipAsync(_id);
        else await Model.EquipAsync(_id);
    }
    private async void OnUpgradeClicked() => await UpgradeAsync();
    private void OpenRewards() => Open(new RewardsPage());
    /// <summary>
    /// The fragments flag picks redeem over buy. The dialog shows the title, the price, and
    /// Permanent for equippable items or the localized description otherwise.
    /// </summary>
    private async Task PurchaseAsync(bool fragments)
    {
        var product=Model.Catalog?.Products.FirstOrDefault(item=>item.Id==_id);
        if(product is not {Available:true} || !Model.CanAct) return;
        var playerId=Model.Profile?.PlayerId; var policyVersion=Model.Catalog?.PolicyVersion; var server=OnlineServices.Current.Server;
        string price=fragments
            ? Alsatix.Localization.L.Growth_Fragments(product.FragmentCost)
            : GrowthVisual.Amount(product.Currency, product.Price);
        if(!await DisplayAlertAsync(fragments?Alsatix.Localization.L.Preview_Redeem:Alsatix.Localization.L.Store_BuyTitle,
            Alsatix.Localization.L.Preview_ConfirmPurchaseDetails(Alsatix.Presentation.Services.GrowthCatalogText.Title(product.Id,product.Title), price,
                product.EquipSlot!=null?Alsatix.Localization.L.Preview_Permanent:Alsatix.Presentation.Services.GrowthCatalogText.Localize(product).Description),
            Alsatix.Localization.L.Preview_Confirm,Alsatix.Localization.L.Preview_Back)) return;
        // If actions became blocked, or the player, policy version or server changed while the
        // dialog was open, the request is dropped without a message.
        if(!(Model.CanAct && playerId==Model.Profile?.PlayerId
            && policyVersion==Model.Catalog?.PolicyVersion
            && server==OnlineServices.Current.Server))
            return;
        if(fragments) await Model.RedeemFragmentsAsync(_id); else await Model.BuyAsync(_id);
    }
    private async Task UpgradeAsync()
    {
        // Uses the target from the last render and returns unless it is an upgrade product. The
        // same snapshot and recheck as in PurchaseAsync guard the call.
        var product=Model.Catalog?.Products.FirstOrDefault(entry=>entry.Id==_upgradeTarget);
        if(product?.UpgradeFrom is null || !Model.CanAct) return;
        var playerId=Model.Profile?.PlayerId; var policyVersion=Model.Catalog?.PolicyVersion; var server=OnlineServices.Current.Server;
        if(!await DisplayAlertAsync(Alsatix.Localization.L.Preview_UpgradeTitle,
            Alsatix.Localization.L.Preview_ConfirmUpgradeDetails(
                Alsatix.Presentation.Services.GrowthCatalogText.Title(product.Id,product.Title),
                Alsatix.Localization.L.Growth_Fragments(product.FragmentCost)),
            Alsatix.Localization.L.Preview_ConfirmUpgrade,Alsatix.Localization.L.Preview_Back)) return;
        if(Model.CanAct && playerId==Model.Profile?.PlayerId
            && policyVersion==Model.Catalog?.PolicyVersion
            && server==OnlineServices.Current.Server)
            await Model.UpgradeCosmeticAsync(product.Id);
    }

    /// <summary>
    /// Draws the in-context sample: seats for rooms, or three domino tiles on a gradient panel for
    /// boards and domino skins.
    /// </summary>
    private sealed class ContextSample : IDrawable
    {
        private readonly string _id;
        private readonly string _category;

        public ContextSample(string id, string category)
        {
            _id = id;
            _category = category;
        }

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            var style = CosmeticCatalog.Find(_id);
            var primary = style?.Primary ?? (_id == "" ? "" : "");
            var secondary = style?.Secondary ?? (_id == "" ? "" : "");
            // The panel is inset 4 px on every side.
            var area = new RectF(4, 4, dirtyRect.Width - 8, dirtyRect.Height - 8);
            if (_category != GrowthCategories.Room)
            {
                canvas.SaveState();
                canvas.SetFillPaint(new LinearGradientPaint
                {
                    StartColor = Color.FromArgb(primary),
                    EndColor = Color.FromArgb(secondary),
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 1)
                }, area);
                canvas.FillRoundedRectangle(area, 22);
                canvas.RestoreState();
            }
            if (_category == GrowthCategories.Room)
            {
                // Six seats in two rows of three, at 20%, 50% and 80% of the width and y 80 or
                // 168. Example: seat 4 gives seat % 3 = 1, so x is half the width and y is 168.
                // Each seat has an outlined circle of radius 28, with a head and a body drawn in
                // Ink.
                for (var seat = 0; seat < 6; seat++)
                {
                    var x = dirtyRect.Width * (0.2f + seat % 3 * 0.3f);
                    var y = seat < 3 ? 80 : 168;
                    canvas.FillColor = Color.FromArgb("");
                    canvas.FillCircle(x, y, 28);
                    canvas.StrokeColor = Color.FromArgb(style?.Ink ?? "");
                    canvas.StrokeSize = 2;
                    canvas.DrawCircle(x, y, 28);
                    canvas.FillColor = Color.FromArgb(style?.Ink ?? "");
                    canvas.FillCircle(x, y - 5, 7);
                    canvas.FillRoundedRectangle(x - 11, y + 5, 22, 9, 4);
                }
                return;
            }
            // Tile width is capped at 72. Example: 300 px wide gives min(72, 83.3) = 72, and 200
            // px gives 50. Three tiles sit centered 8 px apart at y 55, with faces 2-6, 3-5 and
            // 4-4.
            var width = Math.Min(72f, (dirtyRect.Width - 50f) / 3f);
            var faces = Enumerable.Range(0, 3)
                .Select(index => new DominoTileFace(index + 2, 6 - index,
                    new RectF(dirtyRect.Center.X + (index - 1) * (width + 8) - width / 2, 55, width, 130),
                    true, false))
                .ToArray();
            new DominoTileArtwork
            {
                // The skin is the product id only for domino skins; boards get null.
                Skin = () => _category == GrowthCategories.DominoSkin ? _id : null,
                Faces = faces
            }.Draw(canvas, dirtyRect);
        }
    }

    /// <summary>
    /// Paints the small sample for dice, piece and chat-bubble products. Ids missing from
    /// CosmeticCatalog draw nothing.
    /// </summary>
    private sealed class Sample : IDrawable
    {
        private readonly string _id;

        public Sample(string id) => _id = id;

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            var style = CosmeticCatalog.Find(_id);
            if (style is null) return;
            if (style.Category == GrowthCategories.DiceStyle)
            {
                // The die is centered, with its size capped at 145 px or the width less 24.
                DiceArt.Draw(canvas, dirtyRect.Center, Math.Min(145f, dirtyRect.Width - 24f), 5,
                    GameCosmetics.Dice(_id, Controls.DiceStyle.Ivory), 0d, 0d, -0.12, 0f, false, false, -1f);
                return;
            }
            if (style.Category == GrowthCategories.PieceStyle)
            {
                // Four pawns are centered at offsets -1.5 to 1.5 times min(62, width/4), with size
                // min(24, width/11). Example: at width 400 the pawns sit 93 and 31 px either side
                // of center, at size 24.
                for (var piece = 0; piece < 4; piece++)
                    RaceBoardDrawable.DrawPawn(canvas,
                        dirtyRect.Center.X + (piece - 1.5f) * Math.Min(62f, dirtyRect.Width / 4f),
                        dirtyRect.Center.Y, Math.Min(24f, dirtyRect.Width / 11f), piece, false, false, _id);
                return;
            }
            // Any other category falls through to a chat bubble: a 260 by 72 rounded box in
            // Primary, with the sample message clipped to 250 by 60 in Ink.
            canvas.FillColor = Color.FromArgb(style.Primary);
            canvas.FillRoundedRectangle(dirtyRect.Center.X - 130, dirtyRect.Center.Y - 36, 260, 72, 18);
            canvas.FontColor = Color.FromArgb(style.Ink);
            canvas.FontSize = 20;
            canvas.DrawString(Alsatix.Localization.L.Preview_SampleMessage,
                dirtyRect.Center.X - 125, dirtyRect.Center.Y - 30, 250, 60,
                Microsoft.Maui.Graphics.HorizontalAlignment.Center,
                Microsoft.Maui.Graphics.VerticalAlignment.Center,
                TextFlow.ClipBounds, 0);
        }
    }
}
