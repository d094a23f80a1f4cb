namespace Alsatix.Presentation;

/// <summary>The GrowthDisplayInfo.Kind values of growth missions.</summary>
public static class GrowthMissionKinds
{
    public const string DailyMatches = "DailyMatches";
    public const string DailyWins = "DailyWins";
    public const string DailyGiftGames = "DailyGiftGames";
    public const string DailyGames = "DailyGames";
    public const string DailyXp = "DailyXp";
    public const string DailyLogin = "DailyLogin";
    public const string DailyPaidActivity = "DailyPaidActivity";
    public const string WeeklyGame = "WeeklyGame";
    public const string WeeklyXp = "WeeklyXp";
    public const string TrailCheckpoint = "TrailCheckpoint";
}
