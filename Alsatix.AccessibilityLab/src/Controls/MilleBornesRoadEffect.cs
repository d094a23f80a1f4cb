using System;

namespace Alsatix.AccessibilityLab.Controls {
internal enum MilleBornesRoadEffectKind { Drive, Go, Attack, Land, Remedy, Safety }

/// <summary>One animated game action</summary>
/// <param name="Kind">Kind of effect</param>
/// <param name="Card">Played card</param>
/// <param name="Actor">Who played it</param>
/// <param name="Start">Timeline second</param>
/// <param name="Length">Moving-car second budget</param>
/// <param name="From">Kilometre before</param>
/// <param name="To">Kilometre after</param>
internal sealed record MilleBornesRoadEffect(MilleBornesRoadEffectKind Kind, string Card, int Actor, int Seat, double Start, double Length, int From, int To, MilleBornesRoadPlayer Before, bool Waited = false, string Turned = null)
{
	public double Held => Kind == MilleBornesRoadEffectKind.Drive ? Length: Kind == MilleBornesRoadEffectKind.Attack ? Reveal + .36: Kind == MilleBornesRoadEffectKind.Land ? 0: Reveal + .5;
	public double Reveal => Kind == MilleBornesRoadEffectKind.Attack ? .30: Kind == MilleBornesRoadEffectKind.Remedy ? .24: Kind == MilleBornesRoadEffectKind.Safety ? .22: Kind == MilleBornesRoadEffectKind.Go ? .24: 0;
	public static double Duration(MilleBornesRoadEffectKind Kind, int Delta, bool Waited) => Kind switch
	{
		MilleBornesRoadEffectKind.Drive => .74 + Math.Clamp(Delta, 0, 200) * .0022 + (Waited ? .6: 0),
		MilleBornesRoadEffectKind.Attack => .95,
		MilleBornesRoadEffectKind.Remedy => .9,
		MilleBornesRoadEffectKind.Safety => 1.05,
		MilleBornesRoadEffectKind.Land => .4,
		_ => .8,
	};
}
}
