/*
 * Sends the account API's social requests through one HttpClient whose handler chain starts with
 * ServerOriginHandler. These cover friends, invitations, push devices, notifications, player
 * search, direct messages, media, calls, groups, showcases, moderation reports and private tables.
 * Every public method except MediaAsync and Dispose is a one-line call into the generic
 * RequestAsync. RequestAsync asks the token delegate for a session on each call, adds
 * authorization and client identification headers, sends an optional JSON body, and turns failed
 * responses into AccountSessionExpiredException or SocialRequestException. MediaAsync downloads
 * binary media itself, with a two-megabyte cap. Many commands answer with a SocialSnapshot rather
 * than a bare status.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix;

namespace Alsatix.Client;

/// <summary>
/// Authenticated social and direct-messaging transport for the account API.
/// </summary>
public sealed class SocialClient : IDisposable
{
    /// <summary>
    /// Owned by this instance and released in Dispose. Its BaseAddress is the server Uri, so the
    /// relative paths below resolve against it by standard Uri rules.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Invoked once per request and never cached here, so any refresh of the session belongs inside
    /// the delegate.
    /// </summary>
    private readonly Func<Task<string>> _accessToken;

    public SocialClient(Uri server, Func<Task<string>> accessToken, HttpMessageHandler? handler = null)
    {
        _accessToken = accessToken;
        // With no handler supplied, a new HttpClientHandler sits under ServerOriginHandler. The
        // 20-second timeout applies to every request sent through this client.
        _http = new(new ServerOriginHandler(server, handler ?? new HttpClientHandler())) { BaseAddress = server, Timeout = TimeSpan.FromSeconds(20) };
    }

    public Task<ContentReportReceipt> ReportContentAsync(ContentReportRequest input, CancellationToken token = default) => RequestAsync<ContentReportReceipt>(HttpMethod.Post, "<content-report-path>", input, token);
    /// <summary>
    /// The report id goes into the path before a fixed suffix. No body is sent.
    /// </summary>
    public Task<ReportedMomentEvidence> ContentReportEvidenceAsync(Guid id, CancellationToken token = default) => RequestAsync<ReportedMomentEvidence>(HttpMethod.Get, $"api/account/social/moderation/reports/{id}" + "<content-report-evidence-path>", null, token);
    /// <summary>
    /// Uses the non-generic RequestAsync overload, which fixes the result type to SocialSnapshot.
    /// </summary>
    public Task<SocialSnapshot> ReadAsync(CancellationToken token = default) => RequestAsync(HttpMethod.Get, "api/account/social", null, token);
    public async Task<Alsatix.Contracts.SocialBadges> BadgesAsync(CancellationToken token = default) => await RequestAsync<Alsatix.Contracts.SocialBadges>(HttpMethod.Get, "api/account/social/badges", null, token);
    public Task<Alsatix.Contracts.InvitationInbox> InvitationsAsync(CancellationToken token = default) => RequestAsync<Alsatix.Contracts.InvitationInbox>(HttpMethod.Get, "api/account/social/invitations", null, token);
    public Task<Alsatix.Contracts.InvitationInbox> FindInvitationAsync(Guid id, CancellationToken token = default) => RequestAsync<Alsatix.Contracts.InvitationInbox>(HttpMethod.Get, $"api/account/social/invitations/{id}", null, token);
    /// <summary>
    /// The flag picks the last path segment: false posts to ".../{id}/accept" and true posts to
    /// ".../{id}/dismiss". Neither sends a body.
    /// </summary>
    public Task<Alsatix.Contracts.InvitationInbox> InvitationAsync(Guid id, bool dismiss = false, CancellationToken token = default) => RequestAsync<Alsatix.Contracts.InvitationInbox>(HttpMethod.Post, $"api/account/social/invitations/{id}/{(dismiss ? "dismiss" : "accept")}", null, token);
    public Task<PushRegistrationResult> RegisterPushAsync(PushDeviceRegistration device, CancellationToken token = default)
        => RequestAsync<PushRegistrationResult>(HttpMethod.Post, "api/account/social/push-devices", device, token);
    public Task<PushRegistrationResult> RemovePushAsync(Guid device, CancellationToken token = default)
        => RequestAsync<PushRegistrationResult>(HttpMethod.Delete, $"api/account/social/push-devices/{device}", null, token);
    public Task<NotificationPreferences> NotificationPreferencesAsync(CancellationToken token = default)
        => RequestAsync<NotificationPreferences>(HttpMethod.Get, "api/account/social/notifications", null, token);
    public Task<NotificationPreferences> SetNotificationPreferenceAsync(NotificationPreference input, CancellationToken token = default)
        => RequestAsync<NotificationPreferences>(HttpMethod.Put, "api/account/social/notifications", input, token);
    public Task<NotificationPreferences> SetGroupNotificationPreferenceAsync(NotificationGroupPreference input, CancellationToken token = default)
        => RequestAsync<NotificationPreferences>(HttpMethod.Put, "api/account/social/notification-groups", input, token);
    /// <summary>
    /// The query is percent-escaped, so "a b&amp;c" is sent as "a%20b%26c" and cannot add extra
    /// query parameters.
    /// </summary>
    public Task<PlayerSearchPage> SearchPlayersAsync(string query, CancellationToken token = default)
        => RequestAsync<PlayerSearchPage>(HttpMethod.Get, "api/account/social/search?query=" + Uri.EscapeDataString(query), null, token);
    /// <summary>
    /// Posts to the same path as RequestFriendAsync. Only the body type differs: a
    /// PlayerFriendRequest holding an id instead of a FriendRequest holding a name.
    /// </summary>
    public Task<SocialSnapshot> RequestFriendByIdAsync(Guid playerId, CancellationToken token = default) => RequestAsync(HttpMethod.Post, "api/account/social/friends/request", new PlayerFriendRequest(playerId), token);
    public Task<PrivateCommunicationCapabilities> CommunicationAsync(CancellationToken token = default) => RequestAsync<PrivateCommunicationCapabilities>(HttpMethod.Get, "api/account/social/messages/communication", null, token);
    public Task<PrivateMediaReceipt> UploadMediaAsync(PrivateMediaUpload upload, CancellationToken token = default) => RequestAsync<PrivateMediaReceipt>(HttpMethod.Post, "api/account/social/messages/media", upload, token);
    public Task<PrivateCallState> CallStateAsync(CancellationToken token = default) => RequestAsync<PrivateCallState>(HttpMethod.Get, "api/account/social/messages/call", null, token);
    public Task<PrivateCallState> CallAsync(PrivateCallCommand command, CancellationToken token = default) => RequestAsync<PrivateCallState>(HttpMethod.Post, "api/account/social/messages/call", command, token);
    public Task<CouncilVoiceTicket> CallVoiceAsync(Guid id, CancellationToken token = default) => RequestAsync<CouncilVoiceTicket>(HttpMethod.Post, $"api/account/social/messages/calls/{id}/voice", null, token);
    /// <summary>
    /// Fetches media bytes without going through RequestAsync. It sends only the Authorization
    /// header, not the client identification headers.
    /// </summary>
    public async Task<byte[]> MediaAsync(Guid id, CancellationToken token = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, $"api/account/social/messages/media/{id}");
        // A null token counts as an expired session here. RequestAsync instead raises a
        // user-facing sign-in error and also rejects an empty token.
        request.Headers.Authorization = new(DeviceBinding.Scheme, await _accessToken() ?? throw new AccountSessionExpiredException());
        // ResponseHeadersRead returns once headers arrive, so the size limits below apply before
        // the whole body is in memory.
        using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new AccountSessionExpiredException();
        response.EnsureSuccessStatusCode();
        // The declared Content-Length is checked first. When the header is absent, the comparison
        // with null is false and reading goes ahead under the loop's own cap.
        if (response.Content.Headers.ContentLength > 2_000_000)
            throw UserFacingError.Mark(new InvalidDataException(L.Client_Social_MediaTooLarge));
        await using var input = await response.Content.ReadAsStreamAsync(token);
        using var result = new MemoryStream();
        // Reads in 16 KiB chunks and stops once the running total would pass 2,000,000 bytes. With
        // 1,990,000 bytes buffered, a full 16,384-byte chunk makes 2,006,384 and throws. A body of
        // exactly 2,000,000 bytes is accepted.
        var buffer = new byte[16 * 1024]; for (int count; (count = await input.ReadAsync(buffer, token)) > 0;) { if (result.Length + count > 2_000_000) throw UserFacingError.Mark(new InvalidDataException(L.Client_Social_MediaTooLarge)); result.Write(buffer, 0, count); } return result.ToArray();
    }
    public Task<FriendGroupSummary[]> GroupsAsync(CancellationToken token = default) => RequestAsync<FriendGroupSummary[]>(HttpMethod.Get, "api/account/social/groups", null, token);
    /// <summary>
    /// A null cursor concatenates as an empty string, so the path has no query. With before = 42 it
    /// ends in "?before=42".
    /// </summary>
    public Task<FriendGroupView> GroupAsync(Guid id, long? before = null, CancellationToken token = default) => RequestAsync<FriendGroupView>(HttpMethod.Get, $"api/account/social/groups/{id}" + (before is null ? null : $"?before={before}"), null, token);
    public Task<FriendGroupSummary[]> GroupCommandAsync(FriendGroupCommand command, CancellationToken token = default) => RequestAsync<FriendGroupSummary[]>(HttpMethod.Post, "api/account/social/groups/command", command, token);
    public Task<ProfileShowcase> ShowcaseAsync(Guid id, CancellationToken token = default) => RequestAsync<ProfileShowcase>(HttpMethod.Get, $"api/account/social/showcases/{id}", null, token);
    /// <summary>
    /// The status defaults to "Pending". An optional string cursor is escaped and appended with
    /// "&amp;", after the status parameter.
    /// </summary>
    public Task<SocialReportPage> ReportsAsync(string status = "Pending", string? before = null, CancellationToken token = default) => RequestAsync<SocialReportPage>(HttpMethod.Get, "api/account/social/moderation/reports?status=" + Uri.EscapeDataString(status) + (before is null ? null : "&before=" + Uri.EscapeDataString(before)), null, token);
    /// <summary>Reads the moment snapshot attached to one report.</summary>
    public Task<ReportedMomentEvidence> ReportMomentAsync(Guid id, CancellationToken token = default) => RequestAsync<ReportedMomentEvidence>(HttpMethod.Get, $"api/account/social/moderation/reports/{id}/moment", null, token);
    public Task<SocialReport> ReviewReportAsync(Guid id, SocialReportReview review, CancellationToken token = default) => RequestAsync<SocialReport>(HttpMethod.Post, $"api/account/social/moderation/reports/{id}/review", review, token);
    public Task<SocialSnapshot> CommunityAsync(CommunityCommand command, CancellationToken token = default) => RequestAsync(HttpMethod.Post, "api/account/social/community", command, token);
    public Task<PrivateMessagePage> MessagesAsync(Guid player, long? before = null, CancellationToken token = default) => RequestAsync<PrivateMessagePage>(HttpMethod.Get, $"api/account/social/messages/{player}" + (before is null ? null : $"?before={before.Value}"), null, token);
    /// <summary>Reads one message of a conversation by its sequence number.</summary>
    public Task<PrivateMessage> MessageAsync(Guid player, long sequence, CancellationToken token = default) => RequestAsync<PrivateMessage>(HttpMethod.Get, $"api/account/social/messages/{player}/{sequence}", null, token);
    /// <summary>
    /// The sequence numbers travel as a JSON array in the POST body rather than in the URL.
    /// </summary>
    public Task<PrivateMessageReactions[]> MessageReactionsAsync(Guid player, long[] sequences, CancellationToken token = default) => RequestAsync<PrivateMessageReactions[]>(HttpMethod.Post, $"api/account/social/messages/{player}/reactions", sequences, token);
    /// <summary>
    /// Leading and trailing spaces are trimmed from the name before it is sent.
    /// </summary>
    public Task<SocialSnapshot> RequestFriendAsync(string userName, CancellationToken token = default) => RequestAsync(HttpMethod.Post, "api/account/social/friends/request", new FriendRequest(userName.Trim()), token);
    /// <summary>
    /// Path(action) runs while the URL is built, so an unlisted action throws
    /// ArgumentOutOfRangeException at the call itself, before any task or request exists.
    /// </summary>
    public Task<SocialSnapshot> FriendActionAsync(Guid playerId, string action, CancellationToken token = default) => RequestAsync(HttpMethod.Post, $"api/account/social/friends/{playerId}/{Path(action)}", null, token);
    /// <summary>
    /// The cancellation token comes before the optional table settings, so callers pass those
    /// settings by name or after the token.
    /// </summary>
    public Task<SocialSnapshot> CreateTableAsync(Guid tableId, int count, CancellationToken token = default, string rulesVersion = "domino-double6-loss100-v1", string? timeControl = null, bool manualDominoDraw = false) => RequestAsync(HttpMethod.Post, "api/account/social/tables", new CreatePrivateTable(tableId, count, rulesVersion, timeControl, manualDominoDraw), token);
    public Task<SocialSnapshot> InviteAsync(Guid tableId, Guid playerId, CancellationToken token = default) => RequestAsync(HttpMethod.Post, $"api/account/social/tables/{tableId}/invite", new InvitePrivatePlayer(playerId), token);
    /// <summary>
    /// Only the exact action "accept" carries a PrivateTableParticipation body with the draw flag.
    /// "accept-home", "accept-away", "accept-both" and the rest post no body.
    /// </summary>
    public Task<SocialSnapshot> TableActionAsync(Guid tableId, string action, CancellationToken token = default, bool manualDominoDraw = false) => RequestAsync(HttpMethod.Post, $"api/account/social/tables/{tableId}/{Participation(action)}", action == "accept" ? new PrivateTableParticipation(manualDominoDraw) : null, token);
    public Task<SocialSnapshot> TableSessionAsync(Guid tableId, PrivateTableSessionCommand command, CancellationToken token = default) => RequestAsync(HttpMethod.Post, $"api/account/social/tables/{tableId}/session", command, token);

    /// <summary>
    /// Lets only these literal strings into the table URL, so caller text cannot add other path
    /// segments. Anything else throws ArgumentOutOfRangeException.
    /// </summary>
    private static string Participation(string action)
        => action is "cancel" or "accept" or "accept-home" or "accept-away" or "accept-both" or "decline" or "start" or "start-bots" ? action
            : throw new ArgumentOutOfRangeException(nameof(action));
    /// <summary>
    /// Same whitelist approach as Participation, for the friend action segment.
    /// </summary>
    private static string Path(string action)
        => action is "accept" or "cancel" or "decline" or "remove" or "block" or "unblock" ? action : throw new ArgumentOutOfRangeException(nameof(action));
    private Task<SocialSnapshot> RequestAsync(HttpMethod method, string path, object? body, CancellationToken token) => RequestAsync<SocialSnapshot>(method, path, body, token);

    private async Task<T> RequestAsync<T>(HttpMethod method, string path, object? body, CancellationToken token)
    {
        // Cancellation is checked after the token delegate returns, so a token cancelled during
        // the session fetch stops the call before any request is built.
        var session = await _accessToken().ConfigureAwait(false); token.ThrowIfCancellationRequested();
        // A missing session here becomes a user-facing sign-in prompt rather than
        // AccountSessionExpiredException.
        if (string.IsNullOrEmpty(session)) throw UserFacingError.Create(L.Client_Social_SignIn);
        using var request = new HttpRequestMessage(method, path);
        request.Headers.Authorization = new(DeviceBinding.Scheme, session);
        // TryAddWithoutValidation sets these identification headers without header-format parsing.
        request.Headers.TryAddWithoutValidation(Alsatix.AccountApi.ClientHeader, Alsatix.AccountApi.ClientName);
        request.Headers.TryAddWithoutValidation(AlsatixHeaders.Platform, ClientBuild.Platform);
        request.Headers.TryAddWithoutValidation(Alsatix.AccountApi.ClientVersionHeader, Alsatix.AccountApi.ClientVersion);
        request.Headers.TryAddWithoutValidation("<client-header>", Alsatix.AccountApi.ClientFeatures);
        // The protocol number is formatted with the invariant culture, so the header text is "12"
        // whatever the current culture.
        request.Headers.TryAddWithoutValidation(Alsatix.AccountApi.ClientProtocolHeader, 12.ToString(System.Globalization.CultureInfo.InvariantCulture));
        request.Headers.TryAddWithoutValidation(Alsatix.AccountApi.ClientFeaturesHeader, Alsatix.AccountApi.ClientFeatures);
        // Serializing with the runtime type writes the concrete object's properties, not the
        // members of the declared object type.
        if (body is not null) request.Content = JsonContent.Create(body, body.GetType());
        using var response = await _http.SendAsync(request, token).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized) throw new AccountSessionExpiredException();
            // Retry-After may give a delay or an absolute date. A date is turned into the time
            // left from now, so one 30 seconds ahead gives about 30 seconds, and a date already
            // past gives a negative span.
            var retryAfter = response.Headers.RetryAfter?.Delta ?? (response.Headers.RetryAfter?.Date is { } date ? date - DateTimeOffset.UtcNow : null);
            // A 429 response is reported as rate-limited without reading the response body.
            if (response.StatusCode == HttpStatusCode.TooManyRequests) throw UserFacingError.Mark(new SocialRequestException("rate-limited", L.Client_Social_RateLimited, response.StatusCode, retryAfter));
            AccountError? error = null;
            // Tries to read the body as an AccountError. A JsonException is swallowed so that a
            // non-JSON error body falls back to the defaults below.
            try { error = await response.Content.ReadFromJsonAsync<AccountError>(token).ConfigureAwait(false); }
            catch (JsonException) { }
            // With no parsed error, the code is "rejected" and the message is the localized
            // generic failure text.
            var rejected = new SocialRequestException(error?.Code ?? "rejected", error?.Message ?? L.Client_Social_Failed, response.StatusCode, retryAfter);
            // Only the fallback message is marked user-facing. When the server supplied a message,
            // the exception is thrown unmarked.
            throw error?.Message is null ? UserFacingError.Mark(rejected) : rejected;
        }
        // A success body that deserializes to null, such as the JSON literal null, is reported as
        // an incomplete response.
        return await response.Content.ReadFromJsonAsync<T>(token).ConfigureAwait(false) ?? throw UserFacingError.Create(L.Client_Social_Incomplete);
    }

    /// <summary>
    /// Disposing the HttpClient also disposes the handler chain it was built with.
    /// </summary>
    public void Dispose() => _http.Dispose();
}
