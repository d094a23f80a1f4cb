/*
 * Sends authenticated account-security commands: it reads the security view, names the device,
 * saves privacy settings and revokes sessions. SendAsync fetches a token from the callback for
 * every call and refuses to send without one. A failed response becomes an HttpRequestException
 * that carries the status code and an English message chosen by status. Only ReadAsync reads a
 * response body; the other calls just dispose the response.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Alsatix.Contracts;
using Alsatix.Localization;
using EnglishMessages = Alsatix.Localization.L;

namespace Alsatix.Client;

/// <summary>Authenticated account-security commands (read security view, name device, revoke sessions, save privacy).</summary>
public sealed class AccountSecurityClient : IDisposable
{
    private readonly HttpClient _http;
    private readonly Func<Task<string?>> _token;

    public AccountSecurityClient(Uri server, Func<Task<string?>> token, HttpMessageHandler? handler = null)
    {
        _token = token;
        // No redirect setting is changed on the default handler.
        _http = new(new ServerOriginHandler(server, handler ?? new HttpClientHandler()))
        { BaseAddress = server, Timeout = TimeSpan.FromSeconds(20) };
    }

    public async Task<AccountSecurityView> ReadAsync(CancellationToken ct = default)
    {
        using var response = await SendAsync(HttpMethod.Get, "/v1/account/security", null, ct);
        return await response.Content.ReadFromJsonAsync<AccountSecurityView>(ct) ?? throw new HttpRequestException(EnglishMessages.Security_Missing);
    }
    public async Task NameDeviceAsync(string name, CancellationToken ct = default)
    {
        // The discard still disposes the response, and success is shown only by the absence of an
        // exception.
        using var _ = await SendAsync(HttpMethod.Put, "/v1/account/device", new AccountDeviceLabel(name), ct);
    }

    public async Task SaveAsync(AccountPrivacyUpdate value, CancellationToken ct = default)
    {
        using var _ = await SendAsync(HttpMethod.Put, "/v1/account/privacy", value, ct);
    }

    public async Task RevokeAsync(Guid id, CancellationToken ct = default)
    {
        // The "D" format gives the hyphenated form without braces.
        using var _ = await SendAsync(HttpMethod.Delete, "/v1/account/sessions/" + id.ToString("D"), null, ct);
    }

    private async Task<HttpResponseMessage> SendAsync(
        HttpMethod method, string path, object? body = null, CancellationToken ct = default)
    {
        var token = await _token();
        ct.ThrowIfCancellationRequested();
        // Both null and empty tokens stop the call before any request is built.
        if (string.IsNullOrEmpty(token)) throw UserFacingError.Create(EnglishMessages.Security_SignInRequired);
        using var request = new HttpRequestMessage(method, PublicApi.Route + path);
        request.Headers.Authorization = new("Bearer", token);
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType());
        var response = await _http.SendAsync(request, ct);
        if (response.IsSuccessStatusCode) return response;
        // The status is saved before disposal because the thrown exception carries it.
        var status = response.StatusCode;
        response.Dispose();
        // Only 409 and 404 get their own messages. For example, a 401 or 500 maps to
        // Security_Unconfirmed.
        throw new HttpRequestException(status switch
        {
            System.Net.HttpStatusCode.Conflict => EnglishMessages.Security_Changed,
            System.Net.HttpStatusCode.NotFound => EnglishMessages.Security_Unavailable,
            _ => EnglishMessages.Security_Unconfirmed,
        }, null, status);
    }

    public void Dispose() => _http.Dispose();
}
