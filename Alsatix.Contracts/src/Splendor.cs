/*
 * Holds the Splendor rules version check and the plain records for moves, actions, cards and
 * nobles.
 */
namespace Alsatix.Contracts;

public static class OnlineSplendorRules
{
    public const string Version = "splendor-v1";
    /// <summary>
    /// Exact, case-sensitive string equality, so any other version is unsupported.
    /// </summary>
    public static bool Supports(string version) => version == Version;
}

/// <summary>
/// Omitted fields default to -1 for card and noble ids, level 0 and null tokens.
/// </summary>
public sealed record SplendorMove(SplendorMoveKind Kind, int CardId = -1, int Level = 0, int[]? Tokens = null, int NobleId = -1);

public sealed record SplendorAction(SplendorActionKind Kind, SplendorMove? Play = null);

public sealed record SplendorCard(int Id, int Level, int Bonus, int Points, int[] Cost);

public sealed record SplendorNoble(int Id, int[] Cost, int Points = 3);
