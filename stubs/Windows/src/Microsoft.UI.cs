// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Microsoft.UI;

public static class Colors
{
    public static Windows.UI.Color Transparent => default;
}
