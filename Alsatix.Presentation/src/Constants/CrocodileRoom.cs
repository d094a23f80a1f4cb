namespace Alsatix.Presentation;

/// <summary>The phases of the council's crocodile game.</summary>
public static class CrocodileRoom
{
    public const string Registration = "Registration";
    public const string Live = "Playing";
    public const string Finished = "Finished";
}
