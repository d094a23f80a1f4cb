namespace Alsatix.Contracts;

/// <summary>The states of a registered tournament player (TournamentPlayer.State).</summary>
public static class TournamentPlayerStates
{
    public const string Registered = "registered";
    public const string Ready = "ready";
    public const string Waitlist = "waitlist";
    public const string WaitlistReady = "waitlistReady";
    public const string Missed = "missed";
}
