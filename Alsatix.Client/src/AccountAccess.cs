/*
 * Coordinates account access renewal and wraps the account and external-login HTTP endpoints, then
 * turns server errors into localized exceptions. AccountAccessRecovery lets many callers share one
 * in-flight acquire delegate per generation: an Owner task runs it under a 20-second deadline and
 * completes a shared TaskCompletionSource, and failures either start a backoff, mark the session
 * expired, or clear the flight. AccountClient sends its requests through ServerOriginHandler, and
 * its Error helper maps status codes to AccountSessionExpiredException, localized errors or a
 * status-less HttpRequestException. AccountErrorText supplies the localized wording for the error
 * codes the server reports.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>Single-flight renewal surviving foreground nudges and detached retry.
/// A cancelled wait never starts a second refresh; transient failures cool down.</summary>
public sealed class AccountAccessRecovery(TimeProvider? clock = null)
{
    private readonly object _sync = new();
    private readonly TimeProvider _clock = clock ?? TimeProvider.System;
    private Flight? _flight;
    /// <summary>
    /// Starting at -1 means the first AcquireAsync resets state for any generation other than -1;
    /// _failedAt is a TimeProvider timestamp.
    /// </summary>
    private long _generation = -1, _failedAt;
    private long? _lastNudge;
    private TimeSpan _cooldown;
    private int _failures;
    private bool _expired;

    private sealed class Flight
    {
        /// <summary>
        /// Completion is set while _sync is held, so continuations must not run inline under the
        /// lock.
        /// </summary>
        public readonly TaskCompletionSource<string> Completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public Task<string> AcquireAsync(long generation, Func<CancellationToken, Task<string>> acquire, CancellationToken caller = default)
    {
        caller.ThrowIfCancellationRequested();
        Flight flight;
        bool start = false;
        lock (_sync)
        {
            // A new generation drops the old flight; that flight's Owner keeps running but fails
            // the ReferenceEquals checks, so it cannot touch the new state.
            if (_generation != generation) { _generation = generation; _flight = null; _failures = 0; _cooldown = TimeSpan.Zero; _lastNudge = null; _expired = false; }
            // A completed flight is only kept after a transient or expiry failure, because success
            // and other errors clear _flight. It is replaced once the backoff has elapsed, but
            // never while expired; until the generation changes, expired callers keep getting the
            // same fault.
            if (_flight is null || (!_expired && _flight.Completion.Task.IsCompleted && _clock.GetElapsedTime(_failedAt) >= _cooldown))
            { _flight = new Flight(); start = true; }
            flight = _flight;
        }
        // The owner starts outside the lock and is not awaited; its failures reach callers only
        // through Completion.
        if (start) _ = Owner(flight, acquire);
        // Cancelling caller abandons only this wait; the flight still completes for later and
        // concurrent callers.
        return flight.Completion.Task.WaitAsync(caller);
    }

    public void Nudge()
    {
        // Acts only on a finished, retained flight and at most once every 3 seconds; zeroing the
        // cooldown lets the next AcquireAsync retry at once, yet it never starts a flight itself.
        lock (_sync) { if (_flight?.Completion.Task.IsCompleted != true || (_lastNudge is long last && _clock.GetElapsedTime(last) < TimeSpan.FromSeconds(3))) return; _lastNudge = _clock.GetTimestamp(); _cooldown = TimeSpan.Zero; }
    }

    private async Task Owner(Flight flight, Func<CancellationToken, Task<string>> acquire)
    {
        try
        {
            using var deadline = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            // WaitAsync enforces the deadline even if acquire ignores its token; the resulting
            // cancellation counts as transient.
            string access = await acquire(deadline.Token).WaitAsync(deadline.Token).ConfigureAwait(false);
            lock (_sync)
            {
                // Only the current flight resets shared state; a stale flight still completes its
                // own waiters.
                if (ReferenceEquals(_flight, flight)) { _flight = null; _failures = 0; _cooldown = TimeSpan.Zero; }
                flight.Completion.TrySetResult(access);
            }
        }
        catch (Exception ex)
        {
            lock (_sync)
            {
                if (ReferenceEquals(_flight, flight))
                {
                    if (ex is AccountSessionExpiredException) _expired = true;
                    else if (Transient(ex))
                    {
                        _failedAt = _clock.GetTimestamp();
                        // Postfix increment yields cooldowns of 1, 2, 4, 8, then 15 seconds, since
                        // 2^4 = 16 is capped at 15.
                        _cooldown = TimeSpan.FromSeconds(Math.Min(15, Math.Pow(2, Math.Min(_failures++, 4))));
                        ClientDiagnostics.Record("account.refresh", "backoff", "owner", null, ("next_seconds", _cooldown.TotalSeconds), ("reason", NetworkFailure.Classify(ex, false).Kind));
                    }
                    else { _flight = null; _failures = 0; }
                }
                flight.Completion.TrySetException(ex);
                // Reading Exception marks the fault observed, so an unawaited faulted flight does
                // not raise an unobserved-task event.
                _ = flight.Completion.Task.Exception;
            }
        }
    }
    /// <summary>
    /// Status-less HttpRequestExceptions count, which includes the ones AccountClient throws for
    /// 5xx and for empty bodies.
    /// </summary>
    private static bool Transient(Exception ex) => ex is TimeoutException or OperationCanceledException or IOException
        || (ex is HttpRequestException h && h.StatusCode is null or >= HttpStatusCode.InternalServerError or HttpStatusCode.RequestTimeout or HttpStatusCode.TooManyRequests);
}
public sealed class AccountSessionExpiredException : InvalidOperationException
{
    public AccountSessionExpiredException() : base(L.Account_Error_Expired) => UserFacingError.Mark(this);
}
public sealed class AccountClient : IDisposable
{
    private readonly HttpClient _http;
    private readonly Func<Task<string?>> _token;
    public AccountClient(Uri server, Func<Task<string?>> token, HttpMessageHandler? handler = null)
    {
        // Rejects any root that ServiceEndpoint.TryParse does not accept, before any client is
        // built.
        if (!ServiceEndpoint.TryParse(server.AbsoluteUri, out _)) throw new ArgumentException("Account endpoint must be an HTTPS service root.", nameof(server));
        var origin = server;
        // The default handler refuses redirects; a caller-supplied handler is used as given.
        handler ??= new HttpClientHandler { AllowAutoRedirect = false };
        _http = new(new ServerOriginHandler(origin, handler)) { BaseAddress = server, Timeout = TimeSpan.FromSeconds(20) }; _token = token;
    }
    /// <summary>
    /// Refresh carries no bearer token, because it presents the refresh token in its body.
    /// </summary>
    public async Task<AccountSession> RefreshAsync(RefreshAccountSession input, CancellationToken ct = default)
    {
        using var response = await _http.PostAsJsonAsync("v4/account/session/refresh", input, ct);
        // The presented refresh token definitely failed. No transport/5xx path enters here.
        if (response.StatusCode == HttpStatusCode.Unauthorized) throw new AccountSessionExpiredException();
        await Error(response, ct);
        // A null body becomes a status-less HttpRequestException, which the recovery logic retries
        // with backoff.
        return await response.Content.ReadFromJsonAsync<AccountSession>(ct) ?? throw new HttpRequestException("Server response was empty.");
    }
    public async Task<IReadOnlyList<ExternalLoginProvider>> ProvidersAsync(CancellationToken ct = default)
    {
        using var response = await _http.GetAsync("v4/account/external-login/providers", ct);
        // A missing endpoint yields an empty provider list rather than an error.
        if (response.StatusCode == HttpStatusCode.NotFound) return [];
        await Error(response, ct);
        return await response.Content.ReadFromJsonAsync<ExternalLoginProvider[]>(ct) ?? [];
    }

    public async Task<ExternalAccountMethods> MethodsAsync(CancellationToken ct = default)
    {
        using var response = await SendAsync(HttpMethod.Get, "v4/account/external-login/methods", null, true, ct);
        if (response.StatusCode == HttpStatusCode.NotFound) return new(true, []);
        await Error(response, ct);
        return await response.Content.ReadFromJsonAsync<ExternalAccountMethods>(ct) ?? new(true, []);
    }
    public async Task<ExternalLoginAttempt> StartAsync(StartExternalLogin input, CancellationToken ct)
    {
        // The bearer token is attached only when the attempt links to the current account.
        using var response = await SendAsync(HttpMethod.Post, "v4/account/external-login/start", input, input.Link, ct);
        await Error(response, ct);
        var attempt = await response.Content.ReadFromJsonAsync<ExternalLoginAttempt>(ct) ?? throw new HttpRequestException("Server response was empty.");
        // Never retain a browser capability for a foreign origin or another attempt identity.
        if (!Uri.TryCreate(attempt.AuthorizationUri, UriKind.Absolute, out var destination)
            || destination.GetLeftPart(UriPartial.Authority) != _http.BaseAddress!.GetLeftPart(UriPartial.Authority)
            || destination.AbsolutePath != "/v4/account/external-login/open"
            || destination.UserInfo.Length != 0 || destination.Fragment.Length != 0
            || !ExternalLoginProtocol.IsSecret(attempt.AttemptId)
            || destination.Query != "?attempt=" + attempt.AttemptId)
            throw UserFacingError.Create(L.Account_Error_Destination);
        return attempt;
    }
    public async Task<ExternalLoginResult> ExchangeAsync(ExchangeExternalLogin input, bool link, CancellationToken ct)
    {
        using var response = await SendAsync(HttpMethod.Post, "v4/account/external-login/exchange", input, link, ct);
        await Error(response, ct);
        var result = await response.Content.ReadFromJsonAsync<ExternalLoginResult>(ct) ?? throw new HttpRequestException("Server response was empty.");
        return result;
    }
    public async Task UnlinkAsync(UnlinkExternalLogin input, CancellationToken ct) { using var response = await SendAsync(HttpMethod.Post, "v4/account/external-login/unlink", input, true, ct); await Error(response, ct); }
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object? input, bool authorize, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, "/" + path);
        if (input is not null) request.Content = JsonContent.Create(input);
        // A null token fails as an expired session before any request is sent.
        if (authorize) { var token = await _token() ?? throw new AccountSessionExpiredException(); request.Headers.Authorization = new("Bearer", token); }
        return await _http.SendAsync(request, ct);
    }
    /// <summary>
    /// The checks run in a fixed order: success returns, 401 means expired, 429 throttled, and 5xx
    /// throws a status-less transient error. Other statuses read an AccountError body, treat
    /// malformed JSON as no body, and let AccountErrorText choose the message.
    /// </summary>
    private static async Task Error(HttpResponseMessage response, CancellationToken ct)
    { if (response.IsSuccessStatusCode) return; if (response.StatusCode == HttpStatusCode.Unauthorized) throw new AccountSessionExpiredException(); if (response.StatusCode == HttpStatusCode.TooManyRequests) throw UserFacingError.Create(L.Account_Error_TooManyAttempts); if (response.StatusCode >= HttpStatusCode.InternalServerError) throw new HttpRequestException("A transient account service failure occurred."); AccountError? error = null; try { error = await response.Content.ReadFromJsonAsync<AccountError>(ct); } catch (JsonException) { } throw AccountErrorText.Exception(error, L.Account_Error_SignInFailed); }
    public void Dispose() => _http.Dispose();
}
public static class AccountErrorText
{
    /// <summary>
    /// Matches exact codes only; null or unrecognized codes return null, so the caller falls back.
    /// </summary>
    public static string? Known(string? code) => code switch
    { AccountErrorCodes.InvalidCredentials => L.Account_Error_InvalidCredentials, AccountErrorCodes.UserNameUnavailable => L.Account_Error_UserNameUnavailable,
      AccountErrorCodes.RefreshBusy => L.Account_Error_RefreshBusy, AccountErrorCodes.InvalidDeviceId => L.Account_Error_InvalidDevice,
      AccountErrorCodes.PrivacyChanged => L.Account_Error_PrivacyChanged, AccountErrorCodes.DeviceUnavailable => L.Account_Error_DeviceUnavailable,
      AccountErrorCodes.ProviderUnavailable => L.Account_Error_ProviderUnavailable, AccountErrorCodes.InvalidAttempt => L.Account_Error_InvalidAttempt,
      AccountErrorCodes.AuthenticationRequired => L.Account_Required, AccountErrorCodes.SessionConflict => L.Account_Error_SessionChanged,
      AccountErrorCodes.IdentityInUse => L.Account_Error_IdentityInUse, AccountErrorCodes.InvalidProvider => L.Account_Error_InvalidProvider,
      AccountErrorCodes.LastSignInMethod => L.Account_Error_LastSignInMethod, AccountErrorCodes.RecentAuthenticationRequired => L.Account_Error_Reauthenticate,
      AccountErrorCodes.ProviderAlreadyLinked => L.Account_Error_ProviderAlreadyLinked, AccountErrorCodes.DisplayNameUnavailable => L.Account_Error_NameUnavailable,
      AccountErrorCodes.ExternalLoginFailed => L.Account_Error_InvalidExchange, AccountErrorCodes.DeviceBanned => L.Account_Error_DeviceBanned,
      AccountErrorCodes.DeviceAccountLimit => L.Account_Error_DeviceAccountLimit, AccountErrorCodes.IntegrityAttestationRequired => L.Account_Error_IntegrityRequired,
      _ => null };
    // Accept only exact known codes for local wording.
    public static InvalidOperationException Exception(AccountError? error, string fallback)
    {
        // A known code wins with localized text. Otherwise a non-blank server message is passed
        // through as a plain InvalidOperationException that is not marked user-facing, and the
        // fallback text is the last resort.
        var code = Known(error?.Code);
        return code is null
            ? string.IsNullOrWhiteSpace(error?.Message) ? UserFacingError.Create(fallback) : new InvalidOperationException(error.Message)
            : UserFacingError.Create(code);
    }
}
