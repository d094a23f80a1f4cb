namespace Alsatix.Contracts;

/// <summary>How a tournament starts: at its time, at a player target, or at whichever comes first.</summary>
public static class TournamentScheduleModes
{
    public const string Scheduled = "scheduled";
    public const string Target = "target";
    public const string Both = "both";
}
