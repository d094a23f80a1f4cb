/*
 * Overlays a round's verdict on the game. Show fills a centred card with the title, an optional
 * detail line and a drawn emblem, and animates the card in only when it goes from hidden to shown;
 * later calls with another result only refresh the content. A win gets a gold border and a burst
 * of sparks shortly after the entrance, while other outcomes use the themed line brush. SetReward
 * adds a line beneath, and every content change rebuilds one spoken description on the title.
 * After Leave the card stays dismissed until Show(null) clears it, and the static Current points
 * at the most recently loaded instance.
 */
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using IImage = Microsoft.Maui.Graphics.IImage;
using L = Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The round's verdict. On a win it emblems with a star and a burst of sparks; the
/// emblem itself differs per outcome, so spectacle never carries the meaning alone.</summary>
internal sealed class TableResultCard : Grid
{
    /// <summary>
    /// Set when an instance loads, and cleared on unload only if it still refers to that instance,
    /// so unloading an older card does not wipe a newer one.
    /// </summary>
    public static TableResultCard? Current { get; private set; }

    public TableResultCard(string id, Action? leave)
    {
        InputTransparent = true;  // the game behind stays operable until the player leaves
        CascadeInputTransparent = false; // but the card's own Continue button is hit-testable
        IsVisible = false;
        _emblemView = new GraphicsView
        {
            Drawable = _emblem, WidthRequest = 64, HeightRequest = 64,
            HorizontalOptions = LayoutOptions.Center, InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(_emblemView, false);
        _title = GameStyle.Label("", 26, null, true);
        _title.FontFamily = "TitleFont";
        _detail = GameStyle.Label("", 15, null, false);
        _reward = GameStyle.Label("", 15, GameStyle.Teal, true);
        foreach (Label l in new[] { _title, _detail, _reward })
            l.HorizontalTextAlignment = TextAlignment.Center;
        // Detail and reward start hidden and stay out of the accessible tree, because their text
        // is spoken through the title's description instead.
        foreach (Label l in new[] { _detail, _reward })
        {
            l.IsVisible = false;
            AutomationProperties.SetIsInAccessibleTree(l, false);
        }
        // Without a caller action the button reads Close and runs Leave to dismiss the card; with
        // one it reads Continue, is styled secondary, and runs that action instead of Leave.
        Button close = GameStyle.Button(leave is null ? L.Common_Close : L.Common_Continue, id + "_confirm", leave ?? Leave, secondary: leave is not null);
        close.Margin = new Thickness(0, 6, 0, 0);
        _card = GameStyle.Surface(new VerticalStackLayout { Spacing = 8, Children = { _emblemView, _title, _detail, _reward, close } }, padding: 18);
        _card.MaximumWidthRequest = 320;
        _card.Margin = 16;
        _card.IsVisible = false;
        _card.HorizontalOptions = LayoutOptions.Center;
        _card.VerticalOptions = LayoutOptions.Center;
        _card.Shadow = GameStyle.Lift(Brush.Black, opacity: .35f, radius: 18, offset: new Point(0, 6));
        // Sparks are added before the card, so the card is drawn above them.
        Add(_sparks);
        Add(_card);
        Loaded += (_, _) => Current = this;
        Unloaded += (_, _) => { if (ReferenceEquals(Current, this)) Current = null; };
    }

    /// <summary>Shows the verdict (or clears it). Sparks fire when the card appears on a win.</summary>
    public void Show(TableResult? result)
    {
        // Equal results are ignored, so repeated calls do not restart the animation or the sparks.
        if (result == _shown)
            return;
        // A result replacing a visible one, or arriving after the player left, only refreshes the
        // content. For example, after Leave, Show(otherResult) updates the text but keeps the card
        // hidden until Show(null) resets _dismissed.
        bool wasHidden = _shown is null && !_dismissed;
        _shown = result;
        if (result is null)
        {
            // Clearing is the only path that resets _dismissed, which re-arms the entrance for the
            // next result.
            _dismissed = false;
            _sparks.Clear();
            _card.CancelAnimations();
            _card.IsVisible = false;
            IsVisible = false;
            return;
        }
        _title.Text = result.Title;
        _detail.Text = result.Detail;
        _detail.IsVisible = result.Detail.Length > 0;
        _emblem.Outcome = result.Outcome;
        _emblemView.Invalidate();
        bool win = result.Outcome == TableOutcome.Won;
        if (win)
            _card.Stroke = new SolidColorBrush(GameStyle.Gold);
        else
            GameStyle.BindBrush(_card, Border.StrokeProperty, GameStyle.Line);
        _card.StrokeThickness = win ? 2 : 1;
        SynchronizeAccessibleText();
        if (!wasHidden)
            return;
        IsVisible = true;
        CelebrationMotion.Enter(_card, 0, 26, 380);
        // The delay lets the entrance get under way; FireSparks checks again that a win is still
        // showing when it runs.
        if (win)
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(240), FireSparks);
    }

    /// <summary>A secondary line shown below the verdict (e.g. "Up to Scopa"); empty clears it.</summary>
    public void SetReward(string? reward)
    {
        // Null counts as empty and hides the line.
        _reward.Text = reward ?? "";
        _reward.IsVisible = _reward.Text.Length > 0;
        SynchronizeAccessibleText();
    }

    private readonly Label _title;
    private readonly Label _detail;
    private readonly Label _reward;
    private readonly Border _card;
    private readonly GraphicsView _emblemView;
    private readonly Emblem _emblem = new();
    private readonly SparkleLayer _sparks = new();
    private TableResult? _shown;
    private bool _dismissed;

    /// <summary>
    /// Joins the non-blank title, detail and reward with the localized separator; with an empty
    /// detail, a title and a reward give two parts rather than an empty middle.
    /// </summary>
    private void SynchronizeAccessibleText()
        => SemanticProperties.SetDescription(_title, string.Join(L.Mille_ListSeparator, new[] { _title.Text, _detail.Text, _reward.Text }.Where(v => !string.IsNullOrWhiteSpace(v))));

    private static readonly Color[] Sparks = { GameStyle.Gold, Colors.White, Color.FromArgb("#E0E0E0"), Color.FromArgb("#BDBDBD") };

    // The emblem is drawn, not emoji: a colour emoji font is not reliably present.
    private sealed class Emblem : IDrawable
    {
        public TableOutcome Outcome;

        public void Draw(ICanvas canvas, RectF rect)
        {
            float centerX = rect.Center.X, centerY = rect.Center.Y;
            // For the 64x64 view this gives a radius of 29 and an inner radius of 25, leaving a
            // 4-unit outer ring.
            float radius = Math.Min(rect.Width, rect.Height) / 2 - 3;
            float inner = radius - 4;
            Color gold = Color.FromArgb(TablePresentationColor.Gold);
            Color darkGold = Color.FromArgb(TablePresentationColor.GoldDark);
            Color darkTeal = Color.FromArgb(TablePresentationColor.FeltDeep);
            Color teal = Color.FromArgb(TablePresentationColor.FeltTop);
            // Won and Lost share gold tones and Draw and Ended share teal, so the shape drawn
            // below is what tells each pair apart.
            bool warm = Outcome is TableOutcome.Won or TableOutcome.Lost;
            canvas.FillColor = warm ? darkGold : teal;
            canvas.FillCircle(centerX, centerY, radius);
            canvas.FillColor = warm ? gold : darkTeal;
            canvas.FillCircle(centerX, centerY, inner);
            if (Outcome == TableOutcome.Lost)
            {
                canvas.SaveState();
                // Clips to the right half of the disc, so a loss shows a disc that is half gold
                // and half teal beneath its star.
                canvas.ClipRectangle(centerX, centerY - radius, radius, radius * 2);
                canvas.FillColor = darkTeal;
                canvas.FillCircle(centerX, centerY, inner);
                canvas.RestoreState();
            }
            // Ended shows only a hollow white ring, about 10.4 units in radius at 64 px, and no
            // star.
            if (Outcome == TableOutcome.Ended)
            {
                canvas.StrokeColor = Colors.White.WithAlpha(0.9f);
                canvas.StrokeSize = 3;
                canvas.DrawCircle(centerX, centerY, radius * 0.36f);
                return;
            }
            PathF star = new();
            // Ten vertices 36 degrees apart alternate between outer points (0.56 of the radius)
            // and inner points (0.24), starting straight up, which forms a five-pointed star.
            for (int i = 0; i < 10; i++)
            {
                float angle = -MathF.PI / 2 + MathF.PI * i / 5;
                float extent = i % 2 == 0 ? radius * 0.56f : radius * 0.24f;
                PointF point = new(centerX + MathF.Cos(angle) * extent, centerY + MathF.Sin(angle) * extent);
                if (i == 0)
                    star.MoveTo(point);
                else
                    star.LineTo(point);
            }
            star.Close();
            // Draw gets an outlined star; every other outcome reaching this point, including Won
            // and Lost, gets a solid white one.
            if (Outcome == TableOutcome.Draw)
            {
                canvas.StrokeColor = Colors.White.WithAlpha(0.9f);
                canvas.StrokeSize = 2.5f;
                canvas.StrokeLineJoin = LineJoin.Round;
                canvas.DrawPath(star);
            }
            else
            {
                canvas.FillColor = Colors.White;
                canvas.FillPath(star);
            }
        }
    }

    private void FireSparks()
    {
        // Rechecks after the delay, because the card may have been hidden, cleared or given
        // another outcome in the meantime, and without a laid-out size there is no centre to burst
        // from.
        if (!IsVisible || _shown is not { Outcome: TableOutcome.Won } || Width <= 0 || Height <= 0)
            return;
        _sparks.Burst(new PointF((float)Width / 2, (float)Height / 2 - 70), Sparks, 34, Environment.TickCount, 230, 240, 1.15);
    }

    private async void Leave()
    {
        // Set before the awaited exit; if Show(null) and then a new result run during the
        // animation, the flag is reset and the check below keeps the reopened card from being
        // hidden.
        _dismissed = true;
        _sparks.Clear();
        await CelebrationMotion.Exit(_card, 0, 14, 280);
        if (_dismissed)
            IsVisible = false;
    }
}
