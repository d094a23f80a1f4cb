namespace Alsatix.Presentation;

/// <summary>The refusal codes of a spectating join (SpectatingResult.ErrorCode).</summary>
public static class SpectatingErrorCodes
{
    public const string InsufficientChips = "INSUFFICIENT_POINTS";
    public const string PoolFull = "FULL";
    public const string MatchNotPlaying = "FINISHED";
    public const string SeatedElsewhere = "PARTICIPANT";
    public const string PlayingElsewhere = "PLAYING_ELSEWHERE";
    public const string Forbidden = "KICKED";
    public const string BlockedPair = "FORBIDDEN";
    public const string ButtonUnobservable = "VERSION_UNSUPPORTED";
}
