/*
 * Fetches the game catalog over HTTP and rejects it unless its schema version, revision and every
 * game entry fall within fixed limits. The constructor checks the server address and builds a
 * client with a five-second timeout value. ReadAsync requests the catalog with an extra scheme
 * header, buffers the body, deserializes it and passes it through the public static Validate.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.Localization;
using Alsatix.Contracts;

namespace Alsatix.Client;

public sealed class GameCatalogClient : IDisposable
{
    private readonly HttpClient _http;
    public GameCatalogClient(Uri server, HttpMessageHandler? handler = null)
    {
        if (!server.IsAbsoluteUri || (server.Scheme != Uri.UriSchemeHttps &&
            (server.Scheme != Uri.UriSchemeHttp || !server.IsLoopback)) ||
            server.AbsolutePath != "/" || !string.IsNullOrEmpty(server.UserInfo) ||
            !string.IsNullOrEmpty(server.Query) || !string.IsNullOrEmpty(server.Fragment))
            throw new ArgumentException("The Server URL is invalid.", nameof(server));
        _http = SharedHttp.Client(server, handler, TimeSpan.FromSeconds(5));
    }

    public async Task<GameCatalog> ReadAsync(CancellationToken cancellationToken = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "v1/catalog");
        request.Headers.TryAddWithoutValidation(GrowthDeviceAttestation.SchemeHeader, 14.ToString(CultureInfo.InvariantCulture));
        using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
            .ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // Buffering with a 65536-byte limit makes an oversized body fail before it is
        // deserialized.
        await response.Content.LoadIntoBufferAsync(65536, cancellationToken).ConfigureAwait(false);
        var catalog = await response.Content.ReadFromJsonAsync<GameCatalog>(cancellationToken).ConfigureAwait(false);
        Validate(catalog);
        // Validate throws on null, so the null-forgiving operator cannot hide a null.
        return catalog!;
    }

    public static void Validate(GameCatalog? catalog)
    {
        // A catalog needs 1 to 24 games with ordinal-distinct ids, each having 1 to 4 player
        // counts between 2 and 4. A repeated count such as [2,2] still passes.
        if (catalog is null || catalog.SchemaVersion != 1 || string.IsNullOrWhiteSpace(catalog.Revision) ||
            catalog.Revision.Length > 100 ||
            catalog.Games is not { Length: > 0 and <= 24 } || catalog.Games.Any(b =>
                b is null || string.IsNullOrWhiteSpace(b.GameId) || b.GameId.Length > 40 ||
                string.IsNullOrWhiteSpace(b.RulesVersion) || b.RulesVersion.Length > 100 ||
                string.IsNullOrWhiteSpace(b.Title) || b.Title.Length > 100 ||
                string.IsNullOrWhiteSpace(b.Instructions) || b.Instructions.Length > 6000 ||
                b.PlayerCounts is not { Length: > 0 and <= 4 } || b.PlayerCounts.Any(c => c is < 2 or > 4)) ||
            catalog.Games.Select(b => b.GameId).Distinct(StringComparer.Ordinal).Count() != catalog.Games.Length)
            throw new JsonException(L.Catalog_Revision_Invalid);
    }

    public void Dispose() => _http.Dispose();
}
