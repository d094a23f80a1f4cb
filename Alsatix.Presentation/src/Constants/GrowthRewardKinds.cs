namespace Alsatix.Presentation;

/// <summary>The GrowthDisplayInfo.Kind values of growth rewards.</summary>
public static class GrowthRewardKinds
{
    public const string Daily = "Daily";
    public const string DailyBonus = "DailyBonus";
    public const string DailyTopUp = "DailyTopUp";
    public const string Level = "Level";
}
