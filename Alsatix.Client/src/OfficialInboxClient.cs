/*
 * Calls the official inbox endpoints over one shared HttpClient, attaching a bearer token to each
 * request. Read, Find, MarkRead and Reply all pass through Send. Send fetches a fresh token, sends
 * the request, and turns any non-success status into a session-expired or user-facing exception,
 * so callers only ever receive successful responses.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>
///     Reads and answers the official inbox. The HTTP client, token
///     retrieval, status mapping, and reply path live here so raw transport
///     text never reaches the user.
/// </summary>
public sealed class OfficialInboxClient : IDisposable
{
    readonly HttpClient _http;
    /// <summary>
    /// Called once per request, so a token that changed since the previous call is picked up.
    /// </summary>
    readonly Func<Task<string?>> _token;

    public OfficialInboxClient(Uri server, Func<Task<string?>> token,
        HttpMessageHandler? handler = null)
    {
        _token = token;
        _http = SharedHttp.Client(server, handler, TimeSpan.FromSeconds(20));
    }

    public async Task<OfficialInbox> Read(long? before = null,
        CancellationToken ct = default)
    {
        // The before cursor is appended as a query parameter only when one is given; for example,
        // 42 gives mobile/inbox?before=42.
        using var response = await Send(HttpMethod.Get,
            "mobile/inbox" + (before is null ? "" : "?before=" + before),
            null, ct);
        // A body that deserializes to null is reported as an unreadable inbox instead of being
        // returned.
        return await response.Content.ReadFromJsonAsync<OfficialInbox>(ct)
               ?? throw UserFacingError.Create(L.Client_Inbox_Unreadable);
    }

    /// <summary>
    ///     Marks one inbox item as read without loading the complete inbox
    ///     again; only success or failure matters.
    /// </summary>
    public async Task MarkRead(Guid id, CancellationToken ct = default)
    {
        // The response is disposed straight away, because Send has already thrown for any failure
        // status.
        using var response = await Send(HttpMethod.Post,
            $"mobile/inbox/{id}/read", null, ct);
    }

    /// <summary>
    ///     Loads one inbox item by id without downloading every other inbox
    ///     item.
    /// </summary>
    public async Task<OfficialInbox> Find(Guid id, CancellationToken ct = default)
    {
        using var response = await Send(HttpMethod.Get, $"mobile/inbox/{id}",
            null, ct);
        return await response.Content.ReadFromJsonAsync<OfficialInbox>(ct)
               ?? throw UserFacingError.Create(L.Client_Inbox_Unreadable);
    }

    public async Task Reply(Guid? id, OfficialReply reply,
        CancellationToken ct = default)
    {
        // A null id posts a reply that is not tied to any inbox item.
        using var response = await Send(HttpMethod.Post,
            id is null ? "mobile/replies" : $"mobile/inbox/{id}/replies", reply, ct);
    }

    async Task<HttpResponseMessage> Send(HttpMethod method, string path,
        object? body, CancellationToken ct)
    {
        var token = await _token();
        // The token provider takes no cancellation token, so cancellation is checked only after it
        // returns.
        ct.ThrowIfCancellationRequested();
        // A missing token ends the session without any network call.
        if (string.IsNullOrEmpty(token)) throw new AccountSessionExpiredException();
        using var request = new HttpRequestMessage(method, path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (body is not null) request.Content = JsonContent.Create(body);
        var response = await _http.SendAsync(request, ct);
        // The caller owns the returned response and must dispose it; every caller here does so
        // with using.
        if (response.IsSuccessStatusCode) return response;
        var status = response.StatusCode;
        // The response is disposed before the exception is thrown, since nothing else will release
        // it.
        response.Dispose();
        // A 401 becomes a session-expired exception, a 429 becomes the rate-limited message, and
        // every other failure status becomes the generic failure message.
        if (status == System.Net.HttpStatusCode.Unauthorized)
            throw new AccountSessionExpiredException();
        throw UserFacingError.Create(
            status == System.Net.HttpStatusCode.TooManyRequests
                ? L.Client_Inbox_RateLimited : L.Client_Inbox_Failed);
    }

    public void Dispose() => _http.Dispose();
}
