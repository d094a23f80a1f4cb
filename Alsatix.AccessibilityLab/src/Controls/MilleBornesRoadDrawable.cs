/*
 * Draws an animated road scene for up to four players onto a MAUI graphics canvas. Each player
 * gets a lane with a score panel, a car placed by distance toward Target, and chips for hazards,
 * the speed limit and pending cards. Draw builds a Geometry from the bounds and paints sky, road,
 * panels, cars, chips and then one overlay per entry in Effects. Every effect is judged by Time
 * minus its Start, so the caller only has to move Time forward and redraw. Present, Motion,
 * Resting and Arrives read the same Effects list, which keeps the panels, cars and chips in step
 * with the overlays.
 */
using System.Globalization;
using Microsoft.Maui.Graphics;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// Holds no timers of its own; the caller must fill the public fields and repaint for anything to
/// move, since each frame is computed only from these fields and Time.
/// </summary>
internal sealed class MilleBornesRoadDrawable : IDrawable
{
	/// <summary>
	/// Players drawn on the road; Order decides which lane each one gets, so the order of this list
	/// does not matter.
	/// </summary>
	public IReadOnlyList<MilleBornesRoadPlayer> Players = [];
	/// <summary>
	/// Seat of the local viewer; when a player has this seat they are drawn in the bottom, widest
	/// lane and cards they play fly in from below the scene.
	/// </summary>
	public int ViewerSeat = -1;
	/// <summary>
	/// Distance that counts as the finish line; car positions, the four marker values and the
	/// finish burst are all measured against it.
	/// </summary>
	public int Target = 1_000;
	/// <summary>
	/// Active and recent animations; each one is only drawn while Time - Start lies in [0, Length),
	/// so finished entries are skipped rather than needing removal.
	/// </summary>
	public readonly List<MilleBornesRoadEffect> Effects = [];
	/// <summary>
	/// Clock that effect Start, Reveal, Held and Length are measured against.
	/// </summary>
	public double Time;
	/// <summary>
	/// A card that is waiting on a seat; Board draws it tilted beside the car unless it already
	/// matches the shown hazard or limit.
	/// </summary>
	public (int Seat, string Card)? Pending;

	/// <summary>
	/// Waiting badges are drawn this many times the chip column size.
	/// </summary>
	private const float WaitingWidth = 1.5f;
	/// <summary>
	/// Tilt in degrees given to a waiting badge; Land and Safety overlays reuse it so their
	/// animation starts from the same angle.
	/// </summary>
	private const float WaitingTurn = -8f;
	/// <summary>
	/// Used by Score to turn a cap height in pixels into a scale for the digit outlines.
	/// </summary>
	private const float FigureHeight = 0.622f;

	/// <summary>
	/// Indexed by seat modulo the array length, so seats 4 and 0 share a colour.
	/// </summary>
	public static readonly Color[] SeatColours =
	[
		Color.FromArgb("#e73e5b"), Color.FromArgb("#f4c95d"),
		Color.FromArgb("#7cc96c"), Color.FromArgb("#6aa9e9"),
	];
	private static readonly Color Ink = Color.FromArgb("#08261f");
	private static readonly Color Cream = Color.FromArgb("#fff8e6");
	private static readonly Color Line = Color.FromArgb("#b7cfc9");
	private static readonly Color Gold = Color.FromArgb("#d4a017");
	private static readonly Color Red = Color.FromArgb("#c4262e");
	private static readonly Color Green = Color.FromArgb("#2f9e5a");
	private static readonly Color Amber = Color.FromArgb("#f2b21f");

	/// <summary>
	/// Each entry pairs an advance width with an absolute path for one digit, indexed by the
	/// digit's value; Score uses both.
	/// </summary>
	private static readonly (int Width, string Path)[] DigitData =
	[
		(296, "M488 638Q438 638 363.5 588.5 289 539 243 446.5 197 354 197 183Q197 13 243 -78 289 -169 363.5 -219 438 -269 488 -269 538 -269 612.5 -219.5 687 -170 733 -78 779 14 779 183Q779 352 733 445.5 687 539 612.5 588.5 538 638 488 638ZM444 406Q466 476 488 476 510 476 532 406 554 336 560 196 566 56 540 -66 514 -188 488 -269 462 -188 436 -66 410 56 416 196 422 336 444 406Z"),
		(281, "M181 612Q94 602 94 531V405Q494 570 497 570Q438 490 416 291L410 234Q322 589 213 629Q181 616 181 612Z"),
		(508, "M301 638Q245 633 182 605Q119 577 72 495Q25 413 25 284Q25 155 48.5 60Q72 -35 124.5 -95.5Q177 -156 286.5 -162Q396 -168 489 -95Q582 -22 630.5 148.5Q679 319 679 420V517H286Q286 615 301 638ZM553 467 599 291Q541 119 489 91 437 63 360.5 114Q284 165 284 292V386H553Z"),
		(635, "M550 -21Q522 -48 489 -66 456 -84 424 -84 392 -84 359.5 -38.5Q327 7 253 -129L191 -138Q154 101 554 141Q596 145 616.5 183Q637 221 636 258Q635 295 617.5 325.5Q600 356 565.5 373Q531 390 489 386 402 375 358 403L428 481 504 401Q535 369 567 384 599 399 596 437Q593 475 559 483 525 491 496 490 425 486 384 431L563 351 482.5 319Q451 344 413.5 330 376 316 373 279Q370 242 396 216Q488 188 550 -21Z"),
		(524, "M475 583Q396 583 318 563 240 543 150 482L199 372Q333 441 467 441 560 441 589.5 373Q619 305 590 236Q561 167 414 167H320L219 95L248 -378H601L634 -175H373L349 -13H396Q548 -13 620 57Q692 127 703.5 246.5Q715 366 645 457Q575 548 475 583Z"),
		(565, "M211 495Q111 495 40 409Q-31 323 -31 182Q-31 41 37 -48Q105 -137 211 -137Q357 -137 454 -31Q551 75 551 226Q551 377 453.5 485.5Q356 594 211 594Q244 653 304 708L244 783Q188 732 156.5 681.5Q125 631 125 591Q125 551 160 513Q195 475 244 462Q276 454 315.5 447Q355 440 364 427Q396 379 396 223Q396 67 375 10L367 -9Q338 -45 303 -66Q268 -87 225 -87Q182 -87 147 -45Q112 -3 112 179Q112 361 151 428Q190 495 245 528L182 603Q126 568 92.5 543Q59 518 33 495Q211 495 211 495ZM135 549Q166 561 186.5 559Q207 557 246 552L221 563Q215 524 176 512Q137 500 113 509Q89 518 135 549Z"),
		(508, "M23 -201V-248L534 -263V-191L214 -187Q215 -137 243.5 -108.5Q272 -80 324 -80Q376 -80 429.5 -106.5Q483 -133 505 -186L532 -102Q499 -43 431.5 -20.5Q364 2 325 2Q257 2 192 -24.5Q127 -51 75 -104.5Q23 -158 23 -201ZM477 449V548Q477 638 325 638Q173 638 173 548V449Q173 359 325 359Q477 359 477 449ZM142 218Q154 246 155 308Q156 370 218 419Q280 468 325 468Q370 468 432 419Q494 370 495 308Q496 246 508 218Q520 190 573 130Q626 70 644 40L691 94Q565 284 539 283Q337 272 325 272Q313 272 111 283Q85 284 85 94L132 40Q154 65 183.5 99Q213 133 142 218ZM189 494Q189 604 325 604Q461 604 461 494V412Q461 371 432 331Q403 291 359.5 274.5Q316 258 271.5 274.5Q227 291 198 331Q169 371 169 413V496Q169 433 182.5 414.5Q196 396 215 383Q163 415 141 477Q119 539 122 591Q125 643 160 678L119 724Q75 690 52 640Q29 590 29 547Q29 504 49.5 477Q70 450 102.5 441Q135 432 165.5 425Q196 418 189 411Q180 388 179 352Q178 316 189 293Q200 270 227 251Q190 274 174 309Q158 344 160 408Q162 472 189 494Z"),
		(546, "M51 688 311 426Q335 402 340.5 420Q346 438 330 471Q279 576 240 651L265 722Q271 738 294.5 733Q318 728 337 723L358 797Q348 813 320 791.5Q292 770 283 761L113 790L51 688Z"),
		(546, "M82 671V523Q82 440 264 440Q447 440 447 523V671Q447 737 264 737Q82 737 82 671ZM373 564V629Q373 657 264 657Q155 657 155 629V564Q155 536 264 536Q373 536 373 564ZM91 238Q91 192 136 168.5Q181 145 300.5 135Q420 125 447 72V124Q420 182 300.5 192Q181 202 136 225.5Q91 249 91 289V435H418V364H500V501H7V189Q7 140 52.5 114.5Q98 89 214.5 83Q331 77 419 38Q507 -1 507 -84L555 -43Q462 51 300.5 59Q139 67 115 103Q91 139 91 190Z"),
		(551, "M135 434 286 -12Q362 -172 454 -69Q546 34 454 134Q419 172 382.5 201.5Q346 231 335.5 216Q325 201 362 178Q403 152 442.5 82Q482 12 420 -39Q358 -90 287.5 50.5Q217 191 177 503L486 236L523 324Q454 358 388.5 446Q323 534 256.5 621Q190 708 103 694L37 582Q191 701 305 640Q333 625 359 600L135 788L98 700Q168 571 261 477Q334 402 409 342Z")
	];
	/// <summary>
	/// Static fields start in textual order, so this must stay below DigitData or Parse would be
	/// called on an uninitialised array.
	/// </summary>
	private static readonly (char Command, float[] Value)[][] Digits = [.. DigitData.Select(static d => Parse(d.Path))];

	/// <summary>
	/// Drawing order is the layering: sky, road, score panels, cars, chips, then effect overlays,
	/// each later pass painting over the earlier ones.
	/// </summary>
	public void Draw(ICanvas c, RectF r)
	{
		// Bounds that are not finite or smaller than 150 by 96 draw nothing at all.
		if (!float.IsFinite(r.Width) || !float.IsFinite(r.Height) || r.Width < 150 || r.Height < 96) return;
		var ordered = Order();
		// The lane count is clamped to 2..4, so a single player still gets a two-lane road and
		// uses its lower lane.
		var geometry = Measure(r, Math.Clamp(ordered.Length, 2, 4));
		c.SaveState();
		// Clips one pixel outside the inner area so overlays and cars near the edge stop at the
		// frame.
		c.ClipRectangle(geometry.Inner.X - 1, geometry.Inner.Y - 1, geometry.Inner.Width + 2, geometry.Inner.Height + 2);
		// Shown states are computed once per frame and shared by the road, panel, car and chip
		// passes.
		var shown = ordered.Select(Present).ToArray();
		Sky(c, geometry);
		Road(c, geometry, shown);
		// Players fill the last lanes; with 2 players on a 2-lane road first is 0, with 1 player
		// it is 1.
		var first = geometry.Lanes.Length - ordered.Length;
		for (var i = 0; i < ordered.Length; i++)
			Running(c, geometry, geometry.Lanes[first + i], shown[i]);
		for (var i = 0; i < ordered.Length; i++)
			Share(c, geometry, geometry.Lanes[first + i], shown[i]);
		for (var i = 0; i < ordered.Length; i++)
			Board(c, geometry, geometry.Lanes[first + i], shown[i]);
		// Effect overlays go last so flying cards, ripples and bursts sit on top of the cars and
		// chips.
		foreach (var effect in Effects)
			Drama(c, geometry, ordered, first, effect);
		c.RestoreState();
		// The frame is painted after the clip is released, because it covers the band between the
		// outer bounds and Inner.
		Frame(c, r, geometry);
	}

	/// <summary>
	/// Suggests a control height for a player count and width; width 340 gives scale 1 and 3
	/// players give 108 + 96 = 204, while widths above 476 cap the scale at 1.4.
	/// </summary>
	public static double Height(int count, double width)
	{
		var scale = Math.Clamp((double.IsFinite(width) && width > 0 ? width : 340) / 340, 0.9, 1.4);
		return Math.Round((108 + 32 * Math.Clamp(count, 2, 4)) * scale);
	}

	/// <summary>
	/// Runs a fill under a temporary linear gradient, top to bottom or left to right when across is
	/// set, and restores canvas state so the gradient does not leak into later fills.
	/// </summary>
	private static void Paint(ICanvas c, Color from, Color to, RectF r, Action fill, bool across = false)
	{
		c.SaveState();
		c.SetFillPaint(new LinearGradientPaint
		{
			StartColor = from,
			EndColor = to,
			StartPoint = new Point(0, 0),
			EndPoint = across ? new Point(1, 0) : new Point(0, 1)
		}, r);
		fill();
		c.RestoreState();
	}

	/// <summary>
	/// Mixes every channel, alpha included, linearly; amount 0.35 toward black keeps 65% of the
	/// first colour.
	/// </summary>
	private static Color Blend(Color a, Color b, float amount) =>
		new(a.Red + (b.Red - a.Red) * amount,
			a.Green + (b.Green - a.Green) * amount,
			a.Blue + (b.Blue - a.Blue) * amount,
			a.Alpha + (b.Alpha - a.Alpha) * amount);

	/// <summary>
	/// Lays out the scene; worked for 340 by 236 with 4 lanes: frame 8.5, inner height 219, horizon
	/// 35, bottom verge 15.3, leaving about 168.6 for the road.
	/// </summary>
	private Geometry Measure(RectF r, int count)
	{
		// Frame thickness is 3.6% of the shorter side, kept between 5.5 and 9.
		var scene = new Geometry { Frame = Math.Clamp(Math.Min(r.Width, r.Height) * 0.036f, 5.5f, 9) };
		scene.Inner = new RectF(r.X + scene.Frame, r.Y + scene.Frame, r.Width - scene.Frame * 2, r.Height - scene.Frame * 2);
		// Two-lane roads get a taller sky (20% rather than 16%), still held within 22..46.
		var horizon = Math.Clamp(scene.Inner.Height * (count <= 2 ? 0.2f : 0.16f), 22, 46);
		scene.RoadTop = scene.Inner.Y + horizon;
		scene.RoadBottom = scene.Inner.Bottom -
			Math.Clamp(scene.Inner.Height * 0.07f, 8, 16);
		// Each lower lane is 13% taller than the one above, giving weights 1, 1.13, 1.26, 1.39 for
		// four lanes.
		var weights = Enumerable.Range(0, count).Select(static restRank => 1f + 0.13f * restRank).ToArray();
		var total = weights.Sum();
		scene.Lanes = new Lane[count];
		var top = scene.RoadTop;
		for (var seat = 0; seat < count; seat++)
		{
			// With the 168.6 road above and total weight 4.78, the lanes come out near 35.3, 39.9,
			// 44.5 and 49.0 tall.
			var height = (scene.RoadBottom - scene.RoadTop) * weights[seat] / total;
			scene.Lanes[seat] = new Lane(top, top + height);
			top += height;
		}
		// Car length follows the tallest lane but is capped at 21.5% of the width, and never drops
		// below 40.
		var idealCar = Math.Max(40, Math.Min(scene.Lanes.Last().Height * 1.5f, scene.Inner.Width * 0.215f));
		scene.CarLength = idealCar;
		var labelWidth = Math.Clamp(scene.Inner.Width * 0.165f, 46, 66);
		// Track is what is left after the label column, one car length and 29 pixels of padding;
		// Perspective spreads distance across it.
		scene.Track = scene.Inner.Width - labelWidth - scene.CarLength - 29;
		scene.TrackCentre = scene.Inner.X + labelWidth + 9 + scene.Track / 2;
		scene.ScoreRight = scene.Inner.X + labelWidth;
		return scene;
	}

	/// <summary>
	/// Orders players so the viewer comes last and so gets the bottom lane; without a viewer,
	/// higher seats come first.
	/// </summary>
	private MilleBornesRoadPlayer[] Order()
	{
		if (!Players.Any(Seen)) return [.. Players.OrderByDescending(p => p.Seat)];
		// With ViewerSeat 2 and seats 0..3 the keys are 62, 63, 0 and 1, giving the order 1, 0, 3,
		// 2; the +64 keeps the key non-negative before the modulo.
		return [.. Players.OrderByDescending(p => (p.Seat - ViewerSeat + 64) % 64)];
	}

	private bool Seen(MilleBornesRoadPlayer player) => player.Seat == ViewerSeat;

	/// <summary>
	/// Builds what the player looks like at Time: later matching effects override earlier ones
	/// because every active effect is applied in list order.
	/// </summary>
	private Shown Present(MilleBornesRoadPlayer player)
	{
		var state = player;
		var distance = (float)player.Distance;
		foreach (var effect in Effects)
		{
			var elapsed = Time - effect.Start;
			if (elapsed < 0 || elapsed >= effect.Length) continue;
			// During an effect's Held window the current-turn highlight moves to the effect's
			// actor, whatever IsCurrent says on the real state.
			if (elapsed < effect.Held) state = state with { IsCurrent = player.Seat == effect.Actor };
			if (effect.Seat != player.Seat) continue;
			// Until Reveal the seat's old hazard, limit and safeties stay on screen, so the new
			// state appears only when the card lands.
			if (effect.Before is { } before && elapsed < effect.Reveal)
				state = state with { Hazard = before.Hazard, SpeedLimited = before.SpeedLimited, Safeties = before.Safeties };
			// Distance moves from From to To along Ease over the effect's drive time, e.g. From
			// 200, To 300 at halfway gives 250.
			if (effect.Kind == MilleBornesRoadEffectKind.Drive)
				distance = effect.From + (effect.To - effect.From) * (float)Ease(elapsed / Drive(effect));
		}
		return new Shown(state, distance);
	}

	/// <summary>
	/// Forward drives longer than 1.3 finish moving 0.6 before the effect ends; a Length of 2 gives
	/// 1.4 of driving.
	/// </summary>
	private static double Drive(MilleBornesRoadEffect effect) => effect.Length -
		(effect.To >= effect.From && effect.Length > 1.3 ? 0.6 : 0);

	/// <summary>
	/// Holds still for the first 16% of the drive, then eases in and out to arrive at 94%.
	/// </summary>
	private static double Ease(double t) => Smooth(Span(t, 0.16, 0.94));

	private static double Clamp(double f) => Math.Clamp(f, 0, 1);

	/// <summary>
	/// Maps t onto 0..1 between at and through, clamped; Span(0.55, 0.16, 0.94) is 0.5.
	/// </summary>
	private static double Span(double t, double at, double through) => Clamp((t - at) / (through - at));

	/// <summary>
	/// Ease-out cubic: fast start, slow arrival; t = 0.5 gives 0.875.
	/// </summary>
	private static double Arrive(double t)
	{
		t = Clamp(t);
		return 1 - Math.Pow(1 - t, 3);
	}

	/// <summary>
	/// Cubic ease in and out; 0.25 gives 0.0625 and 0.75 gives 0.9375.
	/// </summary>
	private static double Smooth(double f)
	{
		f = Clamp(f);
		return f < 0.5 ? 4 * f * f * f : 1 - Math.Pow(-2 * f + 2, 3) / 2;
	}

	/// <summary>
	/// Rises from 0 to 1 with an overshoot, e.g. t = 0.5 gives about 1.11, so chips and badges pop
	/// slightly larger before settling.
	/// </summary>
	private static double Settle(double t)
	{
		t = Clamp(t);
		return 1 + 2.9 * Math.Pow(t - 1, 3) + 1.9 * Math.Pow(t - 1, 2);
	}

	/// <summary>
	/// Integer mixing of seed and index into a fraction in [0, 1] taken from the low 16 bits; the
	/// same inputs give the same value every frame, so the scenery and particles stay put between
	/// repaints.
	/// </summary>
	private static float Hash(int seed, int index)
	{
		var mixed = seed * 73856093 ^ index * 19349663;
		var second = (mixed ^ (int)((uint)mixed >> 13)) * 1540483477;
		return (float)((uint)(second ^ (int)((uint)second >> 15)) & 65535) / 65535;
	}

	/// <summary>
	/// Paints the sky gradient, a ridge of five curved humps and a row of cloud puffs just above
	/// the road.
	/// </summary>
	private void Sky(ICanvas c, Geometry g)
	{
		Paint(c, Color.FromArgb("#678593"), Color.FromArgb("#2f5a67"), g.Inner, () => c.FillRectangle(g.Inner));
		var horizon = new PathF();
		// Hills use 62% of the gap between the inner top and the road top.
		var peaks = (g.RoadTop - g.Inner.Y) * 0.62f;
		horizon.MoveTo(g.Inner.X, g.Inner.Y);
		horizon.LineTo(g.Inner.X, g.Inner.Y + peaks * 0.7f);
		var pitch = g.Inner.Width / 5;
		for (var i = 0; i < 5; i++)
		{
			var left = g.Inner.X + pitch * i;
			// Each hump's height varies by Hash, and alternate humps are drawn tall or shallow.
			var crest = peaks * (0.55f + 0.45f * Hash(7, i));
			horizon.QuadTo(left + pitch * 0.5f, g.Inner.Y + peaks * 0.7f - crest * (i % 2 == 0 ? 0.9f : 0.35f) + peaks * 0.5f,
				left + pitch, g.Inner.Y + peaks * (0.55f + 0.3f * Hash(11, i)));
		}
		horizon.LineTo(g.Inner.Right, g.Inner.Y);
		horizon.Close();
		c.FillColor = Color.FromArgb("#18343f").WithAlpha(0.55f);
		c.FillPath(horizon);
		// Of the nine candidate puffs only the even-numbered five pass the filter below; i = 1
		// gives at*10 % 2 about 1.67, 0.67 away from 1, and is skipped.
		for (var i = 0; i < 9; i++)
		{
			var at = (i + 0.5f) / 9f;
			if (Math.Abs((at * 10 % 2) - 1) > 0.62f) continue;
			// Puff positions are stretched 8% past both ends of the track before perspective.
			var x = g.Perspective(at * 1.08f - 0.04f, g.RoadTop);
			var y = g.RoadTop - 5 - 5 * Hash(3, i);
			var size = 3.2f + 2.6f * Hash(5, i);
			c.FillColor = Color.FromArgb("#cdeee8").WithAlpha(0.75f);
			c.FillCircle(x, y + 1.5f, size);
			c.FillColor = Color.FromArgb("#eefbf8");
			c.FillCircle(x - size * 0.25f, y, size * 0.82f);
		}
	}

	/// <summary>
	/// Paints the asphalt, lane highlights and markings, the seat tabs, the checkered finish band,
	/// the distance markers and the finish flag.
	/// </summary>
	private void Road(ICanvas c, Geometry g, Shown[] players)
	{
		var inner = g.Inner;
		var road = new RectF(inner.X, g.RoadTop, inner.Width, g.RoadBottom - g.RoadTop);
		c.FillColor = Color.FromArgb("#12211d");
		// A dark band slightly taller than the road forms its verges.
		c.FillRectangle(road.X, road.Y - 2.5f, road.Width, road.Height + 6.5f);
		Paint(c, Color.FromArgb("#3b434c"), Color.FromArgb("#1e272c"), road, () => c.FillRectangle(road));
		var offset = g.Lanes.Length - players.Length;
		// Lanes use the same offset as Draw, so the highlight lines up with the current player's
		// lane.
		for (var i = 0; i < players.Length; i++) if (players[i].State.IsCurrent)
		{
			var lane = g.Lanes[offset + i];
			c.FillColor = Gold.WithAlpha(0.13f);
			c.FillRectangle(road.X, lane.Top, road.Width, lane.Height);
		}
		c.StrokeLineCap = LineCap.Butt;
		c.StrokeColor = Line.WithAlpha(0.9f);
		c.StrokeSize = 1.6f;
		c.DrawLine(road.X, road.Y, road.Right, road.Y);
		c.StrokeSize = 2.2f;
		c.DrawLine(road.X, road.Bottom, road.Right, road.Bottom);
		c.StrokeColor = Line.WithAlpha(0.62f);
		c.StrokeSize = 1.5f;
		c.StrokeDashPattern = [7, 6];
		// Dashed dividers go on the top of every lane but the first, since the road edge is
		// already drawn there.
		for (var i = 1; i < g.Lanes.Length; i++) c.DrawLine(road.X, g.Lanes[i].Top, road.Right, g.Lanes[i].Top);
		c.StrokeDashPattern = null;
		c.StrokeColor = Colors.White.WithAlpha(0.92f);
		c.StrokeSize = 2.4f;
		// Start line at track fraction 0, slanting because Perspective widens the track toward the
		// bottom.
		c.DrawLine(g.Perspective(0, road.Y), road.Y, g.Perspective(0, road.Bottom), road.Bottom);
		for (var i = 0; i < players.Length; i++)
		{
			var lane = g.Lanes[offset + i];
			// Withdrawn players show grey tabs instead of their seat colour.
			var colour = players[i].State.Withdrawn ? Color.FromArgb("#929096") : SeatColours[players[i].State.Seat % SeatColours.Length];
			c.FillColor = Blend(colour, Colors.Black, 0.35f);
			c.FillRoundedRectangle(inner.Right - 5.5f, lane.Top + lane.Height * 0.22f, 7, lane.Height * 0.56f, 2.5f);
			c.FillColor = colour;
			c.FillRoundedRectangle(inner.Right - 4.5f, lane.Top + lane.Height * 0.22f + 1, 6, lane.Height * 0.56f - 2, 2);
		}
		// Running repeats this sleeper formula to size its panels, so both must change together or
		// the panels overlap the finish band.
		var sleeper = Math.Clamp(road.Height / 22, 3.6f, 5.4f);
		// Ceiling ensures the last partial row still gets drawn; the height check below trims it
		// to the road.
		var sleepers = (int)Math.Ceiling(road.Height / sleeper);
		for (var i = 0; i < sleepers; i++)
		{
			var y = road.Y + i * sleeper;
			var height = Math.Min(sleeper, road.Bottom - y);
			if (height <= 0) break;
			// Each row is placed against the finish line for its own height, so the checkered band
			// slants with perspective.
			var centre = g.Perspective(1, y + height / 2);
			for (var column = 0; column < 2; column++)
			{
				// Alternating on row plus column gives the checkerboard pattern.
				c.FillColor = (i + column) % 2 == 0 ? Colors.White : Color.FromArgb("#14262a");
				c.FillRectangle(centre - (column + 1) * sleeper, y, sleeper, height);
			}
		}
		// Markers are drawn after the checkered band so they sit over it.
		Elevations(c, g);
		// The flag post stands one sleeper inside the finish line at the road top.
		var nearEdge = g.Perspective(1, road.Y);
		var post = nearEdge - sleeper;
		var gantry = road.Y - 1;
		c.StrokeColor = Color.FromArgb("#596271");
		c.StrokeSize = 1.8f;
		c.StrokeLineCap = LineCap.Round;
		c.DrawLine(post, gantry, post, gantry - 19);
		c.StrokeLineCap = LineCap.Butt;
		for (var row = 0; row < 3; row++) for (var column = 0; column < 4; column++)
		{
			c.FillColor = (row + column) % 2 == 0 ? Colors.White : Color.FromArgb("#14262a");
			c.FillRectangle(post - 12.6f + column * 3.15f, gantry - 19 + row * 3.1f, 3.15f, 3.1f);
		}
	}

	/// <summary>
	/// Draws four markers at 1/5 to 4/5 of the track, each labelled with that share of Target.
	/// </summary>
	private void Elevations(ICanvas c, Geometry g)
	{
		const float size = 15.5f, column = 19f, margin = 3f;
		for (var i = 1; i <= 4; i++)
		{
			var x = g.Perspective(i / 5f, g.RoadTop);
			var top = g.RoadTop - margin - size;
			c.FillColor = Colors.Black.WithAlpha(0.25f);
			c.FillEllipse(x - column * 0.6f, g.RoadTop - 5.5f, column * 1.2f, 5);
			var pedestal = new PathF();
			pedestal.MoveTo(x - column / 2, top + size);
			pedestal.LineTo(x - column / 2, top + 5.5f);
			pedestal.CurveTo(x - column / 2, top - 1, x + column / 2, top - 1, x + column / 2, top + 5.5f);
			pedestal.LineTo(x + column / 2, top + size);
			pedestal.Close();
			c.FillColor = Color.FromArgb("#3f474c");
			c.FillPath(pedestal);
			var shadow = new PathF();
			shadow.MoveTo(x - column / 2, top + 5.8f);
			shadow.LineTo(x - column / 2, top + 5.5f);
			shadow.CurveTo(x - column / 2, top - 1, x + column / 2, top - 1, x + column / 2, top + 5.5f);
			shadow.LineTo(x + column / 2, top + 5.8f);
			shadow.Close();
			c.FillColor = Color.FromArgb("#8f9797");
			c.FillPath(shadow);
			c.StrokeColor = Color.FromArgb("#dbe2e1").WithAlpha(0.8f);
			c.StrokeSize = 1;
			c.DrawPath(pedestal);
			// Integer division gives 200, 400, 600 and 800 for a Target of 1,000, and 140, 280,
			// 420 and 560 for 700.
			Score(c, Target * i / 5, x, top + size - 2.2f, 7.2f, column - 4, Ink);
			c.StrokeColor = Colors.White.WithAlpha(0.75f);
			c.StrokeSize = 1.4f;
			c.DrawLine(x, g.RoadTop, x, g.RoadTop + 4);
		}
	}

	/// <summary>
	/// Draws a player's panel from the left edge to the finish band, with a seat colour bar, the
	/// score and up to four safety discs.
	/// </summary>
	private void Running(ICanvas c, Geometry g, Lane lane, Shown shown)
	{
		var p = shown.State;
		var label = g.Inner.X + 4;
		// The panel ends two sleeper widths and 4 pixels before the finish line at the lane's
		// middle, matching the band drawn in Road.
		var area = g.Perspective(1, lane.Mid) - 2 * Math.Clamp((g.RoadBottom - g.RoadTop) / 22, 3.6f, 5.4f) - 4 - label;
		var showSafety = p.Safeties.Count > 0;
		// Panels grow to 33 when safeties need a second row and are otherwise 22, always leaving 6
		// pixels of lane.
		var height = Math.Min(lane.Height - 6, showSafety ? 33.0f : 22);
		var top = lane.Mid - height / 2;
		c.FillColor = Color.FromArgb("#fff3d8").WithAlpha(0.86f);
		c.FillRoundedRectangle(label, top, area, height, 6.5f);
		var colour = p.Withdrawn ? Color.FromArgb("#929096") : SeatColours[p.Seat % SeatColours.Length];
		c.FillColor = colour;
		c.FillRoundedRectangle(label + 2, top + 3, 3, height - 6, 1.5f);
		if (p.IsCurrent)
		{
			c.StrokeColor = Gold;
			c.StrokeSize = 1.5f;
			c.DrawRoundedRectangle(label + 0.75f, top + 0.75f, area - 1.5f, height - 1.5f, 6);
		}
		// While a drive animates the shown figure is rounded to 5, e.g. 437.6 shows as 440; within
		// half a point the real distance is shown.
		var shownScore = Math.Abs(shown.Distance - p.Distance) < 0.5f ? p.Distance : (int)(Math.Round(shown.Distance / 5) * 5);
		// Digit height is at most 11.5, and room is kept for the safety row when it is shown.
		var score = Math.Min(11.5f, height - (showSafety ? 15 : 6));
		Score(c, shownScore, label + 4 + (area - 4) / 2, top + (showSafety ? 4 : (height - score) / 2) + score,
			score, area - 11, p.Withdrawn ? Color.FromArgb("#686868") : Color.FromArgb("#08261f"));
		if (!showSafety) return;
		// More than four safeties are not drawn.
		var safeties = Math.Min(4, p.Safeties.Count);
		// Disc radius fits the discs in the panel width with a 0.35 gap; 4 discs in a 100 wide
		// panel need 8 + 1.05 units, so the 5.2 cap applies.
		var size = Math.Min(5.2f, (area - 12) / (safeties * 2 + (safeties - 1) * 0.35f));
		var pitch = size * 2.35f;
		var originX = label + 4 + (area - 4) / 2 - pitch * (safeties - 1) / 2;
		for (var i = 0; i < safeties; i++) Disc(c, p.Safeties[i], originX + pitch * i, top + height - size - 3.5f, size, 1);
	}

	/// <summary>
	/// Draws a small round token with a shadow and highlight and the card's icon at 1.5 times the
	/// disc size.
	/// </summary>
	private static void Disc(ICanvas c, string card, float x, float y, float s, float alpha)
	{
		c.FillColor = Color.FromArgb("#23444d").WithAlpha(alpha);
		c.FillCircle(x, y + 0.6f, s + 0.9f);
		c.FillColor = Color.FromArgb("#fffef8").WithAlpha(alpha);
		c.FillCircle(x, y, s);
		c.FillColor = Colors.White.WithAlpha(0.55f * alpha);
		c.FillEllipse(x - s * 0.62f, y - s * 0.78f, s * 0.8f, s * 0.5f);
		Sign(c, card, x, y, s * 1.5f, Color.FromArgb("#23444d").WithAlpha(alpha), Color.FromArgb("#23444d").WithAlpha(alpha), Color.FromArgb("#fffef8").WithAlpha(alpha));
	}

	/// <summary>
	/// Adds up the car's offsets from every active effect for this seat: sideways shift, lift, tilt
	/// in degrees and the highest drive speed.
	/// </summary>
	private Pose Motion(int seat)
	{
		float x = 0, nose = 0, turn = 0, speed = 0;
		foreach (var effect in Effects)
		{
			var elapsed = Time - effect.Start;
			if (elapsed < 0 || elapsed >= effect.Length) continue;
			if (effect.Kind == MilleBornesRoadEffectKind.Drive && effect.Seat == seat)
			{
				var f = elapsed / Drive(effect);
				// Speed is the slope of Ease measured across a 0.06 window; it is near zero at
				// both ends and highest mid-drive.
				var rate = (Ease(f + 0.03) - Ease(f - 0.03)) / 0.06;
				speed = Math.Max(speed, (float)rate);
				// Tilts up as the drive begins and the opposite way as it ends.
				turn += (float)(2.6 * Math.Sin(Span(f, 0.16, 0.5) * Math.PI) - 2.2 * Math.Sin(Span(f, 0.74, 1) * Math.PI));
				nose -= (float)(1.6 * Math.Sin(Span(f, 0.86, 1.06) * Math.PI));
			}
			else if (effect.Kind == MilleBornesRoadEffectKind.Go && effect.Seat == seat)
			{
				// A Go nudges the car back by up to 4.5 and tilts it on a sine pulse from 0.26 to
				// 0.62 after start.
				var impulse = Math.Sin(Span(elapsed, 0.26, 0.62) * Math.PI);
				x -= (float)(4.5 * impulse);
				turn += (float)(1.6 * impulse);
			}
			else if (effect.Kind == MilleBornesRoadEffectKind.Attack && effect.Seat == seat && elapsed >= effect.Reveal)
			{
				// strike runs from 1 down to 0 over the 0.46 after Reveal, so the shake, scaled by
				// its square, dies out quickly; Accident shakes harder than other attacks.
				var strike = 1 - Span(elapsed, effect.Reveal, effect.Reveal + 0.46);
				var size = effect.Card == nameof(MilleBornesCardKind.Accident) ? 4.6 : 2.8;
				x += (float)(size * strike * strike * Math.Sin((elapsed - effect.Reveal) * 46));
				if (effect.Card is nameof(MilleBornesCardKind.Stop) or nameof(MilleBornesCardKind.SpeedLimit))
					turn -= (float)(3.2 * Math.Sin(Span(elapsed, effect.Reveal, effect.Reveal + 0.34) * Math.PI));
				if (effect.Card == nameof(MilleBornesCardKind.Accident))
					turn += (float)(4 * strike * Math.Sin((elapsed - effect.Reveal) * 30));
			}
			else if (effect.Kind is MilleBornesRoadEffectKind.Land or MilleBornesRoadEffectKind.Remedy && effect.Seat == seat)
				nose -= (float)(4.2 * Math.Sin(Span(elapsed, effect.Reveal + 0.04, effect.Reveal + 0.34) * Math.PI));
		}
		// Land and Remedy lift the car briefly just after Reveal; that lift is returned as Y.
		return new Pose(x, nose, turn, speed);
	}

	/// <summary>
	/// Places a car on its lane: the returned point is its centre, Target is reached at track
	/// fraction 1, and width is the car length scaled by depth.
	/// </summary>
	private (float Point, float Baseline, float Size, float Width) World(Geometry g, Lane lane, float distance)
	{
		var size = g.Perspective(lane.Ground);
		var width = g.CarLength * size;
		// Distance is clamped to 0..Target, and a Target below 1 is treated as 1.
		var position = Math.Clamp(distance / Math.Max(1, Target), 0f, 1f);
		return (g.Perspective(position, lane.Ground) + width / 2, lane.Ground, size, width);
	}

	/// <summary>
	/// Draws one car in a 100-unit local model scaled to the car width, styled by the shown hazard
	/// and by Motion.
	/// </summary>
	private void Share(ICanvas c, Geometry g, Lane lane, Shown shown)
	{
		var p = shown.State;
		var (x, ground, _, width) = World(g, lane, shown.Distance);
		var motion = Motion(p.Seat);
		var scale = width / 100;
		var colour = p.Withdrawn ? Color.FromArgb("#686868") : SeatColours[p.Seat % SeatColours.Length];
		var flat = p.Hazard == nameof(MilleBornesCardKind.FlatTire);
		var crashed = p.Hazard == nameof(MilleBornesCardKind.Accident);
		var dry = p.Hazard == nameof(MilleBornesCardKind.OutOfFuel);
		var stopped = p.Hazard == nameof(MilleBornesCardKind.Stop);
		c.SaveState();
		// Everything after this is drawn relative to the car's centre on the ground line,
		// including the Motion offsets.
		c.Translate(x + motion.X, ground + motion.Y);
		if (p.Withdrawn) c.Alpha = 0.62f;
		// Brush multiplies every model coordinate by the scale, so the shapes below are in units
		// of car length / 100.
		var draw = new Brush(c, scale);
		draw.Dot(Colors.Black.WithAlpha(0.3f), -58, -25, 118, 34);
		if (p.IsCurrent && !p.Withdrawn)
		{
			draw.Ring(Gold.WithAlpha(0.3f), 7.5f, -64, -30, 128, 43);
			draw.Ring(Gold.WithAlpha(0.96f), 3.2f, -64, -30, 128, 43);
		}
		// Speed streaks appear above 0.25 and grow with it, up to 46 units.
		if (motion.Speed > 0.25f)
		{
			c.StrokeLineCap = LineCap.Round;
			var length = Math.Min(46, motion.Speed * 20);
			for (var streak = 0; streak < 3; streak++)
			{
				var height = -3 - streak * 9.5f;
				draw.Line(Colors.White.WithAlpha(Math.Clamp(motion.Speed * 0.28f, 0f, 0.62f) * (1 - streak * 0.22f)),
					2.6f - streak * 0.5f, 54 + streak * 5, height, 54 + streak * 5 + length * (1 - streak * 0.2f), height);
			}
			c.StrokeLineCap = LineCap.Butt;
		}
		// Moving up 12 units, rotating, then moving back turns the body about a point above the
		// ground rather than about the wheel line.
		c.Translate(0, -12 * scale);
		c.Rotate(motion.Turn + (flat ? -3.4f : crashed ? 2.2f : 0));
		c.Translate(0, 12 * scale);
		// OutOfFuel tints the body 28% toward yellow; all shading colours are derived from that
		// body.
		var body = dry ? Blend(colour, Color.FromArgb("#fbd85f"), 0.28f) : colour;
		var light = Blend(body, Colors.White, 0.42f);
		var shade = Blend(body, Colors.Black, 0.34f);
		var deep = Blend(body, Colors.Black, 0.68f);
		// Parts are drawn back to front, so reordering these calls changes which pieces cover
		// others.
		draw.Fill(Color.FromArgb("#2b3038"), -38, -46.5f, 20, 7, 3);
		draw.Fill(Color.FromArgb("#2b3038"), 20, -46.5f, 20, 7, 3);
		draw.Fill(deep, -51.6f, -44.6f, 103.2f, 41.2f, 9.5f);
		draw.Fill(light, body, -50, -43, 100, 28, 8.5f);
		draw.Fill(Blend(body, Colors.Black, 0.1f), shade, -50, -21, 100, 16, 5);
		draw.Fill(body, -50, -24, 100, 6);
		draw.Fill(Colors.White.WithAlpha(0.5f), -47, -34.64f, 94, 2.6f);
		draw.Fill(Colors.White.WithAlpha(0.5f), -47, -28.48f, 94, 2.6f);
		draw.Line(Colors.White.WithAlpha(0.62f), 1.5f, -46, -20.6f, 46, -20.6f);
		draw.Line(deep.WithAlpha(0.45f), 1.1f, 8, -19, 8, -7);
		var lampRed = dry ? Color.FromArgb("#e96f8f") : Color.FromArgb("#f3a39c");
		draw.Fill(lampRed, -50.5f, -40, 4.5f, 5.5f, 1.6f);
		draw.Fill(lampRed, -50.5f, -29.5f, 4.5f, 5.5f, 1.6f);
		if (stopped)
		{
			draw.Dot(Color.FromArgb("#fff0d5").WithAlpha(0.45f), 43, -44, 14, 14);
			draw.Dot(Color.FromArgb("#fff0d5").WithAlpha(0.45f), 43, -34, 14, 14);
		}
		var lampCream = stopped ? Color.FromArgb("#fff4de") : Color.FromArgb("#fffef8");
		draw.Fill(lampCream, 46.5f, -40, 4, 5.5f, 1.6f);
		draw.Fill(lampCream, 46.5f, -29.5f, 4, 5.5f, 1.6f);
		var glass = Color.FromArgb("#101a21");
		var sky = Color.FromArgb("#edfaff");
		draw.Fill(deep, -20.5f, -57.5f, 55, 25, 7);
		draw.Fill(glass, -19, -54.5f, 52, 32, 6);
		draw.Fill(glass, -19, -21, -12, -34, 26, -34, 33, -21);
		draw.Fill(sky.WithAlpha(0.5f), -17.5f, -22.5f, -12.5f, -32.5f, 4, -32.5f, 4, -22.5f);
		draw.Fill(sky.WithAlpha(0.28f), 9, -22.5f, 9, -32.5f, 25, -32.5f, 31, -22.5f);
		draw.Fill(Blend(light, Colors.White, 0.2f), body, -12, -53.5f, 38, 20.5f, 5.5f);
		draw.Fill(Colors.White.WithAlpha(0.5f), -8, -51, 20, 3.4f, 1.7f);
		draw.Fill(Colors.White.WithAlpha(0.5f), -11, -46.24f, 36, 2.2f);
		draw.Fill(Colors.White.WithAlpha(0.5f), -11, -40.08f, 36, 2.2f);
		if (crashed)
		{
			c.StrokeLineCap = LineCap.Round;
			draw.Line(deep, 1.8f, -44, -38, -36, -33);
			draw.Line(deep, 1.8f, -36, -33, -42, -27);
			draw.Line(deep, 1.8f, -32, -40, -27, -30);
			c.StrokeLineCap = LineCap.Butt;
		}
		// Only the wheel at x -29 can be drawn flat, for a FlatTire hazard.
		Wheel(draw, -29, flat);
		Wheel(draw, 30, false);
		c.RestoreState();
	}

	/// <summary>
	/// A flat wheel is wider, lower and centred nearer the ground; four nested ellipses form the
	/// tyre and hub.
	/// </summary>
	private static void Wheel(Brush draw, float x, bool flat)
	{
		var width = flat ? 11.8f : 10.2f;
		var height = flat ? 7.6f : 10.2f;
		var centre = flat ? -6.6f : -9.4f;
		draw.Dot(Color.FromArgb("#f1f5fb"), x - width - 0.9f, centre - height - 0.9f, width * 2 + 1.8f, height * 2 + 1.8f);
		draw.Dot(Color.FromArgb("#1a2530"), x - width, centre - height, width * 2, height * 2);
		draw.Dot(Color.FromArgb("#aab5c3"), x - width * 0.5f, centre - height * 0.5f, width, height);
		draw.Dot(Color.FromArgb("#fffef8"), x - width * 0.2f, centre - height * 0.2f, width * 0.4f, height * 0.4f);
	}

	/// <summary>
	/// Gives the centre and size of chip slot rank when count chips stack to the left of a car;
	/// rank 0 is closest to the car.
	/// </summary>
	private static (float X, float Y, float Size) Anchor(Geometry g, Lane lane, float x, float y, float size, int rank, int count)
	{
		// A 60 wide car gives column 9.9, pitch 22.3 and the first slot 42.9 left of the car's
		// centre.
		var column = Math.Clamp(size * 0.165f, 8, 12.5f);
		var pitch = column * 2 + 2.5f;
		var right = x - size / 2 - column - 3;
		// If the column would run past the far end of the road, it is pushed forward instead.
		var overflow = right - (count - 1) * pitch - column - (g.Perspective(1, y) + 3);
		// A negative overflow is subtracted, moving every slot right by the same amount.
		return (right - rank * pitch - Math.Min(0, overflow), y - size * 0.27f, column);
	}

	/// <summary>
	/// Draws a player's hazard and speed-limit chips, any waiting card, and a scorch mark for an
	/// accident; withdrawn players get none of these.
	/// </summary>
	private void Board(ICanvas c, Geometry g, Lane lane, Shown shown)
	{
		var p = shown.State;
		if (p.Withdrawn) return;
		var (x, ground, _, width) = World(g, lane, shown.Distance);
		var motion = Motion(p.Seat);
		x += motion.X;
		// A pending card counts as waiting only if it is not already shown as the hazard and is
		// not a speed limit placed on an already limited car.
		string? waiting = Pending is not null && Pending.Value.Seat == p.Seat &&
			Pending.Value.Card != p.Hazard && (Pending.Value.Card != nameof(MilleBornesCardKind.SpeedLimit) || !p.SpeedLimited) ? Pending.Value.Card : null;
		// Looks for the attack that delivers this same waiting card and is still running.
		var answering = waiting is null ? null : Effects.FirstOrDefault(e => e.Kind == MilleBornesRoadEffectKind.Attack && e.Seat == p.Seat &&
			e.Card == waiting && Time >= e.Start && Time - e.Start < e.Length);
		// While that attack is still in the air its overlay shows the card, so the waiting badge
		// is hidden until Reveal.
		if (answering is not null && Time - answering.Start < answering.Reveal) waiting = null;
		// A hazard, or any waiting card other than a speed limit, takes the slot closest to the
		// car.
		var playedYellow = p.Hazard != null || waiting != null && waiting != nameof(MilleBornesCardKind.SpeedLimit);
		// barriers is 0, 1 or 2 and is the number of slots the stack uses.
		var barriers = (playedYellow ? 1 : 0) + (p.SpeedLimited || waiting == nameof(MilleBornesCardKind.SpeedLimit) ? 1 : 0);
		if (p.Hazard == nameof(MilleBornesCardKind.Accident))
			Scorch(c, x - width * 0.32f, ground - width * 0.44f, width * 0.07f);
		if (p.Hazard is { } yellow)
		{
			// The hazard always takes rank 0 and grows in through Arrives when it has just landed.
			var place = Anchor(g, lane, x, ground, width, 0, barriers);
			Mark(c, yellow, place.X, place.Y, place.Size * (float)Arrives(p.Seat, yellow), Red);
		}
		if (p.SpeedLimited)
		{
			// The limit takes the last slot: rank 1 beside a hazard, rank 0 alone.
			var place = Anchor(g, lane, x, ground, width, barriers - 1, barriers);
			// Below 1, the limit chip slides between its old and new slot while a hazard appears
			// or leaves.
			var resting = Resting(p.Seat, playedYellow);
			if (resting < 1)
			{
				// When a hazard arrives the limit starts from the lone slot; when it leaves, from
				// the second of two.
				var slot = playedYellow ? Anchor(g, lane, x, ground, width, 0, 1) : Anchor(g, lane, x, ground, width, 1, 2);
				place.X = slot.X + (place.X - slot.X) * resting;
			}
			Mark(c, nameof(MilleBornesCardKind.SpeedLimit), place.X, place.Y, place.Size * (float)Arrives(p.Seat, nameof(MilleBornesCardKind.SpeedLimit)), Red);
		}
		if (waiting is not null)
		{
			// A waiting limit takes the last slot like a placed one; other waiting cards take rank
			// 0.
			var wait = Anchor(g, lane, x, ground, width, waiting == nameof(MilleBornesCardKind.SpeedLimit) ? barriers - 1 : 0, barriers);
			var (cx, cy, r) = wait;
			var size = r * WaitingWidth;
			var tilt = WaitingTurn;
			if (answering is not null)
			{
				// After Reveal the answered badge travels from the car's hand point to its slot
				// over 0.24, growing and tilting as it goes.
				var journey = (float)Arrive(Span(Time - answering.Start, answering.Reveal, answering.Reveal + 0.24));
				var hand = ground - width * 0.31f + motion.Y;
				var carried = Math.Clamp(width * 0.3f, 15, 23) * 0.75f;
				cx = x + (cx - x) * journey;
				cy = hand + (cy - hand) * journey;
				size = carried + (size - carried) * journey;
				tilt *= journey;
			}
			Badge(c, waiting, cx, cy, size, 1f, tilt);
		}
	}

	/// <summary>
	/// Returns how far the speed-limit chip has slid into place, from 0 to 1, for the first active
	/// effect on this seat that shifts the stack; 1 when none does.
	/// </summary>
	private float Resting(int seat, bool playedYellow)
	{
		foreach (var effect in Effects)
		{
			var elapsed = Time - effect.Start;
			if (effect.Seat != seat || elapsed < 0 || elapsed >= effect.Length ||
				effect.Card is nameof(MilleBornesCardKind.SpeedLimit) or nameof(MilleBornesCardKind.EndOfLimit)) continue;
			// With a hazard shown, a revealed attack or an unwaited landing starts the slide,
			// lasting 0.22 after Reveal.
			if (playedYellow &&
				(effect.Kind == MilleBornesRoadEffectKind.Attack && elapsed >= effect.Reveal ||
				effect.Kind == MilleBornesRoadEffectKind.Land && !effect.Waited))
				return (float)Arrive(Span(elapsed, effect.Reveal, effect.Reveal + 0.22));
			// Without one, a landing or remedy slides the chip back, but only if a hazard was
			// there before or a non-limit card was turned.
			if (!playedYellow && effect.Kind is MilleBornesRoadEffectKind.Land or MilleBornesRoadEffectKind.Remedy)
			{
				if (effect.Before?.Hazard is null && effect.Turned is null or nameof(MilleBornesCardKind.SpeedLimit)) continue;
				return (float)Arrive(Span(elapsed, effect.Reveal + 0.06, effect.Reveal + 0.4));
			}
		}
		// No effect is moving the stack, so the chip rests in its slot.
		return 1;
	}

	/// <summary>
	/// Size factor for a chip of this card that has just landed: the Settle overshoot over the 0.26
	/// after Reveal of a matching Attack or Land, else 1.
	/// </summary>
	private double Arrives(int seat, string card)
	{
		foreach (var effect in Effects)
		{
			if (effect.Kind is not (MilleBornesRoadEffectKind.Attack or MilleBornesRoadEffectKind.Land) || effect.Seat != seat || effect.Card != card) continue;
			var elapsed = Time - effect.Start;
			if (elapsed >= effect.Reveal && elapsed < effect.Length) return Settle(Span(elapsed, effect.Reveal, effect.Reveal + 0.26));
		}
		return 1;
	}

	/// <summary>
	/// Three overlapping brown circles, each offset up and right and less opaque than the last.
	/// </summary>
	private static void Scorch(ICanvas c, float x, float y, float scale, float alpha = 1)
	{
		for (var ring = 0; ring < 3; ring++)
		{
			c.FillColor = Color.FromArgb("#62422f").WithAlpha(alpha * (0.78f - ring * 0.2f));
			c.FillCircle(x + ring * scale * 0.9f, y - ring * scale * 1.5f, scale * (1 + ring * 0.32f));
		}
	}

	/// <summary>
	/// Draws a round hazard chip: shadow, dark rim, coloured ring, cream face and icon.
	/// </summary>
	private static void Mark(ICanvas c, string card, float x, float y, float size, Color colour, float alpha = 1)
	{
		// Tiny or transparent chips are skipped, so an Arrives scale near 0 hides the chip
		// entirely.
		if (size < 0.6f || alpha <= 0) return;
		c.FillColor = Colors.Black.WithAlpha(0.3f * alpha);
		c.FillCircle(x + 0.5f, y + 1.6f, size + 0.6f);
		c.FillColor = Blend(colour, Colors.Black, 0.45f).WithAlpha(alpha);
		c.FillCircle(x, y, size + 1);
		c.FillColor = colour.WithAlpha(alpha);
		c.FillCircle(x, y, size);
		c.FillColor = Cream.WithAlpha(alpha);
		// Limit cards get a thinner cream face so their number sits in a wider red ring.
		c.FillCircle(x, y, size * (card is nameof(MilleBornesCardKind.SpeedLimit) or nameof(MilleBornesCardKind.EndOfLimit) ? 0.72f : 0.8f));
		Sign(c, card, x, y, size * 1.34f, Ink.WithAlpha(alpha), colour.WithAlpha(alpha), Cream.WithAlpha(alpha));
	}

	/// <summary>
	/// Draws a card-shaped badge rotated by degrees about its centre; its height is 1.32 times its
	/// width.
	/// </summary>
	private static void Badge(ICanvas c, string card, float x, float y, float width, float alpha, float degrees = 0)
	{
		if (alpha <= 0 || width < 2) return;
		var height = width * 1.32f;
		// Hazards are red, remedies green, safeties blue; distance and unknown cards fall through
		// to grey.
		var tint = Palette(card) switch
		{
			'h' => Red,
			'r' => Green,
			's' => Color.FromArgb("#3a7bd5"),
			_ => Color.FromArgb("#7a8691")
		};
		c.SaveState();
		c.Translate(x, y);
		c.Rotate(degrees);
		c.FillColor = Colors.Black.WithAlpha(0.3f * alpha);
		c.FillRoundedRectangle(-width / 2 + 1, -height / 2 + 2, width, height, width * 0.2f);
		c.FillColor = Color.FromArgb("#0b1f1a").WithAlpha(alpha);
		c.FillRoundedRectangle(-width / 2 - 1, -height / 2 - 1, width + 2, height + 2, width * 0.22f);
		c.FillColor = tint.WithAlpha(alpha);
		c.FillRoundedRectangle(-width / 2, -height / 2, width, height, width * 0.2f);
		c.FillColor = Cream.WithAlpha(alpha);
		c.FillRoundedRectangle(-width / 2 + 2, -height / 2 + 2, width - 4, height - 4, width * 0.13f);
		Sign(c, card, 0, 0, width * 0.78f, Ink.WithAlpha(alpha), tint.WithAlpha(alpha), Cream.WithAlpha(alpha));
		c.RestoreState();
	}

	/// <summary>
	/// Groups card names into hazard, remedy, safety or distance letters; names starting with
	/// "Distance" give 'd' and anything else a space.
	/// </summary>
	internal static char Palette(string card) => card switch
	{
		nameof(MilleBornesCardKind.Stop) or nameof(MilleBornesCardKind.SpeedLimit) or nameof(MilleBornesCardKind.OutOfFuel) or nameof(MilleBornesCardKind.FlatTire) or nameof(MilleBornesCardKind.Accident) => 'h',
		nameof(MilleBornesCardKind.Roll) or nameof(MilleBornesCardKind.Fuel) or nameof(MilleBornesCardKind.EndOfLimit) or nameof(MilleBornesCardKind.SpareTire) or nameof(MilleBornesCardKind.Repairs) => 'r',
		nameof(MilleBornesCardKind.DrivingAce) or nameof(MilleBornesCardKind.RightOfWay) or nameof(MilleBornesCardKind.ExtraTank) or nameof(MilleBornesCardKind.PunctureProof) => 's',
		_ => card.StartsWith("Distance", StringComparison.Ordinal) ? 'd' : ' '
	};

	/// <summary>
	/// Draws the icon for a card centred at (x, y) within size; ground is the colour behind it,
	/// used for strokes that cut across the icon.
	/// </summary>
	private static void Sign(ICanvas c, string card, float x, float y, float size, Color colour, Color ground, Color cream)
	{
		var half = size / 2;
		c.StrokeLineCap = LineCap.Round;
		switch (card)
		{
		case nameof(MilleBornesCardKind.Stop) or nameof(MilleBornesCardKind.Roll):
			c.FillColor = colour;
			c.FillRoundedRectangle(x - half * 0.42f, y - half * 0.98f, half * 0.84f, half * 1.96f, half * 0.3f);
			for (int slot = -1; slot <= 1; slot++)
			{
				// Stop lights the top lamp and Roll the bottom one.
				var lit = card == nameof(MilleBornesCardKind.Stop) ? slot == -1 : slot == 1;
				c.FillColor = lit ? (card == nameof(MilleBornesCardKind.Stop) ? Color.FromArgb("#fff4de") : Color.FromArgb("#9fd0ff")).WithAlpha(colour.Alpha) : cream.WithAlpha(0.3f * colour.Alpha);
				c.FillCircle(x, y + slot * half * 0.6f, half * (lit ? 0.27f : 0.2f));
			}
			break;
		case nameof(MilleBornesCardKind.SpeedLimit) or nameof(MilleBornesCardKind.EndOfLimit):
			// Both limit cards show the number 50; EndOfLimit draws it at half strength and
			// strikes it through.
			Score(c, 50, x, y + half * 0.42f, half * 0.84f, half * 1.16f, card == nameof(MilleBornesCardKind.EndOfLimit) ? colour.WithAlpha(0.5f * colour.Alpha) : colour);
			if (card == nameof(MilleBornesCardKind.EndOfLimit))
			{
				c.StrokeColor = colour;
				c.StrokeSize = Math.Max(1.3f, half * 0.2f);
				c.DrawLine(x - half * 0.62f, y + half * 0.62f, x + half * 0.62f, y - half * 0.62f);
			}
			break;
		case nameof(MilleBornesCardKind.Fuel) or nameof(MilleBornesCardKind.OutOfFuel) or nameof(MilleBornesCardKind.ExtraTank):
			var lift = new PathF();
			lift.MoveTo(x, y - half * 0.96f);
			lift.CurveTo(x + half * 0.22f, y - half * 0.58f, x + half * 0.7f, y - half * 0.06f, x + half * 0.7f, y + half * 0.3f);
			lift.CurveTo(x + half * 0.7f, y + half * 0.72f, x + half * 0.38f, y + half * 0.96f, x, y + half * 0.96f);
			lift.CurveTo(x - half * 0.38f, y + half * 0.96f, x - half * 0.7f, y + half * 0.72f, x - half * 0.7f, y + half * 0.3f);
			lift.CurveTo(x - half * 0.7f, y - half * 0.06f, x - half * 0.22f, y - half * 0.58f, x, y - half * 0.96f);
			lift.Close();
			if (card == nameof(MilleBornesCardKind.OutOfFuel))
			{
				c.StrokeColor = colour;
				c.StrokeSize = Math.Max(1.3f, half * 0.22f);
				c.DrawPath(lift);
				c.StrokeColor = ground;
				c.DrawLine(x - half * 0.8f, y + half * 0.8f, x + half * 0.8f, y - half * 0.8f);
			}
			else
			{
				c.FillColor = colour;
				c.FillPath(lift);
				c.FillColor = (card == nameof(MilleBornesCardKind.Fuel) ? Amber : cream).WithAlpha(colour.Alpha);
				c.FillCircle(x - half * 0.08f, y + half * 0.34f, half * 0.3f);
			}
			break;
		case nameof(MilleBornesCardKind.PunctureProof) or nameof(MilleBornesCardKind.SpareTire) or nameof(MilleBornesCardKind.FlatTire):
			c.FillColor = colour;
			c.FillCircle(x, y, half * 0.96f);
			c.FillColor = cream;
			c.FillCircle(x, y, half * 0.46f);
			c.FillColor = colour;
			c.FillCircle(x, y, half * 0.17f);
			if (card != nameof(MilleBornesCardKind.FlatTire)) break;
			c.FillColor = cream;
			c.FillRectangle(x - half, y + half * 0.64f, half * 2, half * 0.5f);
			c.StrokeColor = ground;
			c.StrokeSize = Math.Max(1.3f, half * 0.24f);
			c.DrawLine(x - half * 0.8f, y + half * 0.8f, x + half * 0.8f, y + half * 0.8f);
			break;
		case nameof(MilleBornesCardKind.Accident):
		{
			var star = new PathF();
			for (var angle = 0; angle < 16; angle++)
			{
				var rotation = MathF.PI * angle / 8 - MathF.PI / 2;
				var spread = half * (angle % 2 == 0 ? 1.02f : 0.5f);
				if (angle == 0) star.MoveTo(x + MathF.Cos(rotation) * spread, y + MathF.Sin(rotation) * spread);
				else star.LineTo(x + MathF.Cos(rotation) * spread, y + MathF.Sin(rotation) * spread);
			}
			star.Close();
			c.FillColor = colour;
			c.FillPath(star);
			c.FillColor = Amber.WithAlpha(colour.Alpha);
			c.FillCircle(x, y, half * 0.34f);
			break;
		}
		case nameof(MilleBornesCardKind.Repairs):
			c.StrokeColor = colour;
			c.StrokeSize = Math.Max(1.6f, half * 0.34f);
			c.DrawLine(x - half * 0.42f, y + half * 0.42f, x + half * 0.34f, y - half * 0.34f);
			c.FillColor = colour;
			c.FillCircle(x + half * 0.5f, y - half * 0.5f, half * 0.46f);
			c.FillCircle(x - half * 0.56f, y + half * 0.56f, half * 0.36f);
			c.FillColor = cream;
			c.FillCircle(x - half * 0.56f, y + half * 0.56f, half * 0.15f);
			c.StrokeColor = cream;
			c.StrokeSize = Math.Max(1.2f, half * 0.3f);
			c.StrokeLineCap = LineCap.Butt;
			c.DrawLine(x + half * 0.5f, y - half * 0.5f, x + half * 0.96f, y - half * 0.96f);
			break;
		case nameof(MilleBornesCardKind.RightOfWay):
		{
			var diamond = new PathF();
			diamond.MoveTo(x, y - half);
			diamond.LineTo(x + half, y);
			diamond.LineTo(x, y + half);
			diamond.LineTo(x - half, y);
			diamond.Close();
			c.FillColor = colour;
			c.FillPath(diamond);
			var rim = new PathF();
			rim.MoveTo(x, y - half * 0.52f);
			rim.LineTo(x + half * 0.52f, y);
			rim.LineTo(x, y + half * 0.52f);
			rim.LineTo(x - half * 0.52f, y);
			rim.Close();
			c.FillColor = cream;
			c.FillPath(rim);
			break;
		}
		case nameof(MilleBornesCardKind.DrivingAce):
			c.StrokeColor = colour;
			c.StrokeSize = Math.Max(1.4f, half * 0.3f);
			c.DrawCircle(x, y, half * 0.8f);
			c.StrokeSize = Math.Max(1.3f, half * 0.26f);
			c.DrawLine(x - half * 0.7f, y - half * 0.06f, x + half * 0.7f, y - half * 0.06f);
			c.DrawLine(x, y, x, y + half * 0.74f);
			c.FillColor = colour;
			c.FillCircle(x, y - half * 0.02f, half * 0.26f);
			break;
		default:
			// The number follows the 8-character "Distance" prefix, so "Distance75" draws 75; a
			// name that fails to parse draws nothing.
			if (card.StartsWith("Distance", StringComparison.Ordinal) &&
				int.TryParse(card.AsSpan(8), out var distance))
				Score(c, distance, x, y + half * 0.44f, half * 0.88f, half * 1.8f, colour);
			break;
		}
		// Resets the cap so the round caps set above do not leak into later strokes.
		c.StrokeLineCap = LineCap.Butt;
	}

	/// <summary>
	/// Draws the overlay for one active effect at its seat's car; effects for seats not on the road
	/// are skipped.
	/// </summary>
	private void Drama(ICanvas c, Geometry g, MilleBornesRoadPlayer[] ordered, int first, MilleBornesRoadEffect effect)
	{
		var elapsed = Time - effect.Start;
		if (elapsed < 0 || elapsed >= effect.Length) return;
		// The lane index is found by seat in the same order Draw used, so first + lane selects the
		// same lane as the car.
		var lane = Array.FindIndex(ordered, p => p.Seat == effect.Seat);
		if (lane < 0) return;
		var row = g.Lanes[first + lane];
		// Uses the animated distance, so overlays follow a car that is still driving.
		var position = Present(ordered[lane]);
		var (x, ground, _, size) = World(g, row, position.Distance);
		var motion = Motion(effect.Seat);
		x += motion.X;
		var height = Math.Clamp(size * 0.3f, 15, 23);
		var hand = ground - size * 0.31f + motion.Y;
		var launch = (float)Settle(elapsed / 0.2);
		var dip = 3 * (float)Arrive(elapsed / 0.2);
		// Cards played by the viewer enter from below the scene; other players' cards pop up at
		// the car.
		var mine = effect.Actor == ViewerSeat;
		var reveal = (float)Arrive(elapsed / 0.26);
		// off is just below the inner bottom, out of view under the clip.
		var off = g.Inner.Bottom + height;
		// Over 0.26 the viewer's card moves from the bottom centre to the car and shrinks from 1.5
		// to 1 times its size.
		var cx = mine ? g.Inner.Center.X + (x - g.Inner.Center.X) * reveal : x;
		var cy = mine ? off + (hand - dip - off) * reveal : hand - dip;
		// Other players' cards grow with Settle over 0.2 and dip 3 pixels.
		var scale = mine ? height * (1.5f - 0.5f * reveal) : height * launch;
		switch (effect.Kind)
		{
		case MilleBornesRoadEffectKind.Drive:
			// The distance card fades out between 0.34 and 0.56.
			Badge(c, effect.Card, cx, cy, scale, (float)(1 - Span(elapsed, 0.34, 0.56)));
			// Puffs leave the car's starting point while the drive is between 0.12 and 0.6.
			var advance = (float)Span(elapsed, 0.12, 0.6);
			if (advance > 0 && advance < 1)
			{
				var origin = World(g, row, effect.From);
				for (var trail = 0; trail < 4; trail++)
				{
					c.FillColor = Color.FromArgb("#b7ffe0").WithAlpha((1 - advance) * 0.5f);
					c.FillCircle(origin.Point + origin.Width * (0.34f + trail * 0.11f) + advance * 9 * trail,
						ground - 3 - advance * (5 + 4 * Hash(effect.Seat, trail)), 2.2f + advance * (3.5f + trail));
				}
			}
			// Only a forward drive reaching Target celebrates.
			if (effect.To >= Target && effect.To > effect.From)
			{
				// The burst at the finish starts at 90% of the drive time and lasts 0.7.
				var celebrated = elapsed - Drive(effect) * 0.9;
				if (celebrated > 0)
				{
					Burst(c, g.Perspective(1, row.Mid), row.Mid, celebrated / 0.7, 16, size * 0.9f,
						effect.Seat * 31 + 5, [Gold, Colors.White, Color.FromArgb("#8de8ff")]);
					return;
				}
			}
			break;
		case MilleBornesRoadEffectKind.Go:
			// Shows a Stop card until Reveal, then a Roll card, fading between 0.56 and 0.76.
			Badge(c, elapsed < effect.Reveal ? nameof(MilleBornesCardKind.Stop) : nameof(MilleBornesCardKind.Roll), cx, cy, scale, (float)(1 - Span(elapsed, 0.56, 0.76)));
			if (elapsed >= effect.Reveal)
			{
				Ripple(c, x, hand, size * (0.3f + 0.5f * (float)Arrive(Span(elapsed, effect.Reveal, effect.Reveal + 0.42))),
					Color.FromArgb("#c63333"), (float)(1 - Span(elapsed, effect.Reveal, effect.Reveal + 0.42)) * 0.95f, 2.6f);
			}
			// Dust puffs trail from the car from 0.04 to 0.5 after Reveal.
			var begun = (float)Span(elapsed, effect.Reveal + 0.04, effect.Reveal + 0.5);
			if (begun > 0 && begun < 1)
			{
				for (var dash = 0; dash < 3; dash++)
				{
					c.FillColor = Color.FromArgb("#fff0d5").WithAlpha((1 - begun) * 0.6f);
					c.FillCircle(x + size * 0.52f + begun * (8 + dash * 7), ground - 5 - begun * (3 + dash * 3), 2 + begun * (3 + dash * 1.4f));
				}
				return;
			}
			break;
		case MilleBornesRoadEffectKind.Attack:
		{
			// Index of the attacker's lane, or -1 when the actor is not on the road.
			var seen = Array.FindIndex(ordered, p => p.Seat == effect.Actor);
			if (elapsed < effect.Reveal)
			{
				// The card starts 34 above the target, or at the viewer's off-screen point, or at
				// the attacker's car when that car is shown.
				float sx = x, sy = hand - 34;
				if (mine)
				{
					sx = g.Inner.Center.X;
					sy = off;
				}
				else if (seen >= 0)
				{
					var at = World(g, g.Lanes[first + seen], Present(ordered[seen]).Distance);
					sx = at.Point;
					sy = at.Baseline - at.Width * 0.31f;
				}
				// The card arcs up to 18 pixels high and straightens from -28 degrees as it
				// reaches the target by Reveal.
				var studied = (float)Smooth(elapsed / effect.Reveal);
				var arch = (float)Math.Sin(studied * Math.PI) * 18;
				Badge(c, effect.Card, sx + (x - sx) * studied, sy + (hand - sy) * studied - arch, height * (0.75f + 0.3f * (float)Math.Sin(studied * Math.PI)), 1f, (1 - studied) * -28);
				break;
			}
			// After Reveal the lane flashes red and a ripple spreads over 0.36.
			var impact = Span(elapsed, effect.Reveal, effect.Reveal + 0.36);
			c.FillColor = Red.WithAlpha((float)(1 - impact) * 0.26f);
			c.FillRectangle(g.Inner.X, row.Top, g.Inner.Width, row.Height);
			Ripple(c, x, hand, size * (0.3f + 0.5f * (float)Arrive(impact)), Cream, (float)(1 - impact) * 0.9f, 3);
			if (effect.Card is nameof(MilleBornesCardKind.Accident) or nameof(MilleBornesCardKind.FlatTire))
				Burst(c, x - size * (effect.Card == nameof(MilleBornesCardKind.Accident) ? 0.46f : 0.3f),
					ground - (effect.Card == nameof(MilleBornesCardKind.Accident) ? size * 0.26f : 3), impact, 9, size * 0.42f,
					effect.Seat * 17 + 3, [Amber, Colors.White, Color.FromArgb("#f97316")]);
			if (effect.Card == nameof(MilleBornesCardKind.Accident))
				Scorch(c, x - size * 0.3f, ground - size * 0.46f - 8 * (float)impact, size * 0.1f * (1 + (float)impact * 0.5f), (float)(1 - impact) * 0.7f);
			break;
		}
		case MilleBornesRoadEffectKind.Land:
		{
			// A landing ring expands from the chip slot the card now sits in.
			var limiting = effect.Card == nameof(MilleBornesCardKind.SpeedLimit);
			var barriers = (position.State.Hazard is not null ? 1 : 0) + (position.State.SpeedLimited ? 1 : 0);
			// The count and rank match Board's stack; at least one slot is assumed so the ring has
			// a place.
			var place = Anchor(g, row, x, ground, size, limiting ? Math.Max(0, barriers - 1) : 0, Math.Max(1, barriers));
			c.StrokeColor = Cream.WithAlpha((float)(1 - Span(elapsed, 0, 0.36)) * 0.9f);
			c.StrokeSize = 2.4f;
			c.DrawCircle(place.X, place.Y, place.Size * (1 + 1.1f * (float)Arrive(elapsed / 0.36)));
			// A card that was waiting shrinks and fades from its waiting badge over 0.14.
			if (effect.Waited)
			{
				var settle = (float)Span(elapsed, 0, 0.14);
				Badge(c, effect.Card, place.X, place.Y, place.Size * WaitingWidth * (1 - 0.35f * settle), 1 - settle, WaitingTurn);
			}
			break;
		}
		case MilleBornesRoadEffectKind.Remedy:
		{
			// The remedy badge fades between 0.58 and 0.78, and from Reveal its effect plays out
			// over 0.5.
			Badge(c, effect.Card, cx, cy, scale, (float)(1 - Span(elapsed, 0.58, 0.78)));
			var absorbed = Span(elapsed, effect.Reveal, effect.Reveal + 0.5);
			if (absorbed > 0)
			{
				Ripple(c, x, hand, size * (0.28f + 0.5f * (float)Arrive(absorbed)), Color.FromArgb("#52a7d8"), (float)(1 - absorbed), 3);
				// The chip the remedy swept away lifts off the stack it sat on.
				var swept = effect.Before;
				if (swept is not null && absorbed < 1)
				{
					// EndOfLimit lifts the limit chip off; other remedies lift the hazard shown
					// before, and nothing is lifted when that was empty.
					var card = effect.Card == nameof(MilleBornesCardKind.EndOfLimit) ? nameof(MilleBornesCardKind.SpeedLimit) : swept.Hazard;
					var barriers = (swept.Hazard is not null ? 1 : 0) + (swept.SpeedLimited ? 1 : 0);
					var place = Anchor(g, row, x, ground, size, card == nameof(MilleBornesCardKind.SpeedLimit) ? Math.Max(0, barriers - 1) : 0, Math.Max(1, barriers));
					if (card is not null) Mark(c, card, place.X, place.Y - 13 * (float)Arrive(absorbed), place.Size * (1 + 0.25f * (float)absorbed), Red, (float)(1 - absorbed));
				}
				// arc makes the particles rise instead of spreading in a ring.
				Burst(c, x, hand, absorbed, 7, size * 0.5f, effect.Seat * 13 + 1, [Color.FromArgb("#fef3c7"), Colors.White], true);
			}
			break;
		}
		case MilleBornesRoadEffectKind.Safety:
		{
			// A gold bloom swells from just before Reveal, brightest halfway through its 0.64
			// span.
			Badge(c, effect.Card, cx, cy, scale, (float)(1 - Span(elapsed, 0.6, 0.82)));
			var bloom = Span(elapsed, effect.Reveal - 0.06, effect.Reveal + 0.58);
			if (bloom > 0 && bloom < 1)
			{
				var swell = (float)Settle(Span(bloom, 0, 0.5));
				// Fade rises linearly to 1 at bloom 0.5 and falls back to 0 at 1.
				var fade = (float)(bloom < 0.5 ? bloom / 0.5 : 1 - (bloom - 0.5) / 0.5);
				var width = size * 0.66f * swell;
				var tall = size * 0.42f * swell;
				c.FillColor = Gold.WithAlpha(0.2f * fade);
				c.FillEllipse(x - width, hand - tall, width * 2, tall * 2);
				c.StrokeColor = Gold.WithAlpha(0.4f * fade);
				c.StrokeSize = 6.5f;
				c.DrawEllipse(x - width, hand - tall, width * 2, tall * 2);
				c.StrokeColor = Color.FromArgb("#ffd88a").WithAlpha(0.95f * fade);
				c.StrokeSize = 2.6f;
				c.DrawEllipse(x - width, hand - tall, width * 2, tall * 2);
			}
			Burst(c, x, hand, Span(elapsed, effect.Reveal, effect.Reveal + 0.7), 11, size * 0.8f,
				effect.Seat * 29 + 7, [Gold, Colors.White, Color.FromArgb("#8de8ff")]);
			if (elapsed < effect.Reveal + 0.3)
			{
				var cleared = (float)Span(elapsed, effect.Reveal, effect.Reveal + 0.3);
				// Number of chips the seat had before the safety, used to rebuild their old slots.
				var swept = (effect.Before?.Hazard is not null ? 1 : 0) + (effect.Before?.SpeedLimited == true ? 1 : 0);
				// A hazard the safety removed grows and fades in its old slot for 0.3 after
				// Reveal.
				if (effect.Before?.Hazard is { } scattered && position.State.Hazard == null)
				{
					var topmost = Anchor(g, row, x, ground, size, 0, swept);
					Mark(c, scattered, topmost.X, topmost.Y, topmost.Size * (1 + 0.6f * cleared), Red, 1 - cleared);
				}
				// A cleared limit does the same, but only from Reveal on.
				if (effect.Before is { SpeedLimited: true } && !position.State.SpeedLimited && elapsed >= effect.Reveal)
				{
					var limit = Anchor(g, row, x, ground, size, swept - 1, swept);
					Mark(c, nameof(MilleBornesCardKind.SpeedLimit), limit.X, limit.Y, limit.Size * (1 + 0.6f * cleared), Red, 1 - cleared);
				}
				// A card the safety turned away spins off from where its waiting badge would sit.
				if (effect.Turned is { } displaced)
				{
					// One extra slot is counted for the turned card on top of the chips still
					// shown.
					var settled = (position.State.Hazard != null ? 1 : 0) + (position.State.SpeedLimited ? 1 : 0) + 1;
					var dock = Anchor(g, row, x, ground, size, displaced == nameof(MilleBornesCardKind.SpeedLimit) ? settled - 1 : 0, settled);
					Badge(c, displaced, dock.X, dock.Y, dock.Size * WaitingWidth * (1 + 0.6f * cleared), 1 - cleared, WaitingTurn - 30 * cleared);
				}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Draws a flattened ring with height 0.62 times its width; zero alpha or radius draws nothing.
	/// </summary>
	private static void Ripple(ICanvas c, float x, float y, float radius, Color colour, float alpha, float stroke)
	{
		if (alpha <= 0 || radius <= 0) return;
		c.StrokeColor = colour.WithAlpha(Math.Clamp(alpha, 0f, 1f));
		c.StrokeSize = stroke;
		c.DrawEllipse(x - radius, y - radius * 0.62f, radius * 2, radius * 1.24f);
	}

	/// <summary>
	/// Scatters count particles by Hash around (x, y) as p runs from 0 to 1, moving out with Arrive
	/// and fading with 1 - p²; p outside (0, 1) draws nothing.
	/// </summary>
	private static void Burst(ICanvas c, float x, float y, double p, int count, float spread, int seed, Color[] colours, bool arc = false)
	{
		if (p <= 0 || p >= 1) return;
		var pop = (float)Arrive(p);
		var fade = (float)(1 - p * p);
		for (var burst = 0; burst < count; burst++)
		{
			// Particles are spaced evenly around the circle, each pushed up to 70% of a step by
			// Hash.
			var angle = (float)(Math.PI * 2 * (burst + Hash(seed, burst) * 0.7f) / count);
			var distance = spread * (0.45f + 0.55f * Hash(seed + 1, burst));
			var cx = x + MathF.Cos(angle) * distance * pop * (arc ? 0.55f : 1);
			var cy = arc ? y - distance * pop * (0.5f + 0.5f * Hash(seed + 2, burst)) :
				y + MathF.Sin(angle) * distance * pop * 0.62f - spread * 0.12f * pop;
			var size = (1.6f + 2.6f * Hash(seed + 3, burst)) * (1 - (float)p * 0.4f);
			c.FillColor = colours[burst % colours.Length].WithAlpha(fade * (0.75f + 0.25f * MathF.Sin(burst * 2.1f + (float)p * 18)));
			// Even particles are stars and odd ones circles.
			if (burst % 2 == 0) Star(c, cx, cy, size * 1.5f);
			else c.FillCircle(cx, cy, size * 0.6f);
		}
	}

	/// <summary>
	/// Eight vertices alternating full and 34% reach give a four-pointed star.
	/// </summary>
	private static void Star(ICanvas c, float x, float y, float size)
	{
		var path = new PathF();
		for (var point = 0; point < 8; point++)
		{
			var angle = MathF.PI * point / 4;
			var reach = point % 2 == 0 ? size : size * 0.34f;
			if (point == 0) path.MoveTo(x + MathF.Cos(angle) * reach, y + MathF.Sin(angle) * reach);
			else path.LineTo(x + MathF.Cos(angle) * reach, y + MathF.Sin(angle) * reach);
		}
		path.Close();
		c.FillPath(path);
	}

	/// <summary>
	/// Paints layered rounded strokes in the band outside Inner, with thickness and corners set by
	/// Geometry.Frame.
	/// </summary>
	private static void Frame(ICanvas c, RectF area, Geometry g)
	{
		var inset = g.Frame;
		var corner = inset * 2.5f;
		c.StrokeColor = Color.FromArgb("#b8a08a").WithAlpha(0.4f);
		c.StrokeSize = inset;
		c.DrawRoundedRectangle(area.X + inset / 2, area.Y + inset / 2 + 1.5f, area.Width - inset, area.Height - inset, corner);
		c.StrokeColor = Color.FromArgb("#d8c6a6");
		c.StrokeSize = inset;
		c.DrawRoundedRectangle(area.X + inset / 2, area.Y + inset / 2, area.Width - inset, area.Height - inset - 1.5f, corner);
		c.StrokeColor = Color.FromArgb("#f4ecdb");
		c.StrokeSize = inset * 0.52f;
		c.DrawRoundedRectangle(area.X + inset * 0.4f, area.Y + inset * 0.4f, area.Width - inset * 0.8f, area.Height - inset * 0.8f - 1.5f, corner);
		c.StrokeColor = Color.FromArgb("#eadfcc").WithAlpha(0.9f);
		c.StrokeSize = 1;
		c.DrawRoundedRectangle(area.X + 1.2f, area.Y + 1.2f, area.Width - 2.4f, area.Height - 3.9f, corner);
		c.StrokeColor = Color.FromArgb("#bda98b").WithAlpha(0.75f);
		c.StrokeSize = 1.2f;
		c.DrawRoundedRectangle(area.X + inset, area.Y + inset, area.Width - inset * 2, area.Height - inset * 2 - 1.5f, corner - inset * 0.5f);
	}

	/// <summary>
	/// Writes a non-negative number from the digit outlines, centred on centreX with its baseline
	/// at bottom, scaled to the smaller of the cap height and the span width.
	/// </summary>
	private static void Score(ICanvas c, int value, float centreX, float bottom, float cap, float span, Color colour)
	{
		// Negative values are shown as 0, and invariant culture keeps the string to plain ASCII
		// digits.
		var value_s = Math.Max(0, value).ToString(CultureInfo.InvariantCulture);
		var width = 0;
		foreach (var digit in value_s) width += DigitData[digit - '0'].Width;
		// A cap of 11.5 allows a scale of about 0.0185; if the digits total 1,000 units and span
		// is 15, the span limit of 0.015 wins.
		var height = Math.Min(cap / FigureHeight / 1000, span / width);
		// A negative span or an infinite ratio gives no text rather than a flipped or huge figure.
		if (!float.IsFinite(height) || height <= 0) return;
		var left = centreX - width * height / 2;
		c.FillColor = colour;
		foreach (var digit in value_s)
		{
			var path = new PathF();
			foreach (var (command, value_n) in Digits[digit - '0'])
			{
				switch (command)
				{
				// Outline coordinates are scaled and added to left and bottom, so a positive y is
				// drawn below the baseline.
				case 'M': path.MoveTo(left + value_n[0] * height, bottom + value_n[1] * height); break;
				case 'L': path.LineTo(left + value_n[0] * height, bottom + value_n[1] * height); break;
				case 'Q': path.QuadTo(left + value_n[0] * height, bottom + value_n[1] * height, left + value_n[2] * height, bottom + value_n[3] * height); break;
				default: path.Close(); break;
				}
			}
			c.FillPath(path);
			// Moves right by the digit's scaled advance width before the next digit.
			left += DigitData[digit - '0'].Width * height;
		}
	}

	/// <summary>
	/// Reads an absolute path string into commands for M, L, H, V, Q and Z, converting H and V into
	/// L with the last point.
	/// </summary>
	private static (char Command, float[] Value)[] Parse(string data)
	{
		var commands = new List<(char Command, float[] Value)>();
		var position = 0;
		var x = 0f; var y = 0f;
		var command = 'M';
		while (position < data.Length)
		{
			if (data[position] == ' ')
			{
				position++;
				continue;
			}
			// A command letter applies to every number group after it until the next letter.
			if (char.IsAsciiLetter(data[position]))
				command = data[position++];
			// Reads one number, skipping spaces and commas before it; only an optional minus,
			// digits and dots are taken.
			void Number(out float value)
			{
				while (position < data.Length && (data[position] == ' ' || data[position] == ','))
					position++;
				var start = position;
				if (position < data.Length && data[position] == '-')
					position++;
				while (position < data.Length && (char.IsAsciiDigit(data[position]) || data[position] == '.'))
					position++;
				value = float.Parse(data.AsSpan(start, position - start), CultureInfo.InvariantCulture);
			}
			switch (command)
			{
			case 'M':
				Number(out x); Number(out y);
				commands.Add(('M', [x, y]));
				// Extra point pairs after a move are lines, as in the SVG path rules.
				command = 'L';
				break;
			case 'L':
				Number(out x); Number(out y);
				commands.Add(('L', [x, y]));
				break;
			// The kept x and y supply the missing coordinate for horizontal and vertical lines.
			case 'H':
				Number(out x);
				commands.Add(('L', [x, y]));
				break;
			case 'V':
				Number(out y);
				commands.Add(('L', [x, y]));
				break;
			case 'Q':
				{
					Number(out var cx); Number(out var cy); Number(out x); Number(out y);
					commands.Add(('Q', [cx, cy, x, y]));
					break;
				}
			case 'Z':
				commands.Add(('Z', []));
				break;
			// Any other letter is stepped over.
			default:
				position++;
				break;
			}
		}
		return [.. commands];
	}

	/// <summary>
	/// Layout for one frame, built by Measure; Perspective is the only logic it holds.
	/// </summary>
	private sealed class Geometry
	{
		public RectF Inner;
		public float Frame;
		public float RoadTop;
		public float RoadBottom;
		public float Track;
		public float TrackCentre;
		public float CarLength;
		public float ScoreRight;
		public Lane[] Lanes = [];

		/// <summary>
		/// Depth scale at the road's top edge; it rises to 1 at the bottom.
		/// </summary>
		public const float Far = 0.9f;

		/// <summary>
		/// With RoadTop 40 and RoadBottom 200, y 120 gives 0.9 + 0.1 × 0.5 = 0.95; the span is held
		/// to at least 1 so a flat road cannot divide by zero.
		/// </summary>
		public float Perspective(float v) => Far + (1f - Far) * Math.Clamp((v - RoadTop) / Math.Max(1, RoadBottom - RoadTop), 0, 1);
		/// <summary>
		/// Track fraction 0 is the right end and 1 the left; with TrackCentre 150, Track 200 and
		/// depth 0.95, fraction 0 maps to 245 and 1 to 55.
		/// </summary>
		public float Perspective(float at, float y) => TrackCentre + (0.5f - at) * Track * Perspective(y);
	}

	/// <summary>
	/// One horizontal band of the road in canvas coordinates.
	/// </summary>
	private readonly record struct Lane(float Top, float Bottom)
	{
		public float Height => Bottom - Top;
		public float Mid => (Top + Bottom) / 2;
		/// <summary>
		/// Cars and chips stand 17% of the lane height above its bottom edge.
		/// </summary>
		public float Ground => Bottom - Height * 0.17f;
	}

	/// <summary>
	/// A player's state as shown at Time, with an animated distance that can differ from
	/// State.Distance.
	/// </summary>
	private readonly record struct Shown(MilleBornesRoadPlayer State, float Distance);

	/// <summary>
	/// Offsets from Motion; Turn is in degrees and Speed is the highest drive speed found.
	/// </summary>
	private readonly record struct Pose(float X, float Y, float Turn, float Speed);

	/// <summary>
	/// Draws in car model units by multiplying every coordinate, size, radius and stroke by s.
	/// </summary>
	private readonly struct Brush(ICanvas canvas, float s)
	{
		private readonly ICanvas canvas = canvas;
		private readonly float s = s;
		public void Fill(Color colour, float x, float y, float width, float height, float radius)
		{
			canvas.FillColor = colour;
			canvas.FillRoundedRectangle(x * s, y * s, width * s, height * s, radius * s);
		}
		public void Fill(Color colour, float x, float y, float width, float height)
		{
			canvas.FillColor = colour;
			canvas.FillRectangle(x * s, y * s, width * s, height * s);
		}
		public void Dot(Color colour, float x, float y, float width, float height)
		{
			canvas.FillColor = colour;
			canvas.FillEllipse(x * s, y * s, width * s, height * s);
		}
		public void Ring(Color colour, float stroke, float x, float y, float width, float height)
		{
			canvas.StrokeColor = colour;
			canvas.StrokeSize = stroke * s;
			canvas.DrawEllipse(x * s, y * s, width * s, height * s);
		}
		public void Line(Color colour, float stroke, float fromX, float fromY, float toX, float toY)
		{
			canvas.StrokeColor = colour;
			canvas.StrokeSize = Math.Max(0.8f, stroke * s);
			canvas.DrawLine(fromX * s, fromY * s, toX * s, toY * s);
		}
		/// <summary>
		/// Treats points as x, y pairs and fills the closed polygon through them.
		/// </summary>
		public void Fill(Color colour, params float[] points)
		{
			var path = new PathF();
			path.MoveTo(points[0] * s, points[1] * s);
			for (var i = 2; i < points.Length; i += 2) path.LineTo(points[i] * s, points[i + 1] * s);
			path.Close();
			canvas.FillColor = colour;
			canvas.FillPath(path);
		}
		/// <summary>
		/// Fills a rounded rectangle with a top-to-bottom gradient through Paint, which restores
		/// canvas state afterwards.
		/// </summary>
		public void Fill(Color from, Color to, float x, float y, float width, float height, float corner)
		{
			var bounds = new RectF(x * s, y * s, width * s, height * s);
			var target = canvas;
			var radius = corner * s;
			Paint(target, from, to, bounds, () => target.FillRoundedRectangle(bounds, radius));
		}
	}
}
