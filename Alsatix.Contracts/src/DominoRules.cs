namespace Alsatix.Contracts;

// Identifies a domino rules snapshot. Older snapshots stay supported so that existing rooms keep
// their rules. All-fives snapshots after the legacy one play to 31 and score pips divided by five.
public static class DominoRules
{
    public const string Version = "domino-double6-loss100-v1";
    // A player loses a round only after this score is reached or passed.
    public const int EliminationScore = 100;
    // Historical storage/client identity. Existing finished rooms must keep resolving here forever.
    public const string LegacyAllFivesVersion = "domino-all-fives-100-v1";
    public const string PreviousAllFivesVersion = "domino-all-fives-unit31-v2";
    // Previous domino-all-fives-four-first-v3 snapshot can still appear in already-open rooms.
    public const string PreviousFourFirstVersion = "domino-all-fives-four-first-v3";
    // Previous domino-all-fives-four-open-v4 snapshot can still appear in already-open rooms.
    public const string PreviousFourOpenVersion = "domino-all-fives-four-open-v4";
    // Previous domino-all-fives-round31-v5 snapshot can still appear in already-open rooms.
    public const string PreviousRound31Version = "domino-all-fives-round31-v5";
    public const string AllFivesVersion = "domino-all-fives-open-draw-v6";
    public const int TargetScore = 31;
    public const int NextRoundDelaySeconds = 8;

    public static bool IsAllFives(string version)
        => version is AllFivesVersion or PreviousRound31Version or PreviousFourOpenVersion or PreviousFourFirstVersion
            or PreviousAllFivesVersion or LegacyAllFivesVersion;

    public static bool FourFirst(string version)
        => version is AllFivesVersion or PreviousRound31Version or PreviousFourOpenVersion or PreviousFourFirstVersion;

    public static bool FourOpen(string version)
        => version is AllFivesVersion or PreviousRound31Version or PreviousFourOpenVersion;

    public static bool RoundThirtyOne(string version)
        => version is AllFivesVersion or PreviousRound31Version;

    public static bool OpeningDraws(string version)
        => version == AllFivesVersion;

    public static bool Supports(string version) => version == Version || IsAllFives(version);
    public static int WinningTarget(string version)
        => IsAllFives(version) && version != LegacyAllFivesVersion ? TargetScore : EliminationScore;
    public static int FivesPoints(int scoringPips, string version)
        => !IsAllFives(version) || version == LegacyAllFivesVersion ? scoringPips : scoringPips / 5;

    // Every immutable snapshot accepted by normal room joins and client diagnostics. This is not
    // a menu actually available for a new match.
    public static IReadOnlyList<string> AllVersions { get; } =
        [Version, AllFivesVersion, PreviousRound31Version, PreviousFourOpenVersion, PreviousFourFirstVersion,
            PreviousAllFivesVersion, LegacyAllFivesVersion];
}
