/*
 * Splits a gift's gross amount into a percentage share and carries the fractional hundredths
 * between calls.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Public, versioned settlement policy. App and Council percentages are deliberately
/// separate.
/// </summary>
public static class GiftSettlementPolicy
{
    public const string Version = "gift-settlement-45-15-v2";
    public const int AppPercent = 45, RecipientPercent = 55;
    public const int CouncilOwnerPercent = 15, CouncilRecipientPercent = 40;

    /// <summary>
    /// Computing whole hundreds and the last two digits apart keeps the product small. For gross
    /// 250 at 55% with remainder 0: total = 50*55 = 2750, share = 2*55 + 27 = 137, and 50
    /// hundredths are carried.
    /// </summary>
    public static (long Share, int Remainder) Calculate(long gross, int remainder = 0, int percent = 55)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(gross);
        if (remainder is < 0 or >= 100) throw new ArgumentOutOfRangeException(nameof(remainder));
        if (percent is < 0 or > 100) throw new ArgumentOutOfRangeException(nameof(percent));
        var total = gross % 100 * percent + remainder;
        return (checked(gross / 100 * percent + total / 100), (int)(total % 100));
    }
}
