using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Raw OS alerts must prove they belong to this live call; a failed lookup is never allowed to invent one.</summary>
internal static class IncomingCallLifetime
{
    internal static bool IsLive(PrivateCall? call, Guid callee, Guid caller, Guid callId, DateTimeOffset deadline, DateTimeOffset now) => call is not null
        && call.Status == "ringing" && call.Id == callId && call.Callee == callee && call.Caller == caller && now < deadline && now < call.ExpiresAt;
}
