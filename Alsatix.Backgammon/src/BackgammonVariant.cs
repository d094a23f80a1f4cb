namespace Alsatix.Backgammon;

/// <summary>Which ruleset a match runs under.</summary>
public enum BackgammonVariant
{
    Standard,
    Mahbusa,
    ThirtyOne,
}
