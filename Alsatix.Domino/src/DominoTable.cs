/*
 * Finds the open ends of a domino layout, checks which ends a tile may join, places tiles and
 * scores the ends, for plain and all-fives rule variants. The board list holds the main line from
 * left to right, then the arm tiles in the order they were played on the spinner's up and down
 * sides. Insert keeps that order, and Ends relies on it. Rule strings become flags through
 * DominoRules. The string overloads first check for an opening double and for filling the
 * spinner's four sides, then call the flag overloads.
 */
using Alsatix.Contracts;
namespace Alsatix.Domino;
public static class DominoTable
{
    public static bool IsAllFives(string version)
    {
        return DominoRules.IsAllFives(version);
    }

    public static string EndName(DominoEnd end)
    {
        return end switch
        {
            DominoEnd.Left => "الأيسر",
            DominoEnd.Right => "الأيمن",
            DominoEnd.Up => "العلوي",
            DominoEnd.Down => "السفلي",
            _ => throw new ArgumentOutOfRangeException(nameof(end))
        };
    }

    public static IReadOnlyList<DominoOpenEnd> Ends(IReadOnlyList<PlacedDomino> board, bool allFives, bool fourFirst = false)
    {
        if (board.Count == 0) return Array.Empty<DominoOpenEnd>();
        // Arm tiles are dropped here, so main[0] and main[^1] are the outer tiles of the line. On
        // a one-tile board both entries are that tile.
        var main = board.Where(t => !t.Arm.HasValue).ToArray();
        var ends = new List<DominoOpenEnd> {
            new(DominoEnd.Left,
                main[0].Left,
                Points(main[0], main[0].Left),
                main[0].Left == main[0].Right,
                !fourFirst || !main[0].IsSpinner),
            new(DominoEnd.Right,
                main[^1].Right,
                Points(main[^1], main[^1].Right),
                main[^1].Left == main[^1].Right,
                !fourFirst || !main[^1].IsSpinner)
        };
        if (allFives)
        {
            int spinner = Array.FindIndex(main, t => t.IsSpinner);
            // Arms open only when there is a spinner and either fourFirst is set or the spinner
            // has main-line tiles on both sides. For example, a main line of three tiles with the
            // spinner at index 1 opens Up and Down.
            if (spinner >= 0 && (fourFirst || (spinner > 0 && spinner < main.Length - 1)))
                foreach (var side in new[] { DominoEnd.Up, DominoEnd.Down })
                {
                    // Arm tiles are appended in play order, so the last tile on a side is its
                    // outer end.
                    var t = board.LastOrDefault(t => t.Arm == side);
                    ends.Add(t == null
                        ? new DominoOpenEnd(side, main[spinner].Left, 0, false, false)
                        : new DominoOpenEnd(side, t.Right, Points(t, t.Right), t.Left == t.Right, true));
                }
        }
        return ends;
        int Points(PlacedDomino tile, int exposed)
        {
            // The exposed half counts unless, in all-fives, the end tile is a double; then both
            // halves count. For example, a 3-3 at an end gives 6 instead of 3. The first tile
            // alone, or a spinner that is the only main tile, still counts one half.
            if (!allFives || board.Count <= 1 || (tile.IsSpinner && main.Length == 1) || tile.Left != tile.Right)
                return exposed;
            return tile.Left + tile.Right;
        }
    }

    public static IReadOnlyList<DominoOpenEnd> Ends(IReadOnlyList<PlacedDomino> board, string rules)
    {
        return Ends(board, IsAllFives(rules), DominoRules.FourFirst(rules));
    }

    /// <summary>
    /// Under fourFirst in all-fives, play is limited to the spinner's unfilled sides until all four
    /// are covered.
    /// </summary>
    private static IReadOnlyList<DominoOpenEnd> PlayableEnds(IReadOnlyList<PlacedDomino> board, bool allFives, bool fourFirst)
    {
        var ends = Ends(board, allFives, fourFirst);
        if (!fourFirst || !allFives) return ends;
        var main = board.Where(t => !t.Arm.HasValue).ToArray();
        int spinner = Array.FindIndex(main, t => t.IsSpinner);
        if (spinner < 0) return ends;
        // Left and Right still lead while the spinner itself is the outer main tile. An arm leads
        // while it has no tile.
        bool Leads(DominoEnd end) => end switch
        {
            DominoEnd.Left => spinner == 0,
            DominoEnd.Right => spinner == main.Length - 1,
            _ => !board.Any(t => t.Arm == end)
        };
        var leading = ends.Where(e => Leads(e.End)).ToArray();
        // When every side of the spinner is covered, all ends become playable again.
        return leading.Length is > 0 ? leading : ends;
    }

    public static bool FillingSpinner(IReadOnlyList<PlacedDomino> board, string rules)
    {
        if (!DominoRules.FourFirst(rules) || !board.Any(t => t.IsSpinner)) return false;
        var main = board.Where(t => !t.Arm.HasValue).ToArray();
        int spinner = Array.FindIndex(main, t => t.IsSpinner);
        // Filling lasts while the spinner is still at an end of the main line or either arm is
        // empty.
        return spinner == 0 || spinner == main.Length - 1 ||
               !board.Any(t => t.Arm == DominoEnd.Up) ||
               !board.Any(t => t.Arm == DominoEnd.Down);
    }

    public static IReadOnlyList<DominoEnd> LegalEnds(IReadOnlyList<PlacedDomino> board, DominoTile tile, bool allFives, bool fourFirst = false)
    {
        // The first tile may go on any empty board and is recorded at Right. Otherwise an end is
        // legal when either half of the tile matches its value.
        return board.Count == 0
            ? [DominoEnd.Right]
            : PlayableEnds(board, allFives, fourFirst).Where(e => tile.A == e.Value || tile.B == e.Value).Select(e => e.End).ToArray();
    }

    public static IReadOnlyList<DominoEnd> LegalEnds(IReadOnlyList<PlacedDomino> board, DominoTile tile, string rules)
    {
        // Under this rule an opening non-double has no legal end.
        if (DominoRules.RoundThirtyOne(rules) && board.Count == 0 && tile.A != tile.B) return [];
        var ends = LegalEnds(board, tile, IsAllFives(rules), DominoRules.FourFirst(rules));
        // While the spinner is being filled under FourOpen, only the first legal end is offered.
        // Place enforces the same limit.
        return DominoRules.FourOpen(rules) && FillingSpinner(board, rules) ? ends.Take(1).ToArray() : ends;
    }

    public static bool IsClosed(IReadOnlyList<PlacedDomino> board, string rules)
    {
        return IsClosed(board, IsAllFives(rules), DominoRules.FourFirst(rules));
    }

    public static PlacedDomino Place(List<PlacedDomino> board, DominoTile tile, DominoEnd end, string rules)
    {
        if (DominoRules.RoundThirtyOne(rules) && board.Count == 0 && tile.A != tile.B) throw new DominoRuleException("OpeningDoubleRequired");
        if (DominoRules.FourOpen(rules) && FillingSpinner(board, rules) && !LegalEnds(board, tile, rules).Contains(end)) throw new DominoRuleException("EndMismatch");
        return Place(board, tile, end, IsAllFives(rules), DominoRules.FourFirst(rules));
    }

    public static bool ScoringOpen(IReadOnlyList<PlacedDomino> board, string rules) =>
        !DominoRules.FourOpen(rules) || (board.Any(t => t.IsSpinner) && !FillingSpinner(board, rules));

    public static IReadOnlyList<DominoOpenEnd> After(IReadOnlyList<PlacedDomino> board, DominoTile tile, DominoEnd end, string rules)
    {
        var updated = board.ToList();
        Place(updated, tile, end, rules);
        return Ends(updated, rules);
    }

    public static bool IsClosed(IReadOnlyList<PlacedDomino> board, bool allFives, bool fourFirst = false)
    {
        var ends = PlayableEnds(board, allFives, fourFirst);
        // An end is blocked when all seven distinct tiles bearing its value are already on the
        // board. The board is closed only if every playable end is blocked.
        return ends.Count > 0 && ends.All(e => board.Where(t => t.Left == e.Value || t.Right == e.Value).Select(t => t.TileId).Distinct().Count() == 7);
    }

    public static PlacedDomino Place(List<PlacedDomino> board, DominoTile tile, DominoEnd end, bool allFives, bool fourFirst = false)
    {
        // Arms need all-fives and a tile already down.
        if ((!allFives || board.Count == 0) && end is DominoEnd.Up or DominoEnd.Down) throw new DominoRuleException("EndMismatch");
        var requested = board.Count == 0 ? null : PlayableEnds(board, allFives, fourFirst).FirstOrDefault(e => e.End == end);
        if (board.Count > 0 && (requested == null || (tile.A != requested.Value && tile.B != requested.Value))) throw new DominoRuleException("EndMismatch");
        // The first double played in all-fives becomes the spinner. No later double does.
        bool spinner = allFives && tile.A == tile.B && !board.Any(t => t.IsSpinner);
        // The matched half faces inward. On Left it becomes the tile's Right; on Right and the
        // arms it becomes Left, so the free half is exposed.
        var placed = board.Count == 0
            ? new PlacedDomino(tile.Id, tile.A, tile.B, default, spinner)
            : end == DominoEnd.Left
                ? new PlacedDomino(tile.Id, tile.B == requested!.Value ? tile.A : tile.B, tile.B == requested!.Value ? tile.B : tile.A, default, spinner)
                : new PlacedDomino(tile.Id, tile.A == requested!.Value ? tile.A : tile.B, tile.A == requested!.Value ? tile.B : tile.A, end is DominoEnd.Up or DominoEnd.Down ? end : null, spinner);
        Insert(board, placed, end);
        return placed;
    }

    public static void Insert(List<PlacedDomino> board, PlacedDomino placed, DominoEnd end)
    {
        if (end == DominoEnd.Left) board.Insert(0, placed);
        else if (end == DominoEnd.Right)
        {
            // Right-end tiles go just before the first arm tile, which keeps the main line ahead
            // of the arms.
            int arm = board.FindIndex(t => t.Arm.HasValue);
            board.Insert(arm < 0 ? board.Count : arm, placed);
        }
        else board.Add(placed);
    }

    public static int Score(IReadOnlyList<PlacedDomino> board, string rulesVersion = "domino-all-fives-100-v1")
    {
        // Under FourOpen nothing scores until a spinner exists and its four sides are filled.
        if (!ScoringOpen(board, rulesVersion)) return 0;
        int sum = Ends(board, rulesVersion).Sum(e => e.Points);
        // Only a positive multiple of five scores. For example, ends of 4 and a 3-3 double sum to
        // 10, which is passed to FivesPoints.
        return sum > 0 && sum % 5 == 0 ? DominoRules.FivesPoints(sum, rulesVersion) : 0;
    }

    public static IReadOnlyList<DominoOpenEnd> After(IReadOnlyList<PlacedDomino> board, DominoTile tile, DominoEnd end, bool allFives, bool fourFirst = false)
    {
        // The move is made on a copy, so the caller's list is left unchanged; an illegal move
        // still throws from Place.
        var updated = board.ToList();
        Place(updated, tile, end, allFives, fourFirst);
        return Ends(updated, allFives, fourFirst);
    }
}
