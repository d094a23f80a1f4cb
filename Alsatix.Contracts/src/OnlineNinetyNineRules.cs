namespace Alsatix.Contracts;

/// <summary>Compatibility identifiers for online Ninety-Nine versions.</summary>
public static class OnlineNinetyNineRules
{
    public const string Version = "ninety-nine-v1";
    public const string ExactLimitVersion = "ninety-nine-v2";

    /// <summary>Current desktop rule set.</summary>
    public const string Current = "ninety-nine-v2";

    public static bool Supports(string version) => version is Version or ExactLimitVersion;

    /// <summary>Only v2 may legally make the total equal 100 when leaving the limit.</summary>
    public static bool LeavingLimitIsFree(string version) => version == ExactLimitVersion;
}
