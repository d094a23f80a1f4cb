/*
 * Builds the growth view model with a command store backed by the platform's SecureStorage and a
 * dispatcher that posts its callbacks to the main thread. The store keeps at most one pending
 * command per server and actor, as JSON; writing null removes it.
 */
using System.Text;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Native client factories for the mobile growth side, kept outside shared Presentation so
/// SecureStorage does not enter the cross-platform client package.
/// </summary>
public static class GrowthServices
{
    private static readonly IGrowthCommandStore Store = new SecureGrowthCommandStore();
    private static readonly IRewardedAdPresenter? Ads = null;

    public static GrowthViewModel CreateViewModel() => new(OnlineServices.Current, Store,
        action => MainThread.BeginInvokeOnMainThread(action))
    { AdPresenter = Ads };

    private sealed class SecureGrowthCommandStore : IGrowthCommandStore
    {
        /// <summary>
        /// The key is the hex SHA-256 of the absolute server URI, a newline and the actor id as 32
        /// digits, so each server and actor pair maps to one fixed-length key.
        /// </summary>
        private static string KeyFor(Uri server, Guid actor) => "growth.command." + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
            Encoding.UTF8.GetBytes(server.AbsoluteUri + "\n" + actor.ToString("N"))));
        public async Task<GrowthCommand?> ReadAsync(Uri server, Guid actor)
        {
            var text = await SecureStorage.Default.GetAsync(KeyFor(server, actor));
            // A missing entry reads as null, but stored text that deserializes to null raises a
            // user-facing error.
            return text is null ? null : System.Text.Json.JsonSerializer.Deserialize<GrowthCommand>(text)
                ?? throw Alsatix.Localization.UserFacingError.Create(Alsatix.Localization.L.SavedRequest_Wallet);
        }
        public Task WriteAsync(Uri server, Guid actor, GrowthCommand? command)
        {
            if (command is null) { SecureStorage.Default.Remove(KeyFor(server, actor)); return Task.CompletedTask; }
            return SecureStorage.Default.SetAsync(KeyFor(server, actor), System.Text.Json.JsonSerializer.Serialize(command));
        }
    }
}
