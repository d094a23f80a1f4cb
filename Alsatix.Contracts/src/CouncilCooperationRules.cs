/*
 * Holds fixed cooperation targets and maps a council's points to a trophy tier and its display
 * name, alongside the record carrying one cooperation period's totals, goals and trophies.
 */
namespace Alsatix.Contracts;

public static class CouncilCooperationRules
{
public const long MemberCap = 2000;
public static System.Collections.Generic.IReadOnlyList<long> TeamTargets { get; } = System.Array.AsReadOnly(new long[]{1000,3000,7000});
public static System.Collections.Generic.IReadOnlyList<long> PersonalTargets { get; } = System.Array.AsReadOnly(new long[]{100,300,700});
/// <summary>
/// The thresholds match TeamTargets, inclusive at the lower end: 999 gives 0, 1000 gives 1, 2999
/// gives 1, and 7000 or more gives 3; negative points give 0.
/// </summary>
public static int Tier(long points) => points<1000?0:points<3000?1:points<7000?2:3;
/// <summary>
/// Any tier outside 1 to 3, including 0 from Tier, falls to the default name.
/// </summary>
public static string Name(int tier) => tier switch{1=>"كأس البداية",2=>"كأس الصحبة",3=>"كأس التآلف",_=>"بداية الرحلة"};
}
public sealed record CouncilCooperation(System.DateTimeOffset StartsAt,System.DateTimeOffset EndsAt,long Points,long Contribution,int Contributors,CouncilCooperativeGoal[] Goals,CouncilTrophy[] Trophies,long TrophyCount);
