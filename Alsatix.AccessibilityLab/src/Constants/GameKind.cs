namespace Alsatix.AccessibilityLab;

/// <summary>The card games whose faces have their own packaged set.</summary>
internal enum GameKind
{
    NinetyNine
}
