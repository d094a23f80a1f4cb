namespace Alsatix.Presentation.Services;

/// <summary>
/// Selects the nearest significant item in a page when Page Up or Page Down is
/// pressed, using the visible viewport length as the jump size.
/// </summary>
public static class KeyboardPageNavigation
{
	/// <summary>
	/// Returns the point closest to one viewport away in the requested
	/// direction. Only items more than one unit beyond the source are eligible;
	/// when several items share that distance, the one closest on the cross axis
	/// wins. Source order is the final tie-breaker.
	/// </summary>
	public static int Target(IReadOnlyList<Point> points, int current, double viewport, bool backwards)
	{
		if (points.Count == 0)
			return -1;

		if (current < 0 || current >= points.Count)
			return backwards ? points.Count - 1 : 0;

		var origin = points[current];
		var direction = backwards ? -1 : 1;
		var length = double.IsFinite(viewport) ? Math.Max(1, viewport) : 1;
		var target = origin.Along + direction * length;
		var candidates = Enumerable.Range(0, points.Count)
			.Where(i => (points[i].Along - origin.Along) * direction > 1)
			.OrderBy(i => Math.Abs(points[i].Along - target))
			.ThenBy(i => Math.Abs(points[i].Across - origin.Across))
			.ToArray();
		return candidates.Length == 0 ? current : candidates[0];
	}

	public readonly record struct Point(double Along, double Across);
}
