namespace Alsatix.Presentation;

/// <summary>The repeat modes of a council's media (CouncilMediaSnapshot.Repeat).</summary>
public static class CouncilMediaRepeatModes
{
    public const string Off = "off";
    public const string One = "one";
    public const string All = "all";
}
