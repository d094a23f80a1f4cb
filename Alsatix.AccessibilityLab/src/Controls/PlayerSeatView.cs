using System.Globalization;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class PlayerSeatView : Border
{
    private readonly Label _name, _details, _state, _voice, _initial;
    private readonly TablePlayerName _identity;
    private readonly Image _reaction;
    private long _reactionGeneration;
    private Color _accent;
    private readonly Border _avatar;
    private readonly Layout _body;
    private bool _hasAccessory;
    private readonly bool _strip;
    private string _spoken = string.Empty;
    private string _voiceState = string.Empty;

    public PlayerSeatView(bool compact = false, Color? accent = null, bool strip = false, bool ribbon = false)
    {
        // The horizontal ribbon uses the compact metrics.
        compact |= ribbon;
        _accent = accent ?? GameStyle.Gold;
        _strip = strip;
        _name = GameStyle.Label("", compact ? 12 : 15, GameStyle.OnFelt, bold: true);
        _identity = new TablePlayerName(_name);
        _details = GameStyle.Label("", compact ? 10 : strip ? 13 : 12, GameStyle.OnFelt);
        _state = GameStyle.Label("", compact ? 10 : 12, GameStyle.Gold, bold: true);
        _voice = GameStyle.Label("", compact ? 10 : 11, GameStyle.OnFelt);
        _initial = GameStyle.Label("", compact ? 14 : 20, GameStyle.Ink, bold: true);
        _initial.TextColor = GameStyle.Ink;
        _initial.HorizontalTextAlignment = TextAlignment.Center;
        _initial.VerticalTextAlignment = TextAlignment.Center;
        foreach (var label in new[] { _name, _details, _state, _voice })
        {
            label.MaxLines = 1;
            label.LineBreakMode = LineBreakMode.TailTruncation;
        }
        // The badge and the compact readouts are visual mirrors of the
        // accessibility value on the player's own name. Letting the
        // accessibility tree traverse them as well would speak the same facts
        // through several invisible label controls.
        foreach (var candidate in new View[] { _details, _state, _voice })
            AutomationProperties.SetIsInAccessibleTree(candidate, false);
        BackgroundColor = GameStyle.FeltDeep.WithAlpha(0.75f);
        // Two lines give short names room to wrap instead of becoming
        // ellipses; longer names still rely on the accessibility value above.
        _name.MaxLines = strip || ribbon ? 1 : 2;
        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = compact ? 12 : 16 };
        Stroke = _accent.WithAlpha(0.35f);
        StrokeThickness = 2;
        Padding = ribbon ? new Thickness(6, 3) : compact ? 4 : strip ? new Thickness(8, 4) : 8;
        // Strip (portrait) and landscape share the compact avatar metrics.
        compact = compact || strip;
        var avatar = new Border { WidthRequest = compact ? 24 : 38, HeightRequest = compact ? 24 : 38, BackgroundColor = _accent, Stroke = GameStyle.OnFelt.WithAlpha(0.65f), StrokeThickness = 1, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 24 }, Content = _initial, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        _avatar = avatar;
        // The seat description carries the spoken identity; the avatar and
        // reaction image are visual mirrors and must not be announced again.
        AutomationProperties.SetIsInAccessibleTree(avatar, false);
        AutomationProperties.SetExcludedWithChildren(avatar, true);
        _reaction = new Image { WidthRequest = compact ? 32 : 38, HeightRequest = compact ? 32 : 38, TranslationX = compact ? 18 : 26, TranslationY = -8, IsVisible = false, InputTransparent = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        AutomationProperties.SetIsInAccessibleTree(_reaction, false);
        AutomationProperties.SetExcludedWithChildren(_reaction, true);
        var avatarFrame = new Grid { WidthRequest = compact ? 24 : 38, HeightRequest = compact ? 24 : 38, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        avatarFrame.Add(avatar);
        avatarFrame.Add(_reaction);
        _voice.Text = L.Common_ListSeparator;
        _voice.Opacity = 0;
        if (strip)
        {
            // The strip keeps its contents centered in one row.
            _initial.FontSize = 13;
            Grid body = new Grid
            {
                ColumnSpacing = 8,
                FlowDirection = FlowDirection.RightToLeft,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            foreach (var child in new View[] { avatarFrame, _identity, _details, _state })
                child.VerticalOptions = LayoutOptions.Center;
            // The state badge starts hidden in the strip; the seat border
            // marks the active player.
            _state.IsVisible = false;
            body.Add(avatarFrame, 0, 0);
            body.Add(_identity, 1, 0);
            body.Add(_details, 2, 0);
            body.Add(_state, 3, 0);
            _body = body;
            Content = _body;
        }
        else if (ribbon)
        {
            // The name sits above one row of details, state and voice.
            var text = new HorizontalStackLayout { Spacing = 6 };
            text.Add(_details);
            text.Add(_state);
            text.Add(_voice);
            var body = new VerticalStackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center };
            body.Add(_identity);
            body.Add(text);
            var grid = new Grid { ColumnSpacing = 6, FlowDirection = FlowDirection.RightToLeft, ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) } };
            grid.Add(avatarFrame, 0, 0);
            grid.Add(body, 1, 0);
            _body = grid;
            Content = _body;
        }
        else if (compact)
        {
            var body = new VerticalStackLayout { Spacing = 1 };
            body.Add(avatarFrame);
            _name.HorizontalTextAlignment = TextAlignment.Center;
            body.Add(_identity);
            foreach (var label in new[] { _details, _state, _voice })
            {
                label.HorizontalTextAlignment = TextAlignment.Center;
                body.Add(label);
            }
            _body = body;
            Content = _body;
        }
        else
        {
            Grid grid = new Grid { ColumnSpacing = 8, FlowDirection = FlowDirection.RightToLeft, ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) } };
            var text = new VerticalStackLayout { Spacing = 2 };
            text.Add(_identity);
            text.Add(_details);
            text.Add(_state);
            text.Add(_voice);
            grid.Add(avatarFrame, 0, 0);
            grid.Add(text, 1, 0);
            _body = grid;
            Content = _body;
        }
        // Registered after the content exists.
        Alsatix.AccessibilityLab.Services.WindowsKeyboardRegions.AddFocusAnchor(this, _name);
    }

    public void SetAccessory(View view)
    {
        _hasAccessory = true;
        _state.IsVisible = !string.IsNullOrWhiteSpace(_state.Text) && _state.Text != L.Common_ListSeparator;
        if (_body is Grid grid)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            grid.RowSpacing = 4;
            grid.Add(view, 0, 1);
            Grid.SetColumnSpan(view, 2);
        }
        else
            _body.Add(view);
    }

    /// <summary>
    /// Recolours an existing seat's avatar and, unless it shows the turn
    /// border, its border.
    /// </summary>
    public void SetAccent(Color accent)
    {
        if (_accent.Equals(accent)) return;
        _accent = accent;
        _avatar.BackgroundColor = accent;
        // The border only tracks the accent while it is not the gold turn
        // border.
        if (Stroke is SolidColorBrush brush && !brush.Color.Equals(GameStyle.Gold))
            Stroke = accent.WithAlpha(0.35f);
    }

    /// <summary>
    /// Plays a brief reaction image above the avatar. Motion is suppressed by
    /// the reduced-motion setting; the image is not part of the accessible
    /// tree.
    /// </summary>
    public void ShowReaction(string imageName)
    {
        long generation = ++_reactionGeneration;
        double restY = _reaction.TranslationY = -8;
        _reaction.CancelAnimations();
        _reaction.Source = imageName;
        _reaction.IsVisible = true;
        if (CelebrationMotion.Reduced)
        {
            _reaction.Opacity = 1;
            _reaction.Scale = 1;
        }
        else
        {
            _reaction.Opacity = 0;
            _reaction.Scale = 0.4;
            var animation = new Animation();
            animation.Add(0, 0.35, new Animation(v => _reaction.Opacity = v, 0, 1, Easing.CubicOut));
            // The image pops with a little overshoot instead of sliding into place.
            animation.Add(0, 0.7, new Animation(v => _reaction.Scale = v, 0.4, 1, Easing.SpringOut));
            animation.Add(0, 1, new Animation(v => _reaction.TranslationY = restY - 6 * Math.Sin(v * Math.PI), 0, 1, Easing.SinInOut));
            animation.Commit(_reaction, "reaction", length: 900);
        }
        // Hidden again after a few seconds unless a newer reaction took over.
        Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(4.2), () => _ = HideReactionAsync(restY, generation));
    }

    private async Task HideReactionAsync(double restY, long generation)
    {
        if (_reactionGeneration != generation) return;
        if (!CelebrationMotion.Reduced)
        {
            await Task.WhenAll(
                _reaction.FadeToAsync(0, 300, Easing.CubicIn),
                _reaction.TranslateToAsync(_reaction.TranslationX, restY - 10, 300, Easing.CubicIn));
        }
        if (_reactionGeneration != generation) return;
        _reaction.IsVisible = false;
        _reaction.Opacity = 1;
        _reaction.TranslationY = restY;
    }

    public void ClearReaction()
    {
        _reactionGeneration++;
        _reaction.CancelAnimations();
        _reaction.IsVisible = false;
        _reaction.Opacity = 1;
        _reaction.Scale = 1;
    }

    public void UpdateVoice(string state)
    {
        _voice.Opacity = string.IsNullOrEmpty(state) ? 0 : 1;
        _voice.Text = string.IsNullOrEmpty(state) ? L.Common_ListSeparator : state;
        _voiceState = state ?? string.Empty;
        RefreshDescription();
    }

    public void Update(Alsatix.Presentation.Services.TablePlayerIdentity identity, string details, string status, bool active, bool eliminated, string? spokenExtra = null)
    {
        _identity.Apply(identity);
        _details.Text = details;
        string displayStatus = active || string.IsNullOrWhiteSpace(status) || status == L.Domino_Playing
            || status == L.Seat_WaitingTurn
            ? string.Empty : status;
        _state.Text = displayStatus.Length == 0 ? L.Common_ListSeparator : displayStatus;
        if (_hasAccessory || _strip) _state.IsVisible = displayStatus.Length > 0;
        _state.BackgroundColor = Colors.Transparent;
        _state.Padding = new Thickness(5, 2);
        _state.TextColor = eliminated ? Color.FromArgb("#687276") : GameStyle.OnFelt;
        _initial.Text = string.IsNullOrWhiteSpace(identity.Name) ? string.Empty : new StringInfo(identity.Name.Trim()).SubstringByTextElements(0, 1);
        bool self = identity.IsSelf;
        _spoken = string.Join(L.Common_ListSeparator, new[] { identity.Description, spokenExtra, details.Replace(Alsatix.Domino.Domain.DominoRules.CentreDashGlyph, L.Common_ListSeparator).Replace(Alsatix.Domino.Domain.DominoRules.PipDigitsSeparatorGlyph, L.Common_ListSeparator),
            active ? (self ? L.Seat_YourTurn : L.Seat_TheirTurn) : displayStatus }.Where(a => !string.IsNullOrWhiteSpace(a)));
        RefreshDescription();
        BackgroundColor = active ? Color.FromArgb("#7D5D6E2E") : GameStyle.FeltDeep.WithAlpha(0.75f);
        Stroke = active ? GameStyle.Gold : _accent.WithAlpha(0.35f);
        StrokeThickness = active ? 3 : 2;
        _avatar.Stroke = active ? GameStyle.Gold : GameStyle.OnFelt.WithAlpha(0.65f);
        _avatar.StrokeThickness = active ? 3 : 1;
    }

    // The voice state is appended to the spoken description of the name;
    // writing SemanticProperties.Description updates the spoken value without
    // moving focus.
    private void RefreshDescription()
    {
        SemanticProperties.SetDescription(_name, _voiceState.Length == 0
            ? _spoken : _spoken + L.Common_ListSeparator + _voiceState);
    }
}
