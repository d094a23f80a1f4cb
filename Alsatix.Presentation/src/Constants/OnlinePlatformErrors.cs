namespace Alsatix.Presentation;

/// <summary>Messages the platform session fails a private table call with.</summary>
public static class OnlinePlatformErrors
{
    public const string RoomMismatch = "session.roomMismatch";
    public const string MatchResolutionRequired = "session.matchResolutionRequired";
    public const string FindCheckRequired = "session.findCheckRequired";
}
