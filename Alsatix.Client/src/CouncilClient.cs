using System.IO;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

public sealed class CouncilClient : IDisposable
{
    // Shared by every client so connections reach reused sockets instead of leaking a
    // handler (and its HTTP/2 connections) per transfer.
    private static readonly Lazy<HttpClientHandler> SharedHandler = new(() => new HttpClientHandler
    {
        AllowAutoRedirect = false, UseCookies = false
    });

    private readonly HttpClient _http;
    private readonly Func<Task<string?>> _token;

    public CouncilClient(Uri server, Func<Task<string?>> token, HttpMessageHandler? handler = null)
    {
        _token = token;
        // The token must only ever travel to the configured origin, whatever a response returns.
        _http = new HttpClient(new ServerOriginHandler(server, handler ?? SharedHandler.Value),
            handler is not null) { BaseAddress = server, Timeout = Timeout.InfiniteTimeSpan };
    }

    public Task<CouncilDirectory> DirectoryAsync(string tab, string? country, string? search, int page = 0,
        CancellationToken ct = default)
        => Send<CouncilDirectory>(HttpMethod.Get, $"directory?tab={Uri.EscapeDataString(tab)}" +
            $"&search={Uri.EscapeDataString(search ?? "")}&page={page}" +
            (country is null ? "" : "&country=" + Uri.EscapeDataString(country)), null, ct);

    public Task<CouncilSnapshot> ReadAsync(Guid id, long? before = null, CancellationToken ct = default)
        => Send<CouncilSnapshot>(HttpMethod.Get, $"{id:D}" +
            (before.HasValue ? "?before=" + before : ""), null, ct);

    public Task<CouncilPeoplePage> PeopleAsync(Guid room, string kind, string? search, Guid? after,
        CancellationToken ct = default)
        => Send<CouncilPeoplePage>(HttpMethod.Get,
            $"{room:D}/people?kind={Uri.EscapeDataString(kind)}" +
            $"&search={Uri.EscapeDataString(search ?? "")}" + (after is null ? "" :
            "&after=" + after.Value.ToString("D")), null, ct);

    public Task<CouncilResult> CommandAsync(CouncilCommand request, CancellationToken ct = default)
        => Send<CouncilResult>(HttpMethod.Post, "command", request, ct);

    /// <summary>Sends one attempt of a command; the attempt id is the caller's own record.</summary>
    public Task<CouncilResult> CommandAsync(CouncilCommand request, string attemptId, CancellationToken ct = default)
        => CommandAsync(request, ct);

    /// <summary>Whether the server asked for the request to be tried again later.</summary>
    public static bool IsTransient(CouncilClientException error) => error.RetryAfter is not null;

    public Task<JsonElement> HeartbeatAsync(Guid id, CancellationToken ct = default)
        => Send<JsonElement>(HttpMethod.Post, $"{id:D}/heartbeat", null, ct);

    public Task<JsonElement> ResumePresenceAsync(Guid id, CancellationToken ct = default)
        => Send<JsonElement>(HttpMethod.Post, $"{id:D}/presence/resume", null, ct);

    public Task<CouncilVoiceTicket> VoiceAsync(Guid id, CancellationToken ct = default)
        => Send<CouncilVoiceTicket>(HttpMethod.Post, $"{id:D}/voice", null, ct);

    public Task<CouncilVoiceTicket> ShareVoiceAsync(Guid id, CancellationToken ct = default)
        => Send<CouncilVoiceTicket>(HttpMethod.Post, $"{id:D}/share", null, ct);

    public Task<CouncilMediaItem> UploadMediaAsync(Guid room, Guid id, string kind, string name,
        byte[] bytes, CancellationToken ct = default)
        => Send<CouncilMediaItem>(HttpMethod.Put,
            $"{room:D}/media/{id:D}?kind={Uri.EscapeDataString(kind)}&name={Uri.EscapeDataString(name)}",
            bytes, ct);

    public Task<byte[]> MediaAsync(Guid room, Guid id, CancellationToken ct = default)
        => Send<byte[]>(HttpMethod.Get, $"{room:D}/media/{id:D}", null, ct);

    // Soft deadline per round trip, scaled with the payload: routine commands get 20 s, a media
    // read 90 s, and uploads 30 s plus a second per 40 KB, capped at 5 min.
    internal static TimeSpan DeadlineFor(HttpMethod method, string path, object? body)
        => body is byte[] bytes
            ? TimeSpan.FromSeconds(Math.Min(300, 30 + bytes.Length / 40_000))
            : method == HttpMethod.Get && path.Contains("/media/", StringComparison.Ordinal)
                ? TimeSpan.FromSeconds(90)
                : TimeSpan.FromSeconds(20);

    private async Task<T> Send<T>(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        var token = await _token().ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();
        if (string.IsNullOrEmpty(token)) throw new CouncilClientException("not_found");
        using var request = new HttpRequestMessage(method, "api/council/" + path);
        request.Headers.Authorization = new("Bearer", token);
        request.Headers.TryAddWithoutValidation("X-Lanromex-Version", Alsatix.AccountApi.ClientVersion);
        request.Headers.TryAddWithoutValidation("X-Lanromex-Platform", ClientBuild.Platform);
        request.Headers.TryAddWithoutValidation("X-Lanromex-Client", Alsatix.AccountApi.ClientName);
        request.Headers.TryAddWithoutValidation("X-Lanromex-Build", ClientBuild.Number.ToString(System.Globalization.CultureInfo.InvariantCulture));
        if (body is byte[] raw) request.Content = new ByteArrayContent(raw);
        else if (body is not null) request.Content = JsonContent.Create(body);
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        deadline.CancelAfter(DeadlineFor(method, path, body));
        HttpResponseMessage response;
        try { response = await _http.SendAsync(request, deadline.Token).ConfigureAwait(false); }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        { throw new TaskCanceledException(L.Client_Lounge_Connection, new TimeoutException()); }
        using (response)
        {
            if (response.IsSuccessStatusCode)
            {
                // Media returns raw bytes rather than a JSON envelope.
                if (typeof(T) == typeof(byte[])) return (T)(object)await response.Content.ReadAsByteArrayAsync(ct).ConfigureAwait(false);
                var result = await response.Content.ReadFromJsonAsync<T>(ct).ConfigureAwait(false);
                return result ?? throw UserFacingError.Mark(new HttpRequestException(L.Client_Lounge_Incomplete));
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new CouncilClientException("not_found");
            if (response.StatusCode is HttpStatusCode.BadRequest or
                HttpStatusCode.Forbidden or HttpStatusCode.NotFound or HttpStatusCode.Conflict)
            {
                var fallback = response.StatusCode == HttpStatusCode.NotFound
                    ? L.Client_Lounge_NotFound : L.Client_Lounge_Rejected;
                var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                try
                {
                    using var document = JsonDocument.Parse(text);
                    var root = document.RootElement;
                    if (root.ValueKind == JsonValueKind.Object
                        && root.TryGetProperty("error", out var error)
                        && error.ValueKind == JsonValueKind.String)
                        throw new CouncilClientException(error.GetString()!);
                }
                catch (JsonException) { }
                throw new CouncilClientException(fallback);
            }
            throw UserFacingError.Mark(new HttpRequestException(L.Client_Lounge_Connection));
        }
    }

    public void Dispose() => _http.Dispose();
}

public sealed class CouncilClientException : Exception
{
    public CouncilClientException(string code) : base(code) => Code = code;
    public string Code { get; }
    public CouncilDelivery Delivery { get; init; }
    public TimeSpan? RetryAfter { get; init; }
}

/// <summary>Whether the server took a command whose reply failed.</summary>
public enum CouncilDelivery
{
    Unknown,
    Accepted
}
