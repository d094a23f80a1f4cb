namespace Alsatix.Presentation;

/// <summary>The phases, outcomes and player statuses of the council's Guess and Fruit Salad games.</summary>
public static class OpenCouncil
{
    public const string PhaseRegistration = "Registration";
    public const string PhaseWriting = "Playing";
    public const string PhaseFinished = "Finished";
    public const string StatusLeft = "Left";
    public const string StatusEliminated = "Eliminated";
    public const string OutcomeFinished = "finished";
    public const string OutcomeMax = "max";
    public const string OutcomeNone = "none";
    public const string OutcomeNotEnough = "not_enough";
    public const string OutcomeClosed = "host_left";
    public const string OutcomeTimeLimit = "timed_out";
    public const string OutcomeExpired = "expired";
}
