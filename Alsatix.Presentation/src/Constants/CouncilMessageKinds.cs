namespace Alsatix.Presentation;

/// <summary>The kinds of a council message (CouncilMessage.Kind).</summary>
public static class CouncilMessageKinds
{
    public const string Chat = "chat";
    public const string Gift = "gift";
}
