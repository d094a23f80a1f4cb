namespace Alsatix.Presentation;

/// <summary>The phases of the council's tic-tac-toe game.</summary>
public static class CouncilTicTacToePhases
{
    public const string Registration = "Registration";
    public const string Playing = "Playing";
    public const string Won = "Finished";
}
