// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace Microsoft.UI.Xaml;

public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

public class RoutedEventArgs
{
}

public sealed class RoutedEvent
{
}

public class DependencyObject
{
    public DispatcherQueue DispatcherQueue => null!;
}

public class UIElement : DependencyObject
{
    public static RoutedEvent PointerPressedEvent { get; } = new();

    public Visibility Visibility { get; set; }
    public bool IsHitTestVisible { get; set; }
    public bool IsTabStop { get; set; }
    public bool UseSystemFocusVisuals { get; set; }
    public FocusState FocusState => FocusState.Unfocused;
    public XamlRoot? XamlRoot => null;

    public event KeyEventHandler PreviewKeyDown { add { } remove { } }
    public event RoutedEventHandler GotFocus { add { } remove { } }

    public void AddHandler(RoutedEvent routedEvent, object handler, bool handledEventsToo)
    {
    }

    public void RemoveHandler(RoutedEvent routedEvent, object handler)
    {
    }

    public bool Focus(FocusState value) => false;

    public void StartBringIntoView(BringIntoViewOptions options)
    {
    }

    public GeneralTransform TransformToVisual(UIElement? visual) => new();
}

public class FrameworkElement : UIElement
{
    public ElementTheme RequestedTheme { get; set; }
    public FlowDirection FlowDirection { get; set; }
    public HorizontalAlignment HorizontalAlignment { get; set; }
    public VerticalAlignment VerticalAlignment { get; set; }

    public event RoutedEventHandler Loaded { add { } remove { } }
}

public class Window
{
    public UIElement? Content { get; set; }
}

public sealed class XamlRoot
{
    public UIElement? Content => null;
}

public sealed class BringIntoViewOptions
{
    public bool AnimationDesired { get; set; }
}

public enum Visibility
{
    Visible,
    Collapsed,
}

public enum FlowDirection
{
    LeftToRight,
    RightToLeft,
}

public enum FocusState
{
    Unfocused,
    Keyboard,
}

public enum ElementTheme
{
    Default,
    Light,
    Dark,
}

public enum HorizontalAlignment
{
    Left,
    Stretch,
}

public enum VerticalAlignment
{
    Top,
    Stretch,
}
