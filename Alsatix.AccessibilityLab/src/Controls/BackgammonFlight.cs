using System.Collections.Concurrent;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>One checker's animated glide: the move, the moving player, how far
/// along the glide is, and whether the checker heads to the bar.</summary>
internal sealed record BackgammonFlight(BackgammonMove Move, int Player, double Progress, bool ToBar = false);

/// <summary>A checker being dragged from a point, at the pointer's position.</summary>
internal sealed record BackgammonDrag(int From, double X, double Y);

/// <summary>A checker's landing from one point to another, keyed by its
/// generation stamp.</summary>
internal sealed record BackgammonLanding(int From, int To, long Stamp);
