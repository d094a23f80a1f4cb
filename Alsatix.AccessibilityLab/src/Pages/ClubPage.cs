/*
 * Base page that places a width-capped Body stack in a ScrollView inside a one-row Grid;
 * subclasses add rows around the scroll, overlays on its row, or docks below it, each located from
 * PageScroll's current row.
 */
using Alsatix.AccessibilityLab.Controls;

namespace Alsatix.AccessibilityLab.Pages;

public abstract class ClubPage : ContentPage
{
    private bool _opening;
    private readonly Grid _frame;

    protected VerticalStackLayout Body { get; } = new()
    {
        Spacing = 24,
        MaximumWidthRequest = 1120,
        HorizontalOptions = LayoutOptions.Fill
    };

    protected ScrollView PageScroll { get; }

    protected ClubPage(string title)
    {
        Title = title;
        GameStyle.BindColor(this, BackgroundColorProperty, GameStyle.Paper);
        Services.LiveLanguage.BindFlowDirection(this);
        var scroll = PageScroll = new ScrollView { Content = Body, Padding = new Thickness(32, 24, 32, 40) };
        _frame = new Grid { RowDefinitions = { new RowDefinition(GridLength.Star) }, Children = { scroll } };
        Content = _frame;
        // Below 640 width the side padding narrows; the padding set in the constructor lasts only
        // until the first size change.
        SizeChanged += (_, _) => scroll.Padding = Width < 640 ? new Thickness(16, 20, 16, 32) : new Thickness(40, 28, 40, 40);
    }

    protected void AddFrame(View above, View below)
    {
        // Inserting a row does not renumber existing children, so the scroll is moved to row 1 by
        // hand; views placed earlier keep their old row index.
        _frame.RowDefinitions.Insert(0, new RowDefinition(GridLength.Auto));
        _frame.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        _frame.SetRow(PageScroll, 1);
        _frame.Add(above, 0, 0);
        _frame.Add(below, 0, 2);
    }

    protected void AddOverlay(View layer)
    {
        // Added after the scroll, the layer draws over it within the same row.
        _frame.Add(layer);
        _frame.SetRow(layer, _frame.GetRow(PageScroll));
    }

    protected void AddDock(View dock, View? above = null)
    {
        var row = _frame.GetRow(PageScroll);
        var insert = row + 1;
        _frame.RowDefinitions.Insert(insert, new RowDefinition(GridLength.Auto));
        // Children in or below the new row shift down by one. For example, after AddFrame the
        // scroll is row 1 and the footer row 2; the dock then takes row 2 and the footer moves to
        // 3.
        foreach (var view in _frame.Children.OfType<View>().Where(candidate => _frame.GetRow(candidate) >= insert).ToArray())
        {
            _frame.SetRow(view, _frame.GetRow(view) + 1);
        }

        var index = _frame.Children.IndexOf(PageScroll) + 1;
        if (above is not null)
        {
            above.VerticalOptions = LayoutOptions.End;
            _frame.Insert(index++, above);
            _frame.SetRow(above, row);
        }

        _frame.Insert(index, dock);
        _frame.SetRow(dock, insert);
    }

    protected async void Open(Page page)
    {
        // Ignores a second call while a push is in flight; finally clears the flag even if the
        // push throws.
        if (_opening) return;
        _opening = true;
        try { await Navigation.PushAsync(page); }
        finally { _opening = false; }
    }

    protected void Notice(string text) => Body.Add(GameStyle.Label(text, 14, GameStyle.Muted, false));
}
