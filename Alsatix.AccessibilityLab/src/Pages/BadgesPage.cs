/*
 * Shows the player's badges under a localized header and refreshes the badge collection from the
 * current profile each time Render runs.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class BadgesPage : GrowthPage
{
    private readonly BadgeCollection _badges = new();

    public BadgesPage()
        : base(L.Badges_PageTitle)
    {
        Body.Add(GrowthVisual.Header(L.Badges_Heading, L.Badges_Help, null));
        Body.Add(_badges);
    }

    protected override void Render() => _badges.Set(Model.Profile);
}
