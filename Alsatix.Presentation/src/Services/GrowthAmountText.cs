/*
 * Turns a currency code and amount into display text, with special forms for the two codes Br.FH()
 * and Br.Fh(), plus fixed ad-reward texts.
 */
using Alsatix.Localization;
using Alsatix.Contracts;
using Alsatix.Client;

namespace Alsatix.Presentation.Services;

public static class GrowthAmountText
{
    public static string Amount(string currency, decimal amount)
    {
        if (currency.Equals(Br.FH(), StringComparison.OrdinalIgnoreCase))
        {
            return L.Growth_Gold(amount);
        }
        // Only whole, non-negative amounts within long range take the diamond form; 2.5 falls
        // through to the generic form below.
        if (currency.Equals(Br.Fh(), StringComparison.OrdinalIgnoreCase)
            && amount >= 0 && amount <= long.MaxValue && decimal.Truncate(amount) == amount)
        {
            return L.Growth_Diamonds((long)amount);
        }

        var currencyName = currency.Equals(Br.FH(), StringComparison.OrdinalIgnoreCase)
            ? L.Currency_Gold
            : currency.Equals(Br.Fh(), StringComparison.OrdinalIgnoreCase)
                ? L.Currency_Diamonds
                : currency;
        return L.Growth_Amount(amount, currencyName);
    }

    public static string AdReward => L.Growth_Gold(200m);

    /// <summary>
    /// Zero or negative diamonds fall back to the plain AdReward text.
    /// </summary>
    public static string AdCredited(int diamonds) => diamonds <= 0
        ? AdReward
        : L.Growth_Ads_Reward(200L, L.Growth_Diamonds(diamonds));
}
