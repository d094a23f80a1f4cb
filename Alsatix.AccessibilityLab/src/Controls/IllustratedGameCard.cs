/*
 * Builds a menu tile from a coloured, rounded frame holding the art and its caption, with a clear
 * button stretched over the whole tile. The frame's gradient and edge come from the game's pair of
 * colours, and the tile is laid out right to left. Only the button enters the accessibility tree.
 * Its description is the caption, and its click calls whichever action was last given, so Update
 * can swap the art, caption, spoken name and action on a reused tile. CaptionSize and CaptionColor
 * are write-only setters for restyling the caption on one tile.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.Localization;
using Alsatix.Accessibility;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A menu tile that is all art: the image fills it, with the game's caption
/// printed over a soft shade at its foot.</summary>
public sealed class IllustratedGameCard : Grid
{
    private readonly Image _art;
    private readonly Label _caption;
    private readonly Button _button;
    private readonly Border _frame;
    /// <summary>
    /// Not readonly: Update replaces it, and OnClicked reads the field at click time, so a click
    /// always runs the latest action rather than the one given at construction.
    /// </summary>
    private Action _action;
    public IllustratedGameCard(string image, string caption, string id, Action action, string game)
    {
        _action = action;
        var (c1, c2) = GameStyle.GameColours(game);
        MinimumHeightRequest = 100;
        FlowDirection = FlowDirection.RightToLeft;
        var layers = new Grid { RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }, Padding = new Thickness(4, 3, 4, 10) };
        // The negative bottom margin lets the picture run 8 points down into the caption row,
        // where the caption, added later, draws over it.
        _art = new Image { Source = image, Aspect = Aspect.AspectFit, InputTransparent = true, Margin = new Thickness(0, 0, 0, -8) };
        _caption = GameStyle.Label(caption, 18, Colors.White, true);
        _caption.HorizontalTextAlignment = TextAlignment.Center;
        _caption.VerticalTextAlignment = TextAlignment.Center;
        _caption.Shadow = new Shadow { Brush = new SolidColorBrush(Color.FromArgb("#74000000")), Opacity = 0.38f, Offset = new Point(0, 1), Radius = 1 };
        _caption.InputTransparent = true;
        AutomationProperties.SetIsInAccessibleTree(_art, false);
        AutomationProperties.SetIsInAccessibleTree(_caption, false); // the button below carries the name
        layers.Add(_art);
        layers.Add(_caption, 0, 1); // the foot row is transparent, so the art runs behind it to the edge
        _frame = new Border {
            Background = GameStyle.Gradient(c1, c2),
            Stroke = GameStyle.Tint(c1, 0.28f),
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 16 },
            Content = layers,
            Shadow = GameStyle.Lift(new SolidColorBrush(Color.FromArgb("#0f2027")), radius: 5, opacity: 0.12f, offset: new Point(0, 2)) };
        Add(_frame);
        // Fill on both axes plus the 48-point minimum makes the whole tile one touch target,
        // however small the art inside it is.
        _button = new Button { AutomationId = id, Text = "",
            BackgroundColor = Colors.Transparent, BorderColor = Colors.Transparent, BorderWidth = 2,
            CornerRadius = 16, Padding = 0, MinimumHeightRequest = 48,
            HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill };
        SemanticProperties.SetDescription(_button, caption);
        _button.Clicked += OnClicked;
        // Sinking the card while a finger is on it says: you are holding it.
        // Letting go snaps it back.
        _button.Pressed += (_, _) => _frame.Opacity = 0.82;
        _button.Released += (_, _) => _frame.Opacity = 1;
        _button.Focused += (_, _) => _button.BorderColor = GameStyle.Gold;
        _button.Unfocused += (_, _) => _button.BorderColor = Colors.Transparent;
        Add(_button);
    }
    private void OnClicked(object? sender, EventArgs e) => _action();
    public void Update(string image, string caption, Action action)
    {
        _art.Source = image;
        _caption.Text = caption;
        SemanticProperties.SetDescription(_button, caption);
        _action = action;
    }
    /// <summary>The caption's size on this tile.</summary>
    public double CaptionSize { set => _caption.FontSize = value; }
    /// <summary>The caption's ink on this tile; setting it drops the caption's shadow.</summary>
    public Color CaptionColor
    {
        set
        {
            _caption.TextColor = value;
            _caption.ClearValue(VisualElement.ShadowProperty);
        }
    }
}
