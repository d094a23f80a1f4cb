/*
 * Wraps the authenticated growth endpoints behind typed async calls, nearly all of which go
 * through one private Send method. Each call fetches a bearer token from the supplied delegate,
 * sends JSON when there is a body, and turns failed statuses into user-facing errors, adding a
 * retry delay for rate-limited and busy responses. Paged reads pass an optional before cursor as a
 * query parameter. Shop purchases also carry a device attestation, receipt replies are checked
 * against the command's request id, and feed images are streamed under a size cap.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>
/// Carries the delay Send reads from a Retry-After header, or its two-second default, so callers
/// know how long to wait before retrying.
/// </summary>
public sealed class GrowthRequestException(string message, HttpStatusCode status, TimeSpan? retryAfter = null) : HttpRequestException(message)
{
    public TimeSpan? RetryAfter { get; } = retryAfter;
}

public sealed class GrowthClient : IDisposable
{
    private readonly HttpClient _http;
    private readonly Func<Task<string?>> _accessToken;
    /// <summary>
    /// The token delegate is called on every request, not at construction, so a refreshed or
    /// signed-out account takes effect on the next call.
    /// </summary>
    public GrowthClient(Uri server, Func<Task<string?>> accessToken, HttpMessageHandler? handler = null)
    {
        _accessToken = accessToken;
        _http = SharedHttp.Client(server, handler, TimeSpan.FromSeconds(20));
    }

    public Task<GrowthSnapshot> ReadAsync(CancellationToken token = default) => Get<GrowthSnapshot>("v1/growth/me", token);
    public Task<MatchXpSummary> MatchXpAsync(Guid matchId, CancellationToken token = default) => Get<MatchXpSummary>($"v1/growth/matches/{matchId}/xp", token);
    public Task<GrowthMatchTerms> MatchTermsAsync(Guid matchId, CancellationToken token = default) => Get<GrowthMatchTerms>($"v1/growth/matches/{matchId}", token);
    public Task<GrowthCapabilities> CapabilitiesAsync(CancellationToken token = default) => Get<GrowthCapabilities>("v1/growth/capabilities", token);
    public Task<GrowthCatalog> CatalogAsync(CancellationToken token = default) => Get<GrowthCatalog>("v1/growth/catalog", token);
    public Task<InventorySnapshot> InventoryAsync(CancellationToken token = default) => Get<InventorySnapshot>("v1/growth/me/inventory", token);
    /// <summary>
    /// A null before fetches the first page; a value such as 120 appends ?before=120, formatted
    /// with the invariant culture.
    /// </summary>
    public Task<RocketMomentsPage> MomentsAsync(long? before = null, CancellationToken token = default) =>
        Get<RocketMomentsPage>("v1/growth/me/progress-moments" + (before is null ? "" : "?before=" + before.Value.ToString(CultureInfo.InvariantCulture)), token);
    public Task<GrowthEvents> EventsAsync(CancellationToken token = default) => Get<GrowthEvents>("v1/growth/events", token);
    public Task<GrowthLeaderboard> LeaderboardAsync(CancellationToken token = default) => Get<GrowthLeaderboard>("v1/growth/leaderboard", token);
    public Task<PlayerProfileView> ProfileAsync(Guid id, CancellationToken token = default) => Get<PlayerProfileView>($"v1/growth/profiles/{id}", token);
    /// <summary>
    /// The string cursor is escaped, so characters such as &amp; or spaces cannot break the query.
    /// </summary>
    public Task<PlayerMatchHistoryPage> HistoryAsync(Guid id, string? before = null, CancellationToken token = default) =>
        Get<PlayerMatchHistoryPage>($"v1/growth/profiles/{id}/matches" + (before is null ? "" : "?before=" + Uri.EscapeDataString(before)), token);
    public Task<WalletActivityPage> LedgerAsync(long? before = null, CancellationToken token = default) =>
        Get<WalletActivityPage>("v1/growth/me/ledger" + (before is null ? "" : "?before=" + before.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)), token);
    /// <summary>
    /// Only Purchase commands set attest, which makes Send add a device attestation.
    /// </summary>
    public Task<GrowthCommandResult> CommandAsync(GrowthCommand command, CancellationToken token = default) =>
        Send<GrowthCommandResult>(HttpMethod.Post, "v1/growth/commands", command, token, command.Kind == GrowthCommandKind.Purchase);

    public async Task<GrowthReceiptStatus> ReceiptAsync(GrowthCommand command, CancellationToken token = default)
    {
        var receipt = await Send<GrowthReceiptStatus>(HttpMethod.Post, "v1/growth/receipts", command, token).ConfigureAwait(false);
        // The receipt must echo the command's request id and report Found exactly when a Result is
        // present, and any Result must carry the same id. Otherwise a user-facing error is thrown.
        if (receipt.RequestId != command.RequestId || receipt.Found != (receipt.Result is not null) ||
            receipt.Result is { } result && result.RequestId != command.RequestId)
            throw UserFacingError.Mark(new HttpRequestException(L.Growth_Error_WrongRequest));
        ClientDiagnostics.Record("GrowthReceipt", "command", DiagnosticSeverity.Operational, command.RequestId.ToString("N"), ("found", receipt.Found));
        return receipt;
    }
    public Task<InviteSummary> InvitesAsync(CancellationToken token = default) => Get<InviteSummary>("v1/growth/me/invite", token);
    public Task<InviteAcceptResult> AcceptInviteAsync(string code, CancellationToken token = default) =>
        Send<InviteAcceptResult>(HttpMethod.Post, "v1/growth/invites/accept", new AcceptInvite(code), token);
    public Task<RewardedAdStatus> AdStatusAsync(CancellationToken token = default) => Get<RewardedAdStatus>("v1/growth/ads/status", token);
    public Task<RewardedAdTicket> AdTicketAsync(CancellationToken token = default) => Send<RewardedAdTicket>(HttpMethod.Post, "v1/growth/ads/tickets", null, token);
    /// <summary>
    /// The attempt id is sent as a challenge query parameter; the other overload sends none.
    /// </summary>
    public Task<RewardedAdTicket> AdTicketAsync(Guid attemptId, CancellationToken token = default) => Send<RewardedAdTicket>(HttpMethod.Post, $"v1/growth/ads/tickets?challenge={attemptId}", null, token);
    public Task<RewardedAdStatus> AdTicketStatusAsync(Guid ticketId, CancellationToken token = default) => Get<RewardedAdStatus>($"v1/growth/ads/t/{ticketId}", token);
    public Task<SocialMomentsPage> SocialMomentsAsync(long? before = null, CancellationToken token = default) =>
        Get<SocialMomentsPage>("v1/growth/feed" + (before is null ? "" : "?before=" + before), token);
    public Task<MomentCommentsPage> MomentCommentsAsync(long post, long? before = null, CancellationToken token = default) =>
        Get<MomentCommentsPage>($"v1/growth/feed/{post}/comments" + (before is null ? "" : $"?before={before}"), token);
    public Task<MomentResult> MomentAsync(MomentCommand command, CancellationToken token = default) =>
        Send<MomentResult>(HttpMethod.Post, "v1/growth/feed", command, token);

    /// <summary>
    /// Uses the same token check as Send but streams the raw body instead of deserializing JSON.
    /// </summary>
    public async Task<byte[]> MomentImageAsync(long post, CancellationToken token = default)
    {
        var access = await _accessToken();
        token.ThrowIfCancellationRequested();
        if (string.IsNullOrEmpty(access)) throw UserFacingError.Create(L.Account_Required);
        using var request = new HttpRequestMessage(HttpMethod.Get, $"v1/growth/feed/{post}/image");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", access);
        using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
        response.EnsureSuccessStatusCode();
        // A declared length above 3,000,000 bytes fails before any body is read. A missing length
        // passes here and is caught by the loop.
        if (response.Content.Headers.ContentLength > 3000000)
            throw new InvalidDataException();
        await using var input = await response.Content.ReadAsStreamAsync(token);
        await using var output = new MemoryStream();
        var buffer = new byte[65536];
        while (await input.ReadAsync(buffer, token) is var read && read > 0)
        {
            // Checking each chunk before writing keeps the result at or below 3,000,000 bytes even
            // when the header is absent or too small. For example, 2,990,000 buffered bytes plus a
            // 65,536-byte chunk throws.
            if (output.Length + read > 3000000) throw new InvalidDataException();
            output.Write(buffer, 0, read);
        }
        return output.ToArray();
    }

    private Task<T> Get<T>(string path, CancellationToken token) => Send<T>(HttpMethod.Get, path, null, token);

    /// <summary>
    /// Returns the deserialized body on success and throws a user-facing error when no token is
    /// available or the status is not a success.
    /// </summary>
    private async Task<T> Send<T>(
        HttpMethod method,
        string path,
        object? body,
        CancellationToken token,
        bool attest = false)
    {
        var access = await _accessToken().ConfigureAwait(false);
        // Checked after the token delegate returns, so a cancellation that happened during token
        // retrieval stops the call before a request is built.
        token.ThrowIfCancellationRequested();
        if (string.IsNullOrEmpty(access)) throw UserFacingError.Create(L.Account_Required);
        using var request = new HttpRequestMessage(method, path);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", access);
        // Serializing with the runtime type keeps properties that the declared object type would
        // drop.
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType());
        if (attest) DeviceBinding.Attest(request);
        using var response = await _http.SendAsync(request, token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw UserFacingError.Create(L.Growth_Error_Expired);
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw UserFacingError.Mark(new GrowthRequestException(L.Growth_Error_Unsupported, response.StatusCode));
            // Retry-After may hold a delta or an absolute date. A date becomes the time remaining
            // from now, and a past date is clamped to zero. With no header, retry stays null and
            // the 429 and 503 branches fall back to two seconds.
            var retry = response.Headers.RetryAfter?.Delta ?? (response.Headers.RetryAfter?.Date - DateTimeOffset.UtcNow);
            if (retry < TimeSpan.Zero) retry = TimeSpan.Zero;
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
                throw UserFacingError.Mark(new GrowthRequestException(L.Growth_Error_RateLimited, response.StatusCode, retry ?? TimeSpan.FromSeconds(2)));
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
                throw UserFacingError.Mark(new GrowthRequestException(L.Growth_Status_Busy, response.StatusCode, retry ?? TimeSpan.FromSeconds(2)));
            // Any other failure, such as 400 or 500, becomes a generic error with no retry hint.
            throw UserFacingError.Mark(new HttpRequestException(L.Growth_Error_Unconfirmed));
        }
        var value = await response.Content.ReadFromJsonAsync<T>(token).ConfigureAwait(false);
        // A body holding the JSON literal null deserializes to null and is treated as an
        // incomplete response.
        if (value is null) throw UserFacingError.Mark(new HttpRequestException(L.Growth_Error_Incomplete));
        return value;
    }

    public void Dispose() => _http.Dispose();
}
