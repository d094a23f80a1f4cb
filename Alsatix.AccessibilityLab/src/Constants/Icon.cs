namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids of fixed page buttons.</summary>
public static class Icon
{
    public const string Fixed = "CouncilEditorRetry";
    public const string Rules = "Help.Rules";
}
