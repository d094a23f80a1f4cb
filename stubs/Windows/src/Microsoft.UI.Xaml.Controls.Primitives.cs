// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Microsoft.UI.Xaml.Controls.Primitives;

public class RangeBase : Control
{
}

public class Selector : ItemsControl
{
    public int SelectedIndex { get; set; }
}

public sealed class Popup : FrameworkElement
{
    public bool IsOpen { get; set; }
    public UIElement? Child { get; set; }
}
