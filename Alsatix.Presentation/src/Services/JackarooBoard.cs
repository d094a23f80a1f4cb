/*
 * Replays one Jackaroo play on a copy of token progress values and reports which tokens were sent
 * home. Apply copies progress by token id, moves tokens through the local Advance and Bump
 * helpers, and then rebuilds the token views with the new progress. Cell turns a progress value
 * into a position on the shared track.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Pure visual projection of Jackaroo contract moves. It never mutates the engine and keeps
/// tokens on a single wrapped track, including shortcut switches.</summary>
public static class JackarooBoard
{
    /// <summary>
    /// Each group of four token ids starts 16 cells further along, and the double modulo keeps
    /// negative values in range, e.g. token 0 at progress -1 on a 64-cell track gives 63.
    /// </summary>
    public static int Cell(int token, int progress, int track)
        => ((token / 4 * 16 + progress) % track + track) % track;

    public static JackarooPlayEffect Apply(IReadOnlyList<JackarooTokenView> tokens, JackarooPlay play,
        int track, IReadOnlyList<JackarooShortcutView>? shortcuts = null)
    {
        Dictionary<int, int> progress = tokens.ToDictionary(b => b.Id, b => b.Progress);
        List<int> captured = [];
        // A track length of zero or less would make the modulo divide by zero, so the tokens come
        // back unchanged.
        if (track <= 0)
            return new JackarooPlayEffect(tokens, captured);

        void Bump(int cell, int movingToken)
        {
            // Only the first other token found on the cell is sent home, and only tokens with
            // progress from 0 to track-1 are checked.
            int hit = -1;
            foreach ((int other, int p) in progress)
                if (other != movingToken && p is >= 0 && p < track && Cell(other, p, track) == cell)
                {
                    hit = other;
                    break;
                }
            if (hit >= 0) { progress[hit] = -1; captured.Add(hit); }
        }

        void Advance(int token, int steps, bool fromHome, bool useShortcut)
        {
            if (!progress.TryGetValue(token, out int current) || current < 0 || steps == 0) return;
            // Backward moves wrap within the lap; a forward move may pass track, and then it bumps
            // nothing and takes no shortcut.
            int to = steps < 0 ? ((current + steps) % track + track) % track : current + steps;
            if (fromHome)
                for (int i = current + 1; i <= to && i < track; i++) Bump(Cell(token, i, track), token);
            else if (to < track) Bump(Cell(token, to, track), token);
            if (useShortcut && to < track)
            {
                JackarooShortcutView? shortcut = (shortcuts ?? []).FirstOrDefault(a =>
                    a.From == Cell(token, to, track));
                if (shortcut is not null)
                {
                    Bump(shortcut.To, token);
                    // The shortcut's target cell is turned back into progress relative to this
                    // token's offset.
                    to = ((shortcut.To - token / 4 * 16)
                          % track + track) % track;
                }
            }
            progress[token] = to;
        }

        switch (play.Kind)
        {
            case JackarooPlayKind.Enter:
                if (progress.ContainsKey(play.Token))
                {
                    Bump(Cell(play.Token, 0, track), play.Token);
                    progress[play.Token] = 0;
                }
                break;
            case JackarooPlayKind.Move:
                // Only this case clears every cell passed, e.g. CardId 25 gives 25 % 13 + 1 = 13
                // with 13 steps.
                bool queen = play.CardId % 13 + 1 == 13 && play.Steps == 13;
                Advance(play.Token, play.Steps, queen, play.UseShortcut);
                break;
            case JackarooPlayKind.Split:
                Advance(play.Token, play.Steps, false, play.UseShortcut);
                Advance(play.OtherToken, play.OtherSteps, false, play.OtherUseShortcut);
                break;
            // Each token takes the other's cell, restated in its own progress frame; tokens at
            // home cannot swap.
            case JackarooPlayKind.Swap when progress.TryGetValue(play.Token, out int a)
                && progress.TryGetValue(play.OtherToken, out int b) && a >= 0 && b >= 0:
                int aCell = Cell(play.Token, a, track), bCell = Cell(play.OtherToken, b, track);
                progress[play.Token] = ((bCell - play.Token / 4
                    * 16) % track + track) % track;
                progress[play.OtherToken] = ((aCell - play.OtherToken / 4
                    * 16) % track + track) % track;
                break;
        }
        return new JackarooPlayEffect([.. tokens.Select(b => b with { Progress = progress[b.Id] })], captured);
    }
}
