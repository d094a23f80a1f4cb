/*
 * Renders one side's captured pieces as a wrapping row of small piece images, followed by a gold
 * "+N" material advantage label. Show builds a string key from the side, the captures-known flag,
 * the advantage and each captured group's kind and count, and rebuilds the row only when that key
 * differs from the previous call's. The strip ignores input and is removed from the accessibility
 * tree with its children, so it is visual only.
 */
using System.Globalization;
using Alsatix.Chess;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

internal sealed class ChessCapturedStrip : ContentView
{
    private string? _key;
    private readonly FlexLayout _pieces = new()
    {
        Wrap = Microsoft.Maui.Layouts.FlexWrap.Wrap,
        AlignItems = Microsoft.Maui.Layouts.FlexAlignItems.Center,
        JustifyContent = Microsoft.Maui.Layouts.FlexJustify.Center,
    };
    private readonly Label _advantage = GameStyle.Label("", 15, GameStyle.Gold, true);

    public ChessCapturedStrip()
    {
        // Taps pass through and screen readers skip the whole strip.
        InputTransparent = true;
        MinimumHeightRequest = 24;
        HorizontalOptions = LayoutOptions.Fill;
        // Fixed left-to-right order, so the pieces and "+N" keep their layout under right-to-left
        // cultures.
        FlowDirection = Microsoft.Maui.FlowDirection.LeftToRight;
        AutomationProperties.SetIsInAccessibleTree(this, false);
        AutomationProperties.SetExcludedWithChildren(this, true);
        _advantage.FlowDirection = Microsoft.Maui.FlowDirection.LeftToRight;
        _advantage.Margin = new(6, 0, 0, 0);
        Content = _pieces;
    }

    public void Show(ChessMaterialSide side)
    {
        // For example, two pawns and a knight give a key ending "Pawn:2,Knight:1"; the same
        // material on the next call returns early without touching the children.
        var key = $"{side.Side}|{side.CapturesKnown}|{side.Advantage}|" +
            string.Join(",", side.Captured.Select(group => $"{group.Kind}:{group.Count}"));
        if (_key == key)
            return;
        _key = key;
        _pieces.Children.Clear();

        foreach (var group in side.Captured)
        {
            var stack = new HorizontalStackLayout { Spacing = 0, Margin = new(2, 0) };
            var image = new Image
            {
                Source = $"pieces/{Alsatix.Chess.ChessSides.Opposite(side.Side).ToString().ToLowerInvariant()}_{group.Kind.ToString().ToLowerInvariant()}.png",
                WidthRequest = 22,
                HeightRequest = 22,
                Aspect = Aspect.AspectFit,
            };
            stack.Add(new Border
            {
                Content = image,
                Padding = 0,
                StrokeThickness = 0,
                BackgroundColor = GameStyle.ChessLight,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 5 },
            });
            // A single piece shows no count; two or more add an "xN" label beside the image.
            if (group.Count > 1)
            {
                var count = GameStyle.Label("x" + group.Count, 12, GameStyle.OnFelt, false);
                count.VerticalOptions = LayoutOptions.Center;
                stack.Add(count);
            }
            _pieces.Children.Add(stack);
        }

        // Zero or negative advantage yields empty, hidden text; the label is still re-added last
        // after the clear, so it stays at the end of the row.
        _advantage.Text = side.Advantage > 0
            ? "+" + side.Advantage.ToString(CultureInfo.InvariantCulture)
            : "";
        _advantage.IsVisible = side.Advantage > 0;
        _pieces.Children.Add(_advantage);
    }
}
