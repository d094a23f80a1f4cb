/*
 * Picks a move for the current player by ranking every legal play. If all plays are discards, it
 * drops the card it values least. Otherwise each play gets a static heuristic score plus the
 * result of replaying it on a copy restored from one snapshot. Ties break by card id, then by
 * token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsatix.Contracts;

namespace Alsatix.Jackaroo;

public static class JackarooBot
{
    /// <summary>
    /// This dwarfs every other score, so a win, a loss or a rejected trial play always decides the
    /// ranking.
    /// </summary>
    private const int Decisive = 100_000;
    private const int OwnPieceLost = 150;
    private const int OpponentCaptured = 30;
    private const int OpponentWalkedHome = 400;

    public static JackarooPlay Choose(JackarooGame game)
    {
        var plays = game.LegalPlays();
        if (plays.All(play => play.Kind == JackarooPlayKind.Discard))
            return plays.OrderBy(play => Keep(play.CardId, game)).ThenBy(play => play.CardId).First();
        var tokens = game.Tokens;
        // The snapshot is taken once and restored for each play in Effect, so each trial move runs
        // on a separate game object and not on game.
        var saved = game.Save();
        var team = game.Team(game.CurrentPlayer);

        return plays.OrderByDescending(play => Score(play, tokens, game) + Effect(play, tokens, saved, team))
            .ThenBy(p => p.CardId).ThenBy(p => p.Token).First();
    }

    private static int Score(JackarooPlay play, IReadOnlyList<JackarooTokenView> tokens, JackarooGame game)
    {
        if (play.Kind == JackarooPlayKind.Discard) return -1000;
        if (play.Kind == JackarooPlayKind.Burn) return -40;
        if (play.Kind == JackarooPlayKind.Enter) return 70;
        if (play.Kind == JackarooPlayKind.Swap)
        {
            var own = tokens[play.Token]; var other = tokens[play.OtherToken];
            // Shifts the other token's progress into the own player's frame (16 track cells per
            // player), then subtracts own progress. For example, with TrackLength 64, own player 0
            // at 10 and other player 1 at 5, this gives (16+5+64)%64-10 = 11.
            return (other.Player * 16 + other.Progress - own.Player * 16 + game.TrackLength) % game.TrackLength - own.Progress;
        }
        var token = tokens[play.Token];
        // Moving a teammate's token scores like an own move; moving an opponent's token is
        // penalised.
        if (token.Player != game.CurrentPlayer && game.Team(token.Player) != game.Team(game.CurrentPlayer)) return -50;
        var value = play.Steps + token.Progress / 4;
        if (token.Progress < game.TrackLength && token.Progress + play.Steps >= game.TrackLength) value += 200;
        // A backward move near the start earns a full lap. For example, -4 steps at progress 2 on
        // a 64 track gives -4+0+64 = 60.
        if (play.Steps < 0 && token.Progress < 4) value += game.TrackLength;
        if (play.Kind == JackarooPlayKind.Split) value += play.OtherSteps + tokens[play.OtherToken].Progress / 4;
        if (play.UseShortcut) value += 8;
        if (play.OtherUseShortcut) value += 8;
        return value;
    }

    // simulate the play on a copy of the game and look at what actually happened: winning or losing the game
    // is decisive, an opponent walking home costs, and captures are weighted by how far the captured piece
    // had advanced, with losing an own piece weighing more than capturing an opponent's.
    private static int Effect(JackarooPlay play, IReadOnlyList<JackarooTokenView> before, JackarooSavedState saved, int team)
    {
        if (play.Kind is JackarooPlayKind.Discard or JackarooPlayKind.Burn) return 0;
        var trial = JackarooGame.Restore(saved);
        var result = trial.Play(play);
        if (!result.Accepted) return -Decisive;
        if (result.WinnerTeam is { } first) return first == team ? Decisive : -Decisive;
        var tokens = trial.Tokens;
        var track = trial.TrackLength;
        var value = 0;
        for (var index = 0; index < before.Count; index++)
        {
            // Tokens are stored four per player, so index / 4 is the owner.
            var own = trial.Team(index / 4) == team;
            var progress = before[index].Progress;
            var now = tokens[index].Progress;
            // A capture shows as progress going from zero or more to negative. On a 64 track,
            // losing an own token at 32 costs 182, while capturing an opponent's at 32 gains 46.
            if (progress >= 0 && now < 0) value += own ? -(OwnPieceLost + progress * 64 / track) : OpponentCaptured + progress * 64 / track / 2;
            else if (!own && progress < track && now >= track) value -= OpponentWalkedHome;
        }
        return value;
    }

    /// <summary>
    /// Higher values are kept longer. Ranks without a listed value fall back to their rank number,
    /// so a 3 scores 3 and is discarded first.
    /// </summary>
    private static int Keep(int card, JackarooGame game) => (card % 13 + 1) switch
    {
        13 => 100, 1 => 95, 2 when game.IsDuel => 90, 11 => 70, 7 => 60, 4 => 55, 5 => 50, 10 => 45, var value => value
    };
}
