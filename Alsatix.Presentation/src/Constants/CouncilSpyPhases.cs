namespace Alsatix.Presentation;

/// <summary>The phases of the council's Spy game.</summary>
public static class CouncilSpyPhases
{
    public const string Registration = "Registration";
    public const string Describing = "Describing";
    public const string Voting = "Voting";
    public const string Settled = "Finished";
}
