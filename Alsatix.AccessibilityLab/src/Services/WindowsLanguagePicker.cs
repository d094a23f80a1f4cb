/*
 * Hooks the native Windows ComboBox behind a MAUI Picker so that unmodified Home, End and arrow
 * keys on a closed picker open the drop-down and move keyboard focus to the target item. They no
 * longer change the selection straight away. The wiring follows the picker's handler:
 * HandlerChanging unhooks the old ComboBox, and HandlerChanged hooks whichever ComboBox the new
 * handler provides. Configure always detaches before attaching, so at most one PreviewKeyDown
 * subscription is live at a time.
 */
using Microsoft.Maui.Controls;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.System;
using Windows.UI.Core;

namespace Alsatix.AccessibilityLab.Services;

internal sealed class WindowsLanguagePicker
{
    readonly Picker _picker;
    ComboBox? _native;

    /// <summary>
    /// The new instance is not stored; the event subscriptions made in the constructor keep it
    /// reachable.
    /// </summary>
    internal static void Attach(Picker picker) => new WindowsLanguagePicker(picker);

    WindowsLanguagePicker(Picker picker)
    {
        _picker = picker;
        picker.HandlerChanged += Changed;
        picker.HandlerChanging += Changing;
        // Covers a picker whose handler already exists; otherwise the first HandlerChanged does
        // the hooking.
        Configure();
    }

    void Detach()
    {
        if (_native is not null)
            _native.PreviewKeyDown -= Press;
        _native = null;
    }

    void Configure()
    {
        // Detaching first means a repeated Configure never leaves two Press subscriptions on the
        // same ComboBox.
        Detach();
        if (_picker.Handler?.PlatformView is not ComboBox comboBox)
            return;
        _native = comboBox;
        // Moving selection should not run application commands.
        comboBox.SelectionChangedTrigger = ComboBoxSelectionChangedTrigger.Committed;
        comboBox.PreviewKeyDown += Press;
    }

    void Press(object sender, KeyRoutedEventArgs e)
    {
        // Keys already handled elsewhere, or pressed while the drop-down is open, are left to the
        // ComboBox's own handling.
        if (e.Handled || _native is not { IsDropDownOpen: false } native)
            return;
        var key = e.Key;
        if (key is not (VirtualKey.End or VirtualKey.Home or VirtualKey.Left
            or VirtualKey.Up or VirtualKey.Right or VirtualKey.Down))
            return;
        // Any held Ctrl, Alt, Shift or Windows key leaves the key to default handling.
        if (Modifier(VirtualKey.Control) || Modifier(VirtualKey.Menu) ||
            Modifier(VirtualKey.Shift) || Modifier(VirtualKey.LeftWindows) ||
            Modifier(VirtualKey.RightWindows))
            return;
        e.Handled = true;
        native.IsDropDownOpen = true;
        // With 5 items and SelectedIndex 3, Up gives 2 and Down gives 4. At index 4, Down stays 4.
        // With nothing selected (-1), both Up and Down give 0. Left and Right keep the current
        // index.
        var index = key switch
        {
            VirtualKey.Home => 0,
            VirtualKey.End => native.Items.Count - 1,
            VirtualKey.Up => Math.Max(0, native.SelectedIndex - 1),
            VirtualKey.Down => Math.Min(native.Items.Count - 1, native.SelectedIndex + 1),
            _ => native.SelectedIndex
        };
        // Focusing is queued so it runs after the drop-down opens. It is skipped if the picker has
        // since switched ComboBox or the drop-down has closed.
        native.DispatcherQueue.TryEnqueue(() =>
        {
            if (native == _native && native.IsDropDownOpen &&
                native.ContainerFromIndex(index) is ComboBoxItem item)
                item.Focus(FocusState.Keyboard);
        });
    }

    /// <summary>
    /// Reads the live key state on the current thread rather than anything carried by the key
    /// event.
    /// </summary>
    static bool Modifier(VirtualKey key) =>
        (InputKeyboardSource.GetKeyStateForCurrentThread(key) &
            CoreVirtualKeyStates.Down) != 0;

    void Changed(object? sender, EventArgs e) => Configure();
    void Changing(object? sender, HandlerChangingEventArgs e) => Detach();
}
