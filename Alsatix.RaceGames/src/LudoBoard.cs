/*
 * Maps Ludo token progress onto a shared 52-square loop, where each colour starts 13 squares after
 * the previous one, and finds opposing tokens within ten squares of a selected token. ColourIndex
 * picks the offset, TrackIndex and StartSquare build on it, and Nearby compares track positions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Alsatix.RaceGames;

public sealed record NearbyLudoToken(RaceToken Token, int Distance, bool Ahead);

public static class LudoBoard
{
    public static int ColourIndex(int player, int playerCount, IReadOnlyList<int>? colours = null)
    {
        if (colours is not null && player >= 0 && player < colours.Count) return colours[player];
        // With two players and no colour list, players 0 and 1 take colours 0 and 2, on opposite
        // sides.
        return playerCount == 2 ? player * 2 : player;
    }

    /// <summary>
    /// Example: colour 2 at progress 30 gives (26 + 30) % 52 = 4.
    /// </summary>
    public static int TrackIndex(int player, int progress, int playerCount, IReadOnlyList<int>? colours = null) => (ColourIndex(player, playerCount, colours) * 13 + progress) % 52;

    public static int StartSquare(int player, int playerCount, IReadOnlyList<int>? colours = null) => TrackIndex(player, 0, playerCount, colours) + 1;

    public static IReadOnlyList<NearbyLudoToken> Nearby(RaceToken selected, IEnumerable<RaceToken> tokens, int playerCount, IReadOnlyList<int>? colours = null)
    {
        // Progress outside 0 to 50 is treated as off the shared loop, so nothing is reported.
        if (selected.Progress is < 0 or > 50) return [];
        int selectedIndex = TrackIndex(selected.Player, selected.Progress, playerCount, colours);
        var found = new List<NearbyLudoToken>();
        foreach (RaceToken other in tokens)
        {
            if (other.Player == selected.Player || other.Progress is < 0 or > 50) continue;
            int otherIndex = TrackIndex(other.Player, other.Progress, playerCount, colours);
            int ahead = (otherIndex - selectedIndex + 52) % 52;
            int behind = (selectedIndex - otherIndex + 52) % 52;
            // A match counts only if the trailing token can cover the gap without passing progress
            // 50.
            if (ahead is >= 1 and <= 10 && selected.Progress + ahead <= 50) found.Add(new NearbyLudoToken(other, ahead, true));
            if (behind is >= 1 and <= 10 && other.Progress + behind <= 50) found.Add(new NearbyLudoToken(other, behind, false));
        }
        // Nearest first; at equal distance, ahead comes before behind.
        return [.. found.OrderBy(t => t.Distance).ThenByDescending(t => t.Ahead).ThenBy(t => t.Token.Player).ThenBy(t => t.Token.Number)];
    }

    public static IReadOnlyList<int> ChoosableColours => [0, 1, 2, 3];
}
