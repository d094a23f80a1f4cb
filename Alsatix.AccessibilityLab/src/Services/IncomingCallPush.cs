/*
 * Turns an incoming-call push payload into a ringing call for the signed-in user, or null when any
 * check fails.
 */
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>The service-provided call id may identify which active alert was stopped, but it is not authority to show one.</summary>
internal static class IncomingCallPush
{
    public static PrivateCall? Parse(IReadOnlyDictionary<string, string> data, Guid userId, DateTimeOffset now)
    {
        // Requires a payload addressed to this user from a different caller, a non-empty call id,
        // and an expiry after now but within one minute. With now at 1000 seconds, that is 1001 to
        // 1060.
        if (userId == Guid.Empty || data.GetValueOrDefault("type") != "incoming_call"
            || !Guid.TryParse(data.GetValueOrDefault("recipient"), out var recipient) || recipient != userId
            || !Guid.TryParse(data.GetValueOrDefault("caller"), out var caller) || caller == Guid.Empty || caller == userId
            || !Guid.TryParse(data.GetValueOrDefault("call"), out var call) || call == Guid.Empty
            || !long.TryParse(data.GetValueOrDefault("expires"), out var expires) || expires <= now.ToUnixTimeSeconds()
            || expires > now.AddMinutes(1).ToUnixTimeSeconds()) return null;
        var raw = data.GetValueOrDefault("name")?.Trim();
        // A missing, blank, overlong or control-containing name becomes the localized generic
        // label.
        var name = raw is null || raw.Length == 0 || raw.Length > 100 || raw.Any(char.IsControl)
            ? Alsatix.Localization.L.Push_IncomingCall : raw;
        return new(call, caller, userId, name, "ringing", DateTimeOffset.FromUnixTimeSeconds(expires));
    }
}
