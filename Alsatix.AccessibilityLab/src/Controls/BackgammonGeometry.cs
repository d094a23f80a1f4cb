namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Shared geometry for the gesture string and the rendered art.</summary>
public readonly record struct BoardBox(double X, double Y, double Width, double Height)
{
    /// <summary>Right edge.</summary>
    public double Right => this.X + this.Width;
    /// <summary>Bottom edge.</summary>
    public double Bottom => this.Y + this.Height;
    /// <summary>Horizontal center.</summary>
    public double CenterX => this.X + (this.Width / 2);
    /// <summary>Vertical center.</summary>
    public double CenterY => this.Y + (this.Height / 2);

    /// <summary>True when the location is inside the slot.</summary>
    public bool Contains(double x, double y) => x >= this.X && x <= this.Right && y >= this.Y && y <= this.Bottom;

    /// <summary>Distance from the outside of the slot; zero inside it.</summary>
    public double Distance(double x, double y)
    {
        var dx = Math.Max(0, Math.Max(this.X - x, x - this.Right));
        var dy = Math.Max(0, Math.Max(this.Y - y, y - this.Bottom));
        return Math.Sqrt((dx * dx) + (dy * dy));
    }
}

/// <summary>Backgammon board geometry, pip 1 at the bottom right.</summary>
public sealed class BackgammonGeometry
{
    /// <summary>The board's proportions (height : width).</summary>
    public const double WideAspect = 0.72;
    /// <summary>Logical art width.</summary>
    public const int ArtWidth = 2000;
    /// <summary>Logical art height.</summary>
    public const int ArtHeight = 1440;
    /// <summary>Margin kept beside the board in a beside layout.</summary>
    private const double BesideMargin = 12;
    /// <summary>The narrowest side panel that still fits the turn control and score list.</summary>
    private const double PanelMinimum = 170;
    /// <summary>The widest side panel, so the board keeps most of the page.</summary>
    private const double PanelMaximum = 320;
    /// <summary>Width kept for the name cards along the top of a beside layout.</summary>
    public const double NamePanel = 290;
    /// <summary>Share of the board's length yielded to the side panel on a wide page.</summary>
    public const double BoardYield = 0.06;

    /// <summary>True for the sideways arrangement with the axes swapped.</summary>
    public bool Tall { get; }
    /// <summary>Drawn width.</summary>
    public double Width { get; }
    /// <summary>Drawn height.</summary>
    public double Height { get; }
    /// <summary>Logical width (the drawn height when tall).</summary>
    public double LogicalWidth { get; }
    /// <summary>Logical height (the drawn width when tall).</summary>
    public double LogicalHeight { get; }
    /// <summary>Wooden frame width.</summary>
    public double Frame { get; }
    /// <summary>Left frame edge.</summary>
    public double Left { get; }
    /// <summary>Right frame edge, before the tray.</summary>
    public double Right { get; }
    /// <summary>Top frame edge.</summary>
    public double Top { get; }
    /// <summary>Bottom frame edge.</summary>
    public double Bottom { get; }
    /// <summary>Bar strip left edge.</summary>
    public double BarX { get; }
    /// <summary>Bar strip width.</summary>
    public double BarWidth { get; }
    /// <summary>Width of one of the twelve point columns.</summary>
    public double Cell { get; }
    /// <summary>Depth of a triangle.</summary>
    public double PointHeight { get; }
    /// <summary>Bear-off tray left edge.</summary>
    public double TrayX { get; }
    /// <summary>Bear-off tray width.</summary>
    public double TrayWidth { get; }

    /// <summary>Geometry for a width by height at the given arrangement.</summary>
    private BackgammonGeometry(double width, double height, bool tall)
    {
        this.Tall = tall;
        this.Width = width;
        this.Height = height;
        var logicalWidth = this.LogicalWidth = tall ? height : width;
        var logicalHeight = this.LogicalHeight = tall ? width : height;
        this.Frame = Math.Max(6, Math.Min(logicalWidth, logicalHeight) * 0.035);
        var tray = logicalWidth * 0.075;
        this.Left = this.Frame;
        this.Right = logicalWidth - this.Frame - tray;
        this.Top = this.Frame;
        this.Bottom = logicalHeight - this.Frame;
        this.BarWidth = (this.Right - this.Left) * 0.07;
        var halfWidth = (this.Right - this.Left - this.BarWidth) / 2;
        this.BarX = this.Left + halfWidth;
        this.Cell = halfWidth / 6;
        this.PointHeight = (this.Bottom - this.Top) * 0.46;
        this.TrayX = this.Right + (this.Frame * 0.35);
        this.TrayWidth = tray - (this.Frame * 0.35);
    }

    /// <summary>Geometry for a width by height at the given arrangement.</summary>
    public static BackgammonGeometry Create(double width, double height, bool tall)
        => new(width, height, tall);

    /// <summary>The largest board that fits a width by height slot, at the board's proportions (height : width, 0.72).</summary>
    public static (double Width, double Height) Fit(double width, double height, bool tall)
    {
        if (tall)
        {
            var edge = Math.Min(width, height * WideAspect);
            return (edge, edge / WideAspect);
        }
        var side = Math.Min(width, height / WideAspect);
        return (side, side * WideAspect);
    }

    /// <summary>How a page should place its board in a column: the board fits the page width (at most 900) and the given space, and turns sideways when the space is clearly taller than wide.</summary>
    public static (double Width, double Height, bool Tall) Place(double pageWidth, double space)
    {
        var panel = Math.Min(pageWidth - 20, 900);
        var height = Math.Max(200, space);
        var tall = height > panel * 1.1;
        var (width, board) = Fit(panel, height, tall);
        return (width, board, tall);
    }

    /// <summary>The wide page's board placement beside a side panel: the panel's width, the board's edge across, and its length along; null when the page is too narrow or not clearly wider than tall.</summary>
    public static (double Panel, double Across, double Along)? Beside(double pageWidth, double pageHeight)
    {
        if (!(pageHeight > 0) || pageWidth < 520 || pageWidth < pageHeight * 1.25)
        {
            return null;
        }
        var panel = Math.Clamp(pageWidth * 0.25, PanelMinimum, 300);
        var across = Math.Min((pageHeight - BesideMargin) / WideAspect, pageWidth - panel - BesideMargin);
        across = Math.Min(across, Math.Max(pageWidth - NamePanel - BesideMargin, across * 0.94));
        return (Math.Min(pageWidth - across - BesideMargin, PanelMaximum), across, across * WideAspect);
    }

    /// <summary>Logical point to drawn point; the tall arrangement swaps the axes.</summary>
    public (double X, double Y) Map(double x, double y)
        => this.Tall ? (y, x) : (x, y);

    /// <summary>The logical slot expressed in drawn coordinates.</summary>
    public BoardBox Map(BoardBox logical)
        => this.Tall ? new BoardBox(logical.Y, logical.X, logical.Height, logical.Width) : logical;

    /// <summary>Drawn point to logical point (the inverse).</summary>
    public (double X, double Y) Unmap(double x, double y)
        => this.Tall ? (y, x) : (x, y);

    /// <summary>Rules point (1 to 24) to facing point, mirrored when flipped.</summary>
    public static int Facing(int point, bool flip)
        => flip ? 25 - point : point;

    /// <summary>True when the facing point draws from the top edge.</summary>
    public static bool OnTop(int number)
        => number > 12;

    /// <summary>Point column of a facing point (0 at the left edge, 11 at the right).</summary>
    public static int Column(int number)
        => number > 12 ? number - 13 : 12 - number;

    /// <summary>Logical box of facing point 1 to 24.</summary>
    public BoardBox LogicalPoint(int number)
    {
        var column = Column(number);
        return new BoardBox(
            this.Left + (column * this.Cell) + (column >= 6 ? this.BarWidth : 0),
            OnTop(number) ? this.Top : this.Bottom - this.PointHeight,
            this.Cell,
            this.PointHeight);
    }

    /// <summary>Drawn box of a rules point (1 to 24) after the optional flip.</summary>
    public BoardBox Point(int point, bool flip)
        => this.Map(this.LogicalPoint(Facing(point, flip)));

    /// <summary>Logical bar strip.</summary>
    public BoardBox LogicalBar
        => new(this.BarX, this.Top, this.BarWidth, this.Bottom - this.Top);

    /// <summary>Drawn bar strip.</summary>
    public BoardBox Bar
        => this.Map(this.LogicalBar);

    /// <summary>Logical bear-off strip.</summary>
    public BoardBox LogicalTray
        => new(this.TrayX, this.Top, this.TrayWidth, this.Bottom - this.Top);

    /// <summary>Drawn bear-off strip.</summary>
    public BoardBox Tray
        => this.Map(this.LogicalTray);

    /// <summary>Logical field of one of the two halves (0 left of the bar, otherwise right of it).</summary>
    public BoardBox LogicalField(int half)
        => half == 0
            ? new BoardBox(this.Left, this.Top, this.BarX - this.Left, this.Bottom - this.Top)
            : new BoardBox(this.BarX + this.BarWidth, this.Top, this.Right - this.BarX - this.BarWidth, this.Bottom - this.Top);

    /// <summary>Checker diameter: a little smaller than the cell, fitting on the triangle (five deep maximum).</summary>
    public double Checker
        => Math.Min(this.Cell * 0.92, this.PointHeight / 5.3);

    /// <summary>Center of one of the checkers of a drawn point (rules point, index from the board edge inward).</summary>
    public (double X, double Y) Stack(int point, bool flip, int index, int count, double diameter)
    {
        var number = Facing(point, flip);
        var box = this.LogicalPoint(number);
        var pitch = count <= 5 ? diameter * 0.96 : Math.Min(diameter * 0.96, (box.Height - diameter - 2) / (count - 1));
        var inset = (diameter / 2) + 2 + (index * pitch);
        return this.Map(
            box.CenterX,
            OnTop(number) ? box.Y + inset : box.Bottom - inset);
    }

    /// <summary>Center of a checker on the bar, below or above its middle.</summary>
    public (double X, double Y) BarSlot(bool lower, int index, double size)
    {
        const double Offset = 0.8;
        var face = (this.Top + this.Bottom) / 2;
        return this.Map(this.BarX + (this.BarWidth / 2), lower ? face + (size * Offset) + (index * size * Offset) : face - (size * Offset) - (index * size * Offset));
    }

    /// <summary>Height of a borne-off checker slice: a fifth of a checker, with fifteen slices fitting half of the tray.</summary>
    public double Slice
        => Math.Min(this.Checker * 0.2, ((this.Bottom - this.Top) / 2 - 6) / 15);

    /// <summary>Slice box in the tray: lower slices stack up from the bottom edge, upper ones down from the top edge.</summary>
    public BoardBox TraySlice(bool lower, int index)
    {
        var slice = this.Slice;
        var top = lower ? this.Bottom - 4 - ((index + 1) * slice) : this.Top + 4 + (index * slice);
        return this.Map(new BoardBox(this.TrayX + (this.TrayWidth * 0.12), top, this.TrayWidth * 0.76, slice - 0.8));
    }

    /// <summary>Navigation coordinates of a facing point in drawn space.</summary>
    public (int Column, int Row) Navigation(int number)
    {
        var row = OnTop(number) ? 0 : 1;
        var column = Column(number);
        return this.Tall ? (column, row) : (row, column);
    }

    /// <summary>Navigation coordinates of the bar strip.</summary>
    public (int Column, int Row) BarNavigation
        => this.Tall ? (6, 0) : (0, 6);

    /// <summary>Navigation coordinates of the bear-off strip.</summary>
    public (int Column, int Row) TrayNavigation
        => this.Tall ? (12, 1) : (1, 12);

    /// <summary>Board spot (0 bar, 25 tray, else facing point) under a drawn location, null when none.</summary>
    public int? At(double x, double y)
    {
        var (lx, ly) = this.Unmap(x, y);
        if (this.LogicalTray.Contains(lx, ly))
        {
            return 25;
        }
        var spine = new BoardBox(this.BarX, this.Top, this.BarWidth, this.Bottom - this.Top);
        if (spine.Contains(lx, ly))
        {
            return 0;
        }
        for (var n = 1; n <= 24; n++)
        {
            var box = this.LogicalPoint(n);
            var field = new BoardBox(box.X, OnTop(n) ? this.Top : (this.Top + this.Bottom) / 2, box.Width, (this.Bottom - this.Top) / 2);
            if (field.Contains(lx, ly))
            {
                return n;
            }
        }
        return null;
    }
}
