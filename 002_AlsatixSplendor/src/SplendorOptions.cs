using System;
using System.Linq;
using Alsatix.Contracts;

namespace Alsatix.Splendor;

public static class SplendorOptions
{
    public static bool ValidReturn(SplendorView v, int[] tokens)
    {
        return v.Phase == "return"
            && tokens != null && tokens.Length == 6
            && tokens.All(t => t >= 0 && t <= 10)
            && tokens.Sum() > 0
            && tokens.Sum() <= v.Players[v.CurrentPlayer].Tokens.Sum() - 10
            && tokens.Select((n, c) => n <= v.Players[v.CurrentPlayer].Tokens[c]).All(x => x);
    }

    public static int[] Cost(SplendorView v, SplendorCard card) =>
        card.Cost.Select((n, c) => Math.Max(0, n - (v.Players[v.CurrentPlayer].Bonuses?[c] ?? 0))).ToArray();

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
}
