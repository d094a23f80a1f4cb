/*
 * Persists one pending community command per server and actor in SecureStorage as JSON. Keys are a
 * fixed prefix plus the hex SHA-256 of the server URI joined with the actor, so raw identities
 * never appear in key names.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public static class CommunityServices
{
    public static ICommunityCommandStore Store { get; } = new SecureStore();

    private sealed class SecureStore : ICommunityCommandStore
    {
        private static string Key(System.Uri server, System.Guid actor)
        {
            var identity = server.AbsoluteUri + Text.aT + actor;
            return Text.dP + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identity)));
        }

        public async System.Threading.Tasks.Task<CommunityCommand> ReadAsync(System.Uri server, System.Guid actor)
        {
            var value = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync(Key(server, actor));
            // A missing entry reads as null, while stored JSON that deserializes to null raises a
            // user-facing error.
            return value == null ? null
                : JsonSerializer.Deserialize<CommunityCommand>(value)
                ?? throw UserFacingError.Create(L.SavedRequest_Community);
        }

        public System.Threading.Tasks.Task WriteAsync(System.Uri server, System.Guid actor, CommunityCommand command)
        {
            // Writing null deletes the entry rather than storing a null payload.
            if (command == null)
            {
                Microsoft.Maui.Storage.SecureStorage.Default.Remove(Key(server, actor));
                return System.Threading.Tasks.Task.CompletedTask;
            }

            return Microsoft.Maui.Storage.SecureStorage.Default.SetAsync(Key(server, actor),
                JsonSerializer.Serialize(command));
        }
    }
}
