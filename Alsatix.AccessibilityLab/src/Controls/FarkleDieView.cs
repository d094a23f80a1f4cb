using System;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// One die in the Farkle row: a drawn face, and a Button in that exact footprint so it is one focusable control, pressed by Select.
/// The face and its state word are decoration and excluded from accessibility; the button's description carries the state.
/// </summary>
public sealed class FarkleDieView : Grid
{
    private readonly int _index;
    private readonly DecorativeGraphicsView _face = new() { HeightRequest = 66, WidthRequest = 66, InputTransparent = true };
    private readonly Label _state = GameStyle.Label(string.Empty, 13, GameStyle.OnFelt, true);
    private readonly VerticalStackLayout _body;
    private int _value;
    private bool _held, _hidden, _away;
    private double _twist;
    private DiceThrowFrame? _frame;

    public FarkleDieView(int index, Action select)
    {
        _index = index;
        MinimumWidthRequest = 64;
        Button = GameStyle.Button(string.Empty, AppAction.DieAt + index, select, true);
        Button.CornerRadius = 14; Button.BorderWidth = 0; Button.BorderColor = Colors.Transparent;
        Button.SetAppThemeColor(BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        Add(Button);
        _state.HorizontalTextAlignment = TextAlignment.Center;
        _state.SetAppThemeColor(Label.TextColorProperty, GameStyle.OnFelt, GameStyle.OnFelt);
        _face.Drawable = new FaceDrawable(this);
        _body = new VerticalStackLayout { Spacing = 2, Padding = new Thickness(3, 6), InputTransparent = true, CascadeInputTransparent = true, Children = { _face, _state } };
        // The die and its state word are one picture the button already voices.
        AutomationProperties.SetExcludedWithChildren(_body, true);
        Add(_body);
        Update(0, false, false, false, false, false);
    }

    public Button Button { get; }

    public int Value => _value;

    /// <summary>True while the die is hidden or not yet rolled, so the face draws blank.</summary>
    public bool ShowsBlank => _hidden || _value == 0;

    /// <summary>Where this die's face sits now, for the cube's landing callback.</summary>
    public Microsoft.Maui.Graphics.PointF FaceCentre => new((float)(_body.X + _face.X + _face.Width / 2), (float)(_body.Y + _face.Y + _face.Height / 2));

    /// <summary>The face's own size, so the fly can land exactly where the die will sit.</summary>
    public float FaceSize => (float)Math.Min(_face.Width, _face.Height) * 0.92f;

    public void Update(int value, bool held, bool selected, bool canSelect, bool hidden = false, bool grouped = false, bool reachable = true)
    {
        AutomationProperties.SetIsInAccessibleTree(Button, reachable);
        bool changed = value != _value || held != _held || hidden != _hidden;
        _value = value; _held = held; _hidden = hidden;
        _state.Text = held ? L.FarkleDie_Held
            : hidden ? L.FarkleDie_Soon
            : selected ? L.FarkleDie_Selected
            : value == 0 ? L.FarkleDie_Ready
            : grouped ? string.Empty
            : L.FarkleDie_Choose;
        Button.BorderWidth = selected ? 3 : 0;
        Button.BorderColor = selected ? GameStyle.Gold : Colors.Transparent;
        _state.Opacity = held ? 0.7 : 1.0;
        Button.IsEnabled = true;
        SemanticProperties.SetDescription(Button, L.FarkleDie_Description(_index + 1, hidden ? L.FarkleDie_Soon : value == 0 ? L.FarkleDie_Unrolled : $"{value}", held ? L.FarkleDie_HeldSuffix : grouped ? string.Empty : selected ? L.FarkleDie_SelectedSuffix : string.Empty));
        // Without this the face keeps the first value it was ever given.
        if (changed) _face.Invalidate();
    }

    public void SetFrame(DiceThrowFrame? frame) { _frame = frame; _face.Invalidate(); }

    /// <summary>Hides the face while the die is away.</summary>
    public void SetAway(bool away) { if (_away != away) { _away = away; _face.Invalidate(); } }
    public void Redraw() => _face.Invalidate();
    public void SetTwist(double twist) { if (_twist != twist) { _twist = twist; _face.Invalidate(); } }

    private sealed class FaceDrawable : IDrawable
    {
        private readonly FarkleDieView _owner;
        public FaceDrawable(FarkleDieView owner) => _owner = owner;

        public void Draw(ICanvas canvas, RectF rect)
        {
            if (_owner._away) return;
            float size = Math.Min(rect.Width, rect.Height) * 0.92f;
            var f = _owner._frame;
            float drift = size * 0.14f;
            DiceArt.Draw(canvas, new PointF(rect.Center.X + (float)(f?.X ?? 0) * drift, rect.Center.Y + (float)(f?.Y ?? 0) * drift), size, _owner._value,
                GameCosmetics.Dice(GameCosmetics.Selected(_owner, GameCosmetics.DiceSet), DiceStyle.Photo),
                f?.RotX ?? 0, f?.RotY ?? 0, f?.RotZ ?? _owner._twist, (float)(f?.Lift ?? 0), _owner._held, _owner._hidden || _owner._value == 0);
        }
    }
}
