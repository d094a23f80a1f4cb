using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A game as a picture with its name as a caption underneath. The
/// picture and caption are decorative; the transparent button on top carries
/// the name and the action.</summary>
public sealed class IllustratedGameCard : Grid
{
    private readonly Image _art;
    private readonly Label _caption;
    private readonly Button _button;
    private readonly Border _frame;
    private Action _action;

    public IllustratedGameCard(string image, string caption, string id, Action action,
        string game)
    {
        _action = action;
        var (ink, deep) = GameStyle.GameColours(game);
        // Ensure each card has a minimum height so the illustrations don't squash
        // to infinite flat lines when measured at infinite width with Auto rows.
        MinimumHeightRequest = 100;
        FlowDirection = FlowDirection.RightToLeft;
        var content = new Grid();
        content.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        content.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        // A sliver of padding around the picture and its caption.
        content.Padding = new Thickness(4, 3, 4, 10);
        _art = new Image
        {
            Source = image,
            Aspect = Aspect.AspectFit,
            InputTransparent = true,
            // Negative margin, not a smaller row: this pulls every card's caption up
            // against its picture.
            Margin = new Thickness(0, 0, 0, -8),
        };
        _caption = GameStyle.Label(caption, 18, Colors.White, bold: true);
        _caption.HorizontalTextAlignment = TextAlignment.Center;
        _caption.VerticalTextAlignment = TextAlignment.Center;
        // A soft dark outline keeps the white caption readable over pale art.
        _caption.Shadow = new Shadow
        {
            Brush = new SolidColorBrush(Color.FromArgb("#70000000")),
            Opacity = .38f, Offset = new Point(0, 1), Radius = 1,
        };
        _caption.InputTransparent = true;
        // The button below already carries the name; left exposed, picture and
        // caption would be announced as well.
        AutomationProperties.SetIsInAccessibleTree(_art, false);
        AutomationProperties.SetIsInAccessibleTree(_caption, false);
        content.Add(_art);
        content.Add(_caption, 0, 1);
        _frame = new Border
        {
            Background = GameStyle.Gradient(ink, deep),
            Stroke = GameStyle.Tint(ink, .28f),
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 16 },
            Content = content,
            Shadow = GameStyle.Lift(new SolidColorBrush(Color.FromArgb("#020608")), .12f,
                5, new Point(0, 2)),
        };
        Add(_frame);

        _button = new Button
        {
            AutomationId = id, Text = L.Open,
            BackgroundColor = Colors.Transparent, BorderColor = Colors.Transparent,
            BorderWidth = 2, CornerRadius = 16, Padding = 0,
            MinimumHeightRequest = 48,
            HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,
        };
        SemanticProperties.SetDescription(_button, caption);
        _button.Clicked += (_, _) => _action();
        // The press dip dims the whole card while the button is held.
        _button.Pressed += (_, _) => _frame.Opacity = .82;
        _button.Released += (_, _) => _frame.Opacity = 1;
        _button.Focused += (_, _) => _button.BorderColor = GameStyle.Gold;
        _button.Unfocused += (_, _) => _button.BorderColor = Colors.Transparent;
        Add(_button);
    }

    /// <summary>Points the card at another picture, caption and action, and keeps
    /// the button's description in step.</summary>
    public void Update(string image, string caption, Action action)
    {
        _art.Source = image;
        _caption.Text = caption;
        SemanticProperties.SetDescription(_button, caption);
        _action = action;
    }

    public double CaptionSize { set => _caption.FontSize = value; }

    // A custom caption colour drops the dark outline set in the constructor.
    public Color CaptionColor
    {
        set { _caption.TextColor = value; _caption.ClearValue(VisualElement.ShadowProperty); }
    }
}
