namespace Alsatix.Presentation;

/// <summary>The outcomes of the council's Spy game.</summary>
public static class CouncilSpyOutcomes
{
    public const string CitizensWon = "citizens_won";
    public const string SpiesWon = "spies_won";
    public const string Draw = "draw";
    public const string Expired = "expired";
}
