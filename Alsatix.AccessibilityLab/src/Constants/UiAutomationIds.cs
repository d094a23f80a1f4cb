namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids and id prefixes of the settings and growth screens.</summary>
public static class UiAutomationIds
{
    public const string NotificationToggle = "Notifications.";
    /// <summary>The notification category of one group is this prefix and the group id.</summary>
    public const string GroupCategoryPrefix = "group:";
    public const string Inventory = "Inventory";
    public const string InventoryCategory = "Inventory.Category";
    public const string InventoryState = "Inventory.State";
    public const string InventoryStore = "Inventory.Store";
    public const string AppearanceButton = "Inventory.Appearance";
    /// <summary>The equip and preview buttons of one item are these prefixes and the item id.</summary>
    public const string InventoryEquip = "Inventory.Equip.";
    public const string InventoryPreview = "Inventory.Preview.";
    public const string GrowthLeaderboardHeader = "Leaderboard.Header";
    public const string GrowthLeaderboardPeriod = "Leaderboard.Period";
    public const string GrowthOwnRank = "Leaderboard.OwnRank";
    public const string LabLargeText = "Lab.LargeText";
    public const string LabLastAnnouncement = "Lab.LastAnnouncement";
    public const string LabEventCounts = "Lab.EventCounts";
    public const string LabRepeat = "Lab.Repeat";
}
