/*
 * Shows incoming gifts as animated banners in a lane of two stacked slots, and holds further gifts
 * in a bounded queue until a slot frees up. Callers use Show to add to a gift's count, ShowAdjust
 * to set an absolute total, Close to drop one gift and Wipe to drop everything; all of these work
 * on the shared _places array and _queue list. A gift whose key already has a visible banner
 * updates that banner instead of opening another one. Each banner carries an expiry time. A 250 ms
 * dispatcher timer, started on demand, sends expired banners through Take, which animates them
 * out, frees the slot and promotes the oldest queued gift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using CoreText = ada.ctq;
using UiText = Alsatix.Localization.UiText;

namespace Alsatix.AccessibilityLab.Controls;

internal sealed class GiftLaneView : Grid
{
    /// <summary>
    /// Number of banner slots. Slot 0 is placed in grid row 1 and slot 1 in row 0, so the first
    /// banner sits lower in the bottom-aligned lane.
    /// </summary>
    public const int Places = 2;
    /// <summary>
    /// Most gifts the queue holds; once full, the oldest entry is dropped to make room.
    /// </summary>
    public const int Waiting = 12;
    /// <summary>
    /// How long a banner stays after it appears or after its count last changes.
    /// </summary>
    public static readonly TimeSpan Life = TimeSpan.FromSeconds(3.4);

    /// <summary>
    /// Optional callback that receives the banner artwork and the gift tier; it is invoked only for
    /// tiers above zero.
    /// </summary>
    private readonly Action<VisualElement, int>? _burst;
    private readonly Banner?[] _places = new Banner?[Places];
    private readonly List<GiftArrival> _queue = new();
    /// <summary>
    /// Null whenever no timer is running; StartClock and Tick rely on this so that only one timer
    /// exists at a time.
    /// </summary>
    private IDispatcherTimer? _clock;

    public GiftLaneView(Action<VisualElement, int>? burst = null)
    {
        _burst = burst;
        RowSpacing = 8;
        // Input and accessibility are both turned off for the lane and its children, so banners
        // take no taps and are hidden from screen readers.
        InputTransparent = true;
        CascadeInputTransparent = true;
        HorizontalOptions = LayoutOptions.Start;
        VerticalOptions = LayoutOptions.End;
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        AutomationProperties.SetExcludedWithChildren(this, true);
        AutomationProperties.SetIsInAccessibleTree(this, false);
    }

    /// <summary>
    /// Merges into a live banner by adding. Example: a banner showing 5 receiving a gift of
    /// quantity 3 shows 8, and its expiry resets to now plus Life.
    /// </summary>
    public void Show(GiftArrival gift)
    {
        var existing = Find(gift.Key);
        if (existing is not null)
        {
            existing.SetCount(existing.Total + gift.Quantity);
            StartClock();
            return;
        }

        ShowBanner(gift, gift.Quantity);
    }

    /// <summary>
    /// Sets an absolute total rather than adding to it; totals of zero or below are ignored
    /// entirely.
    /// </summary>
    public void ShowAdjust(GiftArrival gift, long total)
    {
        if (total <= 0)
        {
            return;
        }

        var existing = Find(gift.Key);
        if (existing is not null)
        {
            if (existing.Total != total)
            {
                existing.SetCount(total);
            }

            StartClock();
            return;
        }

        // A queued entry takes the total as its new quantity, replacing it, whereas the queue
        // merge in ShowBanner adds.
        var pending = _queue.FindIndex(entry => entry.Key == gift.Key);
        if (pending >= 0)
        {
            _queue[pending] = _queue[pending] with { Quantity = total };
            return;
        }

        ShowBanner(gift, total);
    }

    public void Close(string key)
    {
        _queue.RemoveAll(entry => entry.Key == key);

        for (var i = 0; i < Places; i++)
        {
            // Banners already leaving are skipped so Take is not started twice for the same one.
            if (_places[i] is { Leaving: false } placed && placed.Key == key)
            {
                // The task is discarded; Take logs its own animation faults and finishes the
                // removal on its own.
                _ = Take(i, placed);
            }
        }
    }

    /// <summary>
    /// Removes everything at once without exit animations. A Take already in flight later finds its
    /// slot no longer holds its banner and leaves the slot alone.
    /// </summary>
    public void Wipe()
    {
        _queue.Clear();
        _clock?.Stop();
        _clock = null;
        for (var i = 0; i < Places; i++)
        {
            if (_places[i] is { } placed)
            {
                placed.CancelAnimations();
                Children.Remove(placed);
                _places[i] = null;
            }
        }
    }

    /// <summary>
    /// Leaving banners are ignored, so a gift arriving while its banner falls away opens a new
    /// banner or queue entry instead of reviving the old one.
    /// </summary>
    private Banner? Find(string key) =>
        _places.FirstOrDefault(b => b is not null && !b.Leaving && b.Key == key);

    private void ShowBanner(GiftArrival gift, long quantity)
    {
        // When both places are taken the newcomer waits its turn instead of landing
        // on top of the one already on screen.
        var free = Array.FindIndex(_places, b => b is null);
        // Only an empty slot counts as free; a slot whose banner is still leaving stays occupied
        // until Take removes it.
        if (free < 0)
        {
            var pending = _queue.FindIndex(entry => entry.Key == gift.Key);
            if (pending >= 0)
            {
                // A repeat of a queued gift adds to that entry, so the queue never holds two
                // entries with the same key from this path.
                _queue[pending] = _queue[pending] with { Quantity = _queue[pending].Quantity + quantity };
                return;
            }

            // Example: with 12 entries queued and a new key arriving, the entry at index 0 is
            // removed and the newcomer appended, leaving 12.
            if (_queue.Count >= Waiting)
            {
                _queue.RemoveAt(0);
            }

            _queue.Add(gift with { Quantity = quantity });
            return;
        }

        var banner = new Banner(gift, quantity);
        _places[free] = banner;
        // Places the banner in column 0 at row 1 for slot 0 and row 0 for slot 1.
        this.Add(banner, 0, 1 - free);
        banner.FadeAndRise(Sign());

        if (gift.Tier > 0)
        {
            // Delayed so the burst lands while the banner is on screen instead of behind
            // it, and so bursts from a few seconds apart read as separate moments rather
            // than one confetti cannon.
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(CelebrationMotion.Reduced ? 0 : 260),
                () =>
                {
                    // Skips the burst if Wipe or Take removed the banner during the delay.
                    if (banner.Parent == this)
                        _burst?.Invoke(banner.ArtView, gift.Tier);
                });
        }

        StartClock();
    }

    /// <summary>
    /// Returns 1 in right-to-left layout and -1 otherwise; FadeAndRise multiplies it by 260 to get
    /// the horizontal entry offset.
    /// </summary>
    private double Sign() =>
        ((IVisualElementController)this).EffectiveFlowDirection.HasFlag(EffectiveFlowDirection.RightToLeft) ? 1 : -1;

    private void StartClock()
    {
        if (_clock is not null)
        {
            return;
        }

        _clock = Dispatcher.CreateTimer();
        _clock.Interval = TimeSpan.FromMilliseconds(250);
        _clock.Tick += Tick;
        _clock.Start();
    }

    /// <summary>
    /// Setting Leaving first keeps Find, Close and Tick away from this banner while its exit
    /// animation runs.
    /// </summary>
    private async Task Take(int place, Banner banner)
    {
        banner.Leaving = true;
        try
        {
            await banner.Fall();
        }
        catch (Exception ex)
        {
            // An animation failure is recorded, and the banner is still removed so its slot gets
            // freed.
            AppFaultLog.Record(CoreText.zc(), ex);
        }

        Children.Remove(banner);
        // This check stops the slot from being set to null when Wipe has already cleared it and a
        // newcomer may have taken it since.
        if (_places[place] == banner)
        {
            _places[place] = null;
        }

        // One queued gift is promoted per freed slot, oldest first, through the same placement
        // path as a fresh gift.
        if (_queue.Count > 0)
        {
            var next = _queue[0];
            _queue.RemoveAt(0);
            ShowBanner(next, next.Quantity);
        }
    }

    /// <summary>
    /// Compares against UtcNow, the same clock Banner uses to set Until.
    /// </summary>
    private void Tick(object? sender, EventArgs e)
    {
        var now = DateTimeOffset.UtcNow;
        for (var i = 0; i < Places; i++)
        {
            var banner = _places[i];
            if (banner is not null && !banner.Leaving && banner.Until <= now)
            {
                _ = Take(i, banner);
            }
        }

        // Leaving banners still occupy their slots, so the timer keeps running until every pending
        // Take has removed its banner.
        if (_places.All(b => b is null) && _queue.Count == 0)
        {
            _clock?.Stop();
            _clock = null;
        }
    }

    private sealed class Banner : Grid
    {
        /// <summary>
        /// Vertical offset shared by the frame's top margin and the artwork's upward translation,
        /// so the art stands this far above the frame.
        /// </summary>
        private const double Rise = 16;

        /// <summary>
        /// The count label is created here; its font, margin and shadow are applied in the
        /// constructor.
        /// </summary>
        private readonly Label _count = GameStyle.Label(CoreText.an(), 30, Color.FromArgb(CoreText.Zu()), true);
        private readonly Image _art;
        private readonly Microsoft.Maui.Controls.Shapes.Ellipse _glow;

        public string Key { get; }
        public long Total { get; private set; }

        /// <summary>
        /// Set by Take. It ends the glow's repeat and hides the banner from Find, Close and Tick.
        /// </summary>
        public bool Leaving { get; set; }

        /// <summary>
        /// Expiry time checked by Tick; it is reset by the constructor and by SetCount.
        /// </summary>
        public DateTimeOffset Until { get; private set; }

        // What a burst falls from: the artwork itself, so the cannon is unmistakably
        // where the gift came out of rather than a decorative edge of the lane.
        public VisualElement ArtView => _art;

        public Banner(GiftArrival gift, long count)
        {
            Key = gift.Key;
            InputTransparent = true;
            CascadeInputTransparent = true;
            IsClippedToBounds = false;

            _art = new Image
            {
                Source = gift.Art,
                WidthRequest = 70,
                HeightRequest = 70,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            _glow = new Microsoft.Maui.Controls.Shapes.Ellipse
            {
                WidthRequest = 76,
                HeightRequest = 76,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Opacity = 0.9,
                Fill = new RadialGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(CoreText.EW()), 0.0f),
                    new GradientStop(Color.FromArgb(CoreText.Zy()), 0.6f),
                    new GradientStop(Colors.Transparent, 1.0f)
                })
            };

            // Holds the glow behind the artwork, with the image added second so it draws on top.
            // Clipping is off so the raised art and the growing glow are not cut off.
            var art = new Grid
            {
                WidthRequest = 70,
                HeightRequest = 50,
                TranslationY = -Rise,
                IsClippedToBounds = false
            };
            art.Add(_glow);
            art.Add(_art);

            // The ring colour has one value for tier 2 and another for every other tier.
            var avatar = new Border
            {
                WidthRequest = 42,
                HeightRequest = 42,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.Ellipse(),
                StrokeThickness = 2,
                Stroke = gift.Tier == 2 ? Color.FromArgb(CoreText.Zu()) : Color.FromArgb(CoreText.jo()),
                Padding = 0,
                Content = new Image
                {
                    Source = gift.Avatar,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 40,
                    HeightRequest = 40
                }
            };

            var sender = GameStyle.Label(gift.Sender, 14, Color.FromArgb(CoreText.ZY()), true);
            // The recipient is appended after a separator only when it is non-empty; otherwise
            // only the gift name shows.
            var link = GameStyle.Label(
                gift.Recipient.Length > 0 ? gift.Gift + CoreText.CH() + gift.Recipient : gift.Gift,
                12, Color.FromArgb(CoreText.eO()), false);
            // Both text lines are held to one line and 128 units wide, so long names truncate at
            // the tail instead of widening the card.
            foreach (var line in new[] { sender, link })
            {
                line.MaxLines = 1;
                line.LineBreakMode = LineBreakMode.TailTruncation;
                line.MaximumWidthRequest = 128;
            }
            var who = new VerticalStackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { sender, link } };

            _count.FontFamily = CoreText.Eo();
            _count.VerticalOptions = LayoutOptions.Center;
            _count.Margin = new Thickness(2, 0, 0, 0);
            _count.Shadow = new Shadow
            {
                Brush = Color.FromArgb(CoreText.ZZ()),
                Opacity = 0.9f,
                Radius = 4,
                Offset = new Point(0, 2)
            };

            var card = new Grid
            {
                ColumnSpacing = 8,
                Padding = new Thickness(5, 20, 14, 4),
                // The rise starts below the lane's own bounds. Without this the card is
                // cut off as it leaves, which is the same as it never rising at all.
                IsClippedToBounds = false,
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            card.Add(avatar);
            card.Add(who, 1, 0);
            card.Add(art, 2, 0);
            card.Add(_count, 3, 0);

            // The background gradient colours are chosen per tier, with separate pairs for 2, 1
            // and everything else.
            var frame = new Border
            {
                Margin = new Thickness(0, Rise, 0, 0),
                InputTransparent = true,
                StrokeShape = new RoundRectangle { CornerRadius = 30 },
                StrokeThickness = 1.2,
                Stroke = new LinearGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(CoreText.fW()), 0.0f),
                    new GradientStop(Color.FromArgb(CoreText.fN()), 1.0f)
                }, new Point(0, 0), new Point(1, 1)),
                Background = new LinearGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(gift.Tier switch
                    {
                        2 => CoreText.ZV(),
                        1 => CoreText.Zv(),
                        _ => CoreText.ZW()
                    }), 0.0f),
                    new GradientStop(Color.FromArgb(gift.Tier switch
                    {
                        2 => CoreText.Zw(),
                        1 => CoreText.ZX(),
                        _ => CoreText.Zx()
                    }), 1.0f)
                }, new Point(0, 0.5), new Point(1, 0.5)),
                Shadow = GameStyle.Lift(Microsoft.Maui.Graphics.Colors.Black, 0.45f, 14, new Point(0, 4))
            };
            Add(frame);
            Add(card);

            Total = count;
            _count.Text = Figure(count);
            // Expiry is set at construction, so the lifetime counts from when the banner is
            // placed.
            Until = DateTimeOffset.UtcNow + Life;
        }

        /// <summary>
        /// Formats a fixed prefix followed by the number using the UI culture.
        /// </summary>
        private static string Figure(long count) =>
            string.Create(UiText.Culture, $"{CoreText.FE()}{count}");

        /// <summary>
        /// The entry motion is delegated to CelebrationMotion. The extra pops run only when reduced
        /// motion is off, and the returned task covers only the entry animation.
        /// </summary>
        public Task FadeAndRise(double sign)
        {
            var fade = CelebrationMotion.Enter(this, sign * 260, 0, 320);

            if (!CelebrationMotion.Reduced)
            {
                // Starting values match where each animation begins, so nothing shows at full size
                // before the first frame.
                _art.Scale = 0.4;
                _art.Rotation = -14;
                _count.Scale = 0;

                // Overshoots 1.0 and settles back, so the figure lands with a pop
                // rather than a plain fade.
                new Animation(value => _art.Scale = value, 0.4, 1.0, Easing.SpringOut)
                    .Commit(_art, "gift-art-pop", 16, 620);
                new Animation(value => _art.Rotation = value, -14.0, 0.0, Easing.CubicOut)
                    .Commit(_art, "gift-art-turn", 16, 520);

                // A lasting glow behind the artwork, breathing between two scales
                // while the gift is on screen.
                new Animation(value => _glow.Scale = value, 0.7, 1.15, Easing.SinInOut)
                    .Commit(_glow, "gift-glow", 16, 1400, repeat: () => !Leaving);
                new Animation(value => _count.Scale = value, 0.0, 1.0, Easing.SpringOut)
                    .Commit(_count, "gift-count-pop", 16, 420);
            }

            return fade;
        }

        /// <summary>
        /// Refreshing Until restarts the full lifetime, so a gift that keeps arriving keeps its
        /// banner on screen.
        /// </summary>
        public void SetCount(long total)
        {
            Total = total;
            _count.Text = Figure(total);
            Until = DateTimeOffset.UtcNow + GiftLaneView.Life;

            if (CelebrationMotion.Reduced)
            {
                return;
            }

            // A visible bump, so a raised count is noticed.
            _count.CancelAnimations();
            new Animation(value => _count.Scale = value, 1.75, 1, Easing.SpringOut)
                .Commit(_count, "gift-count-bump", 16, 360);
            new Animation(value => _art.Scale = value, 1.18, 1, Easing.CubicOut)
                .Commit(_art, "gift-art-bump", 16, 260);
        }

        /// <summary>
        /// The repeating glow is stopped explicitly, because its repeat check would only end it at
        /// the end of a 1400 ms cycle.
        /// </summary>
        public Task Fall()
        {
            _glow.AbortAnimation("gift-glow");
            return CelebrationMotion.Exit(this, 0, -14, 240);
        }
    }
}
