namespace Alsatix.AccessibilityLab;

/// <summary>Preference keys of the domino entry options.</summary>
public static class ReleaseFlags
{
    public const string DominoPlayersPrefKey = "domino_players";
    public const string AllFivesPrefKey = "domino_all_fives";
}
