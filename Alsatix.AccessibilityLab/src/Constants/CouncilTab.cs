namespace Alsatix.AccessibilityLab;

/// <summary>The lounge directory's tabs and filters (the directory's tab parameter).</summary>
public static class CouncilTab
{
    public const string Discover = "discover";
    public const string Popular = "popular";
    public const string Mine = "mine";
    public const string Recent = "recent";
    public const string Member = "member";
    public const string Follow = "follow";
    public const string Friends = "friends";
    public const string New = "new";
}
