namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// The most rows the board has needed on the current page size: it only
/// grows while the page keeps its size, and starts over from nothing when
/// the page size changes.
/// </summary>
public sealed class BoardRowsRoom
{
    private (double Width, double Height) _page;
    private double _room;

    /// Records the rows wanted on this page size and returns the most asked
    /// for since the page took it.
    public double Keep(double pageWidth, double pageHeight, double rows)
    {
        if (_page != (pageWidth, pageHeight))
        {
            _page = (pageWidth, pageHeight);
            _room = 0;
        }
        return _room = Math.Max(_room, rows);
    }
}
