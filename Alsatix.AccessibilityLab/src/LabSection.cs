namespace Alsatix.AccessibilityLab;

/// <summary>The shell's sections, by route: its four tabs, and the tournaments kept under the profile.</summary>
public static class LabSection
{
    public const string Games = "games";
    public const string Lounges = "lounges";
    public const string Friends = "friends";
    public const string Profile = "profile";
    public const string Tournaments = "tournaments";
}
