/*
 * Returns the actions recorded after the earlier view's last sequence, up to the later view's
 * latest, oldest first, and only when both views share match and viewer.
 */
namespace Alsatix.Presentation.Services;

using Alsatix.Contracts;

public static class MilleBornesActionHistory
{
    public static IReadOnlyList<MilleBornesLastActionView> Since(
        MilleBornesView before,
        MilleBornesView after)
    {
        if (before.MatchId != after.MatchId || before.ViewerId != after.ViewerId)
            return [];
        var latest = after.LastAction;
        if (latest is null || latest.Sequence <= (before.LastAction?.Sequence ?? 0))
            return [];
        // LastAction is appended so it counts even when RecentActions lacks it, and grouping keeps
        // one action per sequence. For example, with before at 3, RecentActions 3,4,5 and
        // LastAction 5, the result is 4,5.
        return after.RecentActions
            .Append(latest)
            .Where(action => action.Sequence > (before.LastAction?.Sequence ?? 0) && action.Sequence <= latest.Sequence)
            .GroupBy(action => action.Sequence)
            .Select(group => group.Last())
            .OrderBy(action => action.Sequence)
            .ToArray();
    }
}
