/*
 * Draws one council seat: a round avatar socket with an optional speaking glow, a level badge, a
 * role icon and a name line under it. A transparent button covers both rows and takes all input.
 * The decorative parts are kept out of the accessibility tree, so the button's semantic
 * description speaks for the whole seat. Callers use SetSeat to refresh the seat's contents and
 * SetSpeaking to toggle the glow. SetSpeaking works out whether the seat is empty from visibility
 * flags that SetSeat has already set.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Controls;

internal sealed partial class CouncilSeatView : Grid
{
    readonly Button _button;
    readonly Image _art;
    /// <summary>
    /// Starts hidden at size 22; SetSeat shows it and picks its source only when the member has a
    /// role worth marking.
    /// </summary>
    readonly Image _role = CouncilVisual.Picture(CouncilVisual.RobotPath, 22);
    readonly Label _name;
    readonly Label _badge;
    readonly Border _circle;
    readonly Border _glow;
    readonly Label _plus;
    readonly ItemActions _actions;
    /// <summary>
    /// Last image sources assigned, so an unchanged file does not reload the same source.
    /// </summary>
    string? _artFile;
    string? _roleFile;
    /// <summary>
    /// Null until the first SetSpeaking call, so that first call never matches and always applies
    /// its state.
    /// </summary>
    bool? _speaking, _empty;
    /// <summary>
    /// Animation handle name; the view aborts and commits under this one name, so a restart
    /// replaces the running glow and never stacks a second one.
    /// </summary>
    const string SpeechGlowAnimation = "CouncilSeatSpeechGlow";

    internal Button FocusTarget => _button;
    internal void Actions(string name, IEnumerable<(string Label, Func<bool> Visible)> actions,
        object? id = null) => _actions.Set(name, actions, id);

    internal CouncilSeatView(int seat, Func<Task> action)
    {
        // One unnamed column and two auto rows: the socket, badge and role icon overlap in row 0,
        // and the name sits in row 1.
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        RowSpacing = 3;
        _art = CouncilVisual.Picture(CouncilVisual.EmptyPath, 50);
        // Dashed and filled for an empty seat, plain for a member; SetSeat switches the stroke,
        // fill and thickness.
        _circle = new()
        {
            Content = _art,
            Stroke = Colors.Transparent,
            StrokeThickness = 2,
            StrokeShape = new Ellipse(),
            Padding = 0,
            WidthRequest = 54,
            HeightRequest = 54,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true
        };
        // Outer ring 4 units wider than the circle, shown only while the member is speaking and
        // scaled and faded by Expansion.
        _glow = new()
        {
            WidthRequest = 58,
            HeightRequest = 58,
            StrokeThickness = 3,
            StrokeShape = new Ellipse(),
            BackgroundColor = Colors.Transparent,
            InputTransparent = true,
            Stroke = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(Color.FromArgb(
                    GameLessonSchema.Current.Colors.Socket.Glow), 0),
                new GradientStop(Color.FromArgb(
                    GameLessonSchema.Current.Colors.Socket.GlowHighlight), 1)
            }, new Point(0, 0), new Point(1, 1)),
            Shadow = GameStyle.Lift(
                Color.FromArgb(GameLessonSchema.Current.Colors.Socket.Glow),
                0.8f, 10, new Point(0, 0)),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = false
        };
        // Marks an open seat with no voice present; SetSeat shows it only when there is no member
        // and no voice.
        _plus = new()
        {
            Text = CouncilVisual.Plus,
            FontSize = 26,
            FontFamily = CouncilVisual.SymbolFont,
            TextColor = Color.FromArgb(GameLessonSchema.Current.Colors.Socket.Plus),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            InputTransparent = true,
            Margin = new(0, -3, 0, 0),
            IsVisible = false
        };
        // Listing order sets the draw order: glow below, then the circle, then the plus on top.
        Grid seatVisual = new()
        {
            WidthRequest = 58,
            HeightRequest = 58,
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = true,
            Children = { _glow, _circle, _plus }
        };
        // The seat visual is removed together with each of its parts, so screen readers announce
        // only the button.
        foreach (View decorative in new View[] { seatVisual, _glow, _circle, _plus })
            AutomationProperties.SetIsInAccessibleTree(decorative, false);
        // Until SetSeat runs, the label shows the seat number counted from 1, so seat 0 reads "1".
        _name = GameStyle.Label((seat + 1).ToString(UiText.Culture), 13, CouncilVisual.Cream, true);
        _name.HorizontalTextAlignment = TextAlignment.Center;
        _name.MaxLines = 1;
        _name.LineBreakMode = LineBreakMode.TailTruncation;
        _name.InputTransparent = true;
        _badge = GameStyle.Label(CouncilVisual.Dash, 13, GameStyle.Gold, true);
        _badge.HorizontalOptions = LayoutOptions.End;
        _badge.VerticalOptions = LayoutOptions.End;
        _badge.InputTransparent = true;
        _role.HorizontalOptions = LayoutOptions.Start;
        _role.VerticalOptions = LayoutOptions.End;
        _role.IsVisible = false;
        AutomationProperties.SetIsInAccessibleTree(_name, false);
        AutomationProperties.SetIsInAccessibleTree(_badge, false);
        Add(seatVisual);
        Add(_badge);
        Add(_role);
        this.Add(_name, 0, 1);

        // Added last and given ZIndex 1 with a transparent fill, so it lies over every visual and
        // receives taps and focus.
        _button = CouncilVisual.Button(CouncilVisual.Dash, CouncilVisual.CouncilButtonIdPrefix + seat, action, false, false);
        _button.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        _button.SetAppThemeColor(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        _button.Padding = 0;
        _button.MinimumWidthRequest = 56;
        _button.MinimumHeightRequest = 77;
        _button.BorderWidth = 0;
        _button.HorizontalOptions = LayoutOptions.Fill;
        _button.VerticalOptions = LayoutOptions.Fill;
        _button.ZIndex = 1;
        _button.HandlerChanged += TransparentBackground;
        Add(_button);
        // Spans both rows, so the tap target covers the name as well as the socket.
        Microsoft.Maui.Controls.Grid.SetRowSpan(_button, 2);
        // Built after the button exists because it takes the button.
        _actions = new(_button);
    }

    internal void SetSeat(int seat, CouncilMember? member, bool voice, bool speaking)
    {
        // A member shows their avatar. A voice with no member shows a question mark. Otherwise the
        // seat gets no art.
        string? file = member is not null ? GrowthVisual.AvatarArt(member.Avatar)
            : voice ? CouncilVisual.QuestionMarkPath : null;
        // When file is null the old source is kept and the image is only hidden.
        if (file is not null && file != _artFile)
        {
            _artFile = file;
            _art.Source = file;
        }
        _art.IsVisible = file is not null;
        _plus.IsVisible = member is null && !voice;
        // An empty seat shows a 30-unit icon inside the 54-unit circle; a member's avatar fills it
        // at 50.
        _art.WidthRequest = _art.HeightRequest = member is null ? 30 : 50;
        _circle.BackgroundColor = member is null ? Color.FromArgb(GameLessonSchema.Current.Colors.Socket.Inner) : Colors.Transparent;
        _circle.StrokeDashArray = member is null ? [3, 3] : null;
        _circle.StrokeThickness = member is null ? 1.2 : 2;
        _name.Text = member?.Name ?? (seat + 1).ToString(UiText.Culture);
        // Priority: a muted member (either flag) shows the muted icon first, then owner, then
        // deputy, then moderator. Members with none of these get no icon.
        string? role = member is not null && (member.Muted || member.VoiceMuted) ? CouncilVisual.MutedMicrophonePath
            : member?.Role == CouncilRole.Owner ? CouncilRole.Owner
            : member?.IsDeputy == true ? CouncilVisual.DeputyPath
            : member?.Role == CouncilRole.Moderator ? CouncilRole.Moderator : null;
        _role.IsVisible = role is not null;
        if (role is not null)
        {
            // The chosen value is placed between the role prefix and the icon extension to form
            // the file name.
            string roleFile = CouncilVisual.RolePrefix + role + CouncilVisual.IconExtension;
            if (roleFile != _roleFile) { _roleFile = roleFile; _role.Source = roleFile; }
        }
        // The club level when the member has a club, otherwise a dash.
        _badge.Text = member?.Club is { } club ? club.Level.ToString(UiText.Culture) : CouncilVisual.Dash;
        // Must follow the visibility updates above, because SetSpeaking reads _art and _plus to
        // decide emptiness.
        SetSpeaking(speaking);
        SemanticProperties.SetDescription(_button, CouncilDisplayText.Seat(seat, member, voice));
    }

    internal void SetSpeaking(bool speaking)
    {
        // With no member and no voice, the art is hidden and the plus shown, so the seat is empty.
        // With a voice but no member, the question mark is visible, so the seat counts as not
        // empty.
        bool isEmpty = !_art.IsVisible || _plus.IsVisible;
        // Skips the work when nothing changed, so repeated calls don't restart the pulse.
        if (_speaking == speaking && _empty == isEmpty) return;
        _speaking = speaking;
        _empty = isEmpty;
        _circle.Stroke = speaking ? Color.FromArgb(GameLessonSchema.Current.Colors.Socket.Glow)
            : isEmpty ? Color.FromArgb(GameLessonSchema.Current.Colors.Socket.Border) : Colors.Transparent;
        // Any running pulse is stopped and the glow reset to scale 1 and opacity 1 before the new
        // state is applied.
        this.AbortAnimation(SpeechGlowAnimation);
        _glow.IsVisible = speaking;
        _glow.Scale = 1;
        _glow.Opacity = 1;
        // Under reduced motion the glow stays visible but static.
        if (!speaking || CelebrationMotion.Reduced) return;
        // Each 900 ms cycle is stepped every 16 ms and repeats while Speaking returns true. When
        // SetSpeaking(false) clears _speaking, the next cycle does not start.
        new Animation(Expansion, 0, 1, Easing.SinInOut)
            .Commit(this, SpeechGlowAnimation, 16, 900, finished: Finished, repeat: Speaking);
    }

    /// <summary>
    /// Runs when the button gets a platform handler. On WinUI it stretches the native button and
    /// clears its own background brush, which the MAUI transparent colors alone do not remove.
    /// </summary>
    void TransparentBackground(object? sender, EventArgs e)
    {
        if (_button.Handler?.PlatformView is not Microsoft.UI.Xaml.Controls.Button view) return;
        view.HorizontalAlignment = Microsoft.UI.Xaml.HorizontalAlignment.Stretch;
        view.VerticalAlignment = Microsoft.UI.Xaml.VerticalAlignment.Stretch;
        view.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
    }

    /// <summary>
    /// Example: at t = 0.5 the glow scale is 1.05 and its opacity 0.725; at t = 1 they are 1.1 and
    /// 0.45.
    /// </summary>
    void Expansion(double t)
    {
        _glow.Scale = 1 + 0.1 * t; _glow.Opacity = 1 - 0.55 * t;
    }
    void Finished(double value, bool aborted)
    {
        // Every exit path ends at the resting state.
        _glow.Scale = 1; _glow.Opacity = 1;
    }
    bool Speaking() => _speaking == true;
}
