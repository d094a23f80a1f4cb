/*
 * Caches the game catalog per server in app preferences, keyed by the SHA-256 hex of the server's
 * absolute URI. Load gives null when restoring fails. RefreshAsync reads from the server, stores
 * the saved form and returns the fresh catalog.
 */
using System.Text.Json;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;
using System.Security.Cryptography; using Microsoft.Maui.Storage;

public static class GameCatalogService
{
    private static string Key(Uri server)
        => "game.catalog." + Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(server.AbsoluteUri)));

    public static SavedGameCatalog? Load(Uri server)
    {
        // Any exception while reading or restoring yields null instead of reaching the caller.
        try { return CachedGameCatalog.Restore(Preferences.Default.Get(Key(server), string.Empty), server); }
        catch { return null; }
    }

    public static async Task<GameCatalog> RefreshAsync(Uri server, CancellationToken cancellationToken)
    {
        using var client = new GameCatalogClient(server);
        var catalog = await client.ReadAsync(cancellationToken);
        var cached = CachedGameCatalog.Save(catalog, server, DateTimeOffset.UtcNow);
        try { Preferences.Default.Set(Key(server), cached); }
        catch { /* The server copy remains authoritative and is still returned to the UI. */ }
        return catalog;
    }
}
