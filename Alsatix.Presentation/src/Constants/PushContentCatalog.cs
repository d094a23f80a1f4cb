namespace Alsatix.Presentation;

/// <summary>The plain titles and texts the server puts in a push when it sends no structured data.</summary>
public static class PushContentCatalog
{
    public const string FriendTitle = "Game invitation";
    public const string HostTitle = "Watch invitation";
    public const string LoungeTitle = "Lounge invitation";
    public const string TournamentTitle = "Tournaments";
    public const string TournamentBody = "Tournament update";
    public const string DesktopSuffix = " invited you";
}
