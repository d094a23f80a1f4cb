/*
 * Tracks one button's hold state and the callbacks that start, release or cancel a hold. When the
 * button's handler is about to change, or on Dispose, Detach ends any active hold through Release
 * and clears the touch flags.
 */
namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The full hold contract one button needs.</summary>
internal sealed class HoldToTalkGesture : IDisposable
{
    private static readonly TimeSpan ScreenReaderHold = TimeSpan.FromMilliseconds(300);
    private readonly Button _button;
    private readonly Func<bool> _canStart;
    private readonly Func<Func<bool>, Task> _start;
    private readonly Action _release, _cancel;
    private bool _held, _ownsTouch;
    private bool _down;
    /// <summary>
    /// Incremented on every Release, whether or not a hold was active.
    /// </summary>
    private int _generation;

    public HoldToTalkGesture(Button button, Func<bool> canStart,
        Func<Func<bool>, Task> start, Action release, Action cancel)
    {
        _button = button; _canStart = canStart; _start = start;
        _release = release; _cancel = cancel;
        button.HandlerChanged += OnHandlerChanged;
        button.HandlerChanging += OnHandlerChanging;
        OnHandlerChanged(null, EventArgs.Empty);
    }

    private void OnHandlerChanged(object? sender, EventArgs e)
    {
    }

    private void OnHandlerChanging(object? sender, HandlerChangingEventArgs e) => Detach();

    private void Detach()
    {
        Release();
        _ownsTouch = _down = false;
    }

    private void Release()
    {
        // _held is cleared before _cancel runs, so a repeated Release fires cancel only once per
        // hold.
        var wasHeld = _held; _held = false; _generation++;
        if (wasHeld) _cancel();
    }

    public void Cancel() => Release();

    public void Dispose()
    {
        _button.HandlerChanged -= OnHandlerChanged;
        _button.HandlerChanging -= OnHandlerChanging;
        // Unsubscribing first stops a later handler change from calling Detach again.
        Detach();
    }
}
