namespace Alsatix.Localization;

/// <summary>
/// One test against an integer, optionally taken modulo first: the value must
/// lie within Min and Max, or outside them when Not is set.
/// </summary>
public sealed record PluralTest(long? Modulo, long Min, long Max, bool Not = false)
{
    public bool Matches(long count)
    {
        long r = Modulo is { } m ? count % m : count;
        return (r >= Min && r <= Max) != Not;
    }
}

/// <summary>
/// One CLDR category and the groups of tests that select it.
/// </summary>
public sealed record PluralRule(string Category, PluralTest[][] Any);
