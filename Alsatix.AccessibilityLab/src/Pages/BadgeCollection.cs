/*
 * Shows a profile's badges as a summary line above a list of cards. Set turns the profile into
 * badge entries, counts the earned ones for the summary and passes them, sorted, to a GrowthList
 * keyed by badge Id. That list builds a BadgeCard with BuildCard and fills it through
 * BadgeCard.Set. A null profile clears the summary and hands the list an empty sequence.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

internal sealed class BadgeCollection : VerticalStackLayout
{
    private readonly GrowthList<ProfileBadge> _rows;
    private readonly Label _summary = GameStyle.Label(string.Empty, 16, GameStyle.Muted);
    public BadgeCollection()
    {
        Spacing = 10;
        Add(_summary);
        // The list is given three callbacks: a key taken from the badge Id, a factory that makes
        // an empty card, and an updater that casts the view back to BadgeCard and fills it.
        _rows = new GrowthList<ProfileBadge>(item => item.Id, BuildCard, (view, item) => ((BadgeCard)view).Set(item));
        Add(_rows);
    }

    public void Set(PlayerProfileView? profile)
    {
        var badges = profile == null ? [] : ProfileBadgeText.For(profile);
        // The summary counts earned badges against all badges, so 3 earned out of 8 passes (3, 8)
        // to the localized text.
        _summary.Text = profile == null ? string.Empty : L.Badges_Summary(badges.Count(badge => badge.Earned), badges.Length);
        // Because true sorts above false in a descending sort, badges with a tier come first, then
        // badges are grouped by family, then ordered by ascending tier within a family.
        _rows.Sync(badges.OrderByDescending(badge => badge.Tier > 0).ThenBy(badge => badge.Family).ThenBy(badge => badge.Tier));
    }

    private static View BuildCard(ProfileBadge badge) => new BadgeCard();
    private sealed class BadgeCard : ContentView
    {
        private readonly Label name = GameStyle.Label(string.Empty, 20, null, true), detail = GameStyle.Label(string.Empty, 15, GameStyle.Muted);
        private readonly ProgressBar progress = new() { HeightRequest = 6, ProgressColor = GameStyle.Teal };
        private readonly Image art = GrowthVisual.Art(AlsatixAssets.Growth.MedallionSkull, 54);
        public BadgeCard()
        {
            var layout = new Grid { ColumnSpacing = 12 };
            layout.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            layout.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            layout.Add(art);
            layout.Add(new VerticalStackLayout { Spacing = 6, Children = { name, detail, progress } }, 1, 0);
            Content = GrowthVisual.Card(layout, 12);
        }

        public void Set(ProfileBadge badge)
        {
            // A tier of zero or less shows the skull medallion. Tier 2 builds MedallionRoot
            // followed by "2" and then ArtExtension.
            art.Source = (badge.Tier <= 0
                ? AlsatixAssets.Growth.MedallionSkull
                : $"{AlsatixAssets.Growth.MedallionRoot}{badge.Tier}{AlsatixAssets.Growth.ArtExtension}");
            // Tiers 1, 2 and 3 get bronze, silver and gold bars. Every other tier keeps teal.
            progress.ProgressColor = badge.Tier switch { 1 => Microsoft.Maui.Graphics.Color.FromArgb(AlsatixAssets.GameColors.Bronze), 2 => Microsoft.Maui.Graphics.Color.FromArgb(AlsatixAssets.GameColors.Silver), 3 => GameStyle.Gold, _ => GameStyle.Teal };
            name.Text = badge.Earned ? L.Badges_Earned(badge.Name) : badge.Name;
            detail.Text = L.Badges_Progress(badge.Description, badge.Progress, badge.Target);
            // The bar's fill is the progress-to-target ratio, so progress 3 of target 10 gives
            // 0.3.
            progress.Progress = (double)badge.Progress / badge.Target;
            art.Opacity = badge.Earned ? 1 : 0.4;
            // This runs after detail.Text is set so that screen readers describe the bar with the
            // same progress text the card shows.
            SemanticProperties.SetDescription(progress, detail.Text);
        }
    }
}
