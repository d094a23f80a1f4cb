/*
 * Sends this account's official-message requests to the server and turns the replies into results
 * or errors. Each public method builds a path and passes it to Send. Send asks the token delegate
 * once per request, attaches a JSON body when one is given, and maps failure statuses to
 * exceptions. Read and Find deserialize the response into an OfficialInbox.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>The messaging client's official-inbox surface: read this account's copies, mark read, reply under a parent.</summary>
public sealed class OfficialInboxClient : IDisposable
{
    private readonly HttpClient _http;
    private readonly Func<Task<string>> _token;

    public OfficialInboxClient(Uri server, Func<Task<string>> token, HttpMessageHandler? handler = null)
    {
        _token = token;
        // When no handler is given, a new HttpClientHandler is created. The 20-second timeout
        // applies to every request.
        _http = new HttpClient(new ServerOriginHandler(server, handler ?? new HttpClientHandler())) { BaseAddress = server, Timeout = TimeSpan.FromSeconds(20) };
    }

    public async Task<OfficialInbox> Read(long? before = null, CancellationToken ct = default)
    {
        // The before value is added as a query only when it is given: 42 gives
        // /official/messages?before=42, while null adds nothing.
        using var response = await Send(HttpMethod.Get, "/official/messages" + (before is null ? null : $"?before={before}"), null, ct);
        // A JSON null body becomes an unreadable-inbox error, so the method never returns null.
        return await response.Content.ReadFromJsonAsync<OfficialInbox>(ct) ?? throw UserFacingError.Create(L.Client_Inbox_Unreadable);
    }

    public async Task MarkRead(Guid id, CancellationToken ct = default)
    {
        // Send has already thrown on any failure status, and the response body is not used.
        using var response = await Send(HttpMethod.Post, $"/official/messages/{id}/read", null, ct);
    }

    public async Task<OfficialInbox> Find(Guid id, CancellationToken ct = default)
    {
        using var response = await Send(HttpMethod.Get, $"/official/messages/{id}", null, ct);
        return await response.Content.ReadFromJsonAsync<OfficialInbox>(ct) ?? throw UserFacingError.Create(L.Client_Inbox_Unreadable);
    }

    public async Task Reply(Guid? id, OfficialReply reply, CancellationToken ct = default)
    {
        // A null id posts to the top-level reply path; otherwise the reply goes under that
        // message.
        using var response = await Send(HttpMethod.Post, id is null ? "/official/reply" : $"/official/messages/{id}/reply", reply, ct);
    }

    private async Task<HttpResponseMessage> Send(HttpMethod method, string path, object? body, CancellationToken ct)
    {
        var bearer = await _token();
        ct.ThrowIfCancellationRequested();
        // A null or empty token counts as an expired session, and no request is sent.
        if (string.IsNullOrEmpty(bearer)) throw new AccountSessionExpiredException();
        using var request = new HttpRequestMessage(method, path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
        if (body is not null) request.Content = JsonContent.Create(body);
        var response = await _http.SendAsync(request, ct);
        // On success, the caller owns the response and must dispose it.
        if (response.IsSuccessStatusCode) return response;
        var status = response.StatusCode;
        // Only the status is needed after this, so the failed response is released before
        // throwing.
        response.Dispose();
        if (status == HttpStatusCode.Unauthorized) throw new AccountSessionExpiredException();
        // A 429 status maps to the rate-limited message; any other failure maps to the generic
        // one.
        throw UserFacingError.Create(status == HttpStatusCode.TooManyRequests ? L.Client_Inbox_RateLimited : L.Client_Inbox_Failed);
    }

    public void Dispose() => _http.Dispose();
}
