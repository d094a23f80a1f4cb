#if WINDOWS
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Alsatix.AccessibilityLab.Services;
using Button = Microsoft.Maui.Controls.Button;
using Page = Microsoft.Maui.Controls.Page;
using View = Microsoft.Maui.Controls.View;

namespace Alsatix.AccessibilityLab.Controls;

internal static class WindowsGameFocus
{
    private const string FirstKeyboardCollection = "keyboardCollection1";
    private const string SecondKeyboardCollection = "keyboardCollection2";
    private const string DesktopApplicationCollection = "desktopApplication";

    internal static IDisposable? Capture(Page page)
    {
        if (GameInteractionSession.Current?.Page != page
            || page.Handler?.PlatformView is not FrameworkElement root
            || root.XamlRoot is not { } xamlRoot
            || FocusManager.GetFocusedElement(xamlRoot) is not Control native)
            return null;
        var view = WindowsKeyboardRegions.CollectAll(page).FirstOrDefault(v => v.Handler?.PlatformView == native);
        return view is null
            || (WindowsKeyboardRegions.Group(view) is null
                && WindowsKeyboardRegions.CollectionId(view) is not (FirstKeyboardCollection or SecondKeyboardCollection or DesktopApplicationCollection))
            ? null
            : new Snapshot(page, view, native);
    }

    private static bool IsAvailable(View view)
        => ScreenReaderFocus.Matches(view)
           && view.IsLoaded
           && view.IsEnabled
           && view.Handler?.PlatformView is Control native
           && native.IsLoaded
           && native.IsEnabled
           && native.Visibility == Microsoft.UI.Xaml.Visibility.Visible;

    private sealed class Snapshot : IDisposable
    {
        private readonly Page _page;
        private readonly View _view;
        private readonly XamlRoot _root;
        private readonly object? _key;
        private readonly GameNavigationGroup? _group;
        private readonly int _index;
        private readonly long _intent = ScreenReaderFocus.KeyboardIntent;

        internal Snapshot(Page page, View view, Control native)
        {
            _page = page;
            _view = view;
            _root = native.XamlRoot!;
            _key = WindowsKeyboardRegions.CollectionId(view);
            _group = WindowsKeyboardRegions.Group(view);
            _index = Array.IndexOf(Controls(), view);
        }

        private View[] Controls()
            => [.. WindowsKeyboardRegions.CollectAll(_page).Where(Switch)];

        private bool KeyboardIntentActive()
            => _intent == ScreenReaderFocus.KeyboardIntent
               && _page.IsLoaded
               && GameInteractionSession.Current is { CanUseKeyboard: true } session
               && ReferenceEquals(session.Page, _page)
               && !VisualTreeHelper.GetOpenPopupsForXamlRoot(_root).Any(p => p.IsOpen && p.Child is not ToolTip);

        public void Dispose()
        {
            if (!KeyboardIntentActive()) return;
            var afterRender = Controls();
            if (afterRender.Contains(_view) && WindowsGameFocus.IsAvailable(_view)) return;
            var finalState = FocusManager.GetFocusedElement(_root);
            if (Restore(afterRender)) return;
            _page.Dispatcher.Dispatch(() =>
            {
                if (KeyboardIntentActive()
                    && ReferenceEquals(finalState, FocusManager.GetFocusedElement(_root)))
                    Restore(Controls());
            });
        }

        private bool Restore(View[] controls)
        {
            View? target = controls.FirstOrDefault(Restore)
                           ?? controls
                               .Select((v, i) => (v, i))
                               .Where(x => WindowsGameFocus.IsAvailable(x.v))
                               .OrderBy(x => Math.Abs(x.i - Math.Max(0, _index)))
                               .Select(x => x.v)
                               .FirstOrDefault()
                           ?? WindowsKeyboardRegions.CollectAll(_page)
                               .FirstOrDefault(v => WindowsKeyboardRegions.CollectionId(v) is DesktopApplicationCollection && WindowsGameFocus.IsAvailable(v));
            if (target is null) return false;
            if (target is Button button && WindowsKeyboardRegions.Group(button) is { } group) group.Focus(button);
            else if (target.Handler?.PlatformView is Control native) native.Focus(FocusState.Keyboard);
            return true;
        }

        private bool Switch(View view)
            => _key switch
            {
                string id => Equals(WindowsKeyboardRegions.CollectionId(view), id)
                    && view.Handler?.PlatformView is Control,
                _ => _group is not null && WindowsKeyboardRegions.Group(view) == _group,
            };
        private bool Restore(View view)
            => view.AutomationId is not null && view.AutomationId == _view.AutomationId
               && WindowsGameFocus.IsAvailable(view);
    }
}
#else
namespace Alsatix.AccessibilityLab.Controls;

// Off Windows there is no native focus to keep across a board redraw.
internal static class WindowsGameFocus
{
    internal static IDisposable? Capture(Microsoft.Maui.Controls.Page page) => null;
}
#endif
