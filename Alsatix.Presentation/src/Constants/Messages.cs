namespace Alsatix.Presentation;

/// <summary>Session errors (PlatformSession.LastError) after which a table counts as disconnected.</summary>
public static class Messages
{
    public const string ReconnectFailed = "reconnect_failed";
    public const string SignedOut = "signed_out";
}
