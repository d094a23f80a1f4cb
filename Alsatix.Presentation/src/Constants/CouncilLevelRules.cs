namespace Alsatix.Contracts;

/// <summary>The date format of the council's daily and weekly reward ids.</summary>
public static class CouncilLevelRules
{
    public const string DayFormat = "yyyy-MM-dd";
}
