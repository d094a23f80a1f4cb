/*
 * Tracks a push-to-talk hold on a button and ends it when the button's native view is about to
 * change, when Suspend is called, or when the gesture is disposed. All three routes go through
 * StopScreenReaderHolding, which clears the held flag, advances the generation count and calls the
 * cancel callback only if a hold was active, so ending twice cancels once. A handler change and
 * disposing also clear the touch flags; Suspend leaves them. Dispose detaches both handler events
 * before resetting, so no later handler change reaches this object.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Alsatix.Localization;
using Alsatix.Accessibility;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Finger-down-to-press-and-hold for the push-to-talk button, done outside the
/// accessibility tree so TalkBack can double-tap and hold like ordinary controls.</summary>
internal sealed class HoldToTalkGesture : IDisposable
{
    /// <summary>If the double tap's finger is still down after this, it was never a tap: with
    /// TalkBack a tap's down and up arrive within tens of milliseconds.</summary>
    private static readonly TimeSpan ScreenReaderHold = TimeSpan.FromMilliseconds(300);
    private readonly Button _button;
    private readonly Func<bool> _canStart;
    private readonly Func<Func<bool>, Task> _start;
    private readonly Action _release;
    private readonly Action _cancel;
    private bool _held;
    private bool _ownsTouch;
    private bool _down;
    private int _generation;
    public HoldToTalkGesture(Button button, Func<bool> canStart, Func<Func<bool>, Task> start, Action release, Action cancel)
    {
        _button = button;
        _canStart = canStart;
        _start = start;
        _release = release;
        _cancel = cancel;
        button.HandlerChanged += OnHandlerChanged;
        // Every platform can move the button to a new native view (a resize, a theme change),
        // and someone can be holding all the way through it: forget the old finger then,
        // because the view that started the capture is gone and its up would never be heard.
        button.HandlerChanging += OnHandlerChanging;
        OnHandlerChanged(null, EventArgs.Empty);
    }
    private void OnHandlerChanged(object? sender, EventArgs e) { }

    private void OnHandlerChanging(object? sender, HandlerChangingEventArgs e) => OnUnload();

    private void OnUnload()
    {
        StopScreenReaderHolding();
        _ownsTouch = _down = false;
    }

    private void StopScreenReaderHolding()
    {
        // The flag is read and cleared before cancel runs, so a cancel callback that ends the hold
        // again finds nothing held and does not cancel a second time.
        bool held = _held;
        _held = false;
        _generation++;
        if (held) _cancel();
    }

    /// <summary>A stack reshuffle: nothing is unloaded, but the fingers' geometry has changed.</summary>
    public void Suspend() => StopScreenReaderHolding();

    public void Cancel() => StopScreenReaderHolding();

    public void Dispose()
    {
        _button.HandlerChanged -= OnHandlerChanged;
        _button.HandlerChanging -= OnHandlerChanging;
        OnUnload();
    }
}
