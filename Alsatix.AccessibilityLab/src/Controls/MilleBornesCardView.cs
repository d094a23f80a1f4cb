/*
 * Builds one tappable game card as a single-column grid. A transparent button spanning both rows
 * takes input and the accessible description, while decorative layers stacked above it (glow halo,
 * drawn face, art, dimming veil, name label) ignore input and stay out of the accessibility tree.
 * Update pushes kind, name, selection and playability into fields; Raise turns them into flags on
 * the shared Chrome drawable and into layer opacities, and a Flush queued once per parent layout
 * decides whether any sibling card is playable. Motion is kept as separate offset and scale
 * components, each driven by its own named animation, and Layout combines them into one
 * translation and scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

public sealed class MilleBornesCardView : Grid
{
    /// <summary>
    /// Parent layouts with a Flush already queued, so many Update calls in one dispatcher turn
    /// share a single Flush per parent.
    /// </summary>
    private static readonly HashSet<Element> Pending = new();
    /// <summary>
    /// The face view draws this object directly and the halo reads it through Glow, so both redraw
    /// from the same Family, Selected and Back values.
    /// </summary>
    private readonly Chrome _paint = new();
    private readonly GraphicsView _halo, _chrome;
    private readonly Image _art;
    private readonly Border _veil;
    private readonly Label _name;
    /// <summary>
    /// Halo is both the glow view's negative margin and the ring width Glow draws into, so the glow
    /// reaches 7 units past the card on each side.
    /// </summary>
    private const double Halo = 7;
    private const double Inset = 5;
    private const double ArtRatio = 1.05;
    private string _kind = "";
    private bool _selected, _playable, _choosing, _entered;
    /// <summary>
    /// Each motion part is stored apart and only combined in Layout, so one animation can run or be
    /// aborted without touching another's contribution.
    /// </summary>
    private double _enterY, _liftY, _shakeX, _glideX, _glideY, _enterScale = 1, _liftScale = 1, _pressScale = 1;
    /// <summary>
    /// NaN means no position has been seen yet, which makes the first X/Y change snap instead of
    /// glide.
    /// </summary>
    private double _lastX = double.NaN, _lastY = double.NaN;
    private double _lastWidth = double.NaN;
    /// <summary>
    /// These two are static and shared by every card; they stagger the entry of cards loaded in
    /// quick succession.
    /// </summary>
    private static long _dealtAt;
    private static int _dealt;
    public Button Button { get; }

    public MilleBornesCardView(int cardId, string kind, int distance, string accessibleName, Action activate)
    {
        FlowDirection = FlowDirection.LeftToRight;
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        Button = GameStyle.Button("", "Mille " + cardId, activate);
        Button.Padding = 0;
        Button.CornerRadius = 12;
        Button.BorderWidth = 0;
        // Both theme colors are transparent, so the button shows no surface of its own and the
        // drawn layers give the card its look.
        Button.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        Button.SetAppThemeColor(Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        Button.Pressed += (_, _) => Lift(true);
        Button.Released += (_, _) => Lift(false);
        // This handler only adds a shake for unplayable cards; it does not decide whether activate
        // runs.
        Button.Clicked += (_, _) => { if (!_playable) Shake(); };
        this.Add(Button, 0, 0);
        Grid.SetRowSpan(Button, 2);
        // The negative margin lets the glow draw outside the card; opacity stays 0 until Raise
        // shows it.
        _halo = new DecorativeGraphicsView { Drawable = new Glow(_paint), Margin = -Halo, Opacity = 0 };
        _chrome = new DecorativeGraphicsView { Drawable = _paint };
        _art = new Image { Aspect = Aspect.AspectFit,
            Margin = new Thickness(5, 5, 5, 0), VerticalOptions = LayoutOptions.Start };
        // The veil shares the art's margin and height so it darkens exactly the art area.
        _veil = new Border { StrokeThickness = 0,
            BackgroundColor = Color.FromArgb("#0D1008"), Opacity = 0,
            Margin = new Thickness(5, 5, 5, 0), VerticalOptions = LayoutOptions.Start,
            StrokeShape = new RoundRectangle { CornerRadius = 8 } };
        _name = new Label { FontFamily = GameStyle.Fonts.Heavy, FontSize = 13,
            TextColor = Chrome.NameInk, HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(4, 3, 4, 6),
            MaxLines = 3, LineBreakMode = LineBreakMode.WordWrap,
            Behaviors = { new LanguageDirectionBehavior() } };
        // Ghost the longest kind name (pitstop) so the label reserve, and through
        // it the art, is identical for every card in every hand.
        var ghost = new Label { Text = "pitstop", FontFamily = GameStyle.Fonts.Heavy, FontSize = 13,
            Opacity = 0, Margin = _name.Margin };
        // Views added later draw on top, so the order is button, halo, face, art, veil, then text;
        // input transparency below lets taps fall through to the button.
        this.Add(_halo, 0, 0); Grid.SetRowSpan(_halo, 2);
        this.Add(_chrome, 0, 0); Grid.SetRowSpan(_chrome, 2);
        this.Add(_art, 0, 0);
        this.Add(_veil, 0, 0);
        this.Add(ghost, 0, 1); this.Add(_name, 0, 1);
        // Pass input through and keep the chrome/art out of the accessibility tree:
        // the button owns both.
        foreach (View v in new View[] { _halo, _chrome, _art, _veil, ghost, _name })
        {
            v.InputTransparent = true;
            AutomationProperties.SetIsInAccessibleTree(v, false);
        }
        Loaded += (_, _) => Deal();
        Unloaded += (_, _) => StopMotion();
        // Setting the width before Update gives the art and veil their heights from the start.
        SetCardWidth(86);
        Update(kind, distance, accessibleName, false, true);
    }

    public void Update(string kind, int distance, string accessibleName, bool selected, bool playable)
    {
        // Kind-dependent work runs only on change: a kind of "Fuel" would load card_mb_fuel.jpg,
        // while a palette of ' ' clears the art.
        if (_kind != kind)
        {
            _kind = kind;
            _paint.Family = MilleBornesRoadDrawable.Palette(kind);
            _art.Source = _paint.Family == ' ' ? null
                : "card_mb_" + kind.ToLowerInvariant() + ".jpg";
            _chrome.Invalidate();
            _halo.Invalidate();
        }
        // Family 'd' shows the unit text on the face, but the button still gets accessibleName
        // below.
        string name = _paint.Family == 'd' ? L.Mille_Unit : accessibleName;
        if (_name.Text != name)
            _name.Text = name;
        // Accessibility reflects the card's identity, never its glow state.
        SemanticProperties.SetDescription(Button, accessibleName);
        Button.IsEnabled = true;
        // Raise runs only when a flag actually changes; a selection change also moves the lift.
        if (_playable != playable)
        {
            _playable = playable;
            Raise();
        }
        if (_selected != selected)
        {
            _selected = selected;
            Raise();
            PublishSelection();
        }
        // With no parent yet, as in the constructor, no Flush is queued; otherwise it runs after
        // every Update in this turn has finished.
        var hand = Parent;
        if (hand is not null && Pending.Add(hand))
            Dispatcher.Dispatch(() => Flush(hand));
    }

    public void SetCardWidth(double width)
    {
        // Example: width 86 gives art 76, art height 79.8 and veil corner 76 × 26 / 240 ≈ 8.2;
        // changes under 0.25 are ignored.
        width = Math.Clamp(width, 58, 108);
        if (Math.Abs(WidthRequest - width) < 0.25)
            return;
        WidthRequest = width;
        double art = width - Inset * 2;
        _art.HeightRequest = _veil.HeightRequest = art * ArtRatio;
        ((RoundRectangle)_veil.StrokeShape).CornerRadius = art * 26 / 240;
    }

    private static void Flush(Element element)
    {
        // Removing first lets a later Update queue a fresh Flush for the same parent.
        Pending.Remove(element);
        if (element is not Layout stack)
            return;

        var cards = stack.Children.OfType<MilleBornesCardView>().ToArray();
        // When no sibling is playable, choosing is false, so no card is dimmed or hinted.
        bool choosing = cards.Any(card => card._playable);
        foreach (var card in cards)
        {
            if (card._choosing == choosing)
                continue;
            card._choosing = choosing;
            card.Raise();
        }
    }

    private void Raise()
    {
        // Hint glows playable cards; back dims the rest, except a selected card, which stays
        // bright.
        bool hint = _playable && _choosing;
        bool back = _choosing && !_playable && !_selected;
        _paint.Selected = _selected;
        _paint.Back = back;
        _veil.Opacity = back ? 0.3 : 0;
        _name.TextColor = back ? Chrome.FadedInk : Chrome.NameInk;
        _halo.Opacity = _selected || hint ? 1 : 0;
        // A raised ZIndex lets the lifted, ringed card draw over its neighbours.
        ZIndex = _selected ? 2 : 0;
        _chrome.Invalidate();
        _halo.Invalidate();
        this.AbortAnimation("B");
        // The pulse repeats while the predicate holds: v = 0 gives opacity 1, and v = 0.5 gives
        // 0.62.
        if (_selected && !GameMotionPreferences.Reduced && IsLoaded)
            new Animation(v => _halo.Opacity = 0.62 + 0.38 * (0.5 + 0.5 * Math.Cos(v * Math.PI * 2)),
                          0, 1).Commit(this, "B", 16, 1500, Easing.Linear, null,
                          () => _selected && IsLoaded);
    }

    private void Layout()
    {
        // Offsets add and scales multiply; a selected card held down scales to 1.05 × 0.955 ≈
        // 1.003.
        TranslationX = _shakeX + _glideX;
        TranslationY = _enterY + _liftY + _glideY;
        Scale = _enterScale * _liftScale * _pressScale;
    }

    // Press feedback: the card shrinks while held and springs back on release.
    private void Lift(bool down)
    {
        this.AbortAnimation("D");
        if (GameMotionPreferences.Reduced || !IsLoaded)
        {
            _pressScale = 1;
            Layout();
            return;
        }
        // Starting from the current scale lets a release mid-press spring back from wherever the
        // shrink stopped.
        double from = _pressScale, to = down ? 0.955 : 1;
        new Animation(v => { _pressScale = from + (to - from) * v; Layout(); }, 0, 1,
                      down ? Easing.CubicOut : Easing.SpringOut).Commit(this, "D", 16, down ? 90u : 260u);
    }

    // Selection lift lives apart from its input scale because a press can even
    // interleave with the same animation without cross-cancelling the visible seat.
    private void PublishSelection()
    {
        // Width 86 lifts by 6.45; width 58 would give 4.35, so the floor of 5 applies.
        double y = _selected ? -Math.Max(5, WidthRequest * 0.075) : 0;
        double scale = _selected ? 1.05 : 1;
        this.AbortAnimation("F");
        if (GameMotionPreferences.Reduced || !IsLoaded)
        {
            _liftY = y;
            _liftScale = scale;
            Layout();
            return;
        }
        double fromY = _liftY, fromScale = _liftScale;
        new Animation(v =>
        {
            _liftY = fromY + (y - fromY) * v;
            _liftScale = fromScale + (scale - fromScale) * v;
            Layout();
        }, 0, 1, Easing.CubicOut).Commit(this, "F", 16, 170);
    }

    // A card that cannot carry the play is briefly shaken, once, under its own token.
    private void Shake()
    {
        if (GameMotionPreferences.Reduced || !IsLoaded)
            return;
        this.AbortAnimation("H");
        // Sine over 5π gives two and a half swings whose 6-unit amplitude shrinks linearly to
        // zero; finished clears any leftover offset.
        new Animation(v => { _shakeX = 6 * Math.Sin(v * Math.PI * 5) * (1 - v); Layout(); },
                      0, 1, Easing.Linear).Commit(this, "H", 16, 380, finished: (_, _) =>
                      { _shakeX = 0; Layout(); });
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName is not nameof(X) and not nameof(Y))
            return;
        // After entry a moved card glides from its old spot to the new one; the
        // first placement, width changes and very large jumps snap instead.
        double dx = _lastX - X, dy = _lastY - Y;
        // A NaN previous width makes the comparison false, so the first layout also counts as a
        // width change.
        bool width = !(Math.Abs(_lastWidth - Width) < 0.5);
        bool first_write = double.IsNaN(_lastX) || double.IsNaN(_lastY);
        _lastX = X; _lastY = Y; _lastWidth = Width;
        // Moves during entry are skipped because the entry animation is still placing the card.
        if (first_write || width || !_entered || !IsLoaded
            || GameMotionPreferences.Reduced || this.AnimationIsRunning("E"))
            return;
        // Under 1 unit on both axes is too small to animate; over 600 on either axis snaps.
        if (Math.Abs(dx) < 1 && Math.Abs(dy) < 1 || Math.Abs(dx) > 600 || Math.Abs(dy) > 600)
            return;
        // Adding to the current glide lets a second move start from where the card visibly is.
        _glideX += dx;
        _glideY += dy;
        Layout();
        double fromX = _glideX, fromY = _glideY;
        this.AbortAnimation("I");
        new Animation(v => { _glideX = fromX * (1 - v); _glideY = fromY * (1 - v); Layout(); },
                      0, 1, Easing.CubicOut).Commit(this, "I", 16, 260, finished: (_, _) =>
                      { _glideX = 0; _glideY = 0; Layout(); });
    }

    // Returns every motion variable to identity when the card is unloaded.
    private void StopMotion()
    {
        foreach (var token in new[] { "E", "F", "D", "H", "I", "B" })
            this.AbortAnimation(token);
        Opacity = 1;
        _enterY = _shakeX = _glideX = _glideY = 0;
        _enterScale = _pressScale = 1;
        // Selection outlives unload, so the lift is set to its resting seat rather than to
        // identity.
        _liftY = _selected ? -Math.Max(5, WidthRequest * 0.075) : 0;
        _liftScale = _selected ? 1.05 : 1;
        Layout();
    }

    private void Deal()
    {
        // Entry plays once per instance; setting _entered also enables gliding, even under reduced
        // motion.
        if (_entered)
            return;
        _entered = true;
        if (GameMotionPreferences.Reduced)
            return;
        long now = Environment.TickCount64;
        // Each card loaded within 90 ms of the previous one waits 55 ms more: the fourth in a row
        // waits 165 ms, capped at 385 ms.
        _dealt = now - _dealtAt < 90 ? Math.Min(_dealt + 1, 7) : 0;
        _dealtAt = now;
        Opacity = 0;
        _enterY = 24;
        _enterScale = 0.84;
        Layout();
        void Show()
        {
            // A delayed Show may run after unload, so it snaps to the final state instead of
            // animating.
            if (!IsLoaded)
            {
                Opacity = 1;
                _enterY = 0;
                _enterScale = 1;
                Layout();
                return;
            }
            // Opacity reaches 1 at v ≈ 0.56, while the slide and scale continue to v = 1.
            new Animation(v => { Opacity = Math.Min(1, v * 1.8); _enterY = 24 * (1 - v);
                _enterScale = 0.84 + 0.16 * v; Layout(); }, 0, 1, Easing.CubicOut)
                .Commit(this, "E", 16, 300, finished: (_, _) =>
                {
                    Opacity = 1; _enterY = 0; _enterScale = 1; Layout();
                });
        }
        if (_dealt == 0)
            Show();
        else
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(_dealt * 55), Show);
    }

    // The stroked face drawn under every card: gradient body, an accent bar by
    // family, the outline, and a ring when selected.
    private sealed class Chrome : IDrawable
    {
        public bool Selected, Back;
        public static readonly Color NameInk = Color.FromArgb("#F7E7CE");
        public static readonly Color FadedInk = Color.FromArgb("#D7C0A7");
        public char Family = ' ';

        /// <summary>
        /// Families without a listed color fall back to the default accent.
        /// </summary>
        public Color Accent => Family switch
        {
            'h' => Color.FromArgb("#E94B4B"), 'r' => Color.FromArgb("#E9A83B"),
            's' => Color.FromArgb("#63C5DA"), _ => Color.FromArgb("#FBE9CC"),
        };

        public void Draw(ICanvas c, RectF r)
        {
            // Nothing to draw before the first real layout.
            if (!float.IsFinite(r.Width) || !float.IsFinite(r.Height)
                || r.Width < 20 || r.Height < 20)
                return;
            var top = Color.FromArgb(Back ? "#38412E" : "#FBF1E1");
            var bottom = Color.FromArgb(Back ? "#151A11" : "#E1C29A");
            // A translucent shadow offset 2.2 down sits under the body.
            c.FillColor = Colors.Black.WithAlpha(0.3f);
            c.FillRoundedRectangle(r.X + 0.5f, r.Y + 2.2f, r.Width - 1f, r.Height - 1.6f, 12);
            // Save and restore scope the gradient, so later fills use FillColor again.
            c.SaveState();
            c.SetFillPaint(new LinearGradientPaint { StartColor = top, EndColor = bottom,
                StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) }, r);
            c.FillRoundedRectangle(r.X, r.Y, r.Width, r.Height - 1.4f, 12);
            c.RestoreState();
            c.FillColor = Accent.WithAlpha(Back ? 0.5f : 1);
            // Accent bar: 40% of the width, centred, just above the bottom edge.
            c.FillRoundedRectangle(r.X + r.Width * 0.3f, r.Bottom - 5.6f,
                                   r.Width * 0.4f, 2.6f, 1.3f);
            // Family 's' gets a thicker outline and, when not dimmed, its own stroke color.
            c.StrokeColor = Color.FromArgb(Family == 's' && !Back ? "#09374A" : "#3A2E20")
                .WithAlpha(Back ? 0.55f : 0.9f);
            c.StrokeSize = Family == 's' ? 1.6f : 1.1f;
            c.DrawRoundedRectangle(r.X + 0.8f, r.Y + 0.8f, r.Width - 1.6f, r.Height - 3,
                                   11.4f);
            c.StrokeColor = Colors.White.WithAlpha(Back ? 0.25f : 0.7f);
            c.StrokeSize = 1;
            // Thin highlight across the top edge, inset 12 from each corner.
            c.DrawLine(r.X + 12, r.Y + 1.9f, r.Right - 12, r.Y + 1.9f);
            // Selection ring: white under gold.
            if (!Selected)
                return;
            c.StrokeColor = Color.FromArgb("#FFF7E4");
            c.StrokeSize = 3.4f;
            // The wide stroke is drawn first on the same path, so a light edge shows on both sides
            // of the narrower gold line.
            c.DrawRoundedRectangle(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 3.4f, 11.5f);
            c.StrokeColor = GameStyle.Gold;
            c.StrokeSize = 2.2f;
            c.DrawRoundedRectangle(r.X + 1, r.Y + 1, r.Width - 2, r.Height - 3.4f, 11.5f);
        }
    }

    // Soft glow ring around a selected or playable card.
    private sealed class Glow(Chrome card) : IDrawable
    {
        public void Draw(ICanvas c, RectF r)
        {
            // The halo view is 14 units larger than the card, hence the higher minimum.
            if (!float.IsFinite(r.Width) || !float.IsFinite(r.Height)
                || r.Width < 30 || r.Height < 30)
                return;
            // Ring i = 0 sits at the card edge with alpha 0.5 × strength; ring 5 spreads 5.83
            // outward with alpha 0.5 × (1/6)² ≈ 0.014 × strength.
            float ring = (float)Halo;
            var color = card.Selected ? Color.FromArgb("#FFB95A") : GameStyle.Gold;
            // A playable hint glows in gold at 0.72 strength; a selected card glows at full
            // strength.
            float strength = card.Selected ? 1 : 0.72f;
            for (int i = 0; i < 6; i++)
            {
                float spread = i * ring / 6;
                float fade = 1 - i / 6f;
                c.StrokeColor = color.WithAlpha(0.5f * fade * fade * strength);
                c.StrokeSize = ring / 6 + 1.2f;
                c.DrawRoundedRectangle(r.X + ring - spread, r.Y + ring - spread,
                                       r.Width - (ring - spread) * 2,
                                       r.Height - (ring - spread) * 2 - 1, 12 + spread);
            }
        }
    }
}
