/*
 * Immutable record gathering room and membership progress, day and week end times, point totals
 * and arrays of tasks, standings, rewards and stock.
 */
namespace Alsatix.Contracts;

/// <summary>
/// The three trailing members default to null, so constructor calls may omit them.
/// </summary>
public sealed record CouncilProgressSnapshot(
    string PolicyVersion,
    CouncilLevelProgress Room,
    CouncilLevelProgress Membership,
    DateTimeOffset DayEndsAt,
    DateTimeOffset WeekEndsAt,
    long TodayPoints,
    long WeekPoints,
    CouncilTaskProgress[] Tasks,
    CouncilClubStanding[] ClubRanking,
    CouncilProgressReward[] Rewards,
    CouncilGiftStock[] Bag,
    CouncilOwnerRewards? OwnerRewards = null,
    CouncilClubWeek? ClubWeek = null,
    CouncilCooperation? Cooperation = null
);
