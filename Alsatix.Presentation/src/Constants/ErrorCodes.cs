namespace Alsatix.Presentation;

/// <summary>Session error codes (PlatformSession.LastError) after which a table counts as disconnected.</summary>
public static class ErrorCodes
{
    public const string AccessDenied = "access_denied";
    public const string SessionChanged = "session_changed";
}
