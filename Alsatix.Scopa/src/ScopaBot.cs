/*
 * Picks a play for the current player by scoring every legal play and taking the highest. The
 * game-based overload collects table, hand and pile ids as seen cards, detects the deal's final
 * card, then calls the list-based overload. Captures score per card, with bonuses for card 16 and
 * for clearing the table. Discards lose points by rank and for special cards. Both subtract the
 * risk of leaving a table the opponent can clear.
 */
using Alsatix.Contracts;

namespace Alsatix.Scopa;

public static class ScopaBot
{
    private const double Sweep = 60, SevenOfDiamonds = 40, Seven = 6, Diamond = 3, Card = 2;

    public static ScopaPlay Choose(ScopaGame game)
    {
        var player = game.CurrentPlayer;
        var seen = game.TableIds.Concat(game.Hand(player).Select(c => c.Id)).Concat(Enumerable.Range(0, game.SideCount).SelectMany(side => game.Pile(side))).ToHashSet();
        // True only when the deck is empty and exactly one card remains across all hands, so that
        // play earns no sweep bonus.
        var last = game.DeckCount == 0 && Enumerable.Range(0, game.PlayerCount).Sum(game.HandCount) == 1;
        return Choose(game.TableIds, seen, last, game.LegalPlays(), game.Fifteen);
    }

    public static ScopaPlay Choose(IReadOnlyList<int> table, IReadOnlySet<int> seen, bool lastPlay,
        IReadOnlyList<ScopaPlay> legal, bool fifteen = false)
    {
        if (legal.Count == 0) throw new ArgumentException("No legal play.", nameof(legal));
        // Ties go to the lowest card id, then the lowest capture value.
        return legal.OrderByDescending(play => Score(play, table, seen, lastPlay, fifteen))
            .ThenBy(play => play.CardId).ThenBy(play => play.Capture).First();
    }

    private static double Score(ScopaPlay play, IReadOnlyList<int> table, IReadOnlySet<int> seen, bool lastPlay, bool fifteen)
    {
        var card = play.CardId;
        if (play.Capture == 0)
        {
            var after = table.Concat([card]).ToArray();
            var value = -Exposure(after, seen, fifteen) - ScopaGame.Rank(card) * .2;
            if (card == 16) value -= 50;
            else if (ScopaGame.Rank(card) == 7) value -= 10;
            if (ScopaGame.IsDiamond(card)) value -= 2;
            return value;
        }
        var taken = ScopaGame.Cards(play.Capture);
        var cards = taken.Append(card).ToArray();
        var remaining = table.Except(taken).ToArray();
        var captureValue = cards.Sum(c =>
            Card + (ScopaGame.IsDiamond(c) ? Diamond : 0) + (ScopaGame.Rank(c) == 7 ? Seven : 0));
        if (cards.Contains(16)) captureValue += SevenOfDiamonds;
        if (remaining.Length == 0 && !lastPlay) captureValue += Sweep;
        return captureValue - Exposure(remaining, seen, fifteen);
    }

    private static double Exposure(IReadOnlyList<int> table, IReadOnlySet<int> seen, bool fifteen)
    {
        var total = table.Sum(ScopaGame.Rank);
        var sweeper = fifteen ? 15 - total : total;
        if (total == 0 || sweeper is < 1 or > 10) return 0;
        // For example, table ranks 3 and 4 without fifteen give sweeper 7; if one 7 is seen,
        // unseen is 3 and the penalty is 15.
        var unseen = 4 - seen.Count(id => ScopaGame.Rank(id) == sweeper);
        return unseen <= 0 ? 0 : 6 + 3 * unseen;
    }
}
