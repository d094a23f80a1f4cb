/*
 * Builds the visual pieces of the growth and store screens: decorative images, localized names for
 * avatars, store categories and currencies, styled labels, cards, headers, buttons, and rows or
 * grids of reward chips. Reward views take a GrowthReward's currencies first and then its items.
 * Each item is looked up by id in an optional catalog, and a placeholder image and generic title
 * stand in when the catalog or product is missing. Images come from Art, which hides them from
 * screen readers, so the spoken text sits on the number labels beside them. GrowthList keeps one
 * view per item key and creates, moves or drops views to follow a new item sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Pages;

internal static class GrowthVisual
{
    /// <summary>
    /// Makes a square image of px by px that fits its art without cropping. The image is purely
    /// decorative, so it ignores input and is taken out of the accessibility tree; callers that
    /// need a spoken meaning must put it on a nearby label.
    /// </summary>
    internal static Image Art(string source, double px = 72)
    {
        Image image = new()
        {
            Source = source,
            HeightRequest = px,
            WidthRequest = px,
            Aspect = Aspect.AspectFit,
            InputTransparent = true,
        };
        AutomationProperties.SetIsInAccessibleTree(image, false);
        return image;
    }

    /// <summary>
    /// Maps a known avatar id to its art. Any other id, including an unknown one, gets the default
    /// art, so the result is never missing.
    /// </summary>
    internal static string AvatarArt(string id)
        => id switch
        {
            AvatarCatalog.SunId => AvatarCatalog.SunArt,
            AvatarCatalog.MoonId => AvatarCatalog.MoonArt,
            AvatarCatalog.LeafId => AvatarCatalog.LeafArt,
            AvatarCatalog.StarId => AvatarCatalog.StarArt,
            AvatarCatalog.CrownId => AvatarCatalog.CrownArt,
            _ => AvatarCatalog.DefaultArt,
        };

    /// <summary>
    /// Gives the localized name for the same avatar ids as AvatarArt, with the default name for any
    /// unrecognized id.
    /// </summary>
    internal static string AvatarName(string id)
        => id switch
        {
            AvatarCatalog.SunId => Alsatix.Localization.L.Avatar_Sun,
            AvatarCatalog.MoonId => Alsatix.Localization.L.Avatar_Moon,
            AvatarCatalog.LeafId => Alsatix.Localization.L.Avatar_Leaf,
            AvatarCatalog.StarId => Alsatix.Localization.L.Avatar_Star,
            AvatarCatalog.CrownId => Alsatix.Localization.L.Avatar_Crown,
            _ => Alsatix.Localization.L.Avatar_Default,
        };

    /// <summary>
    /// Picks the art file for a purchasable asset. An asset id carrying the growth prefix wins over
    /// its category: such an id gets the extension appended whatever category is passed. Otherwise
    /// the category chooses, and within consumables and board skins specific pack ids get their own
    /// art before falling back to the category's general art.
    /// </summary>
    internal static string PurchaseArt(string assetId, string category)
    {
        if (assetId.StartsWith(AlsatixAssets.Growth.AssetPrefix, StringComparison.Ordinal)) return assetId + AlsatixAssets.Growth.ArtExtension;
        return category switch
        {
            "DiceSkin" or "ChatBubble" => "dotnet_bot.scopacoratasplash.png",
            "CouncilGift" or "XpCards" => assetId + AlsatixAssets.Growth.ArtExtension,
            "StickerPack" => AlsatixAssets.Growth.StickerPackArt,
            "Avatar" => AvatarArt(assetId),
            "ProfileFrame" => AlsatixAssets.Growth.ProfileFrameArt,
            "GameplayConsumable" => assetId == AlsatixAssets.Growth.StickyTokensPackId ? AlsatixAssets.Growth.StickyTokensArt
                : assetId == AlsatixAssets.Growth.VigorShotPackId ? AlsatixAssets.Growth.VigorShotArt
                : AlsatixAssets.Growth.ConsumableArt,
            "BoardSkin" => assetId == AlsatixAssets.Growth.BoardSkinAId ? AlsatixAssets.Growth.BoardSkinAArt
                : assetId == AlsatixAssets.Growth.BoardSkinBId ? AlsatixAssets.Growth.BoardSkinBArt
                : AlsatixAssets.Growth.BoardSkinArt,
            _ => "dotnet_bot.scopacoratasplash.png",
        };
    }

    /// <summary>
    /// Turns a store category code into its localized label. The match is exact and case-sensitive,
    /// and any code not listed falls to the "other" label.
    /// </summary>
    internal static string CategoryName(string category)
        => category switch
        {
            "DominoSkin" => Alsatix.Localization.L.Store_Category_DominoSkin,
            "JackarooSkin" => Alsatix.Localization.L.Store_Category_JackarooSkin,
            "WallDecor" => Alsatix.Localization.L.Store_Category_WallDecor,
            "RoomTheme" => Alsatix.Localization.L.Store_Category_RoomTheme,
            "RoyalVehicle" => Alsatix.Localization.L.Store_Category_RoyalVehicle,
            "SpecialId" => Alsatix.Localization.L.Store_Category_SpecialId,
            "RoomPromotion" => Alsatix.Localization.L.Store_Category_RoomPromotion,
            "DiceSkin" => Alsatix.Localization.L.Store_Category_DiceSkin,
            "TokenSkin" => Alsatix.Localization.L.Store_Category_TokenSkin,
            "ChatBubble" => Alsatix.Localization.L.Store_Category_ChatBubble,
            "ProfileCard" => Alsatix.Localization.L.Store_Category_ProfileCard,
            "EntryEffect" => Alsatix.Localization.L.Store_Category_EntryEffect,
            "Fragment" => Alsatix.Localization.L.Store_Category_Fragment,
            "CouncilGift" => Alsatix.Localization.L.Store_Category_CouncilGift,
            "XpCards" => Alsatix.Localization.L.Profile_XpCards,
            "Avatar" => Alsatix.Localization.L.Store_Category_Avatar,
            "BoardSkin" => Alsatix.Localization.L.Store_Category_BoardSkin,
            "ProfileFrame" => Alsatix.Localization.L.Store_Category_ProfileFrame,
            "StickerPack" => Alsatix.Localization.L.Store_Category_StickerPack,
            "GameplayConsumable" => Alsatix.Localization.L.Store_Category_GameplayConsumable,
            _ => Alsatix.Localization.L.Store_Category_Other,
        };

    internal static string GameName(string code) => GameDisplayName.ForCode(code);

    internal static double TextScale => 1.0;

    /// <summary>
    /// Compares currency codes case-insensitively, so "gold" and "GOLD" both give the localized
    /// gold name. An unrecognized code is returned unchanged rather than replaced by a fallback.
    /// </summary>
    internal static string CurrencyName(string c)
        => c.Equals(GrowthCatalog.Gold, StringComparison.OrdinalIgnoreCase) ? Alsatix.Localization.L.Currency_Gold
         : c.Equals(GrowthCatalog.Diamonds, StringComparison.OrdinalIgnoreCase) ? Alsatix.Localization.L.Currency_Diamonds
         : c;

    /// <summary>
    /// Formats with group separators and no decimals in the UI culture, so 1234567 becomes
    /// "1,234,567" under an English culture.
    /// </summary>
    internal static string FormatWhole(long amount) => amount.ToString("N0", Alsatix.Localization.UiText.Culture);

    internal static string Amount(string currency, long amount) => GrowthAmountText.Amount(currency, amount);

    /// <summary>
    /// Builds one spoken sentence for a reward: all currency amounts come first, then every item,
    /// all joined by the localized list separator. With no catalog each item is spoken with the
    /// fallback title, and an empty reward gives an empty string.
    /// </summary>
    internal static string Speech(GrowthReward rewards, GrowthCatalog? catalog = null)
    {
        return string.Join(
            Alsatix.Localization.L.Mille_ListSeparator,
            rewards.Currencies.Select(c => Amount(c.Currency, c.Amount)).Concat(
                rewards.Items.Select(i =>
                {
                    // Takes the first product whose id matches. This search walks the catalog once
                    // per reward item.
                    GrowthProduct? product = catalog?.Products.FirstOrDefault(p => p.Id == i.ItemId);
                    return Alsatix.Localization.L.Store_RewardItem(i.Quantity, ProductName(product));
                })));
    }

    private static string ProductName(GrowthProduct? product)
        => product is null ? Alsatix.Localization.L.Store_ItemFallback : GrowthCatalogText.Title(product.Id, product.Title);

    /// <summary>
    /// Makes a centered label. Only gold or on-felt text gets a backing color and padding; a null
    /// color makes both comparisons false, so no backing is added.
    /// </summary>
    internal static Label Text(string text, double size = 18.0, Color? color = null, bool bold = false)
    {
        Label label = GameStyle.Label(text, size, color, bold);
        label.HorizontalTextAlignment = TextAlignment.Center;
        if (color?.Equals(GameStyle.Gold) == true || color?.Equals(GameStyle.OnFelt) == true)
        {
            label.BackgroundColor = Color.FromArgb("#F2143B22");
            label.Padding = new Thickness(6, 4);
        }
        return label;
    }

    /// <summary>
    /// Wraps content in the shared surface, then replaces its shape with a rounded rectangle of the
    /// given radius and adds a drop shadow offset three units down.
    /// </summary>
    internal static Border Card(View content, double radius = 16)
    {
        Border border = GameStyle.Surface(content);
        border.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = radius };
        border.Shadow = GameStyle.Lift(new SolidColorBrush(Color.FromArgb("#CC143B22")), 0.18f, 2f, new Point(0, 3));
        return border;
    }

    /// <summary>
    /// Builds the avatar card: optional art at 104 units, the name as a gold level-one heading so
    /// screen readers can jump to it, and an optional smaller subtitle.
    /// </summary>
    internal static View AvatarChoice(string name, string? subtitle = null, string? art = null)
    {
        var content = new VerticalStackLayout
        {
            Spacing = 4,
            Padding = new Thickness(8, 8),
        };
        if (art is not null)
        {
            Image image = Art(art, 104);
            image.HorizontalOptions = LayoutOptions.Center;
            content.Add(image);
        }
        Label title = Text(name, 27.0, GameStyle.Gold, true);
        SemanticProperties.SetHeadingLevel(title, SemanticHeadingLevel.Level1);
        content.Add(title);
        if (subtitle is not null) content.Add(Text(subtitle, 15.0, GameStyle.OnFelt));
        return new Border
        {
            Content = content,
            BackgroundColor = Color.FromArgb("#9A143B22"),
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 16 },
        };
    }

    internal static View EmptyState(string message)
        => Card(Text(message, 16.0, GameStyle.Muted), 20);

    /// <summary>
    /// Format string for a whole-number percentage, so 0.25 shows as 25 percent in the culture's
    /// own style.
    /// </summary>
    internal const string Percent = "P0";

    internal const string PlaceholderAsset = "dotnet_bot.scopacoratasplash.png";

    internal static string CategoryColor(string category) => Palette.FeltDeep;

    /// <summary>
    /// The automation id is applied to the heading only when one is given, leaving the label's own
    /// id alone otherwise.
    /// </summary>
    internal static View Header(string title, string? subtitle, string? automationId)
    {
        var stack = new VerticalStackLayout { Spacing = 4 };
        Label heading = GameStyle.Title(title, 26);
        if (automationId is not null) heading.AutomationId = automationId;
        stack.Add(heading);
        if (subtitle is not null) stack.Add(GameStyle.Label(subtitle, 15, GameStyle.Muted));
        return stack;
    }

    /// <summary>
    /// Stacks a section title, a muted help line and the caller's content inside a card.
    /// </summary>
    internal static View Section(string title, string help, View content)
        => Card(new VerticalStackLayout { Spacing = 10, Children = { GameStyle.SectionTitle(title, 20), GameStyle.Label(help, 15, GameStyle.Muted), content } });

    internal static Button Primary(string text, string help) => Command(text, help, true);

    /// <summary>
    /// The help text becomes the button's semantic hint, which screen readers speak after the
    /// button's name.
    /// </summary>
    internal static Button Command(string text, string help, bool primary = false)
    {
        // The action handed to the button is an empty static lambda, so this call wires no
        // behavior of its own.
        Button button = GameStyle.Button(text, text, static () => { }, !primary, primary);
        SemanticProperties.SetHint(button, help);
        return button;
    }

    /// <summary>
    /// Any currency other than gold, checked case-insensitively, gets the diamond icon.
    /// </summary>
    private static string CurrencyIcon(string currency)
        => currency.Equals(GrowthCatalog.Gold, StringComparison.OrdinalIgnoreCase) ? AlsatixAssets.Growth.GoldIcon : AlsatixAssets.Growth.DiamondIcon;

    /// <summary>
    /// Lays out rewards as a single horizontal row of small chips. Each chip shows an icon and a
    /// short number, while the label's semantic description carries the full spoken amount.
    /// </summary>
    internal static View RewardChips(GrowthReward rewards, GrowthCatalog? catalog)
    {
        var row = new HorizontalStackLayout { Spacing = 8 };
        foreach (CurrencyAmount currency in rewards.Currencies)
            Add(CurrencyIcon(currency.Currency), FormatWhole(currency.Amount),
                Amount(currency.Currency, currency.Amount), row);
        foreach (ItemAmount item in rewards.Items)
        {
            GrowthProduct? product = catalog?.Products.FirstOrDefault(p => p.Id == item.ItemId);
            // A product missing from the catalog, or a null catalog, falls back to the placeholder
            // art; the quantity still shows, for example "×3".
            Add(product is null ? "dotnet_bot.scopacoratasplash.png" : PurchaseArt(product.AssetId, product.Category),
                $"×{FormatWhole(item.Quantity)}", Alsatix.Localization.L.Store_RewardSpeech(ProductName(product), item.Quantity), row);
        }
        return row;
    }

    /// <summary>
    /// Shows the same rewards as RewardChips, but as wrapping cells 84 units wide with 48-unit art,
    /// so long reward lists flow onto new lines instead of one row.
    /// </summary>
    internal static View RewardGrid(GrowthReward rewards, GrowthCatalog? catalog)
    {
        var grid = new FlexLayout
        {
            Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap,
            JustifyContent = Microsoft.Maui.Layouts.FlexJustify.Start,
            AlignItems = Microsoft.Maui.Layouts.FlexAlignItems.Start,
        };
        foreach (CurrencyAmount currency in rewards.Currencies)
        {
            var cell = new VerticalStackLayout { Spacing = 1, Padding = 3, WidthRequest = 84 };
            // Gold gets gold art and every other currency gets diamond art, matching
            // CurrencyIcon's rule.
            cell.Add(Art(currency.Currency.Equals(GrowthCatalog.Gold, StringComparison.OrdinalIgnoreCase) ? AlsatixAssets.Growth.GoldArt : AlsatixAssets.Growth.DiamondArt, 48));
            Label amount = Text(FormatWhole(currency.Amount), 15.0, bold: true);
            // The visible label holds only the formatted number, so the description gives screen
            // readers the currency along with it.
            SemanticProperties.SetDescription(amount, Amount(currency.Currency, currency.Amount));
            cell.Add(amount);
            grid.Add(cell);
        }
        foreach (ItemAmount item in rewards.Items)
        {
            GrowthProduct? product = catalog?.Products.FirstOrDefault(p => p.Id == item.ItemId);
            var cell = new VerticalStackLayout { Spacing = 1, Padding = 3, WidthRequest = 84 };
            cell.Add(Art(product is null ? "dotnet_bot.scopacoratasplash.png" : PurchaseArt(product.AssetId, product.Category), 48));
            Label text = Text($"×{FormatWhole(item.Quantity)}", 15.0, bold: true);
            SemanticProperties.SetDescription(text, Alsatix.Localization.L.Store_RewardSpeech(ProductName(product), item.Quantity));
            cell.Add(text);
            grid.Add(cell);
        }
        return grid;
    }

    /// <summary>
    /// Appends one chip (a 24-unit icon and a bold, vertically centered label) to the given row.
    /// The description replaces what a screen reader says for the label.
    /// </summary>
    private static void Add(string icon, string text, string description, HorizontalStackLayout row)
    {
        Label label = GameStyle.Label(text, 15.0, bold: true);
        label.VerticalOptions = LayoutOptions.Center;
        SemanticProperties.SetDescription(label, description);
        HorizontalStackLayout chip = row;
        chip.Children.Add(new HorizontalStackLayout { Spacing = 3, Children = { Art(icon, 24), label } });
    }
}

/// <summary>
/// A vertical stack that keeps its children in step with a list of items by key. Views are reused
/// across Sync calls instead of rebuilt.
/// </summary>
internal sealed class GrowthList<T> : VerticalStackLayout
{
    /// <summary>
    /// Gives each item its identity; two items with the same key share one view.
    /// </summary>
    private readonly Func<T, string> _key;
    private readonly Func<T, View> _create;
    /// <summary>
    /// Runs on every Sync for each item, including freshly created views, so it is where item data
    /// gets applied.
    /// </summary>
    private readonly Action<View, T> _update;
    /// <summary>
    /// Maps each key to its view, compared ordinally and so case-sensitively.
    /// </summary>
    private readonly Dictionary<string, View> _views;

    public GrowthList(Func<T, string> key, Func<T, View> create, Action<View, T> update)
    {
        _key = key;
        _create = create;
        _update = update;
        _views = new Dictionary<string, View>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Returns the view currently held for a key, or null if that key was not in the last Sync.
    /// </summary>
    public View? ViewFor(string key)
    {
        return _views.TryGetValue(key, out View? view) ? view : null;
    }

    /// <summary>
    /// Makes the children match items in order. For example, children A,B,C and items C,A,D: B is
    /// removed, giving A,C; C moves to index 0, giving C,A; A already sits at 1; D is created and
    /// inserted at 2; then each of C, A and D is updated.
    /// </summary>
    public void Sync(IEnumerable<T> items)
    {
        // The items are materialized once because they are read twice, once for keys and once for
        // the loop.
        T[] values = items.ToArray();
        HashSet<string> keys = values.Select(_key).ToHashSet(StringComparer.Ordinal);
        // The stale keys are copied to an array before removal, since removing entries from the
        // dictionary while enumerating its keys would throw.
        foreach (string stale in _views.Keys.Where(k => !keys.Contains(k)).ToArray())
        {
            Children.Remove(_views[stale]);
            _views.Remove(stale);
        }

        // When the children are only this list's views, each pass leaves the first i+1 children in
        // final order, so Insert(i) always stays within range.
        for (int i = 0; i < values.Length; i++)
        {
            string key = _key(values[i]);
            if (!_views.TryGetValue(key, out View? view))
            {
                view = _create(values[i]);
                _views.Add(key, view);
            }

            if (!Children.Contains(view))
            {
                Children.Insert(i, view);
            }
            else if (Children.IndexOf(view) != i)
            {
                Children.Remove(view);
                Children.Insert(i, view);
            }

            _update(view, values[i]);
        }
    }
}
