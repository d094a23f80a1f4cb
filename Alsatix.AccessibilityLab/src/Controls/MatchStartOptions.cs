/*
 * Builds a caption and a picker of time-control codes for one game, with a separate list for
 * chess, and stores the chosen code in preferences under a key derived from the game name. The
 * picker starts at the saved code, or at the first entry when nothing is saved or the saved code
 * is no longer listed. Each selection saves the code, rewrites the picker's screen-reader
 * description and raises Changed. TimeControl maps the first entry to null, meaning no time
 * control.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The creator's table choice for a matchmaking start: the move timer or, for chess, the clock.
/// Persisted per game; the first entry means no time control.</summary>
public sealed class MatchStartOptions : VerticalStackLayout
{
    private readonly string _key;
    private readonly bool _chess;
    private readonly Picker _timer;

    public event Action? Changed;

    public MatchStartOptions(string game, bool chess = false)
    {
        _key = "matchstart-" + game + "-timer";
        _chess = chess;
        Spacing = 6;
        var codes = GameTimeControls.Codes(chess);
        var saved = Preferences.Default.Get<string?>(_key, null);
        var caption = GameStyle.Label(chess ? L.MatchStart_ChessTime : L.MatchStart_MoveTimer, 15, GameStyle.Muted, bold: true);
        // The picker's own accessibility name carries the caption (announced once), so it is kept out of the tree.
        AutomationProperties.SetIsInAccessibleTree(caption, false);
        _timer = new Picker
        {
            Title = chess ? L.MatchStart_ChessTime : L.MatchStart_MoveTimer,
            AutomationId = game + ":timer",
            MinimumHeightRequest = 50,
            ItemsSource = codes.Select(LocalizedTimeControls.Label).ToArray(),
            SelectedIndex = Math.Max(0, Array.IndexOf(codes, saved)),
        };
        GameStyle.BindColor(_timer, VisualElement.BackgroundColorProperty, GameStyle.Panel);
        GameStyle.BindColor(_timer, Picker.TextColorProperty, GameStyle.Ink);
        _timer.SelectedIndexChanged += (_, _) =>
        {
            // The guard skips saving when the selection is cleared to -1, but Refresh and Changed
            // still run.
            if (_timer.SelectedIndex >= 0) Preferences.Default.Set(_key, codes[_timer.SelectedIndex]);
            Refresh();
            Changed?.Invoke();
        };
        Refresh();
        Add(caption);
        Add(_timer);
    }

    public string? TimeControl
    {
        get
        {
            var codes = GameTimeControls.Codes(_chess);
            // Index 0, -1 or any index past the current code list gives null; index 2, for
            // example, gives codes[2].
            return _timer.SelectedIndex is > 0 and var i && i < codes.Length ? codes[i] : null;
        }
    }

    /// <summary>
    /// The description pairs the caption with the label of the current TimeControl, including the
    /// label for null.
    /// </summary>
    private void Refresh() => SemanticProperties.SetDescription(_timer,
        L.MatchStart_Description(_chess ? L.MatchStart_ChessTime : L.MatchStart_MoveTimer,
            LocalizedTimeControls.Label(TimeControl)));

    public static Button StartButton(string id, Action start)
    {
        var b = GameStyle.Button(L.MatchStart_Play, id, start);
        Services.ScreenReaderFocus.FocusIntent(b, 600);
        return b;
    }
}
