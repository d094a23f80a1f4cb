// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Windows.System;
using Windows.UI.Core;

namespace Microsoft.UI.Xaml.Input;

public delegate void KeyEventHandler(object sender, KeyRoutedEventArgs e);

public delegate void PointerEventHandler(object sender, PointerRoutedEventArgs e);

public sealed class KeyRoutedEventArgs : RoutedEventArgs
{
    public VirtualKey Key => VirtualKey.None;
    public bool Handled { get; set; }
    public CorePhysicalKeyStatus KeyStatus => default;
}

public sealed class PointerRoutedEventArgs : RoutedEventArgs
{
}

public static class FocusManager
{
    public static object? GetFocusedElement(XamlRoot xamlRoot) => null;

    public static bool TryMoveFocus(FocusNavigationDirection focusNavigationDirection, FindNextElementOptions focusNavigationOptions) => false;
}

public sealed class FindNextElementOptions
{
    public DependencyObject? SearchRoot { get; set; }
}

public enum FocusNavigationDirection
{
    Next,
    Previous,
}
