using Microsoft.Maui.Graphics;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// Where a Jackaroo pawn is drawn: its token, its centre in board pixels and
/// its diameter.
/// </summary>
public sealed record JackarooPawnPlacement(
    JackarooTokenView Token, PointF Centre, float Diameter);
