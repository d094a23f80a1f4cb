/*
 * Rewarded-ad constants: gold and diamond amounts, an hourly limit, a diamond interval and an
 * Android build number.
 */
namespace Alsatix.Contracts;

public static class RewardedAdRules
{
    public const int Gold = 200;
    public const int Diamonds = 1;
    public const int HourlyLimit = 10;
    public const int DiamondEvery = 5;
    public const int UnlimitedFromAndroidBuild = 38;
}
