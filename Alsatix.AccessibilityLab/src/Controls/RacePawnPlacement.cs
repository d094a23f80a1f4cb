/*
 * Holds the position, diameter and optional glow for drawing a race token.
 */
using Alsatix.Presentation.ViewModels;
namespace Alsatix.AccessibilityLab.Controls;
public sealed record RacePawnPlacement(RaceTokenView Token,float X,float Y,float Diameter,float Glow=0);
