namespace Alsatix.AccessibilityLab.Controls;

/// <summary>The automation ids and animation names table controls share.</summary>
internal static class AppAction
{
    public const string NextRound = "NextRound";
    public const string EstimationRoundOpen = "EstimationRoundOpen";
    public const string DieAt = "FarkleDie";
}
