/*
 * Builds a centered modal panel inside a host grid that lists game pieces as buttons grouped under
 * headings, each with an accessibility action menu. Open creates the panel and a modal scope over
 * the game view, renders the rows through Refresh, then dispatches focus to the first button.
 * Refresh rebuilds all buttons only when the ordered group and id sequence changes; otherwise it
 * keeps them and replaces only the action menus whose stamp, text or description changed. Move
 * cycles focus between rows. Close tears down the panel, the rows and the scope, and may return
 * focus. When the current-state callback reports false, Open refuses and Refresh closes the panel.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// Id keys a dictionary entry, so it must be unique across the list, or Refresh throws on Add;
/// Stamp joins Text and Description to decide when a row's action menu is rebuilt.
/// </summary>
internal sealed record GamePieceListItem(string Id, string Group, string Text, string Stamp,

                                         (string Label, System.Func<bool> Run)[] Actions,

                                         string? Description = null, System.Func<string, string?>? Speech = null);

internal sealed record GamePieceListLabels(string Title, string Close, string Next, string Previous, string Return);



/// <summary>Shows every piece accessibly.</summary>

internal sealed class GamePieceList

{

    private readonly Grid _host;

    private readonly View _game;

    private readonly System.Func<bool> _current;

    private readonly System.Func<IReadOnlyList<GamePieceListItem>> _read;

    private readonly System.Action _returnFocus;

    private readonly System.Func<double> _height;

    private readonly string _prefix;

    private readonly GamePieceListLabels _labels;



    public GamePieceList(Grid host, View game, System.Func<bool> current,

                         System.Func<IReadOnlyList<GamePieceListItem>> read, System.Action returnFocus,

                         System.Func<double> height, string prefix, GamePieceListLabels? labels = null)

    {

        _host = host;

        _game = game;

        _current = current;

        _read = read;

        _returnFocus = returnFocus;

        _height = height;

        _prefix = prefix;

        _labels = labels ?? new GamePieceListLabels(Alsatix.Localization.L.PieceList_Title,

            Alsatix.Localization.L.PieceList_Close, Alsatix.Localization.L.PieceList_Next,

            Alsatix.Localization.L.PieceList_Previous, Alsatix.Localization.L.PieceList_Return);

    }



    /// <summary>
    /// These are non-null only while the panel is open; _layout holds the last rendered group#id
    /// sequence, and _rows maps each item Id to its button, its last stamp and its action menu.
    /// </summary>
    private Border? _panel;
    private ScrollView? _scroll;
    private VerticalStackLayout? _body;
    private ModalAccessibilityScope? _scope;
    private string _layout = "";
    private readonly Dictionary<string, (Button Button, string Stamp, PieceAccessibilityActions? Actions)> _rows = new();



    public bool IsOpen => _panel != null;



    public bool Open()

    {

        // A second call while already open does nothing and still reports success.
        if (!_current()) return false;

        if (IsOpen) return true;

        _body = new VerticalStackLayout { Spacing = 10 };

        _scroll = new ScrollView { Content = _body };

        _panel = GameStyle.Surface(_scroll, padding: 18);

        Alsatix.AccessibilityLab.Services.WindowsKeyboardRegions.RegisterCommands(_panel, Alsatix.Localization.L.PieceList_Title);
        _panel.Margin = 8; _panel.MaximumWidthRequest = 650;

        _panel.HorizontalOptions = LayoutOptions.Center; _panel.VerticalOptions = LayoutOptions.Center;

        // The scope exists only while the panel is open; Close disposes it.
        _scope = new ModalAccessibilityScope(_game, addEscape: true);

        _host.Add(_panel);

        Refresh();

        // Focus is dispatched so it runs after the host has taken in the newly added panel; it
        // targets the first Button child of the body.
        _host.Dispatcher.Dispatch(() => Focus());

        return true;

    }



    public void Refresh()

    {

        if (_panel is null || _body is null) return;

        if (!_current()) { Close(false); return; }

        var items = _read();

        // Example: items (A,p1),(A,p2),(B,p3) give "A#p1|A#p2|B#p3"; any change in order, grouping
        // or ids forces a full rebuild, while text-only changes keep the existing buttons.
        var layout = string.Join('|', items.Select(x => x.Group + '#' + x.Id));

        if (layout != _layout || _body.Count == 0)

        {

            DisposeRows();

            _body.Clear();

            _layout = layout;

            _body.Add(GameStyle.SectionTitle(_labels.Title, 22));

            _body.Add(GameStyle.Button(_labels.Close, _prefix + "close", () => Close(), secondary: true));

            // GroupBy orders groups by first appearance, so an item whose group appeared earlier
            // is shown under that earlier heading even if other groups separate it in the input.
            foreach (var group in items.GroupBy(x => x.Group))

            {

                _body.Add(GameStyle.SectionTitle(group.Key, 20));

                foreach (var item in group)

                {

                    var captured = item.Id;

                    var button = GameStyle.Button(item.Text, _prefix + "piece-" + captured, () =>

                    {
                        // The row is looked up by its Id at click time, so the click uses the menu
                        // the latest Refresh installed; the loop below sets Actions for every row
                        // before any click can arrive.
                        if (_current() && _rows.TryGetValue(captured, out var row)) row.Actions!.Open();
                    },
                        secondary: true);
                    button.MinimumHeightRequest = 52; _body.Add(button);

                    // Actions start null and Stamp empty, so the loop below always builds menus
                    // for freshly created rows.
                    _rows.Add(captured, (button, "", null));



                }

            }

        }

        foreach (var item in items)

        {

            var row = _rows[item.Id];

            row.Button.Text = item.Text;

            SemanticProperties.SetDescription(row.Button, item.Description ?? item.Text);

            var stamp = item.Stamp + '\u001f' + item.Text + '\u001f' + item.Description;

            if (row.Actions is not null && row.Stamp == stamp) continue;

            row.Actions?.Dispose();

            // The item's own actions come first, followed by Next, Previous and Return; Return
            // closes the panel and restores focus.
            var actions = new PieceAccessibilityActions(row.Button,

                item.Speech, item.Actions.Concat(

                [(_labels.Next, () => Move(item.Id, 1)),

                    (_labels.Previous, () => Move(item.Id, -1)),

                    (_labels.Return, () => { Close(); return true; })]).ToArray())

            {

                MenuTitle = item.Text

            };

            _rows[item.Id] = (row.Button, stamp, actions);

        }

        // Caps the panel at 88% of the reported height, never below 240: a height of 500 gives
        // 440, and 200 gives 240.
        _panel.MaximumHeightRequest = System.Math.Max(240, _height() * 0.88);

    }



    private bool Move(string id, int direction)

    {

        // Position follows the dictionary key order and wraps: with 3 rows, index 2 and direction
        // 1 gives (2+1+3)%3 = 0, and index 0 with -1 gives 2; adding the length keeps the sum
        // non-negative.
        var ids = _rows.Keys.ToArray();

        var index = System.Array.IndexOf(ids, id);

        var scroll = _scroll;

        if (index < 0 || scroll is null) return false;

        var target = _rows[ids[(index + direction + ids.Length) % ids.Length]].Button;

        // Scrolling and focusing run later and recheck open state before and after the await,
        // since the panel may close meanwhile; failures are logged instead of thrown, and Move
        // reports true before this finishes.
        _host.Dispatcher.Dispatch(async () =>

        {

            try

            {

                if (!IsOpen || !_current()) return;

                await scroll.ScrollToAsync(target, ScrollToPosition.MakeVisible, false);

                if (IsOpen && _current()) ModalAccessibilityScope.Focus(target);

            }

            catch (System.Exception ex)

            {

                Alsatix.AccessibilityLab.Services.AppFaultLog.Record("Game piece list row navigation", ex);

            }

        });

        return true;

    }



    public void Close(bool restore = true)

    {

        // A repeated call finds _panel null and returns.
        if (_panel is null) return;

        _host.Remove(_panel);

        // Clearing _layout makes the next Open rebuild every row from scratch.
        _panel = null; _scroll = null; _body = null; _layout = "";

        DisposeRows();

        _scope?.Dispose();

        _scope = null;

        // Refresh passes false when the state stops being current; focus returns only if the state
        // is still current.
        if (restore && _current()) _returnFocus();

    }



    private void DisposeRows()

    {

        foreach (var row in _rows.Values) row.Actions?.Dispose();

        _rows.Clear();

    }



    private void Focus()

    {

        if (IsOpen && _body?.Children.OfType<Button>().FirstOrDefault() is { } button) ModalAccessibilityScope.Focus(button);

    }

}
