/*
 * Defines the accepted online Jackaroo rule-version strings and the records that describe a move.
 */
namespace Alsatix.Contracts;

public static class OnlineJackarooRules
{
    public const string BasicVersion = "jackaroo-basic-teams-v1";
    public const string BasicQuickVersion = "jackaroo-basic-quick-teams-v1";
    public const string ComplexVersion = "jackaroo-complex-teams-v1";
    public const string ComplexQuickVersion = "jackaroo-complex-quick-teams-v1";
    public const string DuelVersion = "jackaroo-duel-v1";

    /// <summary>
    /// Matching is exact and case-sensitive against the five constants. Any other string, including
    /// null, returns false.
    /// </summary>
    public static bool Supports(string version) => version is BasicVersion or BasicQuickVersion or ComplexVersion or ComplexQuickVersion or DuelVersion;
}

public sealed record JackarooPlay(int CardId, JackarooPlayKind Kind, int Token=-1, int Steps=0, int OtherToken=-1, int OtherSteps=0, bool UseShortcut=false, bool OtherUseShortcut=false);

/// <summary>
/// Play defaults to null, so an action can be built from its kind alone.
/// </summary>
public sealed record JackarooAction(JackarooActionKind Kind, JackarooPlay? Play=null);
