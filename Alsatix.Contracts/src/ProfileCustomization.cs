using System.Linq;
using System.Globalization;

namespace Alsatix.Contracts;

/// Ordered title and badge rules. Client and server both call this so saved
/// selections cannot drift into owner-only or forged decorations.
public static class ProfileCustomization
{
    public static string TitleId(int level)=>"level:"+level.ToString(CultureInfo.InvariantCulture);

    public static bool CanUseTitle(string id,int level)=>id is "auto" or "none"||LevelMilestones.All.Any(m=>TitleId(m.Level)==id&&m.Level<=level);

    public static string? Title(string id,int level)=>id switch
    {
        "none"=>null,
        "auto" or null=>LevelMilestones.Current(level)?.Title,
        _=>LevelMilestones.All.FirstOrDefault(m=>TitleId(m.Level)==id&&m.Level<=level)?.Title
    };

    public static ProfileBadge[] Featured(PlayerProfileView profile)
    {
        var earned=ProfileBadges.For(profile).Where(b=>b.Earned).ToDictionary(b=>b.Id);
        return(profile.FeaturedBadgeIds??[])
            .Distinct()
            .Take(3)
            .Where(earned.ContainsKey)
            .Select(id=>earned[id])
            .ToArray();
    }
}
