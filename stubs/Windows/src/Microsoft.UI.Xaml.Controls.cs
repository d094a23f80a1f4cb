// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;

namespace Microsoft.UI.Xaml.Controls;

public class Control : FrameworkElement
{
    public bool IsEnabled { get; set; }
    public Brush? Background { get; set; }
}

public class ItemsControl : Control
{
    public ItemCollection Items { get; } = new();

    public DependencyObject? ContainerFromIndex(int index) => null;
}

public sealed class ItemCollection
{
    public int Count => 0;
}

public class Button : Control
{
}

public class TextBox : Control
{
}

public sealed class PasswordBox : Control
{
}

public class RichEditBox : Control
{
}

public class AutoSuggestBox : Control
{
}

public class ComboBox : Selector
{
    public bool IsDropDownOpen { get; set; }
    public ComboBoxSelectionChangedTrigger SelectionChangedTrigger { get; set; }
}

public class ComboBoxItem : Control
{
}

public enum ComboBoxSelectionChangedTrigger
{
    Committed,
}

public class ToggleSwitch : Control
{
}

public class RadioButton : Control
{
}

public class ToolTip : Control
{
}

public class NavigationView : Control
{
    public object? MenuItemsSource { get; set; }
    public IList<object> MenuItems { get; } = [];
    public object? SelectedItem { get; set; }

    public DependencyObject? ContainerFromMenuItem(object item) => null;
}

public class NavigationViewItem : Control
{
}

public sealed class TextBlock : FrameworkElement
{
    public bool IsTextSelectionEnabled { get; set; }
}

public class WebView2 : Control
{
    public CoreWebView2? CoreWebView2 => null;

    public IAsyncAction EnsureCoreWebView2Async() => Completed<object>.Instance;
}
