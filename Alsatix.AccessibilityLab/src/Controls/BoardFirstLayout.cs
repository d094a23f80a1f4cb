namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Keeps the board first in a column layout.</summary>
public static class BoardFirstLayout
{
    /// <summary>Moves each given row that the layout holds to its end, preserving their order, so they sit below everything else. Rows the layout doesn't hold are left alone.</summary>
    public static void MoveBelowBoard(Microsoft.Maui.Controls.Layout layout, params Microsoft.Maui.Controls.View[] rows)
    {
        foreach (var row in rows)
        {
            if (row is not null && layout.Children.Remove(row))
            {
                layout.Children.Add(row);
            }
        }
    }
}
