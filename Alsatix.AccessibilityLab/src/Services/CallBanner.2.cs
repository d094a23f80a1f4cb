/*
 * Keeps one return-to-call button on whatever content page the window presents while banner text
 * is set. Update stores the text and looks for the topmost page: modal, then Shell page, then
 * navigation top, then root. Attach's PageAppearing hook mounts on later pages as well. Mount
 * injects the button as a new top grid row, as a scrolled stack's first child, or as a toolbar
 * item, and Remove undoes only what was injected.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// One canonical return affordance across lobby, challenge transfer, and game promotion.
internal sealed class CallBanner : System.IDisposable
{
    private Microsoft.Maui.Controls.Window _window;
    private System.Func<System.Threading.Tasks.Task> _open;
    private Microsoft.Maui.Controls.ContentPage _page;
    private Microsoft.Maui.Controls.Grid _grid;
    private Microsoft.Maui.Controls.RowDefinition _row;
    private Microsoft.Maui.Controls.VerticalStackLayout _stack;
    private Microsoft.Maui.Controls.ToolbarItem _toolbar;
    private Microsoft.Maui.Controls.Button _button;
    private string _text;

    public CallBanner(Microsoft.Maui.Controls.Window window, System.Func<System.Threading.Tasks.Task> open)
    {
        _window = window;
        _open = open;
    }

    internal void Attach()
    {
        if (Microsoft.Maui.Controls.Application.Current is { } app)
            app.PageAppearing += OnPageAppearing;
    }

    internal void Update(string text, Microsoft.Maui.Controls.Page source)
    {
        _text = text;
        // Null text takes down whatever is mounted, and later PageAppearing events then mount
        // nothing.
        if (text == null)
        {
            Remove();
            return;
        }

        var current = _window.Page;
        var presented = current?.Navigation.ModalStack.LastOrDefault()
            ?? (current as Microsoft.Maui.Controls.Shell)?.CurrentPage
            ?? current?.Navigation.NavigationStack.LastOrDefault()
            ?? current;
        // The source page is skipped, so it never shows its own return button, but the text of any
        // mounted button is still refreshed below.
        if (!ReferenceEquals(presented, source) && presented is Microsoft.Maui.Controls.ContentPage content)
            Mount(content);
        if (_button != null) _button.Text = text;
    }

    private void OnPageAppearing(object sender, Microsoft.Maui.Controls.Page page)
    {
        // Pages whose AutomationId equals Text.cN never get the banner.
        if (_text != null && page is Microsoft.Maui.Controls.ContentPage content
                          && page.AutomationId != Text.cN)
            Mount(content);
    }

    private void Mount(Microsoft.Maui.Controls.ContentPage page)
    {
        // Mounting again on the same page returns early, so repeated appearances add no duplicate
        // rows or buttons.
        if (ReferenceEquals(_page, page)) return;
        Remove();
        _page = page;
        _button = GameStyle.Button(_text ?? L.CallBanner_Return, Text.cO, Open, true);
        if (page.Content is Microsoft.Maui.Controls.Grid grid)
        {
            _grid = grid;
            _row = new Microsoft.Maui.Controls.RowDefinition(Microsoft.Maui.GridLength.Auto);
            // A grid with no rows first gets a star row, so its content moves to row 1 below the
            // new auto row rather than sharing it.
            if (grid.RowDefinitions.Count == 0)
                grid.RowDefinitions.Add(new Microsoft.Maui.Controls.RowDefinition(Microsoft.Maui.GridLength.Star));
            // Each child shifts down one row before the auto row is inserted at index 0; for
            // example, a child in row 2 moves to row 3.
            foreach (var view in grid.Children) grid.SetRow(view, grid.GetRow(view) + 1);
            grid.RowDefinitions.Insert(0, _row);
            grid.Add(_button);
            // Spans every column, at least one, so the button covers the full width.
            grid.SetColumnSpan(_button, System.Math.Max(1, grid.ColumnDefinitions.Count));
        }
        else if (page.Content is Microsoft.Maui.Controls.ScrollView { Content: Microsoft.Maui.Controls.VerticalStackLayout stack })
        {
            _stack = stack;
            stack.Insert(0, _button);
        }
        else
        {
            _toolbar = new Microsoft.Maui.Controls.ToolbarItem
            {
                Text = L.CallBanner_Return,
                Command = new Microsoft.Maui.Controls.Command(OpenFromToolbar),
            };
            page.ToolbarItems.Add(_toolbar);
        }
    }

    private void Remove()
    {
        if (_grid != null && _row != null)
        {
            var index = _grid.RowDefinitions.IndexOf(_row);
            if (_button != null) _grid.Remove(_button);
            if (index >= 0)
            {
                _grid.RowDefinitions.RemoveAt(index);
                // Children are snapshotted first, and only views below the removed row move back
                // up by one.
                foreach (var view in _grid.Children.ToArray())
                    if (_grid.GetRow(view) > index) _grid.SetRow(view, _grid.GetRow(view) - 1);
            }
        }

        if (_stack != null && _button != null) _stack.Remove(_button);
        if (_page != null && _toolbar != null) _page.ToolbarItems.Remove(_toolbar);
        _page = null;
        _grid = null;
        _row = null;
        _stack = null;
        _toolbar = null;
        _button = null;
    }

    public void Dispose()
    {
        if (Microsoft.Maui.Controls.Application.Current is { } app)
            app.PageAppearing -= OnPageAppearing;
        Remove();
    }

    private async void Open() => await _open();

    private async void OpenFromToolbar() => await _open();
}
