/*
 * Records for one week's ranking: ranked entries between start and end times, plus the viewing
 * player's own entry.
 */
using System;
using System.Collections.Generic;

namespace Alsatix.Contracts;

public sealed record GrowthLeaderboardEntry(
	int Rank, Guid PlayerId, string DisplayName, string AvatarId, int Level, long WeeklyXp);
public sealed record GrowthLeaderboard(
	DateTimeOffset StartsAt, DateTimeOffset EndsAt,
	IReadOnlyList<GrowthLeaderboardEntry> Entries, GrowthLeaderboardEntry Viewer);
