using Microsoft.Maui.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using WinFocusState = Microsoft.UI.Xaml.FocusState;
namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Moves keyboard focus to a view once it is loaded or shown, without taking it from a
/// navigation item that already holds focus and without overriding a later keyboard move.
/// </summary>
internal static class ScreenReaderFocus
{
    private static long _keyboardIntent;

    internal static long KeyboardIntent => _keyboardIntent;

    /// <summary>Marks a keyboard-driven change. Delayed focus callbacks compare this counter
    /// with the value they captured so they cannot pull focus after a keyboard move.</summary>
    internal static void MarkKeyboardIntent() => _keyboardIntent++;

    /// <summary>Focus once the view has loaded, after a delay that lets the platform settle.
    /// Skipped if the element is in a hidden-but-loaded subtree.</summary>
    public static void FocusIntent(View v, int milliseconds = 600)
    {
        v.Loaded += (_, _) => EnsureFocus(v, milliseconds);
    }

    /// <summary>Focus after a short delay (for a sidebar that has just become Visible — the item
    /// must be in the visual tree before SetFocus can take).</summary>
    public static void EnsureFocus(View v, int milliseconds = 350)
    {
        var intent = _keyboardIntent;
        v.Dispatcher.DispatchDelayed(
            TimeSpan.FromMilliseconds(milliseconds),
            () =>
            {
                if (intent == _keyboardIntent)
                    TryFocus(v);
            });
    }

    /// <summary>False while the view or one of its parents is hidden (`IsVisible=False`).</summary>
    public static bool IsEffectivelyVisible(View v)
    {
        Element? tree = v;
        while (tree != null)
        {
            if (tree is VisualElement element && !element.IsVisible)
            {
                return false;
            }

            tree = tree.Parent;
        }

        return true;
    }

    private static void TryFocus(View v)
    {
        if (!v.IsLoaded
            || v.Handler == null
            || !IsEffectivelyVisible(v))
        {
            return;
        }

        if (!v.IsEnabled)
            return;

        if (v.Handler.PlatformView is not UIElement ui)
        {
            return;
        }

        if (ui.XamlRoot is { } xamlRoot)
        {
            for (var focused = FocusManager.GetFocusedElement(xamlRoot) as DependencyObject;
                 focused != null;
                 focused = VisualTreeHelper.GetParent(focused))
            {
                // A navigation item keeps the focus it already holds.
                if (focused is NavigationViewItem)
                    return;
            }
        }

        ui.Focus(WinFocusState.Keyboard);
    }
}
