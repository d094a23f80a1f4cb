namespace Alsatix.Presentation;

/// <summary>Fixed ids of growth rewards.</summary>
public static class GrowthRewardIds
{
    public const string Daily = "Daily";
}
