namespace Alsatix.Presentation.Services;

/// <summary>
/// Selects the adjacent item in an arrow-key spatial arrangement.
/// </summary>
public static class KeyboardArrowNavigation
{
	/// <summary>
	/// Returns the focused point index after an arrow movement.
	/// Up and Down step to the previous or next index. Left and Right move to
	/// the closest point in that direction whose vertical centre lies within
	/// the same row. Without a valid source, Left and Up select the last point
	/// and Right and Down the first.
	/// </summary>
	public static int Target(IReadOnlyList<Point> points, int current, int key)
	{
		if (points.Count == 0 || key < 37 || key > 40)
			return -1;

		if (current < 0 || current >= points.Count)
			return key == 37 || key == 38 ? points.Count - 1 : 0;

		if (key is 38 or 40)
			return Math.Clamp(current + (key == 38 ? -1 : 1), 0, points.Count - 1);

		var from = points[current];
		return Enumerable.Range(0, points.Count)
			.Where(i => i != current && (points[i].X - from.X) * (key == 37 ? -1 : 1) > 1 &&
				Math.Abs(points[i].Y - from.Y) < 36)
			.OrderBy(i => Math.Abs(points[i].X - from.X))
			.FirstOrDefault(current);
	}

	public readonly record struct Point(double X, double Y);
}
