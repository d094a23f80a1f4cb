/*
 * Produces display text for profile badges: For takes the badges ProfileBadges.For computes for a
 * profile and passes each through Localize. Localize tries fixed ids first, then level-milestone
 * ids, then per-game ids, then tiered family badges, and stops at the first match. A badge that
 * matches none of these keeps its own Name and Description.
 */
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

public static class ProfileBadgeText
{
    public static ProfileBadge[] For(PlayerProfileView profile) =>
        ProfileBadges.For(profile).Select(Localize).ToArray();

    public static ProfileBadge Localize(ProfileBadge badge)
    {
        (string Name, string Description)? literal = badge.Id switch
        {
            "first-game" => (L.Badges_FirstName, L.Badges_FirstDescription),
            "regular" => (L.Badges_RegularName, L.Badges_RegularDescription),
            "winner" => (L.Badges_WinnerName, L.Badges_WinnerDescription),
            "explorer" => (L.Badges_ExplorerName, L.Badges_ExplorerDescription),
            "level-ten" => (L.Badges_ExperiencedName, L.Badges_ExperiencedDescription),
            _ => null,
        };
        var value = literal;
        if (value is null)
        {
            // Milestone ids are the approval prefix plus the level written in invariant digits, so
            // a level's id compares equal whatever the UI culture is.
            var milestone = LevelMilestones.All.FirstOrDefault(a => badge.Id == ProfileBadges.LevelApprovalPrefix
                + a.Level.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (milestone is not null)
                value = (GrowthProgressText.Title(milestone), L.Badges_LevelDescription(milestone.Level));
        }
        if (value is null && badge.Id.StartsWith(ProfileBadges.PositiveFamily + "-", StringComparison.Ordinal))
            value = (L.Badges_GameName(GameDisplayName.ForCode(badge.Id[5..])), L.Badges_GameDescription);
        // Only tiers 1 to 4 with a non-negative target are named. Tier 4 falls to the default arm
        // and reads as diamond, and an unknown Family leaves value null.
        if (value is null && badge.Tier is >= 1 and <= 4 && badge.Target >= 0)
        {
            var tier = badge.Tier switch
            {
                1 => L.Badges_Bronze,
                2 => L.Badges_Silver,
                3 => L.Badges_Gold,
                _ => L.Badges_Diamond,
            };
            value = badge.Family switch
            {
                ProfileBadges.HumanFamily => (L.Badges_TierName(L.Badges_Journey, tier),
                    L.Badges_JourneyGoal(badge.Target)),
                ProfileBadges.WinnerFamily => (L.Badges_TierName(L.Badges_Victories, tier),
                    L.Badges_VictoriesGoal(badge.Target)),
                ProfileBadges.VarietyFamily => (L.Badges_TierName(L.Badges_Variety, tier),
                    L.Badges_VarietyGoal(badge.Target)),
                _ => null,
            };
        }
        // The with expression returns a copy carrying the localized text and leaves the input
        // badge unchanged.
        return value is { } text ? badge with { Name = text.Name, Description = text.Description } : badge;
    }
}
