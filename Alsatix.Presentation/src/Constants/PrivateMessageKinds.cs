namespace Alsatix.Presentation;

/// <summary>The kinds of a quoted private message (PrivateMessageQuote.Kind).</summary>
public static class PrivateMessageKinds
{
    public const string Gift = "gift";
}
