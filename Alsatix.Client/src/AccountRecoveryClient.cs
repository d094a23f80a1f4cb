/*
 * Wraps the HTTP calls of account recovery. Anonymous calls check availability, request a code by
 * email, verify a challenge and code for a grant, and complete with a token and new password.
 * Authenticated calls request and verify a recovery email. Every call goes through SendAsync,
 * which adds a bearer token only for the recovery-email routes and turns each failed response into
 * a UserFacingError. The localized message for that error is picked from the server's error code
 * or the status. ReadAsync then deserializes each success body.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

public sealed class AccountRecoveryClient : IDisposable
{
    private readonly HttpClient _http;
    private readonly Func<Task<string?>> _token;

    public AccountRecoveryClient(Uri server, Func<Task<string?>> token, HttpMessageHandler? handler = null)
    {
        // The URI must pass ServiceEndpoint.TryParse, otherwise construction fails before any
        // field is set.
        if (!ServiceEndpoint.TryParse(server.AbsoluteUri, out _)) throw new ArgumentException(nameof(server));
        _token = token;
        var origin = server;
        // The default handler turns off automatic redirects; a handler passed in is used as given.
        var inner = handler ?? new HttpClientHandler { AllowAutoRedirect = false };
        _http = new(new ServerOriginHandler(origin, inner)) { BaseAddress = server, Timeout = TimeSpan.FromSeconds(20) };
    }

    public async Task<AccountRecoveryAvailability> AvailabilityAsync(CancellationToken ct = default)
    {
        // The false flag sends this request without an Authorization header.
        using var response = await SendAsync(HttpMethod.Get, "/v1/account/recovery", null, false, ct);
        return await ReadAsync<AccountRecoveryAvailability>(response, ct);
    }

    public async Task<AccountRecoveryEmail> EmailAsync(CancellationToken ct = default)
    {
        using var response = await SendAsync(HttpMethod.Get, "/v1/account/recovery-email", null, true, ct);
        return await ReadAsync<AccountRecoveryEmail>(response, ct);
    }

    public async Task<AccountRecoveryChallenge> RequestAsync(string email, CancellationToken ct = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "/v1/account/recovery",
            new RequestPasswordRecovery(email), false, ct);
        return await ReadAsync<AccountRecoveryChallenge>(response, ct);
    }

    public async Task<AccountRecoveryChallenge> RequestEmailAsync(string email, string? password, CancellationToken ct = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "/v1/account/recovery-email",
            new RequestRecoveryEmail(email, password), true, ct);
        return await ReadAsync<AccountRecoveryChallenge>(response, ct);
    }

    public async Task<AccountRecoveryGrant> VerifyAsync(Guid challenge, string code, CancellationToken ct = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "/v1/account/recovery/verify",
            new VerifyRecoveryCode(challenge, code), false, ct);
        return await ReadAsync<AccountRecoveryGrant>(response, ct);
    }

    /// <summary>
    /// The response body is never read, so returning without an exception is the only sign of
    /// success.
    /// </summary>
    public async Task VerifyEmailAsync(Guid challenge, string code, CancellationToken ct = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "/v1/account/recovery-email/verify",
            new VerifyRecoveryCode(challenge, code), true, ct);
    }

    public async Task<PasswordRecoveryCompleted> CompleteAsync(string token, string password, CancellationToken ct = default)
    {
        using var response = await SendAsync(HttpMethod.Post, "/v1/account/recovery/complete",
            new CompletePasswordRecovery(token, password), false, ct);
        return await ReadAsync<PasswordRecoveryCompleted>(response, ct);
    }

    private async Task<HttpResponseMessage> SendAsync(
        HttpMethod method, string path, object? body, bool authorize, CancellationToken ct)
    {
        // The path is appended to PublicApi.Route, and the resulting relative URI is resolved
        // against BaseAddress.
        using var request = new HttpRequestMessage(method, PublicApi.Route + path);
        // Passing body.GetType() serializes the runtime type's members rather than those of
        // object.
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType());
        if (authorize)
        {
            // The token callback takes no cancellation token, so cancellation is checked right
            // after it returns. A null token fails before any request is sent.
            var token = await _token();
            ct.ThrowIfCancellationRequested();
            if (token is null) throw UserFacingError.Create(L.Recovery_SignInRequired);
            request.Headers.Authorization = new("Bearer", token);
        }
        var response = await _http.SendAsync(request, ct);
        // A successful response is returned undisposed, and the caller's using releases it.
        if (response.IsSuccessStatusCode) return response;
        // The finally block disposes every failed response, whichever error is thrown.
        try
        {
            // A 404 is mapped before the body is read, so any error code it carries is ignored.
            if (response.StatusCode == HttpStatusCode.NotFound) throw UserFacingError.Create(L.Recovery_Unavailable);
            AccountError? error = null;
            // A body that isn't JSON leaves error null, so the switch falls through to its
            // status-based arms.
            try { error = await response.Content.ReadFromJsonAsync<AccountError>(ct); }
            catch (JsonException) { }
            // Code arms come before status arms. For example, a 429 carrying "invalid_code" gives
            // InvalidCode, not RateLimited. A 401 with an unknown code gives SignInRequired, and a
            // 500 gives RequestFailed.
            var message = error?.Code switch
            {
                "password_recovery_unavailable" => L.Recovery_Unavailable,
                "wrong_email" => L.Recovery_InvalidEmail,
                "invalid_code" => L.Recovery_InvalidCode,
                "code_expired" => L.Recovery_Expired,
                "invalid_password" => L.Recovery_InvalidPassword,
                "password_required" => L.Recovery_PasswordRequired,
                "recent_sign_in_required" => L.Recovery_RecentSignInRequired,
                "email_in_use" => L.Recovery_EmailInUse,
                "authentication_required" => L.Recovery_SignInRequired,
                _ when response.StatusCode == HttpStatusCode.TooManyRequests => L.Recovery_RateLimited,
                _ when response.StatusCode == HttpStatusCode.Unauthorized => L.Recovery_SignInRequired,
                _ => L.Recovery_RequestFailed,
            };
            throw UserFacingError.Create(message);
        }
        finally { response.Dispose(); }
    }

    /// <summary>
    /// A JSON body of null yields a null result, which becomes an HttpRequestException.
    /// </summary>
    private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken ct)
        => await response.Content.ReadFromJsonAsync<T>(ct) ?? throw new HttpRequestException(L.Exception_BadReply);

    public void Dispose() => _http.Dispose();
}
