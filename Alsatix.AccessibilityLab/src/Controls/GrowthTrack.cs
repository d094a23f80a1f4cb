/*
 * Draws a horizontal progress bar from two star-sized columns. A background track spans both
 * columns, and a gradient bar sits in the first column, whose share of the width is set through
 * the write-only Progress property.
 */
using Microsoft.Maui.Controls.Shapes;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>A non-browsable two-segment progress bar sized by the parent.</summary>
public sealed class GrowthTrack : Grid
{
    private readonly Border _bar;
    /// <summary>
    /// The two column widths are always set to sum to one star, so _done's value is the bar's
    /// fraction of the track.
    /// </summary>
    private readonly ColumnDefinition _done = new(new GridLength(0, GridUnitType.Star));
    private readonly ColumnDefinition _rest = new(new GridLength(1, GridUnitType.Star));

    public GrowthTrack(bool gold = false, double height = 10)
    {
        HeightRequest = height;
        ColumnDefinitions.Add(_done);
        ColumnDefinitions.Add(_rest);
        var track = new Border
        {
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = height / 2 }
        };
        GameStyle.BindColor(track, BackgroundColorProperty, GameStyle.Mint);
        Grid.SetColumnSpan(track, 2);
        Add(track);
        _bar = new Border
        {
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = height / 2 },
            IsVisible = false,
            Background = gold
                ? GameStyle.Gradient(GameTheme.GoldSoftHex, GameTheme.GoldHex)
                : GameStyle.Gradient(GameTheme.MintHex, GameTheme.TealHex)
        };
        Add(_bar);
        // The bar is decorative; parent surfaces carry the equivalent text.
        AutomationProperties.SetIsInAccessibleTree(this, false);
    }

    /// <summary>Used share, 0 to 1. A nonzero value stays visible as at least 5% of the width.</summary>
    public double Progress
    {
        set
        {
            // NaN counts as empty and values outside 0 to 1 are clamped. For example, 0.02 is
            // raised to 0.05, giving columns of 0.05 and 0.95 stars, and 1.3 gives a full bar.
            var v = double.IsNaN(value) ? 0 : Math.Clamp(value, 0, 1);
            if (v > 0 && v < 0.05)
            {
                v = 0.05;
            }

            _done.Width = new GridLength(v, GridUnitType.Star);
            _rest.Width = new GridLength(1 - v, GridUnitType.Star);
            // At zero the bar is hidden as well as given no width.
            _bar.IsVisible = v > 0;
        }
    }
}
