// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Microsoft.UI.Xaml.Automation.Peers;

namespace Microsoft.UI.Xaml.Automation;

public static class AutomationProperties
{
    public static AccessibilityView GetAccessibilityView(DependencyObject element) => default;

    public static void SetAccessibilityView(DependencyObject element, AccessibilityView value)
    {
    }
}
