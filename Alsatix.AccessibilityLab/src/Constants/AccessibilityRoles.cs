namespace Alsatix.AccessibilityLab;

/// <summary>Keyboard region keys that the Windows keyboard session jumps to or treats apart.</summary>
internal static class AccessibilityRoles
{
    public const string Page = "page";
    public const string RoundTimings = "round-timings";
    public const string RoundShot = "round-shot";
    public const string Current = "current";
    public const string Options = "options";
    public const string Settings = "settings";
}
