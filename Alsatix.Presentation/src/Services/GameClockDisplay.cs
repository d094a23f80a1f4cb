/*
 * Computes the milliseconds a player's countdown should show from a server clock snapshot and the
 * server's current time, then formats that value as minutes and seconds.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Client-side projection of the server clock for countdown display.</summary>
public static class GameClockDisplay
{
    public static long Remaining(GameClock clock, Guid player, DateTimeOffset serverNow)
    {
        // Per-player clocks use the player's stored balance, or the full control allowance if the
        // player is not listed. Only the active player's balance runs down from Anchor.
        if (clock.Control.StartsWith(GameClock.PlayerClockControlPrefix, StringComparison.Ordinal))
        {
            var remaining = clock.Players?.FirstOrDefault(a => a.PlayerId == player)?.Milliseconds
                ?? GameTimeControls.Seconds(clock.Control) * 1000L;
            if (clock.PausedMilliseconds is { } paused)
                return clock.ActivePlayer == player ? Math.Max(0, paused) : Math.Max(0, remaining);
            if (clock.ActivePlayer == player && clock.Anchor is { } ticking)
                remaining -= (long)Math.Max(0, (serverNow - ticking).TotalMilliseconds);
            return Math.Max(0, remaining);
        }

        if (clock.PausedMilliseconds is { } pausedMs) return Math.Max(0, pausedMs);
        if (clock.Deadline is not { } deadline) return GameTimeControls.Seconds(clock.Control) * 1000L;
        return Math.Max(0, (long)(deadline - serverNow).TotalMilliseconds);
    }

    public static string Format(long milliseconds)
    {
        // Rounds up, so 1001 ms shows 00:02, and 61000 ms becomes 61 s, shown as 01:01.
        long seconds = (long)Math.Ceiling(Math.Max(0, milliseconds) / 1000d);
        return $"{seconds / 60:00}:{seconds % 60:00}";
    }
}
