/*
 * Works out the legal moves and checks proposed token returns and payments for the current player
 * in a Splendor view. Token arrays have six slots: the first five are colours and slot 5 is gold,
 * which covers any shortfall. Cost and Payment feed both ValidPayment and the buy moves in Legal.
 * Legal branches on the phase string.
 */
using System;
using System.Linq;
using Alsatix.Contracts;

namespace Alsatix.Splendor;

public static class SplendorOptions
{
    /// <summary>
    /// A return must give back at least one token, never more than the excess above ten held, and
    /// never more of a colour than the player owns.
    /// </summary>
    public static bool ValidReturn(SplendorView v, int[] tokens)
    {
        return v.Phase == "return"
            && tokens != null && tokens.Length == 6
            && tokens.All(t => t >= 0 && t <= 10)
            && tokens.Sum() > 0
            && tokens.Sum() <= v.Players[v.CurrentPlayer].Tokens.Sum() - 10
            && tokens.Select((n, c) => n <= v.Players[v.CurrentPlayer].Tokens[c]).All(x => x);
    }

    /// <summary>
    /// Bonuses reduce each colour's price but never below zero: a cost of 3 with bonus 5 gives 0. A
    /// null Bonuses array counts as no bonuses.
    /// </summary>
    public static int[] Cost(SplendorView v, SplendorCard card) =>
        card.Cost.Select((n, c) => Math.Max(0, n - (v.Players[v.CurrentPlayer].Bonuses?[c] ?? 0))).ToArray();

    /// <summary>
    /// Coloured tokens are spent first and the gap goes to gold. For example, a cost of 4 with 1
    /// owned pays 1 and adds 3 to gold.
    /// </summary>
    public static int[] Payment(SplendorView v, SplendorCard card)
    {
        var cost = Cost(v, card);
        var own = v.Players[v.CurrentPlayer].Tokens;
        var pay = new int[6];
        for (int c = 0; c < 5; c++)
        {
            pay[c] = Math.Min(cost[c], own[c]);
            pay[5] += cost[c] - pay[c];
        }
        return pay;
    }

    /// <summary>
    /// Unlike Payment, gold may replace coloured tokens the player holds, as long as gold exactly
    /// fills the shortfall.
    /// </summary>
    public static bool ValidPayment(SplendorView v, int cardId, int[] pay)
    {
        var card = v.Market.Concat(v.Reserved).FirstOrDefault(c => c.Id == cardId);
        if (card == null || pay == null || pay.Length != 6 || pay.Any(n => n < 0)) return false;
        var cost = Cost(v, card);
        var own = v.Players[v.CurrentPlayer].Tokens;
        return Enumerable.Range(0, 6).All(c => pay[c] <= own[c])
            && Enumerable.Range(0, 5).All(c => pay[c] <= cost[c])
            && pay[5] == Enumerable.Range(0, 5).Sum(c => cost[c] - pay[c]);
    }

    public static IReadOnlyList<SplendorMove> Legal(SplendorView v)
    {
        var me = v.Players[v.CurrentPlayer];
        if (v.Phase == "noble")
            return v.Nobles.Where(n => n.Cost.Select((x, c) => (me.Bonuses?[c] ?? 0) >= x).All(b => b))
                .Select(n => new SplendorMove(SplendorMoveKind.Noble, NobleId: n.Id)).ToArray();
        if (v.Phase == "return")
        {
            // This enumerates every way to return exactly left tokens, one colour at a time. Each
            // finished branch gets a fresh array, filled in on the way back.
            IEnumerable<int[]> Splits(int c, int left) => c == 6 ? (left == 0 ? [new int[6]] : [])
                : Enumerable.Range(0, Math.Min(left, me.Tokens[c]) + 1).SelectMany(n => Splits(c + 1, left - n).Select(t => { t[c] = n; return t; }));
            return Splits(0, me.Tokens.Sum() - 10).Select(t => new SplendorMove(SplendorMoveKind.Return, Tokens: t)).ToArray();
        }
        var moves = new List<SplendorMove>();
        if (v.Phase != "action") return moves;
        // Three distinct colours are taken, or fewer when fewer are in stock. With two colours
        // available, only pairs are offered.
        int size = Math.Min(3, Enumerable.Range(0, 5).Count(c => v.Bank[c] > 0));
        for (int mask = 1; mask < 32; mask++)
        {
            var tokens = Enumerable.Range(0, 6).Select(c => c < 5 && (mask >> c & 1) == 1 ? 1 : 0).ToArray();
            if (tokens.Sum() == size && Enumerable.Range(0, 5).All(c => tokens[c] <= v.Bank[c])) moves.Add(new(SplendorMoveKind.Take, Tokens: tokens));
        }
        // A double take of one colour needs at least four of it in the bank.
        for (int c = 0; c < 5; c++)
            if (v.Bank[c] >= 4) { var tokens = new int[6]; tokens[c] = 2; moves.Add(new(SplendorMoveKind.Take, Tokens: tokens)); }
        if (me.ReservedCount < 3)
        {
            moves.AddRange(v.Market.Select(card => new SplendorMove(SplendorMoveKind.Reserve, card.Id)));
            // Blind reservation from each level whose deck is not empty.
            moves.AddRange(Enumerable.Range(1, 3).Where(level => v.DeckCounts[level - 1] > 0).Select(level => new SplendorMove(SplendorMoveKind.Reserve, Level: level)));
        }
        foreach (var card in v.Market.Concat(v.Reserved))
            if (Payment(v, card) is var pay && pay[5] <= me.Tokens[5]) moves.Add(new(SplendorMoveKind.Buy, card.Id, Tokens: pay));
        // Pass is offered only in the action phase, and only when nothing else is possible.
        if (moves.Count == 0) moves.Add(new(SplendorMoveKind.Pass));
        return moves;
    }
}
