/*
 * Shows a currency balance as a rounded pill with a balance icon, the amount and a diamond or gold
 * icon. A transparent button lies over the pill, and its description carries the reading for
 * screen readers. Update sets the shown text and the spoken description together; a null amount
 * shows a dash.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

public sealed partial class CurrencyBalanceView : ContentView
{
    readonly Label _amount;
    readonly Button _action;
    readonly string _currencyName;
    readonly string _destination;
    const string BalanceIconFile = "balance.png";
    const string DiamondIconFile = AlsatixAssets.Growth.DiamondIcon;
    const string GoldIconFile = AlsatixAssets.Growth.GoldIcon;

    public CurrencyBalanceView(bool diamonds, string id, string destination, Action open)
    {
        _currencyName = diamonds ? L.Currency_Diamonds : L.Currency_Gold;
        _destination = destination;
        MinimumHeightRequest = 48;

        // Kept left-to-right so the icon, amount and currency order does not flip in right-to-left
        // languages.
        Grid visual = new() { FlowDirection = FlowDirection.LeftToRight };
        visual.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(24)));
        visual.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        visual.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(34)));
        Border bar = new()
        {
            Margin = new(8, 11, 13, 11),
            StrokeThickness = 0.0,
            StrokeShape = new RoundRectangle { CornerRadius = 15 }
        };
        bar.SetAppThemeColor(VisualElement.BackgroundColorProperty,
            Color.FromArgb(GameLessonSchema.Current.Colors.Events.BalanceSurfaceLight),
            Color.FromArgb(GameLessonSchema.Current.Colors.Events.BalanceSurfaceDark));
        // The bar spans all three columns and is inset by its margin, so both icons extend past
        // its rounded ends.
        visual.Add(bar);
        Grid.SetColumnSpan(bar, 3);
        visual.Add(Icon(BalanceIconFile, 24));
        _amount = new()
        {
            Text = UiText.Dash,
            TextColor = Color.FromArgb(GameLessonSchema.Current.Colors.Events.BalanceText),
            FontSize = 16,
            FontFamily = GameStyle.Fonts.Heavy,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.NoWrap,
            InputTransparent = true
        };
        // Hidden from screen readers because the button description already contains the amount.
        AutomationProperties.SetIsInAccessibleTree(_amount, false);
        visual.Add(_amount, 1, 0);
        visual.Add(Icon(diamonds ? DiamondIconFile : GoldIconFile, 36), 2, 0);

        // Covers all three columns, so the whole pill is one 48-unit-high tap and focus target.
        _action = new Button
        {
            AutomationId = id,
            Text = UiText.Dash,
            Padding = 0,
            MinimumHeightRequest = 48,
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            BorderWidth = 2,
            CornerRadius = 14
        };
        _action.Clicked += (_, _) => open();
        // The 2-unit border shows only while focused and acts as the focus ring.
        _action.Focused += (_, _) =>
            _action.BorderColor = Color.FromArgb(GameLessonSchema.Current.Colors.Events.FocusRing);
        _action.Unfocused += (_, _) => _action.BorderColor = Colors.Transparent;
        visual.Add(_action);
        Grid.SetColumnSpan(_action, 3);
        Content = visual;
        // Starts in the not-loaded state, giving the button a description before any balance
        // arrives.
        Update(null);
    }

    public void Update(long? amount)
    {
        // A null amount falls back to the dash. Otherwise the schema's format string and the UI
        // culture produce the text.
        string text = amount?.ToString(GameLessonSchema.Current.Formats.EscudosValue, UiText.Culture) ?? UiText.Dash;
        _amount.Text = text;
        // Shrinks long text to fit the star column: 6 characters or fewer use 16, 7 to 9 use 13,
        // and more than 9 use 11. For example, a nine-character text gets 13.
        _amount.FontSize = text.Length > 9 ? 11
            : text.Length > 6 ? 13 : 16;
        SemanticProperties.SetDescription(_action, amount is null
            ? L.Currency_NotLoaded(_currencyName, _destination)
            : L.Currency_Balance(_currencyName, text, _destination));
    }

    /// <summary>
    /// Builds a fixed-size icon that ignores input and is hidden from screen readers.
    /// </summary>
    static Image Icon(string file, double size)
    {
        Image icon = new()
        {
            Source = file,
            WidthRequest = size,
            HeightRequest = size,
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(icon, false);
        return icon;
    }
}
