// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Microsoft.UI.Xaml.Automation.Peers;

public class AutomationPeer : DependencyObject
{
    public static bool ListenerExists(AutomationEvents eventId) => false;
}

public enum AccessibilityView
{
    Content,
    Raw,
}

public enum AutomationEvents
{
    LiveRegionChanged,
}
