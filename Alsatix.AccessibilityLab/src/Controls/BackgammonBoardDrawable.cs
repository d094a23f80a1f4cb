using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Graphics;
using Alsatix.Contracts;
using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Controls;

// Draws the backgammon board: frame, alternating points, checkers stacked
// per point with a count once a stack passes five, the bar, and a tray for
// borne-off pieces. Geometry and hit-testing live in BackgammonGeometry, so
// this drawable and the component's tap/drop handling always agree.
internal sealed class BackgammonBoardDrawable(
    Func<BackgammonView?> view,
    // The point the local player has selected, if any: 0 the bar,
    // 25 the tray.
    Func<int?> selected,
    // Whether a point carries the component's keyboard focus.
    Func<int, bool> focused,
    // The board orientation, captured once by the component that draws
    // this board. White and black still mean themselves; only the rows swap.
    Func<bool> flipped,
    // This board's in-flight animation, supplied by the component - null
    // whenever the board is still.
    Func<BackgammonFlight?> flight,
    // The local player's legal moves.
    Func<IReadOnlyList<BackgammonMove>> legalMoves,
    Func<bool> tall,
    // The component's in-progress drag relative to this board, if any:
    // From 0 the bar.
    Func<BackgammonDrag?>? drag = null,
    // A tap's move, travelling to where it lands: To a point number,
    // 25 for a bear-off.
    Func<BackgammonLanding?>? landing = null) : IDrawable
{
    private const float Corner = 14;

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        float width = dirtyRect.Width;
        float height = dirtyRect.Height;
        // A negative or non-finite rect must not reach RoundRectangle.
        if (!float.IsFinite(width) || !float.IsFinite(height) ||
            width < 60 || height < 40) return;

        var geometry = BackgammonGeometry.Create(width, height, tall());
        bool flip = flipped();
        DrawFrame(canvas, geometry, width, height);

        // The view is presented as received; this drawable never derives a
        // point count from checkers and never falls back to a standard position.
        var v = view();
        if (v is not { }) return;
        // A tap's move travelling to its resting place. While it is held,
        // nothing is offered as legal or selected.
        var held = landing?.Invoke();
        var legal = held is { } ? Array.Empty<BackgammonMove>() : legalMoves();
        int? chosen = held is { } ? null : selected();
        float cell = (float)geometry.Checker;
        var moving = flight();
        var dragging = drag?.Invoke();
        for (int point = 1; point <= 24; point++)
        {
            int count = Math.Abs(v.Points[point - 1]);
            bool white = v.Points[point - 1] > 0;
            // A checker in flight is not yet painted at the point it is
            // travelling to.
            if (moving is { ToBar: false } advance && advance.Move.To == point)
                count = Math.Max(0, count - 1);
            // One checker leaves its point while it is being held,
            // so it does not count in two places at once.
            if (dragging?.From == point || held?.From == point)
                count = Math.Max(0, count - 1);
            // The source point's top checker glows only while nothing is
            // selected or held.
            bool source = chosen is null && dragging is null &&
                legal.Any(m => m.From == point);
            bool destination = chosen == point && dragging is null;
            int[]? lockedPoints = v.Locked;
            int locked = lockedPoints is { Length: 24 }
                ? lockedPoints[point - 1]
                : -1;
            if (held is { } arriving && arriving.To == point)
            {
                // An opponent's blot the arriving move hits is replaced by
                // the arriving checker; with locks stated it shows as locked.
                bool incoming = v.CurrentPlayer == 0;
                if (count > 0 && white != incoming)
                {
                    if (v.Locked is { Length: 24 })
                        locked = white ? 0 : 1;
                    count = 0;
                }
                count++;
                white = incoming;
            }
            int topsInPlay = locked >= 0 ? 1 : 0;
            int slots = count + topsInPlay;
            if (topsInPlay == 1)
            {
                var at = Pt(geometry.Stack(point, flip, 0, slots, cell));
                // A locked checker, drawn at the bottom of the stack with a
                // lock ring painted over it.
                DrawChecker(canvas, at.X, at.Y, cell, locked == 0);
                canvas.StrokeColor = Color.FromArgb(GameStyle.BoardCheckerLockStrokeRgb);
                canvas.StrokeSize = 2.4f;
                canvas.DrawCircle(at.X, at.Y, cell * 0.5f);
            }
            for (int checker = 0; checker < count; checker++)
            {
                var at = Pt(geometry.Stack(point, flip,
                    checker + topsInPlay, slots, cell));
                bool top = checker == count - 1;
                bool pressed = top && destination;
                // The selected top checker lifts toward its own side of the
                // board; the stack beneath stays flat.
                float lift = pressed ? cell * 0.12f : 0;
                var away = BoardSide(geometry, point, flip);
                DrawChecker(canvas,
                    at.X + away.X * lift,
                    at.Y + away.Y * lift,
                    cell, white,
                    top && source,
                    top && destination,
                    pressed ? 0.35f : 0);
            }
            if (count > 5)
            {
                DrawTens(canvas, Pt(
                    geometry.Stack(point, flip,
                        slots - 1, slots, cell)),
                    cell, count, white);
            }
            // A target on each point the selected or held checker can
            // move to, brighter when the held checker is over it.
            int? from = dragging is { } ? dragging.From : chosen;
            if (from is { } origin
                && legal.Any(m => m.From == origin && m.To == point))
            {
                DrawTarget(canvas,
                    Pt(geometry.Stack(point, flip, Math.Min(count, 6),
                        Math.Max(count + 1, 1), cell)), cell,
                    dragging is { } &&
                        PointAt(geometry, dragging.X, dragging.Y, flip) == point);
            }
            // The component's focus drawn as its own board cell.
            if (focused(point))
            {
                var box = geometry.Point(point, flip);
                canvas.StrokeColor = Colors.White;
                canvas.StrokeSize = 2.5f;
                canvas.DrawRoundedRectangle(
                    (float)box.X + 1, (float)box.Y + 1,
                    (float)box.Width - 2, (float)box.Height - 2, 6);
            }
        }
        DrawBar(canvas, geometry, v, cell, flip,
            chosen == 0 && dragging is null,
            chosen is null && dragging is null && legal.Any(m => m.From == 0),
            moving, dragging, held);
        int? off = dragging is { } ? dragging.From : chosen;
        DrawTray(canvas, geometry, v, flip,
            tray: off is { } start && legal.Any(m =>
                m.From == start && m.To == 25),
            bearing: held?.To == 25);

        // A checker travelling between its origin and its destination.
        if (moving is { } transit)
            DrawChecker(canvas, geometry, v, transit, cell, flip);

        // A held checker over everything, larger and fully lifted.
        if (dragging is { } carried)
        {
            bool white = carried.From == 0
                ? v.CurrentPlayer == 0
                : v.Points[carried.From - 1] > 0;
            DrawChecker(canvas, (float)carried.X, (float)carried.Y,
                cell * 1.14f, white, false, true, lift: 1);
        }
    }

    // Coordinates cross from BackgammonGeometry as primitives so the board
    // layout carries no Graphics dependency.
    private static PointF Pt((double X, double Y) p) => new((float)p.X, (float)p.Y);

    // The point under a pointer, in the game's numbering for the given
    // orientation; the bar (0) and the tray (25) are returned as they are.
    public static int? PointAt(
        BackgammonGeometry geometry, double x, double y, bool south)
    {
        int? n = geometry.At(x, y);
        return n is { } p
            && p is not 0 and not 25
            ? BackgammonGeometry.Facing(p, south)
            : n;
    }

    // The direction a point's lifted checker moves: toward the row it sits
    // in - vertical on a wide board, horizontal on a tall one.
    private static PointF BoardSide(
        BackgammonGeometry g, int point, bool flip)
    {
        bool west = BackgammonGeometry.OnTop(BackgammonGeometry.Facing(point, flip));
        return g.Tall
            ? new PointF(west ? 1 : -1, 0)
            : new PointF(0, west ? 1 : -1);
    }

    // A soft shadow under the rounded board, then the supplied board art
    // clipped to the rounded rect, or the flat rendering when no art is
    // available.
    private static void DrawFrame(
        ICanvas canvas, BackgammonGeometry g, float width, float height)
    {
        // Each shadow layer is wider than the last, offset a little further;
        // translucent dark blends onto either theme's background.
        const int halo = 6;
        for (int i = 0; i < halo; i++)
        {
            canvas.FillColor = Colors.Black.WithAlpha(0.06f);
            canvas.FillRoundedRectangle(
                2 - i * 0.6f, 4 + i * 0.5f,
                width - 4 + i * 1.2f, height - 4 + i * 0.4f, Corner + i);
        }
        canvas.SaveState();
        var frame = new PathF();
        frame.AppendRoundedRectangle(0, 0, width, height, Corner);
        canvas.ClipPath(frame);
        var boardImage = (g.Tall
            ? TableArt.BackgammonBoardTall
            : TableArt.BackgammonBoard);
        if (boardImage is { })
            canvas.DrawImage(boardImage, 0, 0, width, height);   // supplied art
        else
            DrawFrameFlat(canvas, g, width, height);             // flat fallback
        canvas.RestoreState();
    }

    // The flat walnut rendering, drawn when no supplied board image is
    // available - laid out on the same geometry the hit-testing uses.
    private static void DrawFrameFlat(
        ICanvas canvas, BackgammonGeometry g,
        float width, float height)
    {
        canvas.SetFillPaint(new LinearGradientPaint
        {
            StartColor = Walnut,
            EndColor = WalnutDark,
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 1)
        }, new RectF(0, 0, width, height));
        canvas.FillRectangle(0, 0, width, height);

        for (int chamber = 0; chamber < 2; chamber++)
        {
            var r = Box(g, g.LogicalField(chamber));
            // Maple playing field with a dark walnut edge.
            canvas.SetFillPaint(new LinearGradientPaint
            {
                StartColor = Maple,
                EndColor = MapleShade,
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1)
            }, r);
            canvas.FillRectangle(r);
            canvas.StrokeColor = WalnutDark;
            canvas.StrokeSize = 2;
            canvas.DrawRectangle(r);
        }

        // The 24 triangles, each inset one unit from its cell on either side.
        const float triangleInset = 1;
        for (int anchor = 0; anchor < 12; anchor++)
        {
            double left = g.Left + anchor * g.Cell + (anchor >= 6 ? g.BarWidth : 0);
            foreach (bool top in new[] { true, false })
            {
                double tip = top ? g.Top : g.Bottom;
                double baseY = top ? g.Top + g.PointHeight : g.Bottom - g.PointHeight;
                bool dark = (anchor + (top ? 0 : 1)) % 2 == 0;
                var path = new PathF();
                path.MoveTo(Pt(g, left + triangleInset, tip));
                path.LineTo(Pt(g, left + g.Cell - triangleInset, tip));
                path.LineTo(Pt(g, left + g.Cell / 2, baseY));
                path.Close();
                canvas.FillColor = dark ? PointDark : PointLight;
                canvas.FillPath(path);
            }
        }

        // The central walnut bar and its brass grip markers, then the tray.
        var bar = Box(g, new BoardBox(
            g.BarX, g.Top - g.Frame * 0.4,
            g.BarWidth, g.Bottom - g.Top + g.Frame * 0.8));
        canvas.FillColor = WalnutDark;
        canvas.FillRectangle(bar);
        // Two brass grips across the bar's face, their centres at 20% and
        // 80% of the board's height.
        foreach (double gripAt in new[] { 0.2, 0.8 })
        {
            double at = g.Top + (g.Bottom - g.Top) * gripAt;
            canvas.FillColor = Brass;
            canvas.FillRoundedRectangle(Box(g, new BoardBox(
                g.BarX + g.BarWidth * 0.18,
                at - g.BarWidth * 0.35,
                g.BarWidth * 0.64,
                g.BarWidth * 0.7)), 2);
        }
        canvas.FillColor = Color.FromArgb(GameStyle.BoardTrayFaceRgb);
        canvas.FillRoundedRectangle(Box(g, g.LogicalTray), 4);
    }

    private static RectF Box(BackgammonGeometry g, BoardBox b)
    {
        var m = g.Map(b);
        return new RectF((float)m.X, (float)m.Y, (float)m.Width, (float)m.Height);
    }

    private static PointF Pt(BackgammonGeometry g, double px, double py)
    {
        var (mx, my) = g.Map(px, py);
        return new PointF((float)mx, (float)my);
    }

    // A wooden checker: the supplied artwork when available, otherwise a
    // flat lacquered disc. Source and destination glows sit beneath it and
    // a contact shadow falls from its base, further the more it is lifted.
    public static void DrawChecker(
        ICanvas canvas, float x, float y, float size, bool white,
        bool source = false, bool destination = false, float lift = 0)
    {
        if (!float.IsFinite(x) || !float.IsFinite(y) || size <= 2) return;
        float radius = size / 2;
        if (destination || source)
        {
            canvas.FillColor = (destination
                ? GameStyle.Gold.WithAlpha(0.5f)
                : GameStyle.Gold.WithAlpha(0.26f));
            canvas.FillCircle(x, y, radius * 1.24f);
        }
        // Soft rings stepping narrower, offset down and to the side, so the
        // checker reads as sitting on the wood; lift pushes them further.
        float reach = size * (0.06f + lift * 0.16f);
        const int halo = 4;
        float spread = 1 + lift * 0.22f;
        for (int h = 0; h < halo; h++)
        {
            var halfCast = radius * spread * (1.06f - h * 0.05f);
            canvas.FillColor = Colors.Black.WithAlpha(0.09f - lift * 0.03f);
            canvas.FillEllipse(
                x - halfCast + reach * 0.7f, y - halfCast + reach,
                halfCast * 2, halfCast * 2);
        }
        // Supplied checker artwork, with the flat lacquered paint as fallback.
        var checkerImage = (white ? TableArt.WhiteChecker : TableArt.BlackChecker);
        if (checkerImage is { })
        {
            canvas.DrawImage(checkerImage, x - radius, y - radius, size, size);
        }
        else
        {
            // A rim, a gradient face, and a hairline ring inside the disc.
            var disc = white
                ? WhiteChecker
                : BlackChecker;
            var rim = white
                ? Color.FromArgb(GameStyle.CheckerRimLightRgb)
                : Color.FromArgb(GameStyle.CheckerRimWhiteRgb);
            canvas.FillColor = rim;
            canvas.FillCircle(x, y, radius);
            // A diagonal gradient across the disc makes it read as a
            // beveled wooden counter rather than a flat token.
            canvas.SaveState();
            canvas.SetFillPaint(new LinearGradientPaint
            {
                StartColor = white ? Colors.White : Color.FromArgb(GameStyle.BoardCheckerDepthWhiteTieRgb),
                EndColor = disc,
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1)
            }, new RectF(x - radius, y - radius, size, size));
            canvas.FillCircle(x, y, radius * 0.9f);
            canvas.RestoreState();
            canvas.StrokeColor = (white ? Color.FromArgb(GameStyle.BoardCheckerDepthWhiteTieRgb)
                : Color.FromArgb(GameStyle.CheckerRimLightRgb)).WithAlpha(0.8f);
            canvas.StrokeSize = Math.Max(0.8f, size * 0.04f);
            canvas.DrawCircle(x, y, radius * 0.62f);
        }
        if (destination)
        {
            canvas.StrokeColor = GameStyle.Gold;
            canvas.StrokeSize = Math.Max(2, size * 0.07f);
            canvas.DrawCircle(x, y, radius * 1.08f);
        }
    }

    // The stack's count, written over its top checker.
    private static void DrawTens(
        ICanvas canvas, PointF at, float size, int count,
        bool white)
    {
        canvas.FontColor = white ? GameStyle.BoardCheckerBlack
                : Colors.White;
        canvas.FontSize = Math.Max(10, size * 0.46f);
        canvas.DrawString(count.ToString(),
            at.X - size / 2, at.Y - size / 2, size, size,
            HorizontalAlignment.Center, VerticalAlignment.Center);
    }

    // A target marking a legal destination: a translucent disc, a ring and
    // a centre dot, larger and brighter when lit.
    private static void DrawTarget(ICanvas canvas, PointF at, float size,
        bool lit)
    {
        canvas.FillColor = Target.WithAlpha(lit ? 0.5f : 0.28f);
        canvas.FillCircle(at.X, at.Y, size * (lit ? 0.56f : 0.5f));
        canvas.StrokeColor = Target;
        canvas.StrokeSize = Math.Max(2, size * 0.08f);
        canvas.DrawCircle(at.X, at.Y, size * 0.46f);
        canvas.FillColor = Target;
        canvas.FillCircle(at.X, at.Y, size * 0.12f);
    }

    private static void DrawBar(ICanvas canvas, BackgammonGeometry geometry,
        BackgammonView view, float cell, bool flip,
        bool destination, bool source,
        BackgammonFlight? moving, BackgammonDrag? dragging, BackgammonLanding? landed)
    {
        float size = (float)Math.Min(cell, geometry.BarWidth * 0.96);
        for (int player = 0; player < 2; player++)
        {
            // A checker still flying to the bar is not yet shown there, and
            // the current player's checker held from the bar has left it.
            int bearing = view.Bar[player]
                - (moving is { ToBar: true } hit
                    && hit.Player == player && hit.Progress < 1 ? 1 : 0)
                - ((dragging?.From == 0 || landed?.From == 0)
                    && player == view.CurrentPlayer ? 1 : 0);
            bool topRow = !(player == 0 == flip);
            for (int n = 0; n < bearing; n++)
            {
                var center = Pt(geometry.BarSlot(topRow, n, size));
                DrawChecker(canvas, center.X, center.Y, size, player == 0,
                    source && player == view.CurrentPlayer
                        && n == bearing - 1,
                    destination && player == view.CurrentPlayer
                        && n == bearing - 1);
            }
        }
    }

    // The tray: a highlight when bearing off is a legal destination, then
    // each player's borne-off checkers as slices toward their own side.
    private static void DrawTray(ICanvas canvas,
        BackgammonGeometry geometry, BackgammonView view,
        bool flip, bool tray, bool bearing)
    {
        var box = geometry.Tray;
        if (tray)
        {
            canvas.StrokeColor = Target;
            canvas.StrokeSize = 3;
            canvas.DrawRoundedRectangle(
                (float)box.X + 1, (float)box.Y + 1,
                (float)box.Width - 2, (float)box.Height - 2, 5);
        }
        for (int player = 0; player < 2; player++)
        {
            bool near = !(player == 0 == flip);
            int borne = view.Off[player];
            // A bear-off that is still landing already shows in the tray.
            int regard = bearing && player == view.CurrentPlayer ? 1 : 0;
            for (int checker = 0; checker < borne + regard; checker++)
            {
                var slice = geometry.TraySlice(near, checker);
                var faceRect = new RectF((float)slice.X, (float)slice.Y,
                    (float)slice.Width, (float)slice.Height);
                canvas.SetFillPaint(new LinearGradientPaint
                {
                    StartColor = player == 0 ? Colors.White : Color.FromArgb(GameStyle.BoardCheckerTrayBearRgb),
                    EndColor = player == 0 ? Color.FromArgb(GameStyle.BoardCheckerTrayFeltRgb) : Color.FromArgb(GameStyle.BoardCheckerDepthWalnutRgb),
                    StartPoint = new Point(0, 0),
                    EndPoint = geometry.Tall
                        ? new Point(0, 1)
                        : new Point(1, 0)
                }, faceRect);
                canvas.FillRoundedRectangle(faceRect, 1.5f);
                canvas.StrokeColor = (player == 0
                        ? Color.FromArgb(GameStyle.BoardCheckerTrayWhiteRgb)
                        : Color.FromArgb(GameStyle.BoardCheckerTrayBlackRgb))
                    .WithAlpha(0.6f);
                canvas.StrokeSize = 0.8f;
                canvas.DrawRoundedRectangle(faceRect, 1.5f);
            }
        }
    }

    // A checker mid-move, at its own point along the trip - raised and
    // enlarged a little at the middle on a sine arc. A hit travels from the
    // point it was taken on to the bar.
    private static void DrawChecker(
        ICanvas canvas, BackgammonGeometry geometry,
        BackgammonView view, BackgammonFlight flight, float cell, bool flip)
    {
        int origin = flight.ToBar ? flight.Move.To : flight.Move.From;
        int target = flight.ToBar ? 0 : flight.Move.To;
        var from = Seat(origin, false, flight.Player);
        var to = Seat(target, true, flight.Player);
        var progress = (float)flight.Progress;
        float arc = MathF.Sin(MathF.PI * progress);
        float cx = from.X + (to.X - from.X) * progress;
        float cy = from.Y + (to.Y - from.Y) * progress;
        DrawChecker(canvas, cx, cy - arc * cell * 0.5f,
            cell * (1 + 0.12f * arc),
            flight.Player == 0, lift: arc);

        // Where a player's checker rests on the bar (0), in the tray (25)
        // or on a point. At the destination the received view already
        // counts the arriving checker, so it is left out of the stack.
        PointF Seat(int point, bool after, int player)
        {
            bool near = !(player == 0 == flip);
            if (point == 0)
                return Pt(geometry.BarSlot(near, 0, cell));
            if (point == 25)
            {
                var slice = geometry.TraySlice(near, Math.Max(0, view.Off[player] - 1));
                return new PointF(
                    (float)slice.CenterX,
                    (float)slice.CenterY);
            }
            int count = Math.Max(0,
                Math.Abs(view.Points[point - 1]) - (after ? 1 : 0));
            return Pt(geometry.Stack(point, flip, Math.Min(count, 5),
                Math.Max(count + 1, 1), cell));
        }
    }

    private static readonly Color Walnut = Color.FromArgb(GameStyle.BoardWalnutRgb);
    private static readonly Color WalnutDark = Color.FromArgb(GameStyle.BoardWalnutDarkRgb);
    private static readonly Color Maple = Color.FromArgb(GameStyle.BoardMapleRgb);
    private static readonly Color MapleShade = Color.FromArgb(GameStyle.BoardMapleShadeRgb);
    private static readonly Color PointDark = Color.FromArgb(GameStyle.BoardPointDarkRgb);
    private static readonly Color PointLight = Color.FromArgb(GameStyle.BoardPointLightRgb);
    private static readonly Color Brass = Color.FromArgb(GameStyle.BoardBrassRgb);
    private static readonly Color WhiteChecker = Color.FromArgb(GameStyle.BoardWhiteCheckerRgb);
    private static readonly Color BlackChecker = Color.FromArgb(GameStyle.BoardBlackCheckerRgb);
    private static readonly Color Target = Color.FromArgb(GameStyle.BoardTargetRgb);
}
