namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids of the pages and toolbar items the window chrome treats apart.</summary>
public static class WindowChrome
{
    /// <summary>The licence page, which carries no invitation banner.</summary>
    public const string LicenceElementId = "AppLicenses";
    public const string InvitationsElementId = "Invitations";
}
