namespace Alsatix.AccessibilityLab.Services;

/// <summary>Diagnostic names of the invite-code hand-off; the code itself is never recorded.</summary>
internal static class HandoffVerification
{
    internal const string InviteRecord = "invite";
    internal const string InviteRecordCode = "invite code recorded";
    internal const string InviteResult = "invite code sent";
    internal const string InviteResultCode = "result";
}
