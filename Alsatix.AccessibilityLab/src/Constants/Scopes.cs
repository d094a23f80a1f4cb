namespace Alsatix.AccessibilityLab;

/// <summary>Keyboard region key of a table's top bar.</summary>
internal static class Scopes
{
    public const string Top = "top";
}
