/*
 * Keeps one return-to-call button on whichever content page is shown, removing it from the
 * previous page before adding it to the next. Refresh sets the text and targets the top page,
 * Start subscribes to PageAppearing so later pages receive the button, and Dispose unsubscribes
 * and removes it. The placement depends on the page's content: a new Auto row at the top of a
 * Grid, the first child of a scrolled VerticalStackLayout, or otherwise a toolbar item. Attach
 * records the placement it chose in fields so that Clear can undo exactly that.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Opens the caller screen again after leaving it. A return button is put at the top of the displayed
/// page's own content. If the page has no reusable content container, a toolbar item is added.
/// </summary>
internal sealed class CallBanner : IDisposable
{
    private readonly Window _window;
    private readonly Func<Task> _open;
    private ContentPage? _page;
    private Grid? _grid;
    private RowDefinition? _row;
    private VerticalStackLayout? _stack;
    private ToolbarItem? _toolbar;
    private Button? _button;
    private string? _text;

    public CallBanner(Window window, Func<Task> open)
    {
        _window = window;
        _open = open;
    }

    /// <summary>Follows the pages that appear, so the button reaches each displayed page.</summary>
    internal void Start() { if (Application.Current is { } application) application.PageAppearing += PageAppeared; }

    /// <summary>Shows the return button only while the visible page is not the caller itself.</summary>
    internal void Refresh(string? text, Page? bypass)
    {
        _text = text;
        // Null text means no call: the button is removed and PageAppeared ignores every later
        // page.
        if (text is null) { Clear(); return; }
        var host = _window.Page;
        // MAUI Navigation.CurrentPage is only the latest NavigationStack page. ModalStack contains the
        // pages above it, so checking CurrentPage first can target an obscured caller.
        var currentPage = host?.Navigation.ModalStack.LastOrDefault()
            ?? (host as Shell)?.CurrentPage
            ?? host?.Navigation.NavigationStack.LastOrDefault() ?? host;
        // When the top page is bypass or is not a ContentPage, nothing is attached and any
        // existing placement stays as it is.
        if (!ReferenceEquals(currentPage, bypass) && currentPage is ContentPage page) Attach(page);
        if (_button is not null) _button.Text = text;
    }

    /// <summary>
    /// The displayed page may belong to a Shell frame rather than the host root. MAUI raises
    /// PageAppearing with that displayed page, so no navigation walk is needed here.
    /// </summary>
    private void PageAppeared(object? sender, Page page)
    {
        // A page whose AutomationId equals that value never receives the button.
        if (_text is null || page is not ContentPage content || page.AutomationId == afa.dav.BP())
            return;
        Attach(content);
    }

    private void Attach(ContentPage page)
    {
        // The same page keeps its button, so repeated appearances do not add a second one.
        if (ReferenceEquals(_page, page)) return;
        Clear();
        _page = page;
        _button = GameStyle.Button(_text ?? L.CallBanner_Return, afa.dav.Bp(), async () => await _open(), true);
        if (page.Content is Grid grid)
        {
            _grid = grid;
            _row = new RowDefinition(GridLength.Auto);
            // A grid with no rows first gets one Star row, so the existing content keeps a row of
            // its own below the new one.
            if (grid.RowDefinitions.Count == 0) grid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            // Moves every child down one row; a child in row 0 goes to row 1, and the button,
            // added after this, defaults to the new row 0.
            foreach (var child in grid.Children) grid.SetRow(child, grid.GetRow(child) + 1);
            grid.RowDefinitions.Insert(0, _row);
            grid.Add(_button);
            // Spans every column, and at least one if the grid defines none.
            grid.SetColumnSpan(_button, Math.Max(1, grid.ColumnDefinitions.Count));
        }
        else if (page.Content is ScrollView { Content: VerticalStackLayout stack })
        {
            _stack = stack;
            stack.Insert(0, _button);
        }
        else
        {
            // The toolbar item always shows the default text, not _text.
            _toolbar = new ToolbarItem { Text = L.CallBanner_Return, Command = new Command(async () => await _open()) };
            page.ToolbarItems.Add(_toolbar);
        }
    }

    private void Clear()
    {
        if (_grid is not null && _row is not null)
        {
            // The row index is looked up now; if the row is gone, the other rows are left
            // untouched.
            var row = _grid.RowDefinitions.IndexOf(_row);
            if (_button is not null) _grid.Remove(_button);
            if (row >= 0)
            {
                _grid.RowDefinitions.RemoveAt(row);
                // Reverses the shift from Attach for children below the removed row only.
                foreach (var child in _grid.Children)
                    if (_grid.GetRow(child) > row) _grid.SetRow(child, _grid.GetRow(child) - 1);
            }
        }
        if (_stack is not null && _button is not null) _stack.Remove(_button);
        if (_page is not null && _toolbar is not null) _page.ToolbarItems.Remove(_toolbar);
        // Resetting every field lets the next Attach start fresh, even on the same page.
        _page = null; _grid = null; _row = null; _stack = null; _toolbar = null; _button = null;
    }

    public void Dispose()
    {
        if (Application.Current is { } application) application.PageAppearing -= PageAppeared;
        Clear();
    }
}
