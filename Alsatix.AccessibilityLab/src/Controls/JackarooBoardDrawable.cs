/*
 * Renders a Jackaroo board onto a MAUI canvas only from a JackarooView snapshot, read through
 * delegates, so every redraw shows the view, focus, selection, legality and skin the host supplies
 * at that moment. Board geometry lives in an 18-by-18 grid: one quarter of the track is a fixed
 * point list, the other quarters come from 90-degree turns of it, and a final scale maps grid
 * units onto the square canvas side. Positions places pawns with the same helpers Draw uses for
 * the painted spots, so pawns sit on them. Draw paints back to front: frame, face, track, homes
 * and bases, shortcut arrows, cards, then pawns. DrawCard is shared with JackarooCardDrawable.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Graphics;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Jackaroo drawn from its view, not a local game object.</summary>
public sealed class JackarooBoardDrawable : IDrawable
{
    /// <summary>
    /// Read on every Draw rather than cached, so the board follows the current view without being
    /// rebuilt.
    /// </summary>
    private readonly Func<JackarooView> _view;
    /// <summary>
    /// Queried per token id to decide whether a pawn gets the white and ink focus rings.
    /// </summary>
    private readonly Func<int, bool> _focused;
    /// <summary>
    /// Token id of the selected pawn, or null when nothing is selected; compared against each
    /// pawn's id.
    /// </summary>
    private readonly Func<int?> _selected;
    /// <summary>
    /// Queried per token id; a true result adds the gold ring and the drawn tick mark.
    /// </summary>
    private readonly Func<int, bool> _legal;
    /// <summary>
    /// Optional; when absent or unmatched by CosmeticCatalog, the face falls back to the
    /// crimson-to-orange gradient.
    /// </summary>
    private readonly Func<string> _skin;
    /// <summary>
    /// Indexed through ColourIndex, so a two-player game uses entries 0 and 2 only.
    /// </summary>
    public static readonly Color[] Colours =
    [
        Color.FromArgb("#D9434B"), Color.FromArgb("#388E3C"), Color.FromArgb("#3A7BBF"), Color.FromArgb("#F2B833"),
    ];
    /// <summary>
    /// Sixteen grid points for one quarter of the track, in track order; TrackPoint rotates them to
    /// reach the other three quarters.
    /// </summary>
    private static readonly PointF[] Quarter =
    [
        new(8,18), new(7,18), new(7,17), new(7,16), new(7,15), new(7,14), new(6.5f,13), new(6,12),
        new(5,11.5f), new(4,11), new(3,11), new(2,11), new(1,11), new(0,11), new(0,10), new(0,9),
    ];
    /// <summary>
    /// Only stores the delegates; none is invoked until Draw.
    /// </summary>
    public JackarooBoardDrawable(
        Func<JackarooView> view,
        Func<int, bool> focused,
        Func<int?> selected,
        Func<int, bool> legal,
        Func<string> skin = null)
    { _view = view; _focused = focused; _selected = selected; _legal = legal; _skin = skin; }
    /// <summary>
    /// With two players the colours and quadrants are spread to opposite sides: player 1 maps to
    /// index 2, not 1.
    /// </summary>
    public static int ColourIndex(int player, int count) => count == 2 ? player * 2 : player;
    public static string ColourName(int player, int count) => CaptureSpeech.JackarooColour(player, count);
    /// <summary>
    /// Returns each valid token with its canvas centre and diameter; an empty list means nothing
    /// can be placed.
    /// </summary>
    public static IReadOnlyList<JackarooPawnPlacement> Positions(JackarooView state, float side)
    {
        // The side must exceed 32 and the track must have 32 or 64 spaces, the same conditions
        // Draw requires before painting.
        if (state == null || !float.IsFinite(side) || side <= 32 || state.TrackLength is not (32 or 64))
            return Array.Empty<JackarooPawnPlacement>();
        // Tokens with an out-of-range player or a pawn number outside 0–3 are dropped rather than
        // placed.
        return state.Tokens.Where(b => b.Player is >= 0 && b.Player < state.PlayerCount && b.Number is >= 0 and < 4).Select(b =>
        {
            // Negative progress means the base; progress at or past the track length picks a home
            // slot, clamped to 0–3; otherwise the token is offset 16 spaces per player, so on a
            // 64-space track player 2 at progress 5 lands on space 37.
            var p = b.Progress < 0 ? Base(b.Player, b.Number, state.PlayerCount, side)
                : b.Progress >= state.TrackLength
                    ? Home(b.Player, Math.Clamp(b.Progress - state.TrackLength, 0, 3), state.PlayerCount, side)
                    : TrackPoint((b.Player * 16 + b.Progress) % state.TrackLength, state.TrackLength, side);
            // Pawns in the base are drawn larger (6.2% of the side) than those on the track or in
            // a home (4.6%).
            return new JackarooPawnPlacement(b, p, side * (b.Progress < 0 ? 0.062f : 0.046f));
        }).ToArray();
    }
    /// <summary>
    /// Any int index is accepted and wrapped into the track, including negative ones.
    /// </summary>
    public static PointF TrackPoint(int index, int length, float side)
    {
        // Scales the index onto 64 steps: on a 32-space track index 10 gives q 20, which is
        // Quarter[4] = (7,15) turned once to (3,7).
        int q = ((index % length + length) % length) * 64 / length;
        return Board(Board(Quarter[q % 16], q / 16), side);
    }
    /// <summary>
    /// Rotates a grid point by whole quarter turns about the centre of the 18-unit grid; turns
    /// beyond 3 wrap.
    /// </summary>
    private static PointF Board(PointF p, int turns)
    {
        // One turn maps (x, y) to (18 − y, x), so grid corners stay inside the grid.
        for (int i = 0; i < turns % 4; i++) p = new PointF(18 - p.Y, p.X);
        return p;
    }
    /// <summary>
    /// Maps grid units to canvas pixels with a 6.5% margin on each side and 87% of the side for the
    /// grid, so grid 18 lands at 93.5% of the side.
    /// </summary>
    private static PointF Board(PointF p, float side) => new(side * .065f + p.X * side * .87f / 18, side * .065f + p.Y * side * .87f / 18);
    /// <summary>
    /// Places the four pawns of a base in a diamond around grid (3.5, 14.5), then turns it into the
    /// player's quadrant.
    /// </summary>
    private static PointF Base(int player, int number, int count, float side)
    {
        // Indexed by pawn number, so only numbers 0–3 are valid; Positions filters the rest out.
        var offsets = new PointF[] { new(0, -.9f), new(-.9f, 0), new(.9f, 0), new(0, .9f) };
        return Board(Board(new PointF(3.5f + offsets[number].X, 14.5f + offsets[number].Y), ColourIndex(player, count)), side);
    }
    /// <summary>
    /// Home slots run up the column x = 9 from y 17 for slot 0 to y 14 for slot 3, turned into the
    /// player's quadrant.
    /// </summary>
    private static PointF Home(int player, int slot, int count, float side)
        => Board(Board(new PointF(9, 17 - slot), ColourIndex(player, count)), side);
    /// <summary>
    /// Paints nothing on non-finite bounds, a side of 32 or less, a missing view or an unsupported
    /// track length.
    /// </summary>
    public void Draw(ICanvas c, RectF bounds)
    {
        if (!float.IsFinite(bounds.Width) || !float.IsFinite(bounds.Height)) return;
        // Drawing uses a square of the smaller dimension anchored at the top-left of the canvas.
        float side = Math.Min(bounds.Width, bounds.Height);
        var state = _view();
        if (side <= 32 || state == null || state.TrackLength is not (32 or 64)) return;
        c.SaveState();
        // The outer shape is filled twice: first shifted down 4 pixels in translucent colour as a
        // drop shadow, then with the ivory gradient in place.
        var outer = Rounded(new RectF(2, 2, side - 4, side - 8));
        c.SaveState(); c.Translate(0, 4);
        c.FillColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.RaceSquare).WithAlpha(.6f);
        c.FillPath(outer); c.RestoreState();
        Gradient(c, new RectF(0, 0, side, side), Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.CelticWhite),
            Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.Ivory), () => c.FillPath(outer));
        // An unmatched or absent skin leaves cosmetic null, and both gradient colours fall back to
        // the defaults.
        var cosmetic = CosmeticCatalog.Find(_skin?.Invoke());
        var face = Rounded(new RectF(side * .025f, side * .025f, side * .95f, side * .95f - 5));
        Gradient(c, new RectF(0, 0, side, side), Color.FromArgb(cosmetic?.Primary ?? AccessibilityAudioCatalog.LuxuryColours.Crimson),
            Color.FromArgb(cosmetic?.Secondary ?? AccessibilityAudioCatalog.LuxuryColours.AutumnOrange), () => c.FillPath(face));
        c.StrokeColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.BlackPawn); c.StrokeSize = Math.Max(1, side * .004f); c.DrawPath(face);
        // Every 16th space is a start space and is ringed in the colour of the player whose
        // quadrant it begins.
        for (int i = 0; i < state.TrackLength; i++) { var p = TrackPoint(i, state.TrackLength, side); bool start = i % 16 == 0; Dot(c, p, side * .015f, start ? Colours[ColourIndex(i / 16, state.PlayerCount)] : null); }
        // Home and base spots are painted for every player, even those with no tokens in the view.
        for (int p = 0; p < state.PlayerCount; p++)
        {
            var colour = Colours[ColourIndex(p, state.PlayerCount)];
            for (int k = 0; k < 4; k++) { Dot(c, Home(p, k, state.PlayerCount, side), side * .0155f, colour); Dot(c, Base(p, k, state.PlayerCount, side), side * .025f, colour); }
        }
        // A null shortcut list is treated as empty.
        foreach (var s in state.Shortcuts ?? Array.Empty<JackarooShortcutView>())
        {
            var from = TrackPoint(s.From, state.TrackLength, side); var to = TrackPoint(s.To, state.TrackLength, side);
            c.StrokeColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.ShortcutRed).WithAlpha(.65f); c.StrokeSize = Math.Max(1.5f, side * .005f);
            c.DrawLine(from.X, from.Y, to.X, to.Y);
            // A recognisable drawn arrow-head gives sighted players a non-colour cue.
            var dx = to.X - from.X; var dy = to.Y - from.Y; var len = MathF.Sqrt(dx * dx + dy * dy);
            // Skips the arrow-head when the ends are within a pixel, which also avoids dividing by
            // a near-zero length; the head's two strokes run back by a along the line and out by
            // a/2 on either side.
            if (len > 1) { float ux = dx / len, uy = dy / len, a = side * .024f;
                c.DrawLine(to.X, to.Y, to.X - ux * a + uy * a * .5f, to.Y - uy * a - ux * a * .5f);
                c.DrawLine(to.X, to.Y, to.X - ux * a - uy * a * .5f, to.Y - uy * a + ux * a * .5f); }
        }
        // The face-down card tilted left always appears as the deck.
        c.SaveState(); c.Translate(side * .405f, side * .355f); c.Rotate(-10); DrawCard(c, new RectF(0, 0, side * .16f, side * .22f), null, false, false); c.RestoreState();
        // Card ids are split into 13 ranks per suit: id 27 gives rank 2 and suit index 2, clubs;
        // the suit index is clamped so large ids still pick a suit.
        if (state.LastAction?.CardId is { } card) { int rank = card % 13 + 1; string suit = new[] { Card.Hearts, Card.Diamonds, Card.Clubs, Card.Spades }[Math.Clamp(card / 13, 0, 3)]; c.SaveState(); c.Translate(side * .48f, side * .38f); c.Rotate(10); DrawCard(c, new RectF(0, 0, side * .16f, side * .22f), new JackarooCardView(card, rank, suit), false, false); c.RestoreState(); }
        // Pawns come last so they cover dots, arrows and cards.
        foreach (var p in Positions(state, side)) Pawn(c, p.Centre, p.Diameter / 2, Colours[ColourIndex(p.Token.Player, state.PlayerCount)], _legal(p.Token.Id), _focused(p.Token.Id), _selected() == p.Token.Id);
        c.RestoreState();
    }
    /// <summary>
    /// Builds a softly lobed outline from fractions of the rect; fractions slightly below 0 let the
    /// top edge bulge past the rect.
    /// </summary>
    private static PathF Rounded(RectF b) { var p = new PathF();
        p.MoveTo(X(.5f), Y(.01f)); p.CurveTo(X(.68f), Y(-.01f), X(.75f), Y(.03f), X(.8f), Y(.12f)); p.CurveTo(X(.94f), Y(.16f), X(1), Y(.31f), X(.98f), Y(.5f));
        p.CurveTo(X(1), Y(.69f), X(.94f), Y(.84f), X(.8f), Y(.88f)); p.CurveTo(X(.75f), Y(.98f), X(.66f), Y(1), X(.5f), Y(.98f));
        p.CurveTo(X(.34f), Y(1), X(.25f), Y(.98f), X(.2f), Y(.88f)); p.CurveTo(X(.06f), Y(.84f), X(0), Y(.69f), X(.02f), Y(.5f));
        p.CurveTo(X(0), Y(.31f), X(.06f), Y(.16f), X(.2f), Y(.12f)); p.CurveTo(X(.25f), Y(.03f), X(.32f), Y(-.01f), X(.5f), Y(.01f)); p.Close(); return p;
        float X(float v) => b.X + v * b.Width; float Y(float v) => b.Y + v * b.Height;
    }
    /// <summary>
    /// The diagonal gradient runs from the rect's top-left to its bottom-right; saving and
    /// restoring state keeps the paint from leaking into later fills.
    /// </summary>
    private static void Gradient(ICanvas c, RectF b, Color a, Color e, Action draw) { c.SaveState(); c.SetFillPaint(new LinearGradientPaint { StartColor = a, EndColor = e, StartPoint = new(0,0), EndPoint = new(1,1) }, b); draw(); c.RestoreState(); }
    /// <summary>
    /// A spot is a shadow disc, a dark disc and a tinted inner disc; only coloured spots also get
    /// an outer ring, so plain track spaces stay dark.
    /// </summary>
    private static void Dot(ICanvas c, PointF p, float r, Color colour) { c.FillColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.BlackSoFr).WithAlpha(.75f); c.FillCircle(p.X, p.Y + 1, r + 1); c.FillColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.ColourStripBlack); c.FillCircle(p.X, p.Y, r); c.FillColor = colour?.WithAlpha(.45f) ?? Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.BlackSoFr); c.FillCircle(p.X, p.Y + .7f, r * .73f); if (colour != null) { c.StrokeColor = colour; c.StrokeSize = Math.Max(1.2f, r * .23f); c.DrawCircle(p.X, p.Y, r + 1); } }
    /// <summary>
    /// A zero, negative or non-finite radius draws nothing.
    /// </summary>
    private static void Pawn(ICanvas c, PointF p, float r, Color colour, bool legal, bool focus, bool selected)
    {
        if (!float.IsFinite(r) || r <= 0) return;
        c.FillColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.BlackPawn).WithAlpha(.42f);
        c.FillCircle(p.X + 1, p.Y + 2, r + 1);
        // Selection alone also draws the gold ring, thicker than the legal-move ring.
        if (legal || selected) { c.StrokeColor = GameStyle.Gold; c.StrokeSize = selected ? 3 : 2; c.DrawCircle(p.X, p.Y, r + 3); }
        // The focus ring sits outside the gold ring and pairs white with ink so it shows on both
        // light and dark backgrounds.
        if (focus) { c.StrokeColor = Colors.White; c.StrokeSize = 3; c.DrawCircle(p.X, p.Y, r + 5); c.StrokeColor = GameStyle.Ink; c.StrokeSize = 1.3f; c.DrawCircle(p.X, p.Y, r + 6); }
        // The highlight colour raises each channel by 0.24, capped at 1, and the rim below uses
        // 55% of each channel.
        Gradient(c, new RectF(p.X - r, p.Y - r, r * 2, r * 2), new Color(Math.Min(1, colour.Red + .24f), Math.Min(1, colour.Green + .24f), Math.Min(1, colour.Blue + .24f)), colour, () => c.FillCircle(p.X, p.Y, r));
        c.StrokeColor = new Color(colour.Red * .55f, colour.Green * .55f, colour.Blue * .55f); c.StrokeSize = 1.1f; c.DrawCircle(p.X, p.Y, r);
        c.FillColor = Colors.White.WithAlpha(.62f); c.FillEllipse(p.X - r * .48f, p.Y - r * .63f, r * .63f, r * .38f);
        // The tick gives legal moves a shape cue that does not depend on colour.
        if (legal) { c.StrokeColor = GameStyle.Ink; c.StrokeSize = Math.Max(1.3f, r * .18f); c.DrawLine(p.X - r * .35f, p.Y + r * .15f, p.X - r * .05f, p.Y + r * .43f); c.DrawLine(p.X - r * .05f, p.Y + r * .43f, p.X + r * .43f, p.Y - r * .13f); }
    }
    /// <summary>
    /// Draws nothing when the rect is non-finite or not larger than 18 by 24.
    /// </summary>
    public static void DrawCard(ICanvas c, RectF r, JackarooCardView card, bool selected, bool focused)
    {
        if (!float.IsFinite(r.Width) || !float.IsFinite(r.Height) || r.Width <= 18 || r.Height <= 24) return;
        // The corner radius is 10% of the width.
        var b = r.Width * .10f;
        c.FillColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.BlackSoFr).WithAlpha(.3f); c.FillRoundedRectangle(r.X + 1, r.Y + 3, r.Width - 2, r.Height - 4, b);
        c.FillColor = GameStyle.TileFace; c.FillRoundedRectangle(r.X, r.Y, r.Width - 2, r.Height - 4, b);
        // Focus wins over selection for the border colour; either one thickens it to 3.
        c.StrokeColor = focused ? GameStyle.Ink : selected ? GameStyle.Gold : Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.Muntjac); c.StrokeSize = selected || focused ? 3 : 1;
        c.DrawRoundedRectangle(r.X + 1, r.Y + 1, r.Width - 4, r.Height - 6, b);
        // A null card draws the back: an inner panel with diagonal lines spaced at 20% of the
        // width.
        if (card == null) {
            c.FillColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.SearIvory); c.FillRoundedRectangle(r.X + 5, r.Y + 5, r.Width - 12, r.Height - 14, b * .5f);
            c.StrokeColor = Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.CoralOrange); c.StrokeSize = 1;
            for (float y = 0; y < r.Height - r.Width * .3f; y += r.Width * .2f) c.DrawLine(r.X + 9, r.Y + 9 + y, r.X + r.Width - 13, Math.Min(r.Y + r.Height - 12, r.Y + y + r.Width * .65f));
            return;
        }
        c.Font = Microsoft.Maui.Graphics.Font.DefaultBold;
        c.FontColor = card.Suit == Card.Hearts || card.Suit == Card.Diamonds
            ? Color.FromArgb(AccessibilityAudioCatalog.LuxuryColours.Coral) : GameStyle.Ink;
        c.FontSize = Math.Max(8, r.Width * .27f);
        // Ranks 1, 11, 12 and 13 use symbols; every other rank is printed as its number.
        string rank = card.Rank switch { 1 => AccessibilityAudioCatalog.CardSymbols.Ace, 11 => AccessibilityAudioCatalog.CardSymbols.Jack, 12 => AccessibilityAudioCatalog.CardSymbols.Queen, 13 => AccessibilityAudioCatalog.CardSymbols.King, _ => card.Rank.ToString() };
        c.DrawString(rank, r.X + 5, r.Y + 4, r.Width - 12, r.Height * .30f, Microsoft.Maui.Graphics.HorizontalAlignment.Left, Microsoft.Maui.Graphics.VerticalAlignment.Top, Microsoft.Maui.Graphics.TextFlow.ClipBounds, 0);
        c.FontSize = Math.Max(10, r.Width * .53f);
        // Any suit other than hearts, diamonds or clubs falls through to spades.
        string suit = card.Suit == Card.Hearts ? AccessibilityAudioCatalog.LuxuryEmoji.RedHeart : card.Suit == Card.Diamonds ? AccessibilityAudioCatalog.LuxuryEmoji.OrangeDiamond : card.Suit == Card.Clubs ? AccessibilityAudioCatalog.LuxuryEmoji.GreenClubs : AccessibilityAudioCatalog.LuxuryEmoji.BlackSpades;
        c.DrawString(suit, r.X + 3, r.Y + r.Height * .25f, r.Width - 8, r.Height * .57f, Microsoft.Maui.Graphics.HorizontalAlignment.Center, Microsoft.Maui.Graphics.VerticalAlignment.Center, Microsoft.Maui.Graphics.TextFlow.ClipBounds, 0);
    }
}
/// <summary>Draws a single Jackaroo card face or back.</summary>
public sealed class JackarooCardDrawable : IDrawable
{
    /// <summary>
    /// Read on each Draw, so the drawable shows whichever card the host currently supplies, or the
    /// back when it is null.
    /// </summary>
    private readonly Func<JackarooCardView> _card;
    private readonly Func<bool> _selected;
    private readonly Func<bool> _focused;
    public JackarooCardDrawable(Func<JackarooCardView> card, Func<bool> selected, Func<bool> focused)
    { _card = card; _selected = selected; _focused = focused; }
    /// <summary>
    /// The whole dirty rect is used as the card's bounds, so a partial redraw would draw a smaller
    /// card.
    /// </summary>
    public void Draw(ICanvas canvas, RectF dirtyRect)
        => JackarooBoardDrawable.DrawCard(canvas, dirtyRect, _card(), _selected(), _focused());
}
