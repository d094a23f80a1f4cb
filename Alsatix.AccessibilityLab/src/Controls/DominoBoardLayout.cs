/*
 * Computes pixel placements for domino tiles under several layouts: a single column (Portrait), a
 * cross of four arms around a spinner (FourArms), a centred line that folds back at the frame
 * edges (Classic), and a serpentine grid (Create, which Fit scales and the count-based Portrait
 * rotates). Each result carries the scaled tile size, the gap and one rectangle per tile, with a
 * BoardPosition holding the rounded centre as row then column. FourArms reuses Create for each arm
 * and rotates it into place. Classic repeatedly builds candidate layouts with Build, tests them
 * with Fits, then translates the winner with Move or MoveToOrigin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Controls;

public static class DominoBoardLayout
{
    /// <summary>
    /// Stacks the pieces top to bottom in board order. Non-doubles stand upright at 46 by 100
    /// logical units, doubles lie across at 100 by 46, and 6 units separate tiles, all multiplied
    /// by one scale.
    /// </summary>
    public static DominoBoardLayoutResult Portrait(
        IReadOnlyList<PlacedDomino> board,
        double width,
        double height,
        bool magnified = false)
    {
        if (!double.IsFinite(width) || width <= 0 || !double.IsFinite(height) || height <= 0)
            throw new ArgumentOutOfRangeException(nameof(width));
        // Example: three pieces with one double give 100 + 46 + 100 + 2 × 6 = 258 units of run
        // length. The breadth is 100 as soon as any double is present, else 46.
        double runLength = board.Sum(e => e.Left == e.Right ? 46d : 100d) + Math.Max(0, board.Count - 1) * 6d;
        double runBreadth = board.Any(e => e.Left == e.Right) ? 100d : 46d;
        // Unmagnified, the scale fits the breadth into the width and the run into the height,
        // capped at 0.66; width 300 and height 600 give min(0.66, 3, 2.33) = 0.66. Magnified uses
        // a fixed 1.1 and can overflow the area. Math.Max guards the empty board, whose run length
        // is 0.
        double scale = magnified ? 1.1d : Math.Min(0.66d, Math.Min(width / runBreadth, height / Math.Max(1d, runLength)));
        var tiles = new List<DominoBoardPlacement>();
        double offset = 0d;
        for (int index = 0; index < board.Count; index++)
        {
            bool vertical = board[index].Left != board[index].Right;
            double tileWidth = (vertical ? 46d : 100d) * scale;
            double tileHeight = (vertical ? 100d : 46d) * scale;
            // Centres each tile across the column, so narrow upright tiles are inset by (breadth −
            // width) / 2 when a double widens the column.
            double crossOffset = (runBreadth * scale - tileWidth) / 2d;
            // Position holds the tile centre as row (distance down the run) then column (middle of
            // the breadth), rounded to whole units.
            tiles.Add(new DominoBoardPlacement(
                index,
                new BoardPosition((int)Math.Round(offset + tileHeight / 2d), (int)Math.Round(runBreadth * scale / 2d)),
                false,
                crossOffset,
                offset,
                tileWidth,
                tileHeight,
                vertical));
            offset += tileHeight + 6d * scale;
        }
        return new DominoBoardLayoutResult(1, board.Count, 100d * scale, 46d * scale, 6d * scale, tiles);
    }

    /// <summary>
    /// Lays the main line horizontally through the spinner, which sits at the origin as a 44 by 100
    /// upright tile. Pieces whose Arm is Up or Down go out vertically from it. Without a spinner
    /// the method falls back to Portrait.
    /// </summary>
    public static DominoBoardLayoutResult FourArms(
        IReadOnlyList<PlacedDomino> board,
        double width,
        double height,
        bool magnified = false)
    {
        if (!double.IsFinite(width) || width <= 0 || !double.IsFinite(height) || height <= 0)
            throw new ArgumentOutOfRangeException(nameof(width));
        // FirstOrDefault on a tuple yields a default tuple whose piece is null when no spinner
        // exists, and the next check relies on that.
        var spinnerIndex = board
            .Select((piece, index) => (piece, index))
            .FirstOrDefault(item => item.piece.IsSpinner);
        if (spinnerIndex.piece is null)
            return Portrait(board, width, height, magnified);

        // Only pieces with no Arm belong to the main line. spinnerPosition is measured within this
        // filtered list, while the stored indexes still refer to the full board.
        var indexed = board.Select((piece, index) => (piece, index)).Where(p => p.piece.Arm is null).ToArray();
        int spinnerPosition = Array.FindIndex(indexed, p => p.piece.IsSpinner);
        var raw = new List<DominoBoardPlacement>
        {
            new(spinnerIndex.index, default, false, -22d, -50d, 44d, 100d, true)
        };

        // Lays the given board indexes out as a Create serpentine with 100 by 44 tiles, gap 5 and
        // width 410, which gives three columns per row. It then rotates that local layout into one
        // of four directions: 0 east, 1 south (positive Y), 2 west, 3 north.
        void Add(IEnumerable<int> source, int direction, bool horizontal)
        {
            var indexes = source.ToArray();
            if (indexes.Length == 0)
                return;
            var side = Create(indexes.Length, 410d, 100d, 44d, 5d);
            // The start offset from the spinner centre is 27 (its half-width 22 plus the gap 5) on
            // the horizontal arms and 55 (its half-height 50 plus 5) on the vertical ones.
            int offset = direction % 2 == 0 ? 27 : 55;
            foreach (DominoBoardPlacement tile in side.Tiles)
            {
                double localX = tile.X + offset;
                // Subtracting 22, half the tile height, centres the first serpentine row on the
                // arm's axis.
                double localY = tile.Y - 22d;
                double localW = tile.Width;
                double localH = tile.Height;
                double x, y, width, height;
                // Each case maps the local rectangle by a quarter-turn or half-turn about the
                // origin. The odd directions swap width and height, and subtracting the extent
                // keeps X and Y at the rectangle's top-left corner after the flip.
                switch (direction)
                {
                    case 0:
                        (x, y, width, height) = (localX, localY, localW, localH);
                        break;
                    case 1:
                        (x, y, width, height) = (-localY - localH, localX, localH, localW);
                        break;
                    case 2:
                        (x, y, width, height) = (-localX - localW, -localY - localH, localW, localH);
                        break;
                    default:
                        (x, y, width, height) = (localY, -localX - localW, localH, localW);
                        break;
                }
                // The face flag XORs three terms: Create's own row reversal, the horizontal flag
                // (set only for the west arm), and a rotation term that is set for the half-turn
                // and, depending on orientation, for the quarter-turns. Changing any term inverts
                // ReverseFace for every tile on that arm.
                bool reverseFace = tile.ReverseFace ^ horizontal ^
                    (direction == 2 || (direction == 1 && tile.IsVertical) || (direction == 3 && !tile.IsVertical));
                raw.Add(new DominoBoardPlacement(indexes[tile.Index], default, reverseFace, x, y, width, height,
                    direction % 2 == 0 ? tile.IsVertical : !tile.IsVertical));
            }
        }

        // The west arm takes the main-line pieces before the spinner in reverse, so the piece
        // nearest the spinner is placed first. The east arm takes the pieces after it in order.
        Add(indexed.Take(spinnerPosition).Reverse().Select(p => p.index), 2, true);
        Add(indexed.Skip(spinnerPosition + 1).Select(p => p.index), 0, false);
        // Up and Down arm pieces come from the whole board in board order and go north (3) and
        // south (1).
        Add(board.Select((piece, index) => (piece, index)).Where(p => p.piece.Arm == DominoEnd.Up).Select(p => p.index), 3, false);
        Add(board.Select((piece, index) => (piece, index)).Where(p => p.piece.Arm == DominoEnd.Down).Select(p => p.index), 1, false);

        // Raw coordinates are centred on the spinner and can be negative. Subtracting the minima
        // moves the content's top-left corner to zero before scaling.
        double minimumX = raw.Min(p => p.X), minimumY = raw.Min(p => p.Y);
        double contentWidth = raw.Max(p => p.X + p.Width) - minimumX;
        double contentHeight = raw.Max(p => p.Y + p.Height) - minimumY;
        // The scale fits the whole cross into the area, capped at 0.72; magnified uses a fixed
        // 1.35 whatever the area. A spinner with no other pieces measures 44 by 100, giving
        // min(0.72, width/44, height/100).
        double scale = magnified ? 1.35d : Math.Min(0.72d, Math.Min(width / contentWidth, height / contentHeight));
        // CenterX and CenterY are read from the unmodified record, so the Position centre is
        // shifted and scaled exactly like the rectangle.
        DominoBoardPlacement[] tiles = raw.Select(p => p with
        {
            X = (p.X - minimumX) * scale,
            Y = (p.Y - minimumY) * scale,
            Width = p.Width * scale,
            Height = p.Height * scale,
            Position = new BoardPosition((int)Math.Round((p.CenterY - minimumY) * scale), (int)Math.Round((p.CenterX - minimumX) * scale)),
        }).ToArray();
        return new DominoBoardLayoutResult(3, 0, 100d * scale, 44d * scale, 5d * scale, tiles);
    }

    /// <summary>
    /// Lays the board as a line centred on the opening piece that folds back at the frame edges,
    /// choosing the largest tile length up to 72 that fits. When width is at least height the run
    /// goes across; otherwise the tiles are built in run space and transposed by Move.
    /// </summary>
    public static DominoBoardLayoutResult Classic(
        IReadOnlyList<PlacedDomino> board,
        int? openingTileId,
        double width,
        double height,
        bool magnified = false)
    {
        if (!double.IsFinite(width) || width <= 0 || !double.IsFinite(height) || height <= 0)
            throw new ArgumentOutOfRangeException(nameof(width));
        var empty = new DominoBoardLayoutResult(0, 0, 0d, 0d, 0d, Array.Empty<DominoBoardPlacement>())
        {
            FrameWidth = width,
            FrameHeight = height,
        };
        // An empty board returns no tiles but still reports the frame size.
        if (board.Count == 0) return empty;

        // Places the known opening piece. A replayed/test board can lack that
        // opening; only then do we fall back to the middle list index.
        int spinnerIndex = openingTileId is int id
            ? Math.Max(-1, board.ToList().FindIndex(piece => piece.TileId == id))
            : -1;
        // FindIndex returns -1 for an absent id, which leads here. Five pieces give index 2; four
        // pieces also give 2, the later of the two middle pieces.
        if (spinnerIndex < 0) spinnerIndex = board.Count / 2;
        // along is true for landscape or square frames. Run and cross then mean width and height,
        // and they swap for portrait frames.
        bool along = width >= height;
        double frameRun = along ? width : height;
        double frameCross = along ? height : width;
        // Magnified skips fitting. The length is fixed at 84, the run is at least 84 × 4.4 = 369.6
        // and the cross extent is effectively unbounded, so Build centres on zero across and
        // MoveToOrigin grows the frame to the content.
        if (magnified)
            return MoveToOrigin(Build(board, spinnerIndex, 84d, Math.Max(frameRun, 84d * 4.4d), double.MaxValue / 4d), along, 84d, width, height);
        // The starting length lets at least 4.4 lengths fit along the run and 2.6 across; an 800
        // by 400 frame gives min(72, 181.8, 153.8) = 72.
        double length = Math.Min(72d, Math.Min(frameRun / 4.4d, frameCross / 2.6d));
        // Each failed attempt shrinks the length by 6%, for at most 40 attempts and never below
        // 26. Starting from 72, the length drops under that floor after 17 attempts.
        for (int attempt = 0; attempt < 40 && length >= 26d; attempt++, length *= 0.94d)
        {
            var laid = Build(board, spinnerIndex, length, frameRun, frameCross);
            if (Fits(laid, frameRun, frameCross))
                return Move(laid, along, length, width, height);
        }
        // When nothing fits, the 26-length layout is built without a cross limit and the frame is
        // enlarged to hold it, so the result can exceed the supplied size.
        return MoveToOrigin(Build(board, spinnerIndex, 26d, Math.Max(frameRun, 26d * 4.4d), double.MaxValue / 4d), along, 26d, width, height);
    }

    /// <summary>
    /// Builds the line in run space, with X along the run and Y across it. The spinner is centred,
    /// then PlaceArm lays the later pieces rightwards turning down and the earlier pieces leftwards
    /// turning up. Tiles are listed in placement order, not board order.
    /// </summary>
    private static List<RunTile> Build(
        IReadOnlyList<PlacedDomino> board,
        int spinnerIndex,
        double length,
        double run,
        double frameCross)
    {
        // Tiles are length by half-length. The gap is 3.5% of length but never below 1.5, so 2.52
        // at length 72. A run or cross at or above MaxValue/8 marks an unbounded axis, which is
        // centred on 0 instead of its middle.
        double shortSide = length / 2d,
               gap = Math.Max(1.5d, length * 0.035d),
               centre = run >= double.MaxValue / 8d ? 0d : run / 2d,
               centreY = frameCross >= double.MaxValue / 8d ? 0d : frameCross / 2d;
        var tiles = new List<RunTile>(board.Count);
        PlacedDomino spinner = board[spinnerIndex];
        bool spinnerVertical = spinner.Left == spinner.Right;
        double spinnerWidth = spinnerVertical ? shortSide : length;
        double spinnerHeight = spinnerVertical ? length : shortSide;
        tiles.Add(new(spinnerIndex, centre - spinnerWidth / 2d, centreY - spinnerHeight / 2d, spinnerWidth, spinnerHeight, spinnerVertical, false));

        // cursor is the leading edge of the next tile on the run, and cross is the run's centre
        // line. A turn uses two upright tiles stacked in bendDirection, after which the run
        // reverses direction.
        void PlaceArm(IEnumerable<int> indexes, bool outer, double origin, int direction, int bendDirection)
        {
            double cursor = origin, cross = centreY;
            bool bent = false;
            double bendStart = 0d, neckX = 0d;
            foreach (int index in indexes)
            {
                PlacedDomino piece = board[index];
                bool vertical = piece.Left == piece.Right;
                // The second turn tile sits one length plus gap further in bendDirection, at the
                // same X. The new run's centre line lies half a short side in from this tile's far
                // end.
                if (bent)
                {
                    double y = bendDirection > 0 ? neckX + length + gap : neckX - length - gap;
                    tiles.Add(new(index, bendStart, y, shortSide, length, true, false));
                    cross = bendDirection > 0 ? y + length - shortSide / 2d : y + shortSide / 2d;
                    direction = -direction;
                    bent = false;
                    // After reversing, the cursor starts one gap beyond the turn column, on the
                    // side the run now heads.
                    cursor = direction < 0 ? bendStart - gap : bendStart + shortSide + gap;
                    continue;
                }
                double tileWidth = vertical ? shortSide : length;
                double tileHeight = vertical ? length : shortSide;
                // A run tile is accepted only if it leaves shortSide plus gap before the run edge,
                // which is the room a turn column needs. Leftward runs keep the same margin above
                // 0.
                bool fitsRun = direction > 0
                    ? cursor + tileWidth <= run - (shortSide + gap)
                    : cursor - tileWidth >= shortSide + gap;
                if (fitsRun)
                {
                    // Non-doubles are flagged reversed on every other run, starting with the first
                    // run after a turn: rightward runs on the outer (earlier) arm, leftward runs
                    // on the inner one.
                    bool reverse = outer ? direction > 0 : direction < 0;
                    tiles.Add(new(index, direction > 0 ? cursor : cursor - tileWidth,
                        cross - tileHeight / 2d, tileWidth, tileHeight, vertical,
                        reverse && !vertical));
                    cursor += direction * (tileWidth + gap);
                }
                else
                {
                    // The first turn tile stands at the cursor and reaches from the current line
                    // into bendDirection. With bendDirection 1, its top is half a short side above
                    // the centre line.
                    bendStart = direction > 0 ? cursor : cursor - shortSide;
                    neckX = bendDirection > 0 ? cross - shortSide / 2d : cross + shortSide / 2d - length;
                    tiles.Add(new(index, bendStart, neckX, shortSide, length, true, false));
                    bent = true;
                }
            }
        }

        // The later pieces start at the spinner's right edge with direction and bend both 1. The
        // earlier pieces go in reverse index order from its left edge with both −1, so the two
        // arms turn to opposite sides. A zero-count Range handles a spinner at either end.
        PlaceArm(Enumerable.Range(spinnerIndex + 1, board.Count - spinnerIndex - 1), false,
            centre + spinnerWidth / 2d + gap, 1, 1);
        PlaceArm(Enumerable.Range(0, spinnerIndex).Reverse(), true,
            centre - spinnerWidth / 2d - gap, -1, -1);
        return tiles;
    }

    /// <summary>
    /// Rejects a layout if any tile leaves the width by height box, or if any two tiles overlap by
    /// more than 0.001 on both axes; tiles that merely touch pass. The pair check is quadratic in
    /// the tile count.
    /// </summary>
    private static bool Fits(IReadOnlyList<RunTile> tiles, double width, double height)
    {
        foreach (var t in tiles)
            if (t.X < -0.001 || t.Y < -0.001 || t.X + t.W > width + 0.001 || t.Y + t.H > height + 0.001)
                return false;
        for (int a = 0; a < tiles.Count; a++)
            for (int b = a + 1; b < tiles.Count; b++)
            {
                double x = Math.Min(tiles[a].X + tiles[a].W, tiles[b].X + tiles[b].W) - Math.Max(tiles[a].X, tiles[b].X);
                double y = Math.Min(tiles[a].Y + tiles[a].H, tiles[b].Y + tiles[b].H) - Math.Max(tiles[a].Y, tiles[b].Y);
                if (x > 0.001 && y > 0.001) return false;
            }
        return true;
    }

    /// <summary>
    /// A rectangle in run space. Upright marks a tile standing across the run, and Reverse carries
    /// the face flip through to the placement.
    /// </summary>
    private readonly record struct RunTile(int Index, double X, double Y, double W, double H, bool Upright, bool Reverse);

    /// <summary>
    /// Returns tiles in board index order. For portrait frames it transposes each rectangle and
    /// flips Upright, so the run goes down the screen. Position is always the screen centre as row
    /// then column, and the gap is recomputed with Build's formula.
    /// </summary>
    private static DominoBoardLayoutResult Move(List<RunTile> tiles, bool along, double length, double width, double height)
    {
        var moved = tiles.OrderBy(t => t.Index).Select(t => !along
            ? new DominoBoardPlacement(t.Index, new BoardPosition((int)Math.Round(t.X + t.W / 2d), (int)Math.Round(t.Y + t.H / 2d)),
                t.Reverse, t.Y, t.X, t.H, t.W, !t.Upright)
            : new DominoBoardPlacement(t.Index, new BoardPosition((int)Math.Round(t.Y + t.H / 2d), (int)Math.Round(t.X + t.W / 2d)),
                t.Reverse, t.X, t.Y, t.W, t.H, t.Upright)).ToArray();
        return new DominoBoardLayoutResult(0, 0, length, length / 2d, Math.Max(1.5d, length * 0.035d), moved)
        {
            FrameWidth = width,
            FrameHeight = height,
        };
    }

    /// <summary>
    /// Shifts the content so its smallest X and Y are zero. The reported frame is at least the
    /// supplied size and at least the content, with run extent mapped to width when along and to
    /// height otherwise.
    /// </summary>
    private static DominoBoardLayoutResult MoveToOrigin(List<RunTile> tiles, bool along, double length, double width, double height)
    {
        double minX = tiles.Min(t => t.X), minY = tiles.Min(t => t.Y);
        var moved = tiles.Select(t => t with { X = t.X - minX, Y = t.Y - minY }).ToList();
        double right = moved.Max(t => t.X + t.W), bottom = moved.Max(t => t.Y + t.H);
        return Move(moved, along, length, width, height) with { FrameWidth = Math.Max(width, along ? right : bottom), FrameHeight = Math.Max(height, along ? bottom : right) };
    }

    /// <summary>
    /// Fits a serpentine into the area with width and height exchanged, then turns it a quarter
    /// clockwise. A point (x, y) maps to (layout height − y, x), so rows become columns running
    /// down.
    /// </summary>
    public static DominoBoardLayoutResult Portrait(int tileCount, double width, double height)
    {
        var layout = Fit(tileCount, height, width);
        // Width and height swap along with the orientation flag, and tiles that were vertical get
        // their face flag inverted.
        var tiles = layout.Tiles.Select(t => t with
        {
            X = layout.Height - t.Y - t.Height,
            Y = t.X,
            Width = t.Height,
            Height = t.Width,
            IsVertical = !t.IsVertical,
            ReverseFace = t.ReverseFace ^ t.IsVertical,
            Position = new BoardPosition((int)Math.Round(t.CenterX), (int)Math.Round(layout.Height - t.CenterY)),
        }).ToArray();
        return new DominoBoardLayoutResult(layout.Rows, layout.Columns, layout.TileWidth, layout.TileHeight, layout.Gap, tiles);
    }

    /// <summary>
    /// Searches for the largest scale, at most 0.72, at which Create's logical layout of 100 by 44
    /// tiles with gap 5 fits both dimensions. It then scales every rectangle and Position by that
    /// factor.
    /// </summary>
    public static DominoBoardLayoutResult Fit(int tileCount, double availableWidth, double availableHeight)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(tileCount);
        if (!double.IsFinite(availableWidth) || availableWidth <= 0)
            throw new ArgumentOutOfRangeException(nameof(availableWidth));
        if (!double.IsFinite(availableHeight) || availableHeight <= 0)
            throw new ArgumentOutOfRangeException(nameof(availableHeight));

        // Example: a 360 by 400 area starts at min(0.72, 3.6, 9.09) = 0.72.
        double scale = Math.Min(0.72, Math.Min(availableWidth / 100d, availableHeight / 44d));
        // Normally one iteration is enough. The extra iterations absorb rounding
        // when the minimum readable tile width dictates fewer actual columns.
        for (int iteration = 0; iteration < 200; iteration++)
        {
            // The logical width grows as the scale shrinks but never falls below Create's 240
            // minimum. Each miss cuts the scale by 4%, and 200 misses end in the exception below.
            var logical = Create(tileCount, Math.Max(240d, availableWidth / scale), 100d, 44d, 5d);
            if (logical.Width * scale <= availableWidth + 0.001 &&
                logical.Height * scale <= availableHeight + 0.001)
            {
                var tiles = logical.Tiles.Select(t => t with
                {
                    X = t.X * scale,
                    Y = t.Y * scale,
                    Width = t.Width * scale,
                    Height = t.Height * scale,
                    Position = new BoardPosition((int)Math.Round(t.Position.Row * scale), (int)Math.Round(t.Position.Column * scale)),
                }).ToArray();
                return new DominoBoardLayoutResult(logical.Columns, logical.Rows,
                    logical.TileWidth * scale, logical.TileHeight * scale, logical.Gap * scale, tiles);
            }
            scale *= 0.96;
        }
        throw new InvalidOperationException("Domino board cannot fit the supplied area.");
    }

    /// <summary>
    /// Lays tiles as a serpentine of horizontal rows joined by upright elbow tiles at alternating
    /// ends, in unscaled units. Every tile, elbows included, takes the next index.
    /// </summary>
    public static DominoBoardLayoutResult Create(
        int tileCount,
        double availableWidth,
        double tileWidth = 104d,
        double tileHeight = 48d,
        double gap = 2d)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(tileCount);
        if (!double.IsFinite(availableWidth) || availableWidth < 240d)
            throw new ArgumentOutOfRangeException(nameof(availableWidth));
        if (!double.IsFinite(tileWidth) || tileWidth <= 0)
            throw new ArgumentOutOfRangeException(nameof(tileWidth));
        // A width of at least twice the height keeps rows apart: rows advance by width − height,
        // which is then no less than the row height.
        if (!double.IsFinite(tileHeight) || tileHeight <= 0 || tileWidth < 2 * tileHeight)
            throw new ArgumentOutOfRangeException(nameof(tileHeight), "Tile width must be at least twice its height.");
        if (!double.IsFinite(gap) || gap < 0)
            throw new ArgumentOutOfRangeException(nameof(gap));

        // One elbow width plus gap is reserved on each side. A width of 600 with 104 by 48 tiles
        // and gap 2 gives floor((600 − 100 + 2) / 106) = 4 columns.
        int columns = (int)Math.Floor(
            (availableWidth - 2 * (tileHeight + gap) + gap) / (tileWidth + gap));
        if (columns < 1)
            throw new ArgumentOutOfRangeException(nameof(availableWidth), "Available width is smaller than one tile.");
        // A wider surface settles at the readable one-run-length ceiling.
        columns = Math.Min(columns, 8);

        var tiles = new List<DominoBoardPlacement>(tileCount);
        double runLength = columns * tileWidth + (columns - 1) * gap;
        int row = 0;
        double elbowAdvance = tileWidth - tileHeight;

        void Add(double x, double y, double width, double height, bool vertical, bool reverse) =>
            tiles.Add(new DominoBoardPlacement(tiles.Count, default, reverse, x, y, width, height, vertical));

        while (tiles.Count < tileCount)
        {
            // Row 0 fills in ascending X; odd rows fill in descending X and mark their tiles
            // reversed.
            bool leftToRight = row % 2 != 0;
            for (int slot = 0; slot < columns && tiles.Count < tileCount; slot++)
            {
                int column = leftToRight ? columns - 1 - slot : slot;
                Add(tileHeight + gap + column * (tileWidth + gap), row * elbowAdvance,
                    tileWidth, tileHeight, false, leftToRight);
            }
            // An elbow follows a row only while tiles remain: at the right edge after even rows
            // and at X 0 after odd rows. It stands at the row's Y, so its lower end lines up with
            // the next row's bottom edge.
            if (tiles.Count < tileCount)
                Add(leftToRight ? 0d : tileHeight + gap + runLength + gap,
                    row * elbowAdvance, tileHeight, tileWidth, true, false);
            row++;
        }

        // Without an odd-row elbow nothing occupies X 0, so all tiles shift left to start there.
        // With no tiles the minimum is skipped.
        double minimumX = tiles.Count == 0 ? 0d : tiles.Min(t => t.X);
        // Position uses the row centre line Y + tileHeight / 2 for every tile, elbows included,
        // together with the shifted horizontal centre.
        var offsetTiles = tiles.Select(t => t with
        {
            X = t.X - minimumX,
            Position = new BoardPosition((int)Math.Round(t.Y + tileHeight / 2d), (int)Math.Round(t.CenterX - minimumX)),
        }).ToArray();
        // row counts every started row, so it is 0 when there are no tiles.
        return new DominoBoardLayoutResult(columns, row, tileWidth, tileHeight, gap,
            Array.AsReadOnly(offsetTiles));
    }
}
