/*
 * Wraps the tournament web API with authenticated JSON calls, plus a table that turns server error
 * strings into localized messages. Every public call goes through Request, which fetches a bearer
 * token, builds the URL under api/tournaments and uses GET or POST depending on whether a body is
 * given. Tournament details are cached by request path. Later reads of the same path send the
 * cached version as an ETag, and a 304 reply is answered from that cache. Failed responses are
 * turned into user-facing errors, using the server's "error" text when it can be read.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>
/// Matching is exact and case-sensitive; any string not listed is returned unchanged, so an unknown
/// server message is still shown in its raw form.
/// </summary>
public static class TournamentErrorText
{
    public static string Message(string message) => message switch
    {
        "The selected scores are invalid." => L.TournamentError_InvalidRequest,
        "You are not in this tournament." => L.TournamentError_NotParticipant,
        "Selected match is unavailable." => L.TournamentError_Unavailable,
        "One of the selected matches is busy." => L.TournamentError_Busy,
        "Tournament settings are invalid." => L.TournamentError_InvalidSettings,
        "The requested record is missing." => L.TournamentError_Missing,
        "Request is invalid." => L.TournamentError_Unavailable,
        "The request is invalid." => L.TournamentError_InvalidRequest,
        "Tournament changed. Review the score again." => L.TournamentError_Changed,
        "Only waiting tournaments can be edited." => L.TournamentError_DraftOnly,
        "Another change was saved. Please try again." => L.TournamentError_RequestConflict,
        "Registration is closed." => L.TournamentError_RegistrationClosed,
        "Refresh the league, then join again." => L.TournamentError_RefreshToJoin,
        "Tournament update is required." => L.TournamentError_UpdateRequired,
        "Tournament is full." => L.TournamentError_Full,
        "You are not eligible for this tournament." => L.TournamentError_Ineligible,
        "Your rating is outside this tournament range." => L.TournamentError_Level,
        "You are already in this tournament." => L.TournamentError_AlreadyJoined,
        "Check-in reason is required." => L.TournamentError_ReasonRequired,
        "Use a future appointment date." => L.TournamentError_FutureDates,
        "A counted match is involved. Reschedule it instead." => L.TournamentError_Reschedule,
        "No pending appointment proposal." => L.TournamentError_NoPending,
        "Wait until both matches are finished, then review the final table." => L.TournamentError_WaitMatches,
        "Action is unavailable." => L.TournamentError_ActionUnavailable,
        "Match is unavailable." => L.TournamentError_FixtureUnavailable,
        "Only participants can do this." => L.TournamentError_NotParticipant,
        "Accepted appointment time has arrived." => L.TournamentError_AttendanceWindow,
        "Finish your other match before this one." => L.TournamentError_FinishOther,
        "Title is unavailable." => L.TournamentError_TitleUnavailable,
        _ => message
    };
}public sealed class TournamentClient : IDisposable
{
    private readonly HttpClient _http;
    private readonly Func<Task<string>> _token;
    /// <summary>
    /// Holds the last TournamentDetail per request path, for example the id string used by Read;
    /// only detail responses are ever stored here.
    /// </summary>
    private readonly ConcurrentDictionary<string, TournamentDetail> _details = new();
    public TournamentClient(Uri server, Func<Task<string>> token, HttpMessageHandler? handler = null)
    {
        _token = token;
        // The given handler, or a new HttpClientHandler when none is passed, is wrapped in
        // ServerOriginHandler; requests time out after 20 seconds.
        _http = new(new ServerOriginHandler(server, handler ?? new HttpClientHandler()))
        { BaseAddress = server, Timeout = TimeSpan.FromSeconds(20) };
    }
    public Task<TournamentSummary[]> List(CancellationToken ct = default)
        => Request<TournamentSummary[]>("", null, ct);
    public Task<TournamentDetail> Read(Guid id, CancellationToken ct = default)
        => Request<TournamentDetail>($"{id}", null, ct);
    /// <summary>
    /// The leave flag only picks the join or leave endpoint; both send the same registration body
    /// carrying the caller's version.
    /// </summary>
    public Task<bool> Register(Guid id, long version, bool leave, CancellationToken ct = default)
        => Request<bool>($"{id}/{(leave ? "leave" : "join")}",
            new TournamentRegistration(version, 12, true), ct);
    /// <summary>
    /// An empty object is sent rather than null because a non-null body is what makes Request use
    /// POST.
    /// </summary>
    public Task<bool> CheckIn(Guid id, CancellationToken ct = default)
        => Request<bool>($"{id}/check-in", new { }, ct);
    public Task<bool> Attend(Guid id, Guid fixture, CancellationToken ct = default)
        => Request<bool>($"{id}/fixtures/{fixture}/record", new { }, ct);
    public Task<TournamentPulse> Pulse(CancellationToken ct = default)
        => Request<TournamentPulse>("summary", null, ct);
    public Task<TournamentHonors> Honors(CancellationToken ct = default)
        => Request<TournamentHonors>("honors", null, ct);
    public Task<TournamentTitle[]> Titles(CancellationToken ct = default)
        => Request<TournamentTitle[]>("titles", null, ct);
    public Task<bool> SelectTitle(TournamentTitleSelection selection, CancellationToken ct = default)
        => Request<bool>("titles", selection, ct);
    private async Task<T> Request<T>(string path, object? body, CancellationToken ct)
    {
        // The token is read before anything else; a null or empty token throws a session-expired
        // error before any network call is made.
        var headerToken = await _token();
        ct.ThrowIfCancellationRequested();
        if (string.IsNullOrEmpty(headerToken)) throw new AccountSessionExpiredException();
        // For example, path "" gives "api/tournaments", "?x" is appended directly, and a Read id
        // gives "api/tournaments/{id}".
        using var request = new HttpRequestMessage(body is null ? HttpMethod.Get : HttpMethod.Post,
            $"api/tournaments{(path.Length == 0 ? "" : path.StartsWith('?') ? path : $"/{path}")}");
        TournamentDetail? cached = null;
        // The cache is consulted only when the caller expects a TournamentDetail; the version is
        // quoted so it forms a valid entity tag.
        if (typeof(T) == typeof(TournamentDetail)
            && _details.TryGetValue(path, out cached))
            request.Headers.IfNoneMatch.Add(new EntityTagHeaderValue($"\"{cached.Summary.Version}\""));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", headerToken);
        if (body is not null) request.Content = JsonContent.Create(body);
        using var response = await _http.SendAsync(request, ct);
        // A 304 with no cached entry is not a success code, so it falls through to the error path
        // below.
        if (response.StatusCode == HttpStatusCode.NotModified && cached is not null)
            return (T)(object)(cached with { ServerNow = response.Headers.Date ?? DateTimeOffset.UtcNow });
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new AccountSessionExpiredException();
        if (!response.IsSuccessStatusCode)
        {
            string? error = null;
            try
            {
                // A body that is not JSON raises JsonException, which is swallowed so the generic
                // load-failed message is used instead.
                var body429 = await response.Content.ReadFromJsonAsync<JsonElement>(ct);
                if (body429.TryGetProperty("error", out var value))
                    error = value.GetString();
            }
            catch (JsonException) { }
            // A readable server error goes through TournamentErrorText; with no error text the
            // caller gets the generic load failure.
            throw error is null ? UserFacingError.Create(L.Client_Tournament_LoadFailed) : UserFacingError.Create(TournamentErrorText.Message(error));
        }
        // A JSON null body counts as unreadable rather than being returned as a default value.
        var result = await response.Content.ReadFromJsonAsync<T>(ct)
            ?? throw UserFacingError.Create(L.Client_Tournament_Unreadable);
        // Every successful detail read replaces the cache entry, so the next read of that path
        // sends the newest version.
        if (result is TournamentDetail detail) _details[path] = detail;
        return result;
    }
    /// <summary>
    /// Disposing the HttpClient also disposes the handler chain it was built with.
    /// </summary>
    public void Dispose() => _http.Dispose();
}
