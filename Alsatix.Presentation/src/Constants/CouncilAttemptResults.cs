namespace Alsatix.Presentation;

/// <summary>The results a retried council request records.</summary>
public static class CouncilAttemptResults
{
    public const string Refused = "Refused";
    public const string Rejected = "Rejected";
}
