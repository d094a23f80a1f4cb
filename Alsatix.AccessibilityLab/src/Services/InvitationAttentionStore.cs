/*
 * Records, per invitee, which notifications have already alerted, keeping the list in app
 * preferences as JSON so it survives restarts; ShouldAlert returns true only the first time a
 * given notification is claimed.
 */
using System.Text.Json;
using Microsoft.Maui.Storage;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Atomically claims a restart-persistent invitation notice.</summary>
internal static class InvitationAttentionStore
{
    /// <summary>Claims a notification for the invitee; false when it was already claimed.</summary>
    internal static bool ShouldAlert(Guid inviteeId, Guid notificationId)
    {
        // The lock makes read, claim and write one step within the process, so two concurrent
        // calls cannot both claim the same id.
        lock (Gate)
        {
            var key = "FriendInvitationAttention.v1." +
                inviteeId.ToString("D");
            List<Guid> values;
            try
            {
                var stored = Preferences.Default.Get<string?>(key, null);
                values = (stored is null
                    ? null
                    : JsonSerializer.Deserialize<List<Guid>>(stored))
                    ?? [];
            }
            catch (JsonException)
            {
                // Unreadable stored JSON starts an empty history instead of failing.
                values = [];
            }

            var history = new InvitationAlertHistory(values);
            if (!history.Claim(notificationId))
            {
                return false;
            }

            Preferences.Default.Set(
                key,
                JsonSerializer.Serialize(history.Export()));
            return true;
        }
    }

    private static readonly object Gate = new();
}
