/*
 * Builds .NET MAUI tile views for a Splendor-style board (cards, level decks, nobles and gem
 * piles) and a keyed list that keeps social cards in step with a sequence. Each tile is a Grid
 * with a styled Button from SplendorPalette.Tile, which holds the id string and tap action,
 * beneath a drawn overlay. The overlay ignores input and is hidden from screen readers, so taps
 * and the accessibility tree reach only the button. Constructors call Resize with a default width,
 * and callers can call Resize, Update or SetSelected later to reflect layout or game state without
 * rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Alsatix.Contracts;
using Shapes = Microsoft.Maui.Controls.Shapes;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// fill and ink are parallel arrays indexed by bonus, giving a background and its matching text
/// colour, so a bonus outside 0 to 5 throws IndexOutOfRangeException.
/// </summary>
internal static class SplendorPalette
{
    static readonly string[] decks = ["#3E3E3E", "#B0B0B0", "#CCD2E3"];
    static readonly string[] fill = ["#FFFFFF", "#222222", "#0070BB", "#1F7A1F", "#B00020", "#F0D33F"];
    static readonly string[] ink = ["#3E3E3E", "#FFFFFF", "#FFFFFF", "#FFFFFF", "#FFFFFF", "#3E3E3E"];
    internal static readonly Color Parchment = Color.FromArgb("#F7EFE4");
    internal static readonly Color Edge = Color.FromArgb("#C9B9A8");
    internal static readonly Color Chosen = Color.FromArgb("#BA7517");
    internal static readonly Color Brown = Color.FromArgb("#5C2A14");
    internal static Color BonusColor(int bonus) => Color.FromArgb(fill[bonus]);
    internal static Color InkColor(int bonus) => Color.FromArgb(ink[bonus]);
    /// <summary>
    /// Levels map to deck colours through a clamped index: level 1 uses index 0 and level 3 uses
    /// index 2, while level 0 or level 7 clamps to index 0 or index 2.
    /// </summary>
    internal static Color DeckColor(int level) => Color.FromArgb(decks[Math.Clamp(level - 1, 0, 2)]);

    /// <summary>
    /// Draws one cost token as a disc, or as a rounded square for nobles, filled with the bonus
    /// colour and showing the count. The label is hidden from readers and the border passes input
    /// through, so a token never takes a tap meant for the tile button beneath.
    /// </summary>
    internal static Border Token(int bonus, int count, double size, bool noble = false)
    {
        var label = new Label { Text = count.ToString(CultureInfo.InvariantCulture), FontSize = 13, FontFamily = ada.ctq.aA(), TextColor = InkColor(bonus), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
        HideFromReader(label);
        var border = new Border { WidthRequest = size, HeightRequest = size, Padding = default, BackgroundColor = BonusColor(bonus), Stroke = Color.FromArgb("#80484845"), StrokeThickness = 1, StrokeShape = noble ? new Shapes.RoundRectangle { CornerRadius = 4 } : new Shapes.Ellipse(), Content = label };
        border.InputTransparent = true;
        return border;
    }

    /// <summary>
    /// Starts from GameStyle.Button with empty text and strips its padding and minimum sizes so the
    /// sizes set by Resize still apply at small widths. Light and dark themes both get Parchment.
    /// </summary>
    internal static Button Tile(string id, Action action)
    {
        var button = GameStyle.Button("", id, action, true, false, false);
        button.Padding = default;
        button.MinimumHeightRequest = 0;
        button.MinimumWidthRequest = 0;
        button.CornerRadius = 10;
        button.BorderWidth = 1;
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, Parchment, Parchment);
        button.BorderColor = Edge;
        return button;
    }

    /// <summary>
    /// Returns the same view so an object initializer can be wrapped inline.
    /// </summary>
    internal static T HideFromReader<T>(T view) where T : View
    {
        AutomationProperties.SetIsInAccessibleTree(view, false);
        return view;
    }

    /// <summary>
    /// CascadeInputTransparent makes every child of a layout pass touches down to the button as
    /// well, and ExcludedWithChildren removes the whole subtree from the accessibility tree.
    /// </summary>
    internal static void Overlay(View view)
    {
        view.InputTransparent = true;
        if (view is Layout layout) layout.CascadeInputTransparent = true;
        AutomationProperties.SetExcludedWithChildren(view, true);
    }
}

public sealed class SplendorCardView : Grid
{
    readonly SplendorCard _card;
    /// <summary>
    /// Cost tokens sit bottom-left in the art row of the board, and every call to Resize rebuilds
    /// them.
    /// </summary>
    readonly Grid _cost = new()
    {
        RowSpacing = 2,
        ColumnSpacing = 2,
        VerticalOptions = LayoutOptions.End,
        HorizontalOptions = LayoutOptions.Start,
        Margin = new(3, 0, 0, 3)
    };
    public Button Button { get; }
    public int CardId { get; }
    public SplendorCardView(SplendorCard card, Action select)
    {
        _card = card;
        CardId = card.Id;
        Padding = default;
        Button = SplendorPalette.Tile("Card:" + card.Id, select);
        Add(Button);
        // The top 30% row holds the coloured header, and the bottom 70% row holds both the art and
        // the cost grid.
        var board = new Grid { Padding = default };
        board.RowDefinitions.Add(new(new(0.3, GridUnitType.Star)));
        board.RowDefinitions.Add(new(new(0.7, GridUnitType.Star)));
        var background = new Image { Source = $"splendor_tier_{card.Level}_{card.Bonus}.webp", Aspect = Aspect.AspectFill, Opacity = .55 };
        board.Add(background, 0, 1);
        var header = new Grid { BackgroundColor = SplendorPalette.BonusColor(card.Bonus).WithAlpha(.92f), Padding = new(5, 1) };
        header.ColumnDefinitions.Add(new(GridLength.Star));
        header.ColumnDefinitions.Add(new(GridLength.Auto));
        // Points of zero or less show the text from ada.ctq.an() in place of a number.
        var points = SplendorPalette.HideFromReader<Label>(new()
        {
            Text = card.Points > 0 ? card.Points.ToString(CultureInfo.InvariantCulture) : ada.ctq.an(),
            FontSize = 20,
            FontFamily = ada.ctq.Eo(),
            TextColor = SplendorPalette.InkColor(card.Bonus),
            VerticalTextAlignment = TextAlignment.Center
        });
        header.Add(points);
        var gem = new Image
        {
            Source = $"splendor_gem_{card.Bonus}.webp",
            WidthRequest = 20,
            HeightRequest = 20,
            VerticalOptions = LayoutOptions.Center
        };
        header.Add(gem, 1, 0);
        board.Add(header);
        board.Add(_cost, 0, 1);
        var overlay = new Border
        {
            Padding = default,
            StrokeThickness = 0,
            StrokeShape = new Shapes.RoundRectangle { CornerRadius = 10 },
            Content = board,
            Margin = 1
        };
        SplendorPalette.Overlay(overlay);
        Add(overlay);
        // The initial Resize fills _cost; until some Resize runs, the card shows no cost tokens.
        Resize(64);
    }
    /// <summary>
    /// Height is 1.36 times the width, rounded, so width 64 gives 87. Token size is 27% of the
    /// width clamped to 16 through 24: width 64 gives 17.28, width 50 gives 16, and width 100 gives
    /// 24.
    /// </summary>
    public void Resize(double width)
    {
        WidthRequest = width;
        HeightRequest = Math.Round(width * 1.36);
        var size = Math.Clamp(width * .27, 16, 24);
        _cost.Clear();
        _cost.RowDefinitions.Clear();
        _cost.ColumnDefinitions.Clear();
        // Cost is indexed by colour, so each amount is paired with its colour index and zero
        // amounts are dropped.
        var needs = _card.Cost.Select((amount, color) => (color, amount)).Where(x => x.amount > 0).ToArray();
        // More than three colours switch to two columns, and the row count is the ceiling of needs
        // divided by columns. Four needs give 2 columns and 2 rows, and need index 3 lands in
        // column 1, row 1, because Grid.Add takes the column before the row.
        var columns = needs.Length > 3 ? 2 : 1;
        for (int i = 0; i < columns; i++) _cost.ColumnDefinitions.Add(new(GridLength.Auto));
        for (int i = 0; i < (needs.Length + columns - 1) / columns; i++) _cost.RowDefinitions.Add(new(GridLength.Auto));
        foreach (var (need, index) in needs.Select((x, i) => (x, i))) _cost.Add(SplendorPalette.Token(need.color, need.amount, size), index % columns, index / columns);
    }
    public void SetSelected(bool selected)
    {
        // A selected card gets a 3-unit border in the Chosen colour, and deselecting restores the
        // default border.
        Button.BorderWidth = selected ? 3 : 1;
        Button.BorderColor = selected ? SplendorPalette.Chosen : SplendorPalette.Edge;
    }
}

public sealed class SplendorDeckView : Grid
{
    readonly Label _count;
    public Button Button { get; }
    public SplendorDeckView(int level, Action press)
    {
        Button = SplendorPalette.Tile("Deck:" + level, press);
        Add(Button);
        _count = SplendorPalette.HideFromReader<Label>(new()
        {
            FontSize = 20,
            FontFamily = ada.ctq.Eo(),
            TextColor = Colors.White,
            HorizontalTextAlignment = TextAlignment.Center
        });
        // Shows one dot per level, so level 0 shows an empty string.
        var stars = SplendorPalette.HideFromReader<Label>(new()
        {
            Text = new string('●', level),
            FontSize = 13,
            TextColor = Color.FromArgb(ada.ctq.lO()),
            HorizontalTextAlignment = TextAlignment.Center
        });
        var border = new Border
        {
            BackgroundColor = SplendorPalette.DeckColor(level),
            Padding = 4,
            Margin = 1,
            StrokeThickness = 0,
            StrokeShape = new Shapes.RoundRectangle { CornerRadius = 10 },
            Content = new VerticalStackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 2, Children = { stars, _count } }
        };
        SplendorPalette.Overlay(border);
        Add(border);
        Resize(64);
    }
    public void Update(int remaining)
    {
        _count.Text = remaining.ToString(CultureInfo.InvariantCulture);
        // An empty deck still shows its count of 0 but fades to 45% opacity.
        Opacity = remaining > 0 ? 1 : .45;
    }
    public void Resize(double width)
    {
        WidthRequest = width;
        // Uses the same 1.36 aspect as the card view, so decks and cards line up in a row.
        HeightRequest = Math.Round(width * 1.36);
    }
}

public sealed class SplendorNobleView : Grid
{
    readonly HorizontalStackLayout _needs = new() { Spacing = 2, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Margin = new(0, 0, 0, 3) };
    readonly SplendorNoble _noble;
    public Button Button { get; }
    public int NobleId { get; }
    public SplendorNobleView(SplendorNoble noble, Action press)
    {
        _noble = noble;
        NobleId = noble.Id;
        Button = SplendorPalette.Tile("Noble:" + noble.Id, press);
        Add(Button);
        var main = new Grid();
        var art = new Image { Source = $"splendor_noble_{noble.Id}.webp", Aspect = Aspect.AspectFill, Opacity = .8 };
        main.Add(art);
        main.Add(SplendorPalette.HideFromReader<Label>(new()
        {
            Text = noble.Points.ToString(CultureInfo.InvariantCulture),
            FontSize = 17,
            FontFamily = ada.ctq.Eo(),
            TextColor = SplendorPalette.Brown,
            Margin = new(5, 1),
            HorizontalOptions = LayoutOptions.Start
        }));
        main.Add(_needs);
        var border = new Border
        {
            Padding = default,
            StrokeThickness = 0,
            Margin = 1,
            StrokeShape = new Shapes.RoundRectangle { CornerRadius = 10 },
            Content = main
        };
        SplendorPalette.Overlay(border);
        Add(border);
        Resize(64);
    }
    public void Resize(double width)
    {
        WidthRequest = width;
        HeightRequest = width;
        // Noble tiles are square, and their token size is 26% of the width clamped to 15 through
        // 22, so width 64 gives 16.64.
        var size = Math.Clamp(width * .26, 15, 22);
        _needs.Clear();
        // Needs are paired as colour index and amount, with zeros skipped, and drawn as
        // rounded-square tokens in a single centred row.
        foreach (var (color, amount) in _noble.Cost.Select((a, i) => (i, a)).Where(x => x.a > 0)) _needs.Add(SplendorPalette.Token(color, amount, size, true));
    }
}

public sealed class SplendorGemView : Grid
{
    readonly Label _bank = SplendorPalette.HideFromReader<Label>(new()
    {
        FontSize = 20,
        FontFamily = ada.ctq.Eo(),
        TextColor = SplendorPalette.Brown,
        HorizontalTextAlignment = TextAlignment.Center
    });
    readonly Label _mine = SplendorPalette.HideFromReader<Label>(new()
    {
        FontSize = 13,
        FontFamily = ada.ctq.aA(),
        TextColor = Color.FromArgb(ada.ctq.oj()),
        HorizontalTextAlignment = TextAlignment.Center
    });
    readonly Label _badge = SplendorPalette.HideFromReader<Label>(new()
    {
        FontSize = 13,
        FontFamily = ada.ctq.Eo(),
        TextColor = SplendorPalette.Brown,
        BackgroundColor = SplendorPalette.Chosen,
        Padding = new(5, 0),
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.Start,
        IsVisible = false
    });
    public Button Button { get; }
    public int Gem { get; }
    public SplendorGemView(int gem, Action press)
    {
        Gem = gem;
        Button = SplendorPalette.Tile("Gem:" + gem, press);
        Add(Button);
        var icon = new Image { Source = $"splendor_gem_{gem}.webp", WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center };
        var stack = new VerticalStackLayout { VerticalOptions = LayoutOptions.Center, Spacing = 0 };
        stack.Children.Add(icon);
        stack.Children.Add(_bank);
        stack.Children.Add(_mine);
        var content = new Grid { Padding = new(2, 4), Children = { stack } };
        content.Add(_badge);
        SplendorPalette.Overlay(content);
        Add(content);
        Resize(54);
    }
    public void Update(int bank, int owned, int bonus, int picked, bool enabled)
    {
        _bank.Text = bank.ToString(CultureInfo.InvariantCulture);
        // Gem 5 shows only the owned count. Other gems show owned, a separator from ada.ctq.oK(),
        // and the bonus.
        _mine.Text = Gem == 5 ? owned.ToString(CultureInfo.InvariantCulture) : $"{owned}{ada.ctq.oK()}{bonus}";
        _badge.Text = ada.ctq.aw() + picked;
        // The badge and the thick Chosen border appear only while at least one of this gem is
        // picked.
        _badge.IsVisible = picked > 0;
        Button.BorderWidth = picked > 0 ? 3 : 1;
        Button.BorderColor = picked > 0 ? SplendorPalette.Chosen : SplendorPalette.Edge;
        // A picked gem stays fully opaque even when disabled, so the current choice stays visible.
        // Otherwise a disabled gem dims to 55%.
        Opacity = enabled || picked > 0 ? 1 : .55;
    }
    public void Resize(double width)
    {
        WidthRequest = width;
        // Height is 1.3 times the width but at least 78: width 54 gives 70.2 and becomes 78, and
        // width 70 gives 91.
        HeightRequest = Math.Round(Math.Max(78, width * 1.30));
    }
}

/// <summary>
/// Child 0 is always the empty-state label, so the item at position i is kept at child index i + 1.
/// </summary>
public sealed class StableSocialList<T> : VerticalStackLayout
{
    readonly Func<T, Guid> _key;
    readonly Func<T, SocialCard> _create;
    readonly Action<SocialCard, T> _update;
    /// <summary>
    /// Maps each item key to its card view, so a card survives updates and only its contents are
    /// refreshed.
    /// </summary>
    readonly Dictionary<Guid, SocialCard> _cards = [];
    readonly Label _empty;
    public StableSocialList(string empty, Func<T, Guid> key, Func<T, SocialCard> create, Action<SocialCard, T> update)
    {
        Spacing = 12;
        _key = key;
        _create = create;
        _update = update;
        _empty = GameStyle.Label(empty, 16, GameStyle.Muted, false);
        Add(_empty);
    }
    /// <summary>
    /// First removes cards whose keys are no longer present, then walks the items in order,
    /// creating missing cards and moving misplaced ones so child order matches input order.
    /// Math.Min keeps the insert index within Count. If two items share a key, they share one card,
    /// which is finally updated with the later value.
    /// </summary>
    public void Update(IEnumerable<T> values)
    {
        // Copying to an array enumerates the input only once, even though it is read for both keys
        // and positions.
        var items = values.ToArray();
        var keys = items.Select(_key).ToHashSet();
        foreach (var key in _cards.Keys.Where(x => !keys.Contains(x)).ToArray())
        {
            Remove(_cards[key]);
            _cards.Remove(key);
        }
        // The empty label is visible only when the sequence has no items.
        _empty.IsVisible = items.Length == 0;
        for (int i = 0; i < items.Length; i++)
        {
            var value = items[i];
            var key = _key(value);
            if (!_cards.TryGetValue(key, out var card))
            {
                card = _create(value);
                _cards[key] = card;
                Insert(Math.Min(i + 1, Count), card);
            }
            if (IndexOf(card) != i + 1)
            {
                Remove(card);
                Insert(Math.Min(i + 1, Count), card);
            }
            _update(card, value);
        }
    }
    /// <summary>
    /// Passing an empty sequence removes every card and shows the empty label.
    /// </summary>
    public void ClearItems() => Update([]);
}
