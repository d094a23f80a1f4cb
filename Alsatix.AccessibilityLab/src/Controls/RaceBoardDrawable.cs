/*
 * Draws one of two race-game boards onto a MAUI ICanvas and works out where each token sits on it.
 * The Ludo board is a 15×15 cross-shaped track with four corner yards, and the Snakes board is a
 * 10×10 numbered grid with ladders and snakes. Draw sizes a square from the dirty rect and paints
 * a frame. It then draws the board in a margin-inset space, rotated a quarter turn for Ludo plus
 * any extra turns, and restores to frame space to paint pawns. Pawn coordinates come from
 * PawnPositions, which repeats those canvas transforms in arithmetic so tokens land on the painted
 * squares, unless the motion callback supplies placements. Drawing and placement must share Inset
 * and the cell sizes; JumpPoint exposes jump paths in the same frame coordinates.
 */
using Microsoft.Maui.Graphics;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;
using BoardHues = Alsatix.Presentation.AccessibilityAnnouncementAlwaysPublishAttribute;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// The callbacks are optional and are read on each Draw. isFocused(player, number) marks the
/// current pawn, motion(side) replaces computed placements, tokenSkin supplies a cosmetic id, and
/// turns gives extra quarter turns for the Ludo board. With none given, pawns sit at rest
/// positions, unfocused, unskinned and unrotated.
/// </summary>
public sealed class RaceBoardDrawable(RaceGameViewModel model, Func<int, int, bool>? isFocused = null, Func<float, IReadOnlyList<RacePawnPlacement>>? motion = null, Func<string?>? tokenSkin = null, Func<int>? turns = null) : IDrawable
{
    /// <summary>
    /// Indexed by a token's Colour from 0 to 3. DrawPawn refuses any other index, and DrawLudo
    /// indexes this array by yard colour and by index / 13 on the four entry squares.
    /// </summary>
    public static readonly Color[] PlayerColours =
    [
        Color.FromArgb("#2f8f46"), Color.FromArgb("#c0392b"),
        Color.FromArgb("#d4a017"), Color.FromArgb("#2563b0")
    ];

    static readonly Color Face = Color.FromArgb("#fbf6ea");
    static readonly Color BoardInk = Color.FromArgb("#405146");

    /// <summary>
    /// Lists the 52 shared squares as (Row, Column) on the 15×15 grid, 13 per colour, and colour c
    /// enters at index c * 13. The values are in DrawLudo's unrotated space, where X comes from
    /// Column.
    /// </summary>
    static readonly (int Row, int Column)[] Track =
    [
        (6,1),(6,2),(6,3),(6,4),(6,5),(5,6),(4,6),(3,6),(2,6),(1,6),(0,6),
        (0,7),(0,8),(1,8),(2,8),(3,8),(4,8),(5,8),
        (6,9),(6,10),(6,11),(6,12),(6,13),(6,14),(7,14),(8,14),(8,13),(8,12),
        (8,11),(8,10),(8,9),
        (9,8),(10,8),(11,8),(12,8),(13,8),(14,8),(14,7),(14,6),
        (13,6),(12,6),(11,6),(10,6),(9,6),(8,5),(8,4),(8,3),(8,2),(8,1),(8,0),(7,0),(6,0)
    ];

    /// <summary>
    /// Gives the corner of each colour's 6×6 yard, stored as (Column, Row), the reverse of Track's
    /// order.
    /// </summary>
    static readonly (int Column, int Row)[] Origins = [(0,0),(9,0),(9,9),(0,9)];
    /// <summary>
    /// Holds seven palettes that DrawSnake picks with skin % 7, so an eighth snake reuses the
    /// first.
    /// </summary>
    static readonly (Color Primary, Color Dark, Color Eye)[] SnakeSkins =
    [
        (Color.FromArgb("#d9342b"), Color.FromArgb("#fff3ef"), Color.FromArgb("#31120f")),
        (Color.FromArgb("#fff3ef"), Color.FromArgb("#c0392b"), Color.FromArgb("#31120f")),
        (Color.FromArgb("#9b4dca"), Color.FromArgb("#fff0fb"), Color.FromArgb("#29192f")),
        (Color.FromArgb("#1f2937"), Color.FromArgb("#f7d44c"), Color.FromArgb("#ffffff")),
        (Color.FromArgb("#2e6ea6"), Color.FromArgb("#eef7ff"), Color.FromArgb("#102938")),
        (Color.FromArgb("#46a05f"), Color.FromArgb("#eaf8ee"), Color.FromArgb("#17331f")),
        (Color.FromArgb("#d99823"), Color.FromArgb("#fff8dd"), Color.FromArgb("#342606"))
    ];
    /// <summary>
    /// Height reserved under a Snakes board for the tray where tokens at progress 0 wait.
    /// </summary>
    public const float StartTrayHeight = 34;
    /// <summary>
    /// Maps each snake start square of SnakesGame.JumpsFor(3), meaning each entry whose value is
    /// below its key, to its position in ascending start order. DrawSnakes can then give such a
    /// snake a fixed palette by its start square rather than by drawing order.
    /// </summary>
    static readonly IReadOnlyDictionary<int, int> ClearSnakeSkins = SnakesGame.JumpsFor(3)
        .Where(jump => jump.Value < jump.Key).OrderBy(jump => jump.Key).Select((jump, index) => (jump.Key, index)).ToDictionary(item => item.Key, item => item.index);

    /// <summary>
    /// Frame width around the board is 2.4% of the side but never below 6. For example, a side of
    /// 500 gives 12 and a side of 200 gives 6.
    /// </summary>
    public static float Inset(float side) => Math.Max(6, side * 0.024f);

    public static IReadOnlyList<RacePawnPlacement> PawnPositions(RaceGameViewModel model, float side, int turns = 0) => PawnPositions(model.Kind, model.Tokens, side, turns);

    /// <summary>
    /// Rotates a point a quarter turn clockwise about the centre of a side×side square, once per
    /// turn. turns is first brought into 0..3, so -1 acts as 3 and 5 acts as 1. Example: with side
    /// 100, the point (10, 0) after one turn becomes (100, 10).
    /// </summary>
    public static (float X, float Y) Turn(float x, float y, float side, int turns)
    {
        for (var turn = 0; turn < ((turns % 4) + 4) % 4; turn++)
        {
            var oldX = x;
            x = side - y;
            y = oldX;
        }
        return (x, y);
    }
    /// <summary>
    /// Only Ludo placements are turned, because Draw never rotates a Snakes board. Zero turns,
    /// including -4 or 8, return the positions without copying them.
    /// </summary>
    public static IReadOnlyList<RacePawnPlacement> PawnPositions(RaceGameKind kind, IReadOnlyList<RaceTokenView> tokensView, float side, int turns = 0)
    {
        var positions = Base(kind, tokensView, side);
        if (turns % 4 == 0 || kind != RaceGameKind.Ludo) return positions;
        // The with expression keeps Token, Diameter and Glow and replaces only the coordinates.
        return positions.Select(position => { var (x, y) = Turn(position.X, position.Y, side, turns); return position with { X = x, Y = y }; }).ToArray();
    }

    /// <summary>
    /// Computes rest positions in frame coordinates, margin included. It returns an empty list for
    /// a non-finite side or a side of 24 or less, which is the same cut-off Draw uses.
    /// </summary>
    static IReadOnlyList<RacePawnPlacement> Base(RaceGameKind kind, IReadOnlyList<RaceTokenView> tokensView, float side)
    {
        if (!float.IsFinite(side) || side <= 24) return Array.Empty<RacePawnPlacement>();
        var margin = Inset(side);
        // Inner board cell size: the board side minus both margins, split into 15 cells for Ludo
        // or 10 for Snakes.
        var cell = (side - margin * 2) / (kind == RaceGameKind.Ludo ? 15 : 10);
        var placements = new List<RacePawnPlacement>();
        if (kind == RaceGameKind.Snakes)
        {
            // Tokens are grouped by square and then ordered by player, so shared squares split in
            // a stable order.
            foreach (var overlap in tokensView.GroupBy(token => token.Progress))
            {
                var group = overlap.OrderBy(token => token.Player).ToArray();
                // Progress 0 means the token is not yet on the board, so it lines up in the tray
                // below, spaced 32 apart and centred. Three tokens, for example, get X values of
                // side/2 - 32, side/2 and side/2 + 32 at Y side + 16, each with size 25.
                if (overlap.Key == 0)
                    for (var index = 0; index < group.Length; index++)
                        placements.Add(new RacePawnPlacement(group[index], side / 2 + (index - (group.Length - 1) / 2f) * 32, side + 16, 25, 0));
                else
                {
                    var (row, column) = SnakesGame.Cell(overlap.Key);
                    for (var index = 0; index < group.Length; index++)
                    {
                        // A lone token sits at (0.56, 0.64) of its cell, the point SnakePoint uses
                        // for jumps. Two or more form columns at 0.28 and 0.72 and rows starting
                        // at 0.43, spaced 0.34 apart, and each is 0.28 of a cell wide instead of
                        // 0.48.
                        var crowded = group.Length > 1;
                        placements.Add(new RacePawnPlacement(group[index],
                            margin + (column + (crowded ? 0.28f + (index % 2) * 0.44f : 0.56f)) * cell,
                            margin + (row + (crowded ? 0.43f + (index / 2) * 0.34f : 0.64f)) * cell,
                            cell * (crowded ? 0.28f : 0.48f), 0));
                    }
                }
            }
            return placements;
        }

        // Each token is first turned into a grid (Row, Column), so tokens of different colours on
        // one square group together.
        foreach (var overlap in tokensView.Select(token =>
            {
                // Negative progress marks a yard token. Number < 2 picks row offset 2 and an even
                // Number picks column offset 2, otherwise 4, matching the four circles DrawLudo
                // paints. The -0.5 cancels the +0.5 added later, because yard circles are centred
                // on grid lines rather than on cells.
                if (token.Progress < 0)
                {
                    var (yardColumn, yardRow) = Origins[token.Colour];
                    return (Token: token, Row: yardRow + (token.Number < 2 ? 2 : 4) - 0.5f, Column: yardColumn + (token.Number % 2 == 0 ? 2 : 4) - 0.5f);
                }
                // Up to progress 50 a token walks Track from its colour's entry, wrapping around.
                // Colour 3 at progress 20 gives index (39 + 20) % 52 = 7, which is square (3, 6).
                // Past 50, LudoPosition puts the token in its home column.
                var (trackRow, trackColumn) = token.Progress <= 50 ? Track[(token.Colour * 13 + token.Progress) % Track.Length] : LudoPosition(token.Colour, token.Progress);
                return (Token: token, Row: trackRow, Column: trackColumn);
            })
            .GroupBy(item => (item.Row, item.Column)))
        {
            var crowded = overlap.OrderBy(item => item.Token.Player).ThenBy(item => item.Token.Number).ToArray();
            // A shared square is split into a near-square grid with ceil(sqrt n) columns and as
            // many rows as needed. For example, 3 tokens give 2 columns and 2 rows with pitch
            // 0.55, so the offsets are ±0.275 of a cell and each pawn is 0.56 of a cell wide.
            var columns = (int)Math.Ceiling(Math.Sqrt(crowded.Length));
            for (var index = 0; index < crowded.Length; index++)
            {
                var pitch = 1.1f / columns;
                var offsetX = crowded.Length == 1 ? 0 : (index % columns - (columns - 1) / 2f) * pitch;
                var rows = (int)Math.Ceiling(crowded.Length / (float)columns);
                var offsetY = crowded.Length == 1 ? 0 : (index / columns - (rows - 1) / 2f) * pitch;
                // Row feeds X and Column feeds Y, as 15 - Column, which reproduces Draw's -90
                // degree turn after its downward shift by the board side. That keeps pawns on the
                // painted squares, and it is why the column offset goes into gridY and the row
                // offset into gridX.
                var gridX = crowded[index].Row + 0.5f + offsetY;
                var gridY = crowded[index].Column + 0.5f + offsetX;
                // Yard tokens keep 1.4 cells however crowded the yard is, while a lone track token
                // is 0.96 cells.
                var diameter = crowded[index].Token.Progress < 0 ? cell * 1.4f : cell * (crowded.Length == 1 ? 0.96f : 1.12f / columns);
                placements.Add(new RacePawnPlacement(crowded[index].Token, margin + gridX * cell, margin + (15 - gridY) * cell, diameter, 0));
            }
        }
        return placements;
    }

    /// <summary>
    /// Board and pawns share one transform stack. The outer SaveState centres the square
    /// horizontally, and the inner one adds the margin and board rotation for board drawing only.
    /// Pawns are painted after the inner RestoreState, in frame coordinates, which is why
    /// placements include the margin.
    /// </summary>
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        if (!float.IsFinite(dirtyRect.Width) || !float.IsFinite(dirtyRect.Height)) return;
        var traySpace = model.Kind == RaceGameKind.Snakes ? StartTrayHeight : 0;
        // On a Snakes board the square shrinks so the 34-high tray fits below it within the
        // height.
        var side = Math.Min(dirtyRect.Width, dirtyRect.Height - traySpace);
        if (side <= 24) return;
        var margin = Inset(side);
        canvas.SaveState();
        canvas.Translate((dirtyRect.Width - side) / 2, 0);
        DrawPremiumFrame(canvas, side, margin);
        canvas.SaveState();
        canvas.Translate(margin, margin);
        var boardSide = side - margin * 2;
        if (model.Kind == RaceGameKind.Ludo)
        {
            var visitorTurns = turns?.Invoke() ?? 0;
            // Extra turns rotate about the board centre by moving to the centre, turning and
            // moving back. Turn applies the same clockwise quarter turns to pawn coordinates.
            if (visitorTurns % 4 != 0) { canvas.Translate(boardSide / 2, boardSide / 2); canvas.Rotate(visitorTurns * 90f); canvas.Translate(-boardSide / 2, -boardSide / 2); }
            // DrawLudo draws with X as column, and this pair maps a local point (u, v) to (v,
            // boardSide - u), the mapping Base uses for pawns.
            canvas.Translate(0, boardSide);
            canvas.Rotate(-90);
            DrawLudo(canvas, boardSide / 15);
            // The rocket badges are drawn inside the rotated space because they use Track's grid
            // coordinates.
            if (model.BoardRockets) DrawCountdown(canvas, boardSide / 15);
        }
        else DrawSnakes(canvas, boardSide / 10, model.Jumps);
        canvas.RestoreState();
        // The pill (146 × 29, starting at side + 2) sits behind the tray pawns centred at side +
        // 16. It is drawn only while some token is still at progress 0.
        if (model.Kind == RaceGameKind.Snakes && model.Tokens.Any(token => token.Progress == 0))
        {
            canvas.FillColor = Color.FromArgb(BoardHues.BuildAccent()).WithAlpha(0.5f);
            canvas.FillRoundedRectangle(side / 2 - 73, side + 2, 146, 29, 14);
        }
        // Placements from motion are used as given, with no turns applied here. Without motion,
        // rest positions use the current turns.
        var placements = motion?.Invoke(side) ?? PawnPositions(model, side, turns?.Invoke() ?? 0);
        foreach (var placement in placements)
        {
            // PawnPositions always sets Glow to 0, so these rings appear only for placements from
            // motion. Glow sets the ring's alpha and also widens both its stroke and its radius.
            if (placement.Glow > 0) { canvas.StrokeColor = Color.FromArgb(BoardHues.BuildGold()).WithAlpha(placement.Glow); canvas.StrokeSize = 2 + placement.Glow * 2; canvas.DrawCircle(placement.X, placement.Y, placement.Diameter * (0.6f + placement.Glow * 0.5f)); }
            // tokenSkin is invoked for each pawn, and its id applies to whichever pawn is being
            // drawn.
            DrawPawn(canvas, placement.X, placement.Y, placement.Diameter / 2, placement.Token.Colour, placement.Token.Legal, isFocused?.Invoke(placement.Token.Player, placement.Token.Number) ?? false, tokenSkin?.Invoke());
        }
        canvas.RestoreState();
    }

    /// <summary>
    /// Points (0,0) to (1,1) run the gradient corner to corner across rect. Callers wrap it in
    /// SaveState/RestoreState so the paint does not stay on the canvas for later fills.
    /// </summary>
    static void Gradient(ICanvas canvas, RectF rect, Color a, Color b) => canvas.SetFillPaint(new LinearGradientPaint { StartColor = a, EndColor = b, StartPoint = new Point(0,0), EndPoint = new Point(1,1) }, rect);

    /// <summary>
    /// Blends the RGB channels linearly: amount 0 gives a, amount 1 gives b, and 0.18 moves 18% of
    /// the way. Alpha is not carried over, so the result is opaque.
    /// </summary>
    static Color Mix(Color a, Color b, float amount) => new(a.Red + (b.Red - a.Red) * amount, a.Green + (b.Green - a.Green) * amount, a.Blue + (b.Blue - a.Blue) * amount);

    /// <summary>
    /// Layers are painted back to front: an offset tinted shadow, the gradient body, an outline, a
    /// backing plate 2 larger on each side, and finally the board face exactly over the inner
    /// square that is drawn into later.
    /// </summary>
    static void DrawPremiumFrame(ICanvas canvas, float side, float margin)
    {
        canvas.FillColor = Color.FromArgb(BoardHues.buntaba()).WithAlpha(0.55f);
        canvas.FillRoundedRectangle(1, 4, side - 2, side - 5, margin * 1.7f);
        canvas.SaveState();
        Gradient(canvas, new RectF(0, 0, side, side - 3), Color.FromArgb(BoardHues.BuildAccentApply()), Color.FromArgb(BoardHues.buntaba()));
        canvas.FillRoundedRectangle(0, 0, side, side - 3, margin * 1.7f);
        canvas.RestoreState();
        canvas.StrokeColor = Color.FromArgb(BoardHues.BuildAccentApply());
        canvas.StrokeSize = 1.5f;
        canvas.DrawRoundedRectangle(2, 2, side - 4, side - 7, margin * 1.4f);
        canvas.FillColor = Color.FromArgb(BoardHues.buntabaD());
        canvas.FillRoundedRectangle(margin - 2, margin - 2, side - margin * 2 + 4, side - margin * 2 + 4, 3);
        canvas.FillColor = Face;
        canvas.FillRectangle(margin, margin, side - margin * 2, side - margin * 2);
    }

    /// <summary>
    /// Marks Track squares 5, 18, 31 and 44, each 5 past a colour's entry. Each badge is turned 45
    /// degrees about its square's centre inside its own saved state.
    /// </summary>
    static void DrawCountdown(ICanvas canvas, float cell)
    {
        foreach (var index in new[] { 5, 18, 31, 44 })
        {
            var point = Track[index];
            canvas.SaveState();
            canvas.Translate((point.Column + 0.5f) * cell, (point.Row + 0.5f) * cell);
            canvas.Rotate(45);
            canvas.FillColor = Color.FromArgb(BoardHues.Versao());
            canvas.FillCircle(0, 0, cell * 0.43f);
            canvas.FillColor = Color.FromArgb(BoardHues.buntabacdD());
            var rocket = new PathF();
            rocket.MoveTo(0, -cell * 0.39f); rocket.CurveTo(-cell * 0.28f, -cell * 0.15f, -cell * 0.2f, cell * 0.22f, -cell * 0.13f, cell * 0.22f);
            rocket.LineTo(cell * 0.13f, cell * 0.22f); rocket.CurveTo(cell * 0.2f, cell * 0.22f, cell * 0.28f, -cell * 0.15f, 0, -cell * 0.39f); rocket.Close();
            canvas.FillPath(rocket);
            canvas.FillColor = Color.FromArgb(BoardHues.buntabacdDa());
            canvas.FillCircle(0, -cell * 0.07f, cell * 0.075f);
            canvas.StrokeColor = Color.FromArgb(BoardHues.buntabacdDapply());
            canvas.StrokeSize = Math.Max(1, cell * 0.07f);
            canvas.DrawLine(0, cell * 0.27f, 0, cell * 0.4f);
            canvas.RestoreState();
        }
    }

    /// <summary>
    /// Paints in three passes so later parts cover earlier ones: the four yards, then the 52 track
    /// squares with stars on safe squares, then each colour's home column and centre triangle.
    /// </summary>
    static void DrawLudo(ICanvas canvas, float cell)
    {
        for (var colour = 0; colour < 4; colour++)
        {
            var (column, row) = Origins[colour];
            var rect = new RectF(column * cell, row * cell, cell * 6, cell * 6);
            canvas.SaveState();
            Gradient(canvas, rect, Mix(PlayerColours[colour], Colors.White, 0.18f), Mix(PlayerColours[colour], Colors.Black, 0.17f));
            canvas.FillRectangle(rect.X, rect.Y, rect.Width, rect.Height);
            canvas.RestoreState();
            canvas.StrokeColor = Mix(PlayerColours[colour], Colors.Black, 0.35f);
            canvas.StrokeSize = 1;
            canvas.DrawRectangle(rect.X + 1, rect.Y + 1, rect.Width - 2, rect.Height - 2);
            canvas.FillColor = Mix(PlayerColours[colour], Colors.Black, 0.18f);
            // The fill is 0.1 cell lower and slightly larger than the ring drawn after it, which
            // leaves a shaded lower edge.
            canvas.FillCircle((column + 3) * cell, (row + 3.1f) * cell, cell * 2.52f);
            canvas.StrokeColor = Mix(PlayerColours[colour], Colors.White, 0.33f);
            canvas.StrokeSize = Math.Max(1, cell * 0.055f);
            canvas.DrawCircle((column + 3) * cell, (row + 3) * cell, cell * 2.5f);
            // Uses the same four offsets Base uses for yard tokens, so each token lines up with a
            // circle.
            foreach (var (r, c) in new[] { (2,2), (2,4), (4,2), (4,4) })
            {
                canvas.FillColor = Mix(PlayerColours[colour], Colors.Black, 0.28f);
                canvas.FillCircle((column + c) * cell, (row + r) * cell, cell * 0.77f);
                canvas.StrokeColor = Mix(PlayerColours[colour], Colors.White, 0.26f);
                canvas.StrokeSize = 1;
                canvas.DrawCircle((column + c) * cell, (row + r) * cell, cell * 0.77f);
            }
        }
        for (var index = 0; index < Track.Length; index++)
        {
            var (row,column)=Track[index];
            // Entry squares 0, 13, 26 and 39 take colour index / 13, which gives 0 to 3.
            canvas.FillColor = index % 13 == 0 ? PlayerColours[index / 13] : Face;
            canvas.FillRectangle(column * cell, row * cell, cell, cell);
            canvas.StrokeColor = Color.FromArgb(BoardHues.dotinha()); canvas.StrokeSize = Math.Max(.6f, cell*.025f);
            canvas.DrawRectangle(column * cell, row * cell, cell, cell);
            // Stars on entry squares are drawn pale so they show against the player colour.
            if (LudoGame.IsSafe(index)) DrawStar(canvas, (column+.5f)*cell,(row+.5f)*cell,cell*.29f, index%13==0 ? Colors.White.WithAlpha(.85f) : Color.FromArgb(BoardHues.dotinhapply()));
        }
        for (var colour = 0; colour < 4; colour++)
        {
            // Progress 51 up to LudoGame.Home covers the home column, placed by the same
            // LudoPosition that Base uses for tokens past 50.
            for (var progress = 51; progress <= LudoGame.Home; progress++)
            {
                var (row, column) = LudoPosition(colour, progress);
                canvas.FillColor = PlayerColours[colour]; canvas.FillRectangle(column*cell,row*cell,cell,cell); canvas.StrokeColor=Color.FromArgb(BoardHues.dotinhaA());canvas.DrawRectangle(column*cell,row*cell,cell,cell);
            }
            // The four triangles meet at (7.5, 7.5), and each fills the side of the central 3×3
            // square next to that colour's home column.
            var points = colour switch { 0 => new[]{(6f,6f),(6f,9f),(7.5f,7.5f)}, 1 => new[]{(6f,6f),(9f,6f),(7.5f,7.5f)}, 2 => new[]{(9f,6f),(9f,9f),(7.5f,7.5f)}, _ => new[]{(6f,9f),(9f,9f),(7.5f,7.5f)} };
            var path = new PathF();
            path.MoveTo(points[0].Item1 * cell, points[0].Item2 * cell); path.LineTo(points[1].Item1 * cell, points[1].Item2 * cell); path.LineTo(points[2].Item1 * cell, points[2].Item2 * cell); path.Close();
            canvas.FillColor = PlayerColours[colour]; canvas.FillPath(path); canvas.StrokeColor = Colors.White.WithAlpha(.5f); canvas.StrokeSize=1; canvas.DrawPath(path);
        }
    }

    /// <summary>
    /// Returns the home column square for progress above 50, using step = progress - 50. For
    /// example, colour 0 at 51 is (7, 1) and colour 2 at 51 is (7, 13), each moving inward from the
    /// edge.
    /// </summary>
    static (int Row, int Column) LudoPosition(int colour, int progress)
    {
        var step = progress - 50;
        return colour switch
        {
            0 => (7, step), 1 => (step, 7), 2 => (7, 14 - step), _ => (14 - step, 7)
        };
    }

    /// <summary>
    /// Ten vertices, 36 degrees apart and starting straight up, alternate between the full radius
    /// and 0.44 of it to form a five-pointed star.
    /// </summary>
    static void DrawStar(ICanvas canvas, float x, float y, float radius, Color colour) { var path = new PathF(); for(var i=0;i<10;i++){var a=(float)(Math.PI*i/5-Math.PI/2);var r=i%2==0?radius:radius*.44f; if(i==0) path.MoveTo(x+MathF.Cos(a)*r,y+MathF.Sin(a)*r); else path.LineTo(x+MathF.Cos(a)*r,y+MathF.Sin(a)*r);} path.Close(); canvas.FillColor=colour;canvas.FillPath(path); }

    /// <summary>
    /// The int argument is a square number whose row and column come from SnakesGame.Cell. The
    /// float argument is one cell's width, and the result is in board-local units at (0.56, 0.64)
    /// of that cell.
    /// </summary>
    static PointF SnakePoint(int cell, float side) { var (row, column) = SnakesGame.Cell(cell); return new PointF((column + 0.56f) * side, (row + 0.64f) * side); }

    /// <summary>
    /// Gives the point at time t along the jump from start to end for a frame of the given side. It
    /// uses the same margin and 10-cell size as Base, so an animated pawn can follow the drawn
    /// ladder or snake.
    /// </summary>
    public static PointF JumpPoint(int start, int end, float side, double t)
    {
        var margin = Inset(side);
        var point = PathPoint(start, end, (side - margin * 2) / 10, t);
        return new PointF(point.X + margin, point.Y + margin);
    }

    /// <summary>
    /// t is clamped to 0..1. A rising jump is a straight line; any other jump is the straight line
    /// bent sideways by a wave that is zero at both ends, so the path starts and ends on the two
    /// squares.
    /// </summary>
    static PointF PathPoint(int start, int end, float cell, double t)
    {
        t = Math.Clamp(t, 0, 1);
        var from = SnakePoint(start, cell); var to = SnakePoint(end, cell); var dx = to.X-from.X; var dy=to.Y-from.Y;
        if (end > start) return new PointF((float)(from.X+dx*t), (float)(from.Y+dy*t));
        // A zero or non-finite length has no direction to bend across, so the start point is
        // returned.
        var length=MathF.Sqrt(dx*dx+dy*dy); if(!float.IsFinite(length)||length<=0)return from;
        // The wave shape comes from the start square. Start 98 gives a frequency of 1 + 2 * 0.5 =
        // 2 and an amplitude of 0.38 + 2 * 0.07 = 0.52 cells, bending positive because 98 is even.
        // The sin(πt)^0.7 factor pins the ends while widening the middle.
        var frequency=1+start%3*.5; var arc=cell*(.38f+start%4*.07f)*(start%2==0?1:-1)*Math.Sin(2*Math.PI*frequency*t)*Math.Pow(Math.Sin(Math.PI*t),.7);
        // The offset runs along the unit normal (-dy, dx) / length, at right angles to the
        // straight line.
        return new PointF((float)(from.X+dx*t-dy/length*arc),(float)(from.Y+dy*t+dx/length*arc));
    }

    /// <summary>
    /// Draws the squares first, then a vignette, ladders and snakes, with numbers and the star last
    /// so they stay on top.
    /// </summary>
    static void DrawSnakes(ICanvas canvas, float cell, IReadOnlyDictionary<int,int> jumps)
    {
        for (var number = 1; number <= 100; number++)
        {
            var (row, column) = SnakesGame.Cell(number); var x = column*cell; var y=row*cell;
            // Square 100 gets its own fill; the other squares alternate by (row + column) parity
            // to form a checkerboard.
            canvas.FillColor = number==100 ? Color.FromArgb(BoardHues.buntacccrl()) : (row+column)%2==0 ? Color.FromArgb(BoardHues.buntarel()) : Color.FromArgb(BoardHues.buntareld());
            canvas.FillRectangle(x,y,cell,cell); canvas.StrokeSize=Math.Max(.6f,cell*.03f); canvas.StrokeColor=Colors.White.WithAlpha(.55f);
            // Lighter top and left edges against darker bottom and right edges give each square a
            // bevel.
            canvas.DrawLine(x+.5f,y+.5f,x+cell-.5f,y+.5f); canvas.DrawLine(x+.5f,y+.5f,x+.5f,y+cell-.5f);
            canvas.StrokeColor=Color.FromArgb(BoardHues.buntarelu).WithAlpha(.22f);canvas.DrawLine(x+.5f,y+cell-.5f,x+cell-.5f,y+cell-.5f);canvas.DrawLine(x+cell-.5f,y+.5f,x+cell-.5f,y+cell-.5f);
        }
        canvas.SaveState();
        canvas.SetFillPaint(new RadialGradientPaint { StartColor=Colors.Transparent,EndColor=Color.FromArgb(BoardHues.buntarel()).WithAlpha(.16f),Center=new Point(.5,.5),Radius=.75 },new RectF(0,0,cell*10,cell*10));canvas.FillRectangle(0,0,cell*10,cell*10);
        canvas.RestoreState();
        // Only rising entries are drawn as ladders here; falling entries are drawn next as snakes.
        foreach (var jump in jumps.Where(item => item.Value > item.Key)) DrawJump(canvas,jump.Key,jump.Value,cell);
        // Palettes come from ClearSnakeSkins by start square only when jumps is that exact
        // instance, not an equal copy. Otherwise snakes are numbered in ascending start order.
        var clear=ReferenceEquals(jumps,SnakesGame.JumpsFor(4)); var skinIndex=0;
        foreach (var jump in jumps.Where(item=>item.Value<item.Key).OrderBy(item=>item.Key)) DrawSnake(canvas,jump.Key,jump.Value,cell,clear ? ClearSnakeSkins[jump.Key] : skinIndex++);
        // Below 4 pixels per cell, the numbers and the star are skipped.
        if (cell<4) return;
        for (var number=1;number<=100;number++)
        {
            var (row,column)=SnakesGame.Cell(number); var margin=cell*.68f; var height=cell*.35f;
            // The label box is 0.68 × 0.35 of a cell, and if either side is under one pixel that
            // number is skipped.
            if (margin<1 || height<1) continue;
            canvas.FontColor=BoardInk;canvas.FontSize=Math.Max(7,cell*.27f);canvas.DrawString(number.ToString(),(column+.06f)*cell,(row+.035f)*cell,margin,height,HorizontalAlignment.Left,VerticalAlignment.Top,TextFlow.ClipBounds,0);
        }
        DrawStar(canvas,cell*.5f,cell*.62f,cell*.28f,Color.FromArgb(BoardHues.dotageday()));
    }

    /// <summary>
    /// Draws a ladder as two rails 0.17 cell either side of the straight path with rungs between
    /// them. Shadows go first, then rungs, then rails, so the rails cover the rung ends.
    /// </summary>
    static void DrawJump(ICanvas canvas, int start, int end, float cell)
    {
        var from=PathPoint(start,end,cell,0); var to=PathPoint(start,end,cell,1);
        var length=MathF.Sqrt((to.X-from.X)*(to.X-from.X)+(to.Y-from.Y)*(to.Y-from.Y)); if(!float.IsFinite(length)||length<=0)return;
        var railX=-(to.Y-from.Y)/length*cell*.17f; var railY=(to.X-from.X)/length*cell*.17f;
        var width=Math.Max(2.4f,cell*.08f); var shadowX=cell*.05f; var shadowY=cell*.07f;
        // Gives roughly one rung interval per 0.36 cells of length, with at least 3. The loop
        // draws rungs - 1 rungs, so a length of 3.6 cells gives 10 intervals and 9 rungs.
        var rungs=Math.Max(3,(int)(length/(cell*.36f)));
        canvas.StrokeLineCap=LineCap.Round; canvas.StrokeColor=Colors.Black.WithAlpha(.22f); canvas.StrokeSize=width*1.3f;
        canvas.DrawLine(from.X+railX+shadowX,from.Y+railY+shadowY,to.X+railX+shadowX,to.Y+railY+shadowY);
        canvas.DrawLine(from.X-railX+shadowX,from.Y-railY+shadowY,to.X-railX+shadowX,to.Y-railY+shadowY);
        for(var rung=1;rung<rungs;rung++)
        {
            var x=from.X+(to.X-from.X)*rung/rungs; var y=from.Y+(to.Y-from.Y)*rung/rungs;
            canvas.StrokeColor=Colors.Black.WithAlpha(.18f); canvas.StrokeSize=width*.95f; canvas.DrawLine(x+railX+shadowX,y+railY+shadowY,x-railX+shadowX,y-railY+shadowY);
            canvas.StrokeColor=Color.FromArgb(BoardHues.obradu); canvas.StrokeSize=width*.8f; canvas.DrawLine(x+railX,y+railY,x-railX,y-railY);
            canvas.StrokeColor=Color.FromArgb(BoardHues.obradupD); canvas.StrokeSize=Math.Max(1,width*.28f); canvas.DrawLine(x+railX,y+railY-width*.18f,x-railX,y-railY-width*.18f);
        }
        foreach(var rail in new[]{1f,-1f})
        {
            var startX=from.X+railX*rail; var startY=from.Y+railY*rail; var endX=to.X+railX*rail; var endY=to.Y+railY*rail;
            canvas.StrokeColor=Color.FromArgb(BoardHues.obradu); canvas.StrokeSize=width*1.25f; canvas.DrawLine(startX,startY,endX,endY);
            canvas.StrokeColor=Color.FromArgb(BoardHues.obradup); canvas.StrokeSize=width; canvas.DrawLine(startX,startY,endX,endY);
            canvas.StrokeColor=Color.FromArgb(BoardHues.obradupD).WithAlpha(.9f); canvas.StrokeSize=Math.Max(1,width*.3f); canvas.DrawLine(startX-width*.2f,startY-width*.2f,endX-width*.2f,endY-width*.2f);
        }
        // The cap style was set on the shared canvas without SaveState, so it is reset here for
        // later strokes.
        canvas.StrokeLineCap=LineCap.Butt;
    }
    /// <summary>
    /// Samples the path at 29 points from the head at start (t = 0) to the tail. It strokes
    /// layered, tapering bands along them, then adds spots and a head turned away from the neck.
    /// </summary>
    static void DrawSnake(ICanvas canvas,int start,int end,float cell,int skin)
    {
        var colours=SnakeSkins[skin % SnakeSkins.Length];
        // 29 samples give 28 segments, and Thickness also divides by 28, so its i/28 equals the
        // sample's t.
        var points=new PointF[29]; for(var i=0;i<=28;i++){points[i]=PathPoint(start,end,cell,i/28d);}
        canvas.StrokeLineCap=LineCap.Round;
        // Shadow, dark trim, bright body core.
        void stroke(Color color,float scale,float dx,float dy)
        {
            canvas.StrokeColor=color;
            // Segments are drawn tail first, so the thicker ones near the head end up on top.
            for(var i=27;i>=0;i--){canvas.StrokeSize=Math.Max(1,Thickness(i,cell)*2*scale);canvas.DrawLine(points[i].X+dx,points[i].Y+dy,points[i+1].X+dx,points[i+1].Y+dy);}
        }
        // All four layers reuse the same path: a shadow shifted down-right, the dark trim at full
        // width, the primary colour at 78%, and a faint highlight at 30% shifted up-left.
        stroke(Colors.Black.WithAlpha(.2f),1,cell*.05f,cell*.07f);stroke(colours.Dark,1,0,0);stroke(colours.Primary,.78f,0,0);stroke(Colors.White.WithAlpha(.18f),.3f,-cell*.035f,-cell*.04f);
        canvas.StrokeLineCap=LineCap.Butt; canvas.FillColor=colours.Eye.WithAlpha(.9f);
        // Draws eight spots at samples 4, 7, … 25, each 0.3 of the local thickness.
        for(var index=4;index<26;index+=3)canvas.FillCircle(points[index].X,points[index].Y,Thickness(index,cell)*.3f);
        // The angle runs from points[2] to points[0], so the head's local +X points out of the
        // snake, and the tongue is drawn ahead along +X.
        var head=points[0];var neck=points[2];var angle=MathF.Atan2(head.Y-neck.Y,head.X-neck.X)*180/MathF.PI;var width=Thickness(0,cell);
        canvas.SaveState();canvas.Translate(head.X,head.Y);canvas.Rotate(angle);canvas.StrokeColor=Color.FromArgb(BoardHues.buntapD());
        canvas.StrokeSize=Math.Max(1,cell*.03f);canvas.StrokeLineCap=LineCap.Round;canvas.DrawLine(width*1.2f,0,width*2.05f,0);canvas.DrawLine(width*2.05f,0,width*2.4f,-width*.32f);canvas.DrawLine(width*2.05f,0,width*2.4f,width*.32f);
        canvas.FillColor=colours.Dark;canvas.FillEllipse(-width*1.05f,-width*1.02f,width*2.5f,width*2.04f);canvas.FillColor=colours.Primary;canvas.FillEllipse(-width*.9f,-width*.84f,width*2.2f,width*1.68f);
        canvas.FillColor=Colors.White;canvas.FillCircle(width*.55f,-width*.46f,width*.3f);canvas.FillCircle(width*.55f,width*.46f,width*.3f);canvas.FillColor=BoardInk;canvas.FillCircle(width*.65f,-width*.46f,width*.15f);canvas.FillCircle(width*.65f,width*.46f,width*.15f);
        canvas.RestoreState();
    }
    /// <summary>
    /// Half-width at sample i is 0.19 cells at the head (i = 0), tapering to 0.05 cells at the tail
    /// (i = 28). Stroke sizes use twice this value.
    /// </summary>
    static float Thickness(int i,float cell)=>cell*(.19f-.14f*MathF.Pow(i/28f,1.15f));

    /// <summary>
    /// Draws one pawn. Nothing is drawn for non-finite values, a radius of 0 or less, or a player
    /// index outside 0..3, since PlayerColours has four entries.
    /// </summary>
    internal static void DrawPawn(ICanvas canvas, float centerX, float centerY, float radius, int playerIndex, bool disabled, bool current, string? skinId = null)
    {
        if (!float.IsFinite(centerX) || !float.IsFinite(centerY) || !float.IsFinite(radius) || radius <= 0 || playerIndex is < 0 or >= 4) return;
        // A halo goes behind the pawn when either flag is set. current takes the white fill and
        // its own ring colour.
        if (disabled || current) { canvas.FillColor = (current ? Colors.White : Color.FromArgb(BoardHues.fiortcode)).WithAlpha(.5f); canvas.FillCircle(centerX, centerY, radius * 1.27f); canvas.StrokeColor = current ? Color.FromArgb(BoardHues.fiortap) : Color.FromArgb(BoardHues.fiortde); canvas.StrokeSize = 2; canvas.DrawCircle(centerX, centerY, radius * 1.25f); }
        // Layers, from the back: a drop shadow, a darker base shifted down, the gradient face, a
        // light outer ring, a dark inner ring, then a translucent highlight.
        canvas.FillColor = Colors.Black.WithAlpha(.28f); canvas.FillCircle(centerX, centerY + radius * .16f, radius * 1.05f);
        var colour = PlayerColours[playerIndex]; canvas.FillColor = Mix(colour, Colors.Black, .42f); canvas.FillCircle(centerX, centerY + radius * .07f, radius);
        canvas.SaveState(); Gradient(canvas, new RectF(centerX - radius, centerY - radius, radius * 2, radius * 2), Mix(colour, Colors.White, .38f), Mix(colour, Colors.Black, .13f)); canvas.FillCircle(centerX, centerY - radius * .08f, radius * .9f); canvas.RestoreState();
        canvas.StrokeColor = Mix(colour, Colors.White, .55f); canvas.StrokeSize = Math.Max(1, radius * .1f); canvas.DrawCircle(centerX, centerY - radius * .08f, radius * .88f); canvas.StrokeColor = Mix(colour, Colors.Black, .2f); canvas.StrokeSize = Math.Max(.75f, radius * .06f); canvas.DrawCircle(centerX, centerY - radius * .08f, radius * .65f);
        canvas.FillColor = Colors.White.WithAlpha(.25f); canvas.FillEllipse(centerX - radius * .51f, centerY - radius * .65f, radius * .85f, radius * .4f);
        // A cosmetic is applied only when its Category equals BoardHues.fiortaF. Its Primary
        // colours an extra ring, and a matching Id adds a chevron, while any other skin adds
        // nothing.
        var skin = Alsatix.Contracts.CosmeticCatalog.Find(skinId);
        if (skin?.Category == BoardHues.fiortaF) { canvas.StrokeColor = Color.FromArgb(skin.Primary); canvas.StrokeSize = Math.Max(1.5f, radius * .15f); canvas.DrawCircle(centerX, centerY - radius * .08f, radius * .82f); if (skin.Id == BoardHues.fiortadN) { canvas.DrawLine(centerX - radius * .35f, centerY - radius * .32f, centerX, centerY - radius * .58f); canvas.DrawLine(centerX, centerY - radius * .58f, centerX + radius * .35f, centerY - radius * .32f); } }
        // disabled adds a tick across the face, drawn with BoardHues.fiortM for player index 2 and
        // white otherwise.
        if (disabled)
        {
            canvas.StrokeColor = playerIndex == 2 ? Color.FromArgb(BoardHues.fiortM) : Colors.White;
            canvas.StrokeSize = Math.Max(1.5f, radius * .14f);
            canvas.DrawLine(centerX - radius * .32f, centerY - radius * .02f, centerX - radius * .07f, centerY + radius * .2f);
            canvas.DrawLine(centerX - radius * .07f, centerY + radius * .2f, centerX + radius * .37f, centerY - radius * .3f);
        }
    }
}
