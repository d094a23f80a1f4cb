// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Windows.UI.ViewManagement;

public sealed class UISettings
{
    // No system setting switches animations off here, so only the player's own choice reduces motion.
    public bool AnimationsEnabled => true;
}
