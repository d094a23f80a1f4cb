/*
 * Fetches the game catalog over HTTP and rejects any reply that breaks its size and content rules.
 * The constructor pins the client to one catalog URI, and ReadAsync downloads and parses a bounded
 * response. Validate applies the checks and can also be called on its own.
 */
using System.Globalization;
using System.Linq;
using System.Net.Http.Json;
using Alsatix.Contracts;

namespace Alsatix.Client;

public sealed class GameCatalogClient : IDisposable
{
    readonly HttpClient _http;

    public GameCatalogClient(Uri server, HttpMessageHandler? handler = null)
    {
        // Accepts only an absolute HTTPS URI, or plain HTTP to a loopback host, whose path is
        // exactly the games path and which carries no user info, query or fragment.
        if (!server.IsAbsoluteUri || (server.Scheme != Uri.UriSchemeHttps && (server.Scheme != Uri.UriSchemeHttp || !server.IsLoopback)) || server.AbsolutePath != Alsatix.Contracts.ApiPaths.Games || server.UserInfo.Length != 0 || server.Query.Length != 0 || server.Fragment.Length != 0)
            throw new ArgumentException(null, nameof(server));
        var absolute = server;
        var httpHandler = handler;
        // Redirects are turned off on the default handler; a handler supplied by the caller is
        // used as given.
        if (handler is null) httpHandler = new HttpClientHandler { AllowAutoRedirect = false };
        _http = new(new ServerOriginHandler(absolute, httpHandler!)) { BaseAddress = server, Timeout = TimeSpan.FromSeconds(5) };
    }

    public async Task<GameCatalog> ReadAsync(CancellationToken cancellationToken = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, ApiPaths.Games);
        request.Headers.TryAddWithoutValidation(Alsatix.Contracts.ProtocolVersion.HttpHeader, 12.ToString(CultureInfo.InvariantCulture));
        using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // Buffering is limited to 65,536 bytes; a larger body makes this call throw before any
        // JSON is parsed.
        await response.Content.LoadIntoBufferAsync(65_536, cancellationToken).ConfigureAwait(false);
        var catalog = await response.Content.ReadFromJsonAsync<GameCatalog>(cancellationToken).ConfigureAwait(false);
        Validate(catalog);
        return catalog!;
    }

    public static void Validate(GameCatalog? catalog)
    {
        // Requires schema 1, a revision up to 100 characters, 1 to 24 games with IDs up to 40
        // characters that are unique by ordinal comparison, non-blank bounded text fields, and 1
        // to 4 player counts each between 2 and 4. Any failure throws JsonException.
        if (catalog is not { SchemaVersion: 1 } || string.IsNullOrWhiteSpace(catalog.Revision) || catalog.Revision.Length > 100 || catalog.Games is not ({ Length: > 0 and <= 24 } games) || games.Any(g => g is null || string.IsNullOrWhiteSpace(g.GameId) || g.GameId.Length > 40 || string.IsNullOrWhiteSpace(g.RulesVersion) || g.RulesVersion.Length > 100 || string.IsNullOrWhiteSpace(g.Title) || g.Title.Length > 100 || string.IsNullOrWhiteSpace(g.Instructions) || g.Instructions.Length > 6_000 || g.PlayerCounts is not ({ Length: > 0 and <= 4 } counts) || counts.Any(c => c is < 2 or > 4)) || catalog.Games.Select(g => g.GameId).Distinct(StringComparer.Ordinal).Count() != catalog.Games.Length)
            throw new System.Text.Json.JsonException(null);
    }

    public void Dispose() => _http.Dispose();
}
