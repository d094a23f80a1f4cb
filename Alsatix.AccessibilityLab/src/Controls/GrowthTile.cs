/*
 * Lays out a tile as three layers in one grid cell. At the bottom is a surface with art, title and
 * an optional note, then a small attention dot in the top-left corner, and on top a transparent
 * button the size of the tile that takes taps and focus. The title, note and dot are kept out of
 * the accessible tree, so the screen reader reads only the button's description. SetNote updates
 * the note, the dot and that description together. Group arranges several tiles in a grid whose
 * column count follows its width.
 */
using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A tappable tile with an icon, a title, an optional note and an attention dot.</summary>
public sealed class GrowthTile : Grid
{
    private readonly Border _attention;
    private readonly Button _button;
    private readonly Label _note = GameStyle.Label(string.Empty, 13, GameStyle.Muted, false);
    private readonly string _title;

    public GrowthTile(string icon, string title, string id, Action action)
    {
        _title = title;
        MinimumHeightRequest = 108;
        var art = GrowthVisual.Art(icon, 46);
        art.HorizontalOptions = LayoutOptions.Center;
        var label = GameStyle.Label(title, 15, bold: true);
        label.HorizontalTextAlignment = _note.HorizontalTextAlignment = TextAlignment.Center;
        _note.IsVisible = false;
        _note.MaxLines = 2;
        _note.LineBreakMode = LineBreakMode.TailTruncation;
        AutomationProperties.SetIsInAccessibleTree(label, false);
        AutomationProperties.SetIsInAccessibleTree(_note, false);
        var content = new VerticalStackLayout { Spacing = 4, VerticalOptions = LayoutOptions.Center, Children = { art, label, _note } };
        var surface = GameStyle.Surface(content, null, 8);
        surface.StrokeShape = new RoundRectangle { CornerRadius = 18 };
        surface.Shadow = GameStyle.Lift(new SolidColorBrush(Colors.Black.WithAlpha(0.24f)), 0.14f, 3f, new Point(0, 2));
        Add(surface);
        _attention = new Border
        {
            WidthRequest = 12,
            HeightRequest = 12,
            StrokeThickness = 2,
            Stroke = Colors.White,
            BackgroundColor = Color.FromArgb(GameTheme.AccentHex),
            StrokeShape = new RoundRectangle { CornerRadius = 6 },
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            Margin = 10,
            IsVisible = false,
            InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(_attention, false);
        Add(_attention);
        // Added last, the button sits above the surface and the dot and receives the taps.
        _button = GameStyle.Button(string.Empty, id, action);
        _button.SetAppThemeColor(Button.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        _button.SetAppThemeColor(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        _button.BorderWidth = 2;
        _button.Padding = 0;
        _button.CornerRadius = 18;
        // The border is transparent at rest and turns gold while focused, so keyboard focus shows
        // as an outline around the whole tile.
        _button.Focused += (_, _) => _button.BorderColor = GameStyle.Gold;
        _button.Unfocused += (_, _) => _button.BorderColor = Colors.Transparent;
        SemanticProperties.SetDescription(_button, title);
        Add(_button);
    }

    public void SetNote(string note, bool attention = false)
    {
        // A null or empty note hides the label and restores the plain title as the description.
        // Otherwise, separators in the note are swapped for the localized list separator before
        // the note joins the spoken detail.
        _note.Text = note ?? string.Empty;
        _note.IsVisible = !string.IsNullOrEmpty(note);
        _attention.IsVisible = attention;
        SemanticProperties.SetDescription(_button, string.IsNullOrEmpty(note)
            ? _title
            : L.Accessibility_Detail(_title, note.Replace(GameTheme.Separator, L.Common_ListSeparator)));
    }

    /// <summary>Places tiles in a reflowing grid: up to four columns, then three or two on
    /// narrow or accessibility-scaled Desktop windows.</summary>
    public static Grid Group(params GrowthTile[] tiles)
    {
        var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10 };
        void Reflow()
        {
            // Before layout the width is not positive, so 360 is assumed. At TextScale 1 the first
            // pass therefore picks three columns.
            var width = grid.Width > 0 ? grid.Width : 360;
            // A width of 500 gives three columns. With TextScale 2 the two-column cutoff rises to
            // 660, so the same width gives two. The count never exceeds the number of tiles.
            var columns = Math.Min(tiles.Length,
                width < 330 * GrowthVisual.TextScale ? 2 : (width >= 640 ? 4 : 3));
            // Skipping when nothing changed stops every resize from rebuilding the rows. With no
            // tiles, this also returns before the division by a zero column count.
            if (grid.ColumnDefinitions.Count == columns && grid.Children.Count == tiles.Length)
            {
                return;
            }

            grid.ColumnDefinitions.Clear();
            grid.RowDefinitions.Clear();
            for (var c = 0; c < columns; c++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            }

            // Rows round up: seven tiles in three columns need three rows, and the seventh tile
            // lands in column 0 of row 2.
            for (var r = 0; r < (tiles.Length + columns - 1) / columns; r++)
            {
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            }

            for (var i = 0; i < tiles.Length; i++)
            {
                // Each tile is added once and is then only moved between cells on later reflows.
                if (!grid.Children.Contains(tiles[i]))
                {
                    grid.Add(tiles[i]);
                }

                Grid.SetColumn(tiles[i], i % columns);
                Grid.SetRow(tiles[i], i / columns);
            }
        }
        grid.SizeChanged += (_, _) => Reflow();
        Reflow();
        return grid;
    }
}
