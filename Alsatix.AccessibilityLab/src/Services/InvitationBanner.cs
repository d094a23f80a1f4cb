/*
 * Keeps one banner attached to whichever content page the shell shows, moving it when Update runs
 * or a page appears. The fields hold that page and each control added to it, so Detach can remove
 * exactly those before Apply places fresh ones. Bind subscribes to page appearances and Dispose
 * undoes both; appearances do nothing until Update has enabled the banner.
 */
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

// Shows a waiting invitation on every page of the shell as a card with
// "view" and "later" actions, plus a toolbar shortcut to the inbox.
internal sealed class InvitationBanner(
    Microsoft.Maui.Controls.Window window,
    Func<Task> inbox,
    Func<Task> open,
    Action later)
    : IDisposable
{
    private ContentPage? _page;
    private ToolbarItem? _shortcut;
    private Grid? _grid;
    private RowDefinition? _row;
    private VerticalStackLayout? _stack;
    private Border? _card;
    private Label? _label;
    private Button? _show;
    private string? _renderedText;

    internal void Bind()
    {
        if (Application.Current is { } application)
        {
            application.PageAppearing += OnPageAppearing;
        }
    }

    internal void Update(bool enabled, int unread, string? text)
    {
        _enabled = enabled;
        _unread = unread;
        _text = text;

        // The visible page is the top modal if any, else the shell's current page, else the
        // window's root page.
        var current = window.Page is { } page
            ? page.Navigation.ModalStack.LastOrDefault() ?? (page as Shell)?.CurrentPage ?? page
            : null;
        // The banner comes off when disabled, when the window is not showing the lab shell, when
        // the visible page is not a content page, or on the licence page.
        if (!_enabled
            || window.Page is not LabShell
            || current is not ContentPage page2
            || page2.AutomationId == WindowChrome.LicenceElementId)
        {
            Detach();
            return;
        }

        Apply(page2);
    }

    private void OnPageAppearing(object? sender, Page page)
    {
        if (_enabled && window.Page is LabShell
            && page is ContentPage content)
        {
            Apply(content);
        }
    }

    private void Apply(ContentPage page)
    {
        var unread = _unread > 0
            ? L.InvitationBanner_Unread(_unread)
            : L.InvitationBanner_Title;
        // Same page already set up: FriendsPage never gets a shortcut, so it counts as set up
        // without one, and only the shortcut label and card text are refreshed.
        if (ReferenceEquals(_page, page)
            && (_shortcut is not null || page is FriendsPage))
        {
            if (_shortcut is not null)
            {
                _shortcut.Text = unread;
            }

            if (_text == _renderedText)
            {
                return;
            }

            // An in-place swap needs an existing card and non-null text; otherwise control falls
            // through to a full rebuild, which leaves a page with null text without a card.
            if (_text is not null && _card is not null
                && _label is not null && _show is not null)
            {
                _label.Text = _text;
                SemanticProperties.SetDescription(
                    _show,
                    L.InvitationBanner_Description(_text ?? string.Empty));
                _renderedText = _text;
                return;
            }
        }

        // The card is placed once per page; a page already showing it gets
        // its text swapped in place. Other pages take it now.
        Detach();
        _page = page;
        _renderedText = _text;
        // FriendsPage gets no shortcut; every other page gets one that opens the inbox.
        if (page is not FriendsPage)
        {
            _shortcut = new ToolbarItem
            {
                Text = unread,
                Command = new Command(OpenInbox)
            };
            if (OperatingSystem.IsWindows())
            {
                _shortcut.AutomationId = WindowChrome.InvitationsElementId;
            }

            page.ToolbarItems.Add(_shortcut);
        }

        if (_text is null
            || page.AutomationId == WindowChrome.LicenceElementId)
        {
            return;
        }

        var stack = new VerticalStackLayout { Spacing = 6 };
        stack.Behaviors.Add(new LanguageDirectionBehavior());
        _label = GameStyle.Label(_text, 15, GameStyle.Ink, bold: true);
        stack.Add(_label);
        var actions = new Grid
        {
            ColumnDefinitions =
            [
                new(GridLength.Star),
                new(GridLength.Auto)
            ],
            ColumnSpacing = 8
        };
        _show = GameStyle.Button(
            L.InvitationBanner_View,
            "Banner" + nameof(L.InvitationBanner_View),
            OpenInvitation,
            true);
        SemanticProperties.SetDescription(
            _show,
            L.InvitationBanner_Description(_text ?? string.Empty));
        actions.Add(_show);
        actions.Add(
            GameStyle.Button(
                L.InvitationBanner_Later,
                "Banner" + nameof(L.InvitationBanner_Later),
                later,
                true),
            1);
        stack.Add(actions);
        _card = GameStyle.Surface(
            stack,
            null,
            10);

        // In a grid the card gets a new auto-height top row and every existing child moves down
        // one row. A grid with no row definitions first gets a star row, so its children, all in
        // row 0, land in a defined row 1. The card spans all columns, at least one.
        if (page.Content is Grid grid)
        {
            _grid = grid;
            _row = new(GridLength.Auto);
            if (grid.RowDefinitions.Count == 0)
            {
                grid.RowDefinitions.Add(new(GridLength.Star));
            }

            foreach (var child in grid.Children)
            {
                grid.SetRow(child, grid.GetRow(child) + 1);
            }

            grid.RowDefinitions.Insert(0, _row);
            grid.Add(_card);
            grid.SetColumnSpan(_card, Math.Max(1, grid.ColumnDefinitions.Count));
        }
        else if (page.Content is ScrollView
            { Content: VerticalStackLayout content })
        {
            _stack = content;
            content.Insert(0, _card);
        }
    }

    private void Detach()
    {
        if (_grid is not null && _row is not null)
        {
            // The inserted row's current index is looked up; if the row is no longer in the grid,
            // row numbers are left alone.
            var index = _grid.RowDefinitions.IndexOf(_row);
            if (_card is not null)
            {
                _grid.Remove(_card);
            }

            if (index >= 0)
            {
                _grid.RowDefinitions.RemoveAt(index);
                // Children below the removed row move up one, undoing the shift made at placement;
                // a star row added to an empty grid stays.
                foreach (var child in _grid.Children)
                {
                    if (_grid.GetRow(child) > index)
                    {
                        _grid.SetRow(child, _grid.GetRow(child) - 1);
                    }
                }
            }
        }

        if (_stack is not null && _card is not null)
        {
            _stack.Remove(_card);
        }

        if (_page is not null && _shortcut is not null)
        {
            _page.ToolbarItems.Remove(_shortcut);
        }

        // Clearing every reference makes a repeated Detach do nothing.
        _page = null;
        _shortcut = null;
        _grid = null;
        _row = null;
        _stack = null;
        _card = null;
        _label = null;
        _show = null;
        _renderedText = null;
    }

    private bool _enabled;
    private int _unread;
    private string? _text;

    public void Dispose()
    {
        if (Application.Current is { } application)
        {
            application.PageAppearing -= OnPageAppearing;
        }

        Detach();
    }

    /// <summary>
    /// Async void fits the Action-based command and button callbacks, so a fault from the awaited
    /// delegate is not returned to any caller.
    /// </summary>
    private async void OpenInbox()
    {
        await inbox();
    }

    private async void OpenInvitation()
    {
        await open();
    }
}
