namespace Alsatix.AccessibilityLab.Pages;

/// <summary>The tabs of the rewards page, in their order.</summary>
public enum RewardsSection
{
    Today,
    Week,
    Levels
}
