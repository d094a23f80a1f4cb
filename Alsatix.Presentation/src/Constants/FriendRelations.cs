namespace Alsatix.Presentation;

/// <summary>The relation of a player to the viewer (PlayerSearchResult.Relationship).</summary>
public static class FriendRelations
{
    public const string Friend = "Friend";
    public const string Incoming = "IncomingRequest";
    public const string Outgoing = "OutgoingRequest";
}
