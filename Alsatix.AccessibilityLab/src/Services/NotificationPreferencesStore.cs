namespace Alsatix.AccessibilityLab.Services;

using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Alsatix.Contracts;

/// <summary>
/// Persists per-user notification preferences in MAUI Preferences (device-local).
/// </summary>
internal static class NotificationPreferencesStore
{
    private static readonly object Gate = new();

    /// <summary>
    /// Per-identity write counter. A server sync snapshots the counter before the
    /// request and reconciles only against a counter that has not moved, so a
    /// response returning after a newer local choice is discarded instead of
    /// reverting it.
    /// </summary>
    private static readonly Dictionary<Guid, int> Revisions = new();

    internal static event Action? Changed;

    private static string Key(Guid identityId) => "notif_prefs_" + identityId.ToString("N");

    internal static NotificationPreferences Load(Guid identityId)
    {
        lock (Gate)
        {
            try
            {
                var raw = Preferences.Default.Get(Key(identityId), string.Empty);
                return JsonSerializer.Deserialize<NotificationPreferences>(raw)
                       ?? new NotificationPreferences(new Dictionary<string, bool>(), false);
            }
            catch (JsonException)
            {
                return new NotificationPreferences(new Dictionary<string, bool>(), false);
            }
        }
    }

    internal static bool IsEnabled(Guid identityId, string category)
        => category is not null && Load(identityId).Enabled(category);

    /// <summary>The current write counter for an identity. Read this before starting a server sync.</summary>
    internal static int Revision(Guid identityId)
    {
        lock (Gate)
        {
            return Revisions.GetValueOrDefault(identityId);
        }
    }

    /// <param name="expectedRevision">
    /// The counter value the caller read before its request. The save is dropped
    /// when a newer choice landed in the meantime, so a slow server response can
    /// never overwrite what the user just picked. Local changes pass nothing.
    /// </param>
    internal static void Save(Guid identityId, NotificationPreferences preferences, int? expectedRevision = null)
    {
        lock (Gate)
        {
            if (expectedRevision is { } expected && expected != Revisions.GetValueOrDefault(identityId))
            {
                return;
            }

            Preferences.Default.Set(Key(identityId), JsonSerializer.Serialize(preferences));
            Revisions[identityId] = Revisions.GetValueOrDefault(identityId) + 1;
        }

        MainThread.BeginInvokeOnMainThread(() => Changed?.Invoke());
    }
}
