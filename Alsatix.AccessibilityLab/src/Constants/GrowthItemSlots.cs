namespace Alsatix.AccessibilityLab;

/// <summary>Equip slots of inventory items.</summary>
public static class GrowthItemSlots
{
    public const string Frame = "frame";
}
