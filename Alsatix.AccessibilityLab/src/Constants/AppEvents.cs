namespace Alsatix.AccessibilityLab;

/// <summary>Fault-log ids of the match search page and the online game navigation.</summary>
internal static class AppEvents
{
    public const string NavigationAction = "accessibility-lab.search-navigation";
    public const string OnlineNavigation = "accessibility-lab.online-navigation";
}
