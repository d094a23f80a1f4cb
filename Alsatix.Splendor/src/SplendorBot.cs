/*
 * Picks a move for the current player by scoring every legal move with a heuristic and taking the
 * highest score. Most of the scores rest on BestValue, which rates how close a set of tokens and
 * bonuses is to the cheapest, most valuable card among the reserved and market cards. Cost gives
 * the remaining shortfall for one card, with token slot 5 covering any colour.
 */
using Alsatix.Contracts;
namespace Alsatix.Splendor;

public static class SplendorBot
{
    public static SplendorMove Choose(SplendorView v)
    {
        var moves = SplendorOptions.Legal(v);
        if (moves.Count == 0) throw new InvalidOperationException("No legal action.");
        var me = v.Players[v.CurrentPlayer];
        var targets = v.Reserved.Concat(v.Market).ToArray();

        // Scores one move against the player's current tokens and bonuses. Each branch works on
        // copies, so me is never changed.
        double Score(SplendorMove m)
        {
            if (m.Kind == SplendorMoveKind.Noble)
            {
                var n = v.Nobles.First(n => n.Id == m.NobleId);
                // Adds 1/(1+shortfall) for each active opponent. An opponent short by one bonus in
                // total adds 0.5, so a noble that rivals are close to earning scores higher.
                return 100 + v.Players.Where(p => p.SeatIndex != v.CurrentPlayer && !p.Withdrawn).Sum(p => 1.0 / (1 + n.Cost.Select((x, c) => Math.Max(0, x - p.Bonuses[c])).Sum()));
            }
            int[] tokens = me.Tokens.ToArray(), bonuses = me.Bonuses.ToArray();
            if (m.Kind == SplendorMoveKind.Return)
            {
                for (int c = 0; c < 6; c++) tokens[c] -= m.Tokens[c];
                // Adds 2 when no slot 5 tokens are given back, which favours keeping the
                // wildcards.
                return BestValue(tokens, bonuses) + (m.Tokens[5] == 0 ? 2 : 0);
            }
            if (m.Kind == SplendorMoveKind.Buy)
            {
                var card = targets.First(c => c.Id == m.CardId);
                bonuses[card.Bonus]++;
                for (int c = 0; c < 6; c++) tokens[c] -= m.Tokens[c];
                int noble = v.Nobles.Any(n => n.Cost.Select((x, c) => bonuses[c] >= x).All(b => b)) ? 3 : 0;
                int win = me.Points + card.Points + noble >= 15 ? 200 : 0;
                // Shrinks as the player already holds more bonuses of this colour: 0 held gives 4,
                // and 5 held gives 4/4 = 1.
                double lead = 4.0 / (1 + me.Bonuses[card.Bonus] * .6);
                double nobleLead = v.Nobles.Sum(n => n.Cost[card.Bonus] > me.Bonuses[card.Bonus] ? 1.1 : 0);
                // Subtracts 1.2 for each slot 5 token spent, so a purchase that uses fewer
                // wildcards scores higher.
                return win + (card.Points + noble) * 9 + lead + nobleLead + BestValue(tokens, bonuses) - m.Tokens[5] * 1.2;
            }
            if (m.Kind == SplendorMoveKind.Take)
            {
                for (int c = 0; c < 6; c++) tokens[c] += m.Tokens[c];
                while (tokens.Sum() > 10) tokens[Enumerable.Range(0, 6).Where(c => tokens[c] > 0).Select(c => { int[] k = tokens.ToArray(); k[c]--; return (c, BestValue(k, bonuses) + (c == 5 ? -2 : 0)); }).OrderByDescending(x => x.Item2).First().c]--;
                double progress = BestValue(tokens, bonuses) - BestValue(me.Tokens, bonuses);
                // Progress weighs four times as much as the new value. Taking tokens while already
                // holding 10 and gaining nothing costs 20.
                return progress * 4 + BestValue(tokens, bonuses) + (tokens.Sum() - me.Tokens.Sum()) * .25 - (progress <= 0 && me.Tokens.Sum() >= 10 ? 20 : 0);
            }
            if (m.Kind == SplendorMoveKind.Reserve)
            {
                if (v.Bank[5] > 0) tokens[5]++;
                var card = v.Market.FirstOrDefault(c => c.Id == m.CardId);
                // A reserved card that is not in the market scores a flat -5.
                if (card == null) return -5;
                double value = (card.Points * 3 + 2) / (1 + Cost(card, tokens, bonuses));
                // Scores 30 when some active opponent could buy this card with no shortfall and
                // reach 15 points.
                int block = v.Players.Where(p => p.SeatIndex != v.CurrentPlayer && !p.Withdrawn && p.Points + card.Points >= 15).Any(p => Cost(card, p.Tokens, p.Bonuses) == 0) ? 30 : 0;
                return value + block + (v.Bank[5] > 0 ? 1.5 : 0) - me.ReservedCount * 3 - Math.Max(0, tokens.Sum() - 10) * 2;
            }
            return -100;
        }

        // Example: a 1-point card scores 5.3 with no shortfall, or 5.3/3 ≈ 1.77 when short by 2.
        // With no targets, the value is 0.
        double BestValue(int[] tokens, int[] bonuses) => targets.Length == 0 ? 0 : targets.Max(c => (c.Points * 2.8 + 2.5) / (1 + Cost(c, tokens, bonuses)));
        // Ties go to the earliest move in the order Legal returned.
        return moves.Select((m, i) => (m, i, Score(m))).OrderByDescending(x => x.Item3).ThenBy(x => x.i).First().m;
    }
    /// <summary>
    /// Example: cost 3 in colour 0, with 1 bonus, 1 token and 1 slot 5 token, gives max(0, 3-1-1) =
    /// 1, then 1-1 = 0.
    /// </summary>
    internal static double Cost(SplendorCard card, int[] tokens, int[] bonuses) => Math.Max(0, card.Cost.Select((n, c) => Math.Max(0, n - bonuses[c] - tokens[c])).Sum() - tokens[5]);
}
