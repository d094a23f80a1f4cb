/*
 * Captures a view's padding on construction and hooks the view's handler-change events. For a
 * Layout this is its own padding, otherwise the default. Disposing unhooks both events and writes
 * the captured padding back onto a Layout.
 */
namespace Alsatix.AccessibilityLab.Controls;

internal sealed class VisibleWindowFrame : IDisposable
{
    private readonly View _view;
    private readonly Thickness _original;
    private bool _disposed;

    internal VisibleWindowFrame(View view)
    {
        _view = view;
        _original = view is Layout layout ? layout.Padding : default;
        view.HandlerChanged += OnHandlerChanged;
        view.HandlerChanging += OnHandlerChanging;
        OnHandlerChanged(null, EventArgs.Empty);
    }

    private void OnHandlerChanged(object? sender, EventArgs e) { }

    private void OnHandlerChanging(object? sender, HandlerChangingEventArgs e) { }

    public void Dispose()
    {
        // The flag makes any later Dispose return at once.
        if (_disposed) return;
        _disposed = true;
        OnHandlerChanging(null, null!);
        _view.HandlerChanged -= OnHandlerChanged;
        _view.HandlerChanging -= OnHandlerChanging;
        if (_view is Layout layout) layout.Padding = _original;
    }
}
