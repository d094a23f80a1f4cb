/*
 * Gives one game's board buttons a single roving Tab stop and moves focus between them with the
 * arrow keys. Each button is registered with its board position. The group watches the button, its
 * ancestors up to the page, and its WinUI platform button, and calls Refresh whenever visibility,
 * enablement, parentage or the platform view changes. Refresh picks which single platform button
 * keeps IsTabStop. Any focus or completed board action records that button through Remember, so a
 * later Tab entry lands on it.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Alsatix.AccessibilityLab.Services;
using Windows.System;
using Windows.UI.Core;
using WinButton = Microsoft.UI.Xaml.Controls.Button;

namespace Alsatix.AccessibilityLab.Controls;

/// Tracks one game's spatial focus thread and allows fresh Tab entry to
/// resume it, without giving Tab itself a second meaning.
public sealed partial class GameNavigationGroup
{
    /// <summary>
    /// _current is the button that owns the Tab stop. _pendingEntry holds a remembered button that
    /// may not be focusable yet, and Refresh promotes it once it is.
    /// </summary>
    private Button? _current, _pendingEntry;
    private readonly Dictionary<Button, BoardPosition> _positions = [];
    /// <summary>
    /// Ancestors whose PropertyChanged is subscribed, so that hiding or disabling a container
    /// re-runs Refresh.
    /// </summary>
    private readonly HashSet<Element> _ancestors = [];
    /// <summary>
    /// Platform buttons, present only while a button's handler exposes a WinUI Button.
    /// </summary>
    private readonly Dictionary<Button, WinButton> _native = [];

    public GameNavigationGroup(Action cancel) => CancelSelection = cancel;

    public Action CancelSelection { get; }
    public Func<bool>? HasSelection { get; init; }

    public Func<Button, int, bool>? NumberPressed { get; init; }

    /// Returns false while the game cannot be reached, which makes every
    /// button in this group unfocusable.
    public Func<bool>? Reachable { get; init; }

    public void Add(Button button, int row, int column)
    {
        // Dictionary.Add throws if the same button is added twice. The first button added becomes
        // the initial Tab entry.
        _positions.Add(button, new(row, column));
        WindowsKeyboardRegions.RegisterButton(button, this);
        _current ??= button;
        button.Focused += Focused;
        button.PropertyChanged += Changed;
        button.HandlerChanged += HandlerChanged;
        button.HandlerChanging += HandlerChanging;
        // Track runs before Attach so the new button's ancestors are watched before Refresh
        // decides the Tab stop.
        Track();
        Attach(button);
    }

    public void Remove(Button button)
    {
        // Detaching first unhooks the platform events while the button is still in _positions.
        Detach(button);
        button.Focused -= Focused;
        button.PropertyChanged -= Changed;
        button.HandlerChanged -= HandlerChanged;
        button.HandlerChanging -= HandlerChanging;
        _positions.Remove(button);
        WindowsKeyboardRegions.RemoveButton(button);
        Track();
        if (_current == button)
        {
            _current = null;
        }
        if (_pendingEntry == button)
        {
            _pendingEntry = null;
        }
        // After _current or _pendingEntry is cleared, Refresh falls back to the first focusable
        // button.
        Refresh();
    }

    public void SetPosition(Button button, int row, int column)
        => _positions[button] = new(row, column);

    /// Called after the caller has completed a board action. The next Tab
    /// returns to the button the caller leaves here.
    public void Remember(Button button)
    {
        if (!_positions.ContainsKey(button))
        {
            return;
        }

        // Setting both fields keeps the choice alive if the button cannot be focused yet. Refresh
        // then shows another stop, but it restores this button on a later pass once it becomes
        // focusable.
        _current = _pendingEntry = button;
        Refresh();
    }

    public void Focus(Button button)
    {
        if (!_positions.ContainsKey(button) || !Focusable(button))
        {
            return;
        }

        Remember(button);
        if (_native.TryGetValue(button, out var control))
        {
            // Keyboard focus state makes the system focus visual appear.
            control.Focus(FocusState.Keyboard);
        }
    }

    public bool IsFocused(Button button)
        => _native.TryGetValue(button, out var control)
            ? control.FocusState != FocusState.Unfocused : button.IsFocused;

    /// A button is focusable only while the game is reachable and the button
    /// and every ancestor up to its page are visible and enabled.
    private bool Focusable(Button button)
    {
        // A null Reachable counts as reachable; only an explicit false blocks focus.
        if (Reachable?.Invoke() == false || !button.IsVisible || !button.IsEnabled)
        {
            return false;
        }

        foreach (var element in Ancestors(button))
        {
            if (element is VisualElement visual && (!visual.IsVisible || !visual.IsEnabled))
            {
                return false;
            }
        }

        return true;
    }

    private static IEnumerable<Element> Ancestors(Button button)
    {
        for (var element = button.Parent; element is not null; element = element.Parent)
        {
            // Shell, Application and Window end the walk without being yielded. A ContentPage is
            // yielded as the last element.
            if (element is Shell or Microsoft.Maui.Controls.Application or Microsoft.Maui.Controls.Window)
            {
                yield break;
            }

            yield return element;

            if (element is ContentPage)
            {
                yield break;
            }
        }
    }

    private void Track()
    {
        // Diffs the current ancestor set against the watched one. The ToArray calls snapshot each
        // difference before _ancestors is modified.
        var parents = _positions.Keys.SelectMany(Ancestors).ToHashSet();
        foreach (var ancestor in _ancestors.Except(parents).ToArray())
        {
            ancestor.PropertyChanged -= Changed;
            _ancestors.Remove(ancestor);
        }

        foreach (var ancestor in parents.Except(_ancestors).ToArray())
        {
            ancestor.PropertyChanged += Changed;
            _ancestors.Add(ancestor);
        }
    }

    private void Changed(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // An empty or null property name means every property may have changed, so it triggers
        // both a re-track and a refresh.
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(Element.Parent))
        {
            Track();
        }
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName is nameof(VisualElement.IsVisible)
            or nameof(VisualElement.IsEnabled) or nameof(Element.Parent))
        {
            Refresh();
        }
    }

    private void Focused(object? sender, FocusEventArgs e)
    {
        if (sender is Button button)
        {
            Remember(button);
        }
    }

    private void HandlerChanged(object? sender, EventArgs e)
    {
        if (sender is Button button)
        {
            Attach(button);
        }
    }

    private void HandlerChanging(object? sender, HandlerChangingEventArgs e)
    {
        if (sender is Button button)
        {
            Detach(button);
        }
    }

    private void Attach(Button button)
    {
        // Detaching first keeps a repeated Attach from double-subscribing or making _native.Add
        // throw.
        Detach(button);
        if (button.Handler?.PlatformView is not WinButton native)
        {
            return;
        }

        _native.Add(button, native);
        native.UseSystemFocusVisuals = true;
        native.PreviewKeyDown += KeyDown;
        native.GotFocus += NativeFocused;
        native.Loaded += NativeLoaded;
        Refresh();
    }

    private void Detach(Button button)
    {
        if (_native.Remove(button, out var native))
        {
            native.PreviewKeyDown -= KeyDown;
            native.GotFocus -= NativeFocused;
            native.Loaded -= NativeLoaded;
            Refresh();
        }
    }

    public void Refresh()
    {
        // With three buttons A, B and C, where _current is A and C is pending but hidden, A keeps
        // the stop. Once C shows, C takes over.
        if (_pendingEntry is not null && Focusable(_pendingEntry))
        {
            _current = _pendingEntry;
            _pendingEntry = null;
        }
        if (_current is not null && !_positions.ContainsKey(_current))
        {
            _current = null;
        }
        if (_current is null || !Focusable(_current))
        {
            var first = _positions.Keys.FirstOrDefault(Focusable);
            if (first is not null)
            {
                _current = first;
            }
        }
        // If _current has no platform button yet, the first focusable attached button carries the
        // stop, so the group stays reachable by Tab.
        var entry = _current is not null && _native.ContainsKey(_current)
            ? _current : _native.Keys.FirstOrDefault(Focusable);
        foreach (var (button, native) in _native)
        {
            // At most one platform button is a Tab stop. If none is focusable, none is, and Tab
            // skips the group.
            native.IsTabStop = button == entry && Focusable(button);
        }
    }

    /// <summary>
    /// Loaded re-runs Refresh for platform buttons that appear after Attach.
    /// </summary>
    private void NativeLoaded(object sender, RoutedEventArgs e) => Refresh();

    /// An arrow key without modifiers moves to the nearest focusable button of the group in
    /// that direction, mirrored for right-to-left layouts.
    private void KeyDown(object sender, KeyRoutedEventArgs e)
    {
        var button = _native.FirstOrDefault(entry => entry.Value == sender as WinButton).Key;
        // Reverse lookup from the sending platform button to its MAUI button.
        if (e.Handled || button is null || !_positions.TryGetValue(button, out var from)) return;
        foreach (var modifier in new[] { VirtualKey.Shift, VirtualKey.Control, VirtualKey.Menu })
        {
            // A held Shift, Control or Alt leaves the arrow key to other handlers.
            if ((InputKeyboardSource.GetKeyStateForCurrentThread(modifier) & CoreVirtualKeyStates.Down) != 0) return;
        }
        var mirrored = (sender as FrameworkElement)?.FlowDirection == Microsoft.UI.Xaml.FlowDirection.RightToLeft;
        BoardDirection? direction = e.Key switch
        {
            VirtualKey.Left => mirrored ? BoardDirection.Right : BoardDirection.Left,
            VirtualKey.Right => mirrored ? BoardDirection.Left : BoardDirection.Right,
            VirtualKey.Up => BoardDirection.Up,
            VirtualKey.Down => BoardDirection.Down,
            _ => null
        };
        if (direction is null) return;
        // The arrow is consumed even when no move follows, so focus does not leave the board at
        // its edge.
        e.Handled = true;
        var reachable = _positions.Where(entry => Focusable(entry.Key)).ToArray();
        var target = SpatialNavigation.Move(from, direction.Value, reachable.Select(entry => entry.Value));
        // Matches the returned position back to a reachable button. If none has it, next stays
        // null and focus stays put.
        var next = reachable.FirstOrDefault(entry => entry.Value == target).Key;
        if (next is not null && next != button) Focus(next);
    }

    private void NativeFocused(object sender, RoutedEventArgs e)
    {
        var button = _native.FirstOrDefault(entry => entry.Value == sender as WinButton).Key;
        if (button is not null)
        {
            // Focus that arrives by pointer or by the system is remembered too, so Tab returns
            // there.
            Remember(button);
        }
    }
}
