/*
 * Immutable record of a pawn token's drawn centre and diameter.
 */
namespace Alsatix.AccessibilityLab.Controls;

public sealed record JackarooPawnPlacement(
    Alsatix.Contracts.JackarooTokenView Token,
    Microsoft.Maui.Graphics.PointF Centre,
    float Diameter);
