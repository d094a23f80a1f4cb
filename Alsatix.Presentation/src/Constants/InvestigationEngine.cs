namespace Alsatix.Presentation;

/// <summary>The refusal codes of the investigation engine (InvestigationResult.Reason).</summary>
public static class InvestigationEngine
{
    public const string RefusePassive = "PassiveTool";
    public const string RefuseTooLate = "TooLate";
    public const string RefuseEmptyDeck = "EmptyDeck";
    public const string RefuseAccusationOnly = "AccusationOnly";
    public const string RefuseObstructed = "Obstructed";
    public const string RefuseBlackout = "Blackout";
    public const string RefuseAccused = "AlreadyAccused";
    public const string RefuseAttacked = "AlreadyAttacked";
    public const string RefuseIllegal = "IllegalPlay";
    public const string RefuseOutOfTurn = "NotYourTurn";
}
