namespace Alsatix.Presentation;

/// <summary>The phases of the council's live games that the play cues follow.</summary>
public static class ActivityPhase
{
    public const string Waiting = "Registration";
    public const string Open = "Playing";
    public const string Spying = "Describing";
    public const string Finished = "Finished";
}
