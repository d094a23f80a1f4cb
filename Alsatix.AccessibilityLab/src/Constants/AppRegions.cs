namespace Alsatix.AccessibilityLab;

/// <summary>Keyboard region key of the active table's options sheet.</summary>
internal static class AppRegions
{
    public const string ActiveTable = "active-table";
}
