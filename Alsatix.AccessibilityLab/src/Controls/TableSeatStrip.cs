/*
 * Lays out one chip per seat in equal-width columns running right to left, and each TableSeatChip
 * shows a player's avatar initial, name and one live value line. Update, UpdateVoice and the voice
 * state feed a single spoken description set on the name label, while the avatar host and value
 * label are kept out of the accessible tree. The active state drives the gold border, the thicker
 * avatar ring and the card background, and SetAccent leaves the gold border alone on the active
 * seat. Reactions are timed images guarded by a generation counter, so only the latest reaction's
 * timer can hide it.
 */
namespace Alsatix.AccessibilityLab.Controls;

using System.Globalization;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

/// <summary>A horizontal row of player cards, so a game's whole field is one glance away.</summary>
public sealed class TableSeatStrip : Grid
{
    /// <summary>
    /// Seats are numbered 0 to count-1, and accent is called once per seat for its colour; a count
    /// of zero or less builds an empty strip.
    /// </summary>
    public TableSeatStrip(int count, Func<int, Color> accent)
    {
        ColumnSpacing = 6;
        Margin = new Thickness(8, 2, 8, 2);
        FlowDirection = FlowDirection.RightToLeft; // seat 0 is rightmost
        for (int i = 0; i < count; i++)
        {
            ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            TableSeatChip chip = new(accent(i));
            _chips.Add(i, chip);
            this.Add(chip, i, 0);
        }
    }

    public IReadOnlyDictionary<int, TableSeatChip> Seats => _chips;

    /// <summary>
    /// Throws KeyNotFoundException for a seat outside 0 to count-1.
    /// </summary>
    public TableSeatChip Seat(int seat) => _chips[seat];

    private readonly Dictionary<int, TableSeatChip> _chips = [];
}

/// <summary>A compact card for the table rail: avatar, name, and one live value line.</summary>
public sealed class TableSeatChip : Border
{
    /// <summary>
    /// Raised both by a tap on the chip and by the callback handed to the keyboard focus anchor
    /// below.
    /// </summary>
    public event Action? Tapped;

    /// <summary>
    /// inline picks a row layout with start-aligned text; otherwise the avatar, name and value
    /// stack vertically and are centred.
    /// </summary>
    public TableSeatChip(Color accent, bool inline = false)
    {
        _accent = accent;
        Padding = new Thickness(6, 5);
        StrokeThickness = 1.5;
        StrokeShape = new RoundRectangle { CornerRadius = 14 };
        _initial = GameStyle.Label("", 14, GameStyle.Ink, true);
        _initial.TextColor = GameStyle.Ink; // a literal value, not a light-mode DynamicResource
        _initial.HorizontalTextAlignment = _initial.VerticalTextAlignment = TextAlignment.Center;
        _avatar = new Border
        {
            WidthRequest = 30, HeightRequest = 30, BackgroundColor = accent,
            Content = _initial, StrokeThickness = 2,
            Stroke = GameStyle.OnFelt.WithAlpha(.5f), StrokeShape = new Ellipse(),
            HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center
        };
        _speaking = new Ellipse
        {
            WidthRequest = 9, HeightRequest = 9, Fill = new SolidColorBrush(Color.FromArgb(TablePresentationColor.OccupiedDot)), Stroke = new SolidColorBrush(GameStyle.FeltDeep), StrokeThickness = 1.5,
            IsVisible = false, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End
        };
        _reaction = new Image
        {
            WidthRequest = 30, HeightRequest = 30, TranslationY = -14, IsVisible = false,
            InputTransparent = true, HorizontalOptions = LayoutOptions.Center
        };
        Grid avatarHost = new()
        {
            WidthRequest = 34, HeightRequest = 34, HorizontalOptions = LayoutOptions.Center,
            Children = { _avatar, _speaking, _reaction }
        };
        // The avatar, voice dot and reaction image are hidden from assistive tech as one unit; the
        // voice state reaches the name's description through UpdateVoice instead.
        foreach (View honest in new View[] { avatarHost })
        {
            AutomationProperties.SetIsInAccessibleTree(honest, false);
            AutomationProperties.SetExcludedWithChildren(honest, true);
        }
        _name = GameStyle.Label("", 13, GameStyle.OnFelt, true);
        _identity = new TablePlayerName(_name);
        _value = GameStyle.Label("", 12, GameStyle.OnFelt);
        foreach (Label l in new[] { _name, _value })
        {
            l.MaxLines = 1;
            l.LineBreakMode = LineBreakMode.TailTruncation;
            l.HorizontalTextAlignment = inline ? TextAlignment.Start : TextAlignment.Center;
        }
        // The value is already part of the name's description, so it is removed here so that it is
        // not read twice.
        AutomationProperties.SetIsInAccessibleTree(_value, false);

        if (inline)
        {
            // A horizontal row: avatar on the leading side, name over score beside it.
            Padding = new Thickness(8, 6);
            _identity.FlowDirection = FlowDirection.MatchParent;
            Grid row = new()
            {
                ColumnSpacing = 8,
                ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
                Children = { avatarHost }
            };
            // The name and value stack goes in the star column and takes the width the avatar
            // leaves.
            row.Add(new VerticalStackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { _identity, _value } }, 1, 0);
            Content = row;
        }
        else
            Content = new VerticalStackLayout { Spacing = 1, Children = { avatarHost, _identity, _value } };
        TapGestureRecognizer tap = new();
        tap.Tapped += (_, _) => Tapped?.Invoke();
        GestureRecognizers.Add(tap);
        Alsatix.AccessibilityLab.Services.WindowsKeyboardRegions.AddFocusAnchor(this, _name, () => Tapped?.Invoke());
        // Starts in the idle, not-eliminated state, so the border, ring and background are set
        // before the first Update.
        ApplyState(false, false);
    }

    /// <summary>Renders one player: who they are and the game's one live value line under the name.</summary>
    public void Update(TablePlayerIdentity identity, string value, bool active, bool eliminated, string? eliminatedText = null, string? spokenDetail = null)
    {
        _identity.Apply(identity);
        _value.Text = value;
        // Takes the first text element of the trimmed name, so a letter with combining marks or a
        // multi-code-unit emoji stays whole; a blank name leaves the avatar empty.
        _initial.Text = string.IsNullOrWhiteSpace(identity.Name) ? "" : new StringInfo(identity.Name.Trim()).SubstringByTextElements(0, 1);
        // The spoken order is description, value, status, then the extra detail, with blanks
        // dropped. Active gives the current-turn text even when eliminated is also true; inactive
        // and eliminated gives eliminatedText or the default; inactive otherwise adds nothing.
        _spoken = string.Join(L.Mille_ListSeparator, new[] { identity.Description, value, !active ? eliminated ? eliminatedText ?? L.Table_Eliminated : null : L.Table_CurrentTurn, spokenDetail }.Where(v => !string.IsNullOrWhiteSpace(v)));
        SynchronizeAccessibleText();
        ApplyState(active, eliminated);
    }

    /// <summary>
    /// The layouts place this wrapper rather than _name, while the spoken description is still set
    /// on _name.
    /// </summary>
    private readonly TablePlayerName _identity;

    /// <summary>Updates this seat's colour, as drawn.</summary>
    public void SetAccent(Color accent)
    {
        if (_accent.Equals(accent))
            return;
        _accent = accent;
        _avatar.BackgroundColor = accent;
        // The active seat's border stays gold, and the new accent appears there once ApplyState
        // runs with active false.
        if (!_active)
            Stroke = accent.WithAlpha(.3f);
    }

    /// <summary>How many lines the seat's name may wrap over.</summary>
    public int NameLines
    {
        get => _name.MaxLines;
        set
        {
            if (_name.MaxLines == value)
                return;
            _name.MaxLines = value;
            // More than one line switches to word wrap; one line or fewer truncates at the end.
            _name.LineBreakMode = value > 1 ? LineBreakMode.WordWrap : LineBreakMode.TailTruncation;
        }
    }

    /// <summary>The seat's voice state — spoken as part of the seat name.</summary>
    public void UpdateVoice(string? state)
    {
        _voice = state ?? "";
        // Null or empty hides the speaking dot and drops the voice part from the description.
        _speaking.IsVisible = !string.IsNullOrEmpty(state);
        SynchronizeAccessibleText();
    }

    /// <summary>A table reaction image, shown for 4.5 s. A second reaction replaces the current
    /// one cleanly (generation guard).</summary>
    public void ShowReaction(string imageName)
    {
        // Each call takes a new generation, and a pending hide acts only if no later ShowReaction
        // or ClearReaction has run. For example, with reactions at 0 s and 2 s, the first timer
        // fires at 4.5 s and does nothing, and the second hides the image at 6.5 s.
        _reactionGeneration++;
        long generation = _reactionGeneration;
        _reaction.Source = imageName;
        _reaction.IsVisible = true;
        Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(4.5), () =>
        {
            if (_reactionGeneration == generation)
                _reaction.IsVisible = false;
        });
    }

    /// <summary>Clears the reaction at once.</summary>
    public void ClearReaction()
    {
        // Bumping the generation turns any pending hide into a no-op.
        _reactionGeneration++;
        _reaction.IsVisible = false;
    }

    private readonly Label _name, _value, _initial;
    private readonly Border _avatar;
    private readonly Microsoft.Maui.Controls.Shapes.Ellipse _speaking;
    private readonly Image _reaction;
    private long _reactionGeneration;
    private Color _accent;
    private bool _active;
    private string _spoken = "";
    private string _voice = "";

    /// <summary>
    /// The voice state goes last, after the rest, joined with the same separator.
    /// </summary>
    private void SynchronizeAccessibleText()
        => SemanticProperties.SetDescription(_name, string.IsNullOrEmpty(_voice) ? _spoken : _spoken + L.Mille_ListSeparator + _voice);

    /// <summary>Active is the loudest cue, and it carries a non-colour one too (a thicker avatar
    /// ring), so "whose turn" does not rest on colour alone.</summary>
    private void ApplyState(bool active, bool eliminated)
    {
        // Stored so SetAccent knows whether the border currently shows the accent or the gold.
        _active = active;
        BackgroundColor = active ? Color.FromArgb(TablePresentationColor.FeltActiveCell) : GameStyle.FeltDeep.WithAlpha(.72f);
        Stroke = active ? GameStyle.Gold : _accent.WithAlpha(.3f);
        _avatar.Stroke = active ? GameStyle.Gold : GameStyle.OnFelt.WithAlpha(.5f);
        _avatar.StrokeThickness = active ? 3 : 2;
        // Eliminated seats are dimmed whether or not they are active.
        Opacity = eliminated ? .55 : 1;
    }
}
