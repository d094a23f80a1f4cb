namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// How many places the Scopa table lays out: 8, 12, 15 or 24.
/// </summary>
public static class ScopaTableLayout
{
    public static int Capacity(int count)
    {
        int[] steps = { 8, 12, 15, 24 };
        return steps.FirstOrDefault(step => count <= step, steps[^1]);
    }

    public const double Gap = 6;
    public const double CardRatio = 1.4444444444444444;
    public const double MaximumCardWidth = 96;

    /// Tries every column count and keeps the one that gives the widest card, capped at MaximumCardWidth.
    public static ScopaTableFit Fit(int capacity, double width, double height)
    {
        if (!double.IsFinite(width) || width <= 0) width = 344;
        if (!double.IsFinite(height) || height <= 0) height = 200;
        ScopaTableFit best = new(1, capacity, 0, 0);
        for (var columns = 1; columns <= capacity; columns++)
        {
            var rows = (capacity + columns - 1) / columns;
            var side = Math.Min(MaximumCardWidth,
                Math.Min((width - Gap * (columns - 1)) / columns, (height - Gap * (rows - 1)) / rows / CardRatio));
            if (side > best.CardWidth + 0.01)
                best = new ScopaTableFit(columns, rows, side, side * CardRatio);
        }
        return best;
    }

    /// The card slots, nearest the middle of the grid first.
    public static IReadOnlyList<(int Row, int Column)> Places(ScopaTableFit fit) =>
        Enumerable.Range(0, fit.Rows).SelectMany(row => Enumerable.Range(0, fit.Columns).Select(column => (row, column)))
            .OrderBy(cell => Math.Abs(cell.column - (fit.Columns - 1) / 2.0) + Math.Abs(cell.row - (fit.Rows - 1) / 2.0))
            .ThenBy(cell => cell.row).ThenBy(cell => cell.column).ToArray();

    public static (double X, double Y) Position((int Row, int Column) place, ScopaTableFit fit, double width, double height) =>
        ((width - (fit.Columns * fit.CardWidth + Gap * (fit.Columns - 1))) / 2 + place.Column * (fit.CardWidth + Gap),
         (height - (fit.Rows * fit.CardHeight + Gap * (fit.Rows - 1))) / 2 + place.Row * (fit.CardHeight + Gap));
}

/// The grid of table cards and their size.
public readonly record struct ScopaTableFit(int Columns, int Rows, double CardWidth, double CardHeight);

/// Where each card on the table stands: a card keeps its place from one update to the next, a new card takes the first
/// free place, and the capacity only grows until the table is cleared.
public sealed class ScopaTablePlaces
{
    private readonly Dictionary<int, int> _places = new();

    public int Capacity { get; private set; } = ScopaTableLayout.Capacity(0);

    public int this[int card] => _places[card];

    public bool Holds(int card) => _places.ContainsKey(card);

    public int NextFree => Enumerable.Range(0, int.MaxValue).First(place => !_places.ContainsValue(place));

    public void Update(IReadOnlyList<int> cards)
    {
        foreach (var gone in _places.Keys.Except(cards).ToArray())
            _places.Remove(gone);
        foreach (var card in cards.Where(card => !_places.ContainsKey(card)).ToArray())
            _places[card] = NextFree;
        Capacity = Math.Max(Capacity, ScopaTableLayout.Capacity(_places.Count == 0 ? 0 : _places.Values.Max() + 1));
    }

    public void Clear()
    {
        _places.Clear();
        Capacity = ScopaTableLayout.Capacity(0);
    }
}

/// Board, hand and seat sizes the game pages take from the viewport.
public static class GameViewportLayout
{
    /// The bounds of the domino arena's height.
    public const double DominoArenaMinimum = 200;
    public const double DominoArenaMaximum = 540;

    public static double ChessSquareSize(double viewportWidth, double pageHeight, bool wide, bool enlarged)
    {
        if (enlarged) return 88;
        // 66 caps large desktops; on a wide page keep room for what sits
        // above and below the board.
        var width = double.IsFinite(viewportWidth) && viewportWidth > 0 ? viewportWidth : 384;
        var wideHeight = wide && double.IsFinite(pageHeight) && pageHeight > 0
            ? Math.Clamp((pageHeight - 170) / 8, 48, 66)
            : 66;
        return Math.Min(width / 8, wideHeight);
    }

    /// The width-fitted side, shrunk to the viewport height left after the reserved room, but never below the minimum
    /// (or the width-fitted side, if that is smaller).
    public static double FitToHeight(double widthSide, double viewportHeight, double reserved, double minimum = 220)
    {
        if (!double.IsFinite(viewportHeight) || viewportHeight <= 0 || !double.IsFinite(reserved)) return widthSide;
        return Math.Max(Math.Min(minimum, widthSide), Math.Min(widthSide, viewportHeight - reserved));
    }

    public static double DominoArenaHeight(double contentWidth, double pageHeight, bool wide)
    {
        return Math.Clamp((double.IsFinite(pageHeight) && pageHeight > 0 ? pageHeight : 740) - 400,
            DominoArenaMinimum,
            DominoArenaMaximum);
    }

    public static double DominoArenaFit(double viewportHeight, double chromeHeight, double floor = 0)
    {
        var minimum = Math.Min(DominoArenaMaximum, Math.Max(DominoArenaMinimum, double.IsFinite(floor) ? Math.Ceiling(floor) : 0));
        if (!double.IsFinite(viewportHeight) || viewportHeight <= 0 || !double.IsFinite(chromeHeight) || chromeHeight < 0)
            return minimum;
        return Math.Clamp(Math.Floor(viewportHeight - chromeHeight), minimum, DominoArenaMaximum);
    }

    public static (int Count, double Size, double Width) DominoHand(double availableWidth, int count)
    {
        var width = double.IsFinite(availableWidth) && availableWidth > 0 ? availableWidth : 344d;
        var maximumTiles = Math.Min(7, (int)((width + 4) / 42));
        var tileCount = Math.Min(Math.Max(count, 1), Math.Max(1, maximumTiles));
        var tileSize = Math.Min(44, (width - ((tileCount - 1) * 4)) / tileCount);
        return (tileCount, tileSize, Math.Max(72, tileSize * 2));
    }

    /// Docks the seats above the table when the width cannot hold the seat column beside the table.
    public static bool StackTableDock(double availableWidth, double seatWidth) =>
        double.IsFinite(availableWidth) && availableWidth > 0
            && availableWidth < seatWidth + 6 + 198;

    /// One seat column per 148 pixels of width, at least one and no more than there are seats.
    public static int SeatColumns(double width, int count)
    {
        if (count < 1) return 1;
        return Math.Min(count, Math.Max(1, (int)((Math.Max(0, width) + 8) / 148)));
    }
}
