/*
 * Holds the app's single signed-in account. It restores the account from secure storage on first
 * use and hands out access tokens, platform sessions and social or account clients built on it.
 * Sign-in, external sign-in and sign-out replace the account while holding _gate, increment a
 * generation counter, persist the login and raise Changed through a UI-thread notifier. Access
 * tokens are served from the cached session or refreshed, with a refresh identifier persisted
 * before the network exchange. Callers capture the server, player and generation before awaiting,
 * and abandon their work when any of them changed meanwhile.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Alsatix.Client;
using Alsatix.Contracts;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.RaceGames;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>One shared account and platform session for arcade and race games.</summary>
public sealed class OnlineServices : IOnlineServices
{
    /// <summary>
    /// Shared instance created at type initialization. The constructor stays public, and every
    /// instance subscribes its own handler to ServerOriginHandler.AccessRejected.
    /// </summary>
    public static OnlineServices Current { get; } = new();
    /// <summary>
    /// SecureStorage key under which the serialized StoredLogin is kept.
    /// </summary>
    private const string StorageKey = "alsatix.account.v1";
    /// <summary>
    /// Preferences flag checked by InitializeAsync before it reads secure storage. When it is set,
    /// no stored login is restored, even if removing the secured entry failed.
    /// </summary>
    private const string SignedOutKey = "alsatix.account.signed-out";
    private readonly CoalescedUiUpdate _notifications;
    /// <summary>
    /// _pendingRefreshId is the identifier sent with a refresh exchange; it is persisted before the
    /// exchange and cleared once the refreshed session is stored. _rejectedAccess is the last
    /// current access token the server rejected, and it forces a refresh.
    /// </summary>
    private string? _pendingRefreshId, _rejectedAccess;
    /// <summary>
    /// Incremented whenever the account is replaced or cleared, so awaiting operations can detect a
    /// switch by comparing a captured value.
    /// </summary>
    private long _accountGeneration;
    /// <summary>
    /// _signingOut is true from the first gated section of SignOutAsync until its final release.
    /// While set, sign-in, token use and external flows are blocked.
    /// </summary>
    private bool _initialized, _signingOut;
    private AccountSession? _account;
    private ClientSessionCheckpoint? _checkpoint;
    /// <summary>
    /// _gate serializes changes to account state. _storage serializes secure-storage writes, which
    /// also come from SaveCheckpointAsync without _gate. _externalGate lets only one external
    /// sign-in run at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1), _storage = new(1, 1), _externalGate = new(1, 1);
    private readonly AccountAccessRecovery _accessRecovery = new();
    /// <summary>
    /// JSON shape written to secure storage. A login is restored only when its Server string equals
    /// the current endpoint's AbsoluteUri.
    /// </summary>
    private sealed record StoredLogin(string Server, AccountSession Account,
        ClientSessionCheckpoint? Checkpoint, string? PendingRefreshId = null);
    public Uri Server { get; private set; } = ServiceEndpoint.Current;
    public OnlineServices()
    {
        // Records a rejection only when all of these hold: the origin matches (scheme, host and
        // port), the token is the one in use, the login is not expired, and no sign-out is
        // running. Volatile.Write pairs with the Volatile.Read in AccessTokenAsync.
        ServerOriginHandler.AccessRejected += (d, e) =>
        {
            if (Server?.GetLeftPart(UriPartial.Authority) == d.GetLeftPart(UriPartial.Authority) &&
                _account?.AccessToken == e && !LoginExpired && !_signingOut) Volatile.Write(ref _rejectedAccess, e);
        };
        // The first delegate runs work through the application dispatcher, falling back to
        // MainThread when there is no dispatcher or Dispatch returns false. The second delegate
        // raises Changed.
        _notifications = new(action => { var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher is not null && dispatcher.Dispatch(action)) return;
            MainThread.BeginInvokeOnMainThread(action); }, () => Changed?.Invoke());
    }
    internal bool Initialized => _initialized;
    public event Action? Changed;
    public bool LoginExpired { get; private set; }
    public AccountProfile? Player => _account?.Player;
    public PlatformSession? Platform { get; private set; }
    public string? StorageNotice { get; private set; }
    public Task InitializeAsync() => InitializeAsync(CancellationToken.None);
    /// <summary>
    /// Runs the restore once, under _gate. Cancellation propagates and leaves _initialized false,
    /// so a later call retries. Any other failure, such as unreadable storage or malformed JSON,
    /// leaves the app signed out with StorageNotice set and is not retried.
    /// </summary>
    public async Task InitializeAsync(CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            if (_initialized) return;
            Server = ServiceEndpoint.Current;
            try
            {
                // After an explicit sign-out the secure entry is not read at all.
                var secured = Preferences.Default.Get(SignedOutKey, false) ? null :
                    await SecureStorage.Default.GetAsync(StorageKey).WaitAsync(cancellationToken);
                var stored = secured is null ? null : JsonSerializer.Deserialize<StoredLogin>(secured);
                if (stored is not null && Server?.AbsoluteUri == stored.Server)
                {
                    _account = stored.Account; _checkpoint = stored.Checkpoint;
                    // A stored pending identifier is kept only if it passes the IsSecret check;
                    // otherwise the next refresh generates a new one.
                    _pendingRefreshId = ExternalLoginProtocol.IsSecret(stored.PendingRefreshId) ? stored.PendingRefreshId : null;
                    // Only the refresh token's expiry decides LoginExpired; an expired access
                    // token is refreshed later by AccessTokenAsync.
                    LoginExpired = _account.RefreshTokenExpiresAt <= DateTimeOffset.UtcNow;
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { throw; }
            catch { StorageNotice = L.Account_Storage_RestoreFailed; }
            _initialized = true;
        }
        finally { _gate.Release(); }
    }
    public static bool TryServer(string value, out Uri? server) => ServiceEndpoint.TryParse(value, out server);
    /// <summary>
    /// The server cannot be changed here. The method always fails with a user-facing message,
    /// carried by the returned task.
    /// </summary>
    public async Task SetServerAsync(string address)
    {
        await Task.CompletedTask;
        throw UserFacingError.Create(L.Account_Connection_Managed);
    }
    /// <summary>
    /// Creates a new client per call, which the caller disposes. Redirects are disabled, requests
    /// pass through ServerOriginHandler for the current Server, and the timeout is 20 seconds.
    /// </summary>
    private HttpClient Http()
    {
        var http = new HttpClient(new ServerOriginHandler(Server,
            new HttpClientHandler { AllowAutoRedirect = false }));
        http.BaseAddress = Server; http.Timeout = TimeSpan.FromSeconds(20); return http;
    }
    /// <summary>
    /// Builds "Platform — Manufacturer Model", for example "Android — Maker Model". It drops
    /// control and format characters, keeps at most 96 characters, then trims surrounding
    /// whitespace.
    /// </summary>
    private static string DeviceName()
    {
        var name = new string((Microsoft.Maui.Devices.DeviceInfo.Current.Platform +
            " — " + Microsoft.Maui.Devices.DeviceInfo.Current.Manufacturer + " " +
            Microsoft.Maui.Devices.DeviceInfo.Current.Model)
            .Where(ch => !char.IsControl(ch) &&
                char.GetUnicodeCategory(ch) != System.Globalization.UnicodeCategory.Format).Take(96).ToArray());
        return name.Trim();
    }
    public async Task SignInAsync(string name, string password, bool register)
    {
        await InitializeAsync();
        PlatformSession? old = null;
        await _gate.WaitAsync();
        try
        {
            // A live account or a running sign-out blocks sign-in, while an expired login may sign
            // in again to renew it.
            if ((_account is not null && !LoginExpired) || _signingOut)
                throw UserFacingError.Create(L.Account_Switch_SignOutFirst);
            // Registering a new account is refused while an expired account is still held.
            if (_account is not null && register)
                throw UserFacingError.Create(L.Account_Switch_Register);
            using var http = Http();
            using var response = await http.PostAsJsonAsync(register ? "api/account/register" :
                "api/account/sign-in", new AccountCredentials(name.Trim(), password, DeviceName()));
            if (!response.IsSuccessStatusCode) throw await ErrorAsync(response);
            var account = await response.Content.ReadFromJsonAsync<AccountSession>() ??
                throw UserFacingError.Create(L.Account_Confirmation_Retry);
            // When an expired login signs into a different player, the new session goes to
            // AcceptAccountAsync and the held account is left in place.
            if (_account is not null && _account.Player.PlayerId != account.Player.PlayerId)
            {
                await AcceptAccountAsync(account);
                throw UserFacingError.Create(L.Account_Switch_Different);
            }
            // The checkpoint is cleared only when no account was held; signing the same player
            // back in keeps it.
            if (_account is null) _checkpoint = null;
            // The old platform session is detached here and disposed in finally, after _gate is
            // released.
            old = Platform; Platform = null;
            if (old is not null) old.Changed -= OnPlatformChanged;
            // Incrementing the generation invalidates in-flight token requests and external flows
            // started for the previous session.
            _account = account; _pendingRefreshId = null; _accountGeneration++; LoginExpired = false;
            await PersistAsync();
            // The signed-out flag is cleared only after a successful write. If the write failed,
            // the flag keeps an older stored login from being restored on the next launch.
            if (StorageNotice is null) Preferences.Default.Set(SignedOutKey, false);
            NotifyAccountChanged();
        }
        finally
        {
            _gate.Release();
            if (old is not null)
            {
                try { await old.DisposeAsync(); }
                catch (Exception error) { AppFaultLog.Record("account.retire-platform", error); }
            }
        }
    }
    public Task<string?> AccessTokenAsync() => AccessTokenAsync(CancellationToken.None);
    internal void NudgeAccessRecovery() => _accessRecovery.Nudge();
    public async Task<string?> AccessTokenAsync(CancellationToken cancellationToken)
    {
        var started = System.Diagnostics.Stopwatch.GetTimestamp();
        DeviceDiagnostics.Record("sign-in", "token.start", null, ("account", _account is not null),
            ("pending", _pendingRefreshId is not null));
        try
        {
            await InitializeAsync(cancellationToken);
            // The generation captured here identifies the account this request belongs to, both
            // inside the recovery delegate and after it returns.
            var generation = _accountGeneration;
            var result = await _accessRecovery.AcquireAsync(
                generation, async recoveryCancellation =>
                {
                    using var linked = CancellationTokenSource.CreateLinkedTokenSource(recoveryCancellation);
                    // Each recovery attempt is capped at 20 seconds, on top of the caller's
                    // cancellation.
                    linked.CancelAfter(TimeSpan.FromSeconds(20));
                    var token = linked.Token;
                    await InitializeAsync(token);
                    await _gate.WaitAsync(token);
                    try
                    {
                        // The account was replaced while waiting for the gate, so this attempt is
                        // cancelled rather than serving another account's token.
                        if (generation != _accountGeneration) throw new OperationCanceledException(recoveryCancellation);
                        if (_account is null || _signingOut) return null;
                        // An expired refresh token cannot be renewed, so the login is marked
                        // expired once and the caller gets AccountSessionExpiredException.
                        if (LoginExpired || _account.RefreshTokenExpiresAt <= DateTimeOffset.UtcNow)
                        {
                            NotifyLoginExpired(); throw new AccountSessionExpiredException();
                        }
                        // The cached token is used only when no refresh is pending, the server has
                        // not rejected it, and it stays valid for more than a minute. For example,
                        // a token expiring in 50 seconds is refreshed.
                        if (_pendingRefreshId is null && _account.AccessToken != Volatile.Read(ref _rejectedAccess) &&
                            _account.AccessTokenExpiresAt > DateTimeOffset.UtcNow.AddMinutes(1))
                        {
                            // The EnsureAdult call is awaited before the token is returned, so a
                            // failure there fails this request.
                            await AdultAccess.EnsureAdult(Server, _account.Player.PlayerId,
                                _account.AccessToken, token);
                            return _account.AccessToken;
                        }
                        // An identifier left by an earlier uncertain attempt is reused rather than
                        // replaced.
                        _pendingRefreshId ??= ExternalLoginProtocol.RandomSecret();
                        // With required set, a failed write throws before the refresh request is
                        // sent.
                        await PersistAsync(true);
                        // This client gets no access token; the refresh request carries the
                        // refresh token and the pending identifier instead.
                        using var client = new AccountClient(Server, () =>
                            Task.FromResult<string?>(null));
                        AccountSession refreshed;
                        try
                        {
                            // One exchange accompanies this first write, while the identifier
                            // remains until an acknowledged write removes it. Retries after an
                            // uncertain response use the same proof without inventing another.
                            refreshed = await client.RefreshAsync(new RefreshAccountSession(_account.RefreshToken,
                                _pendingRefreshId), token);
                        }
                        catch (AccountSessionExpiredException)
                        {
                            NotifyLoginExpired(); throw;
                        }
                        // A refresh answering for another player is rejected. The held account and
                        // the pending identifier remain unchanged.
                        if (refreshed.Player.PlayerId != _account.Player.PlayerId)
                            throw UserFacingError.Create(L.Account_Session_Unverified);
                        _account = refreshed; _pendingRefreshId = null;
                        await PersistAsync();
                        await AdultAccess.EnsureAdult(Server, _account.Player.PlayerId,
                            _account.AccessToken, token);
                        return _account.AccessToken;
                    }
                    finally { _gate.Release(); }
                }, cancellationToken);
            // The result is discarded if the account changed or a sign-out began while recovery
            // ran.
            if (generation != _accountGeneration || _signingOut) throw new OperationCanceledException();
            return result;
        }
        catch (Exception error) { DeviceDiagnostics.Fault("token.fail", error, null); throw; }
        finally { DeviceDiagnostics.Record("sign-in", "token.end", null,
            ("duration", (long)System.Diagnostics.Stopwatch.GetElapsedTime(started).TotalMilliseconds),
            ("expired", LoginExpired)); }
    }
    /// <summary>
    /// Creates the platform session lazily under _gate and reuses it until sign-in or sign-out
    /// detaches it. An expired login or a missing player fails before any session is created.
    /// </summary>
    public async Task<PlatformSession> GetPlatformAsync()
    {
        await InitializeAsync();
        await _gate.WaitAsync();
        try
        {
            if (LoginExpired) throw new AccountSessionExpiredException();
            if (Player is null || _signingOut) throw UserFacingError.Create(L.Account_Required);
            if (Platform is null)
            {
                // The platform gets its tokens through AccessTokenAsync, resumes from the held
                // checkpoint, and saves new checkpoints through SaveCheckpointAsync.
                Platform = new PlatformSession(Server, AccessTokenAsync, _checkpoint)
                {
                    PersistCheckpointAsync = SaveCheckpointAsync
                };
                Platform.Changed += OnPlatformChanged;
                Platform.OperationFailed += static error =>
                    AppFaultLog.Record("platform.operation", error);
            }
            return Platform;
        }
        finally { _gate.Release(); }
    }
    public SocialClient? GetSocialClient()
    {
        // Throws rather than returning null when no player is signed in.
        var actor = (Player ?? throw UserFacingError.Create(L.Account_Required)).PlayerId;
        var server = Server;
        return new SocialClient(server, async () =>
        {
            // The player and server are checked both before and after the token await, so a token
            // fetched across an account switch is never handed out.
            if (_signingOut || Player?.PlayerId != actor || Server != server) return null;
            var token = await AccessTokenAsync();
            return _signingOut || Player?.PlayerId != actor || Server != server ? null : token;
        });
    }
    /// <summary>
    /// With a live login, returns the account's methods; otherwise it returns only the provider
    /// list, with false as the first value.
    /// </summary>
    public Task<ExternalAccountMethods> GetAccountMethodsAsync(CancellationToken ct = default)
    {
        static async Task<ExternalAccountMethods> GetAsync(OnlineServices self, CancellationToken cancellationToken)
        {
            await self.InitializeAsync();
            var generation = self._accountGeneration;
            var client = new AccountClient(self.Server, self.AccessTokenAsync);
            try
            {
                if (self.Player is not null && !self.LoginExpired)
                {
                    try { return await client.MethodsAsync(cancellationToken); }
                    catch (AccountSessionExpiredException)
                    {
                        // An expiry after an account switch is treated as cancellation. Otherwise
                        // the login is marked expired and only the provider list is returned.
                        if (generation != self._accountGeneration) throw new OperationCanceledException();
                        self.NotifyLoginExpired();
                        return new(false, await client.ProvidersAsync(cancellationToken));
                    }
                }
                return new(false, await client.ProvidersAsync(cancellationToken));
            }
            finally { client.Dispose(); }
        }
        return GetAsync(this, ct);
    }
    public async Task SignInExternalAsync(string provider, bool link, string? password, CancellationToken ct)
    {
        await InitializeAsync();
        await _externalGate.WaitAsync(ct);
        AccountSession? unclaimed = null;
        PlatformSession? old = null;
        var server = Server;
        var generation = _accountGeneration;
        var actor = Player?.PlayerId;
        // Reports false once a sign-out starts, or the server, generation or player captured at
        // entry has changed.
        bool Current() => !_signingOut && Server == server && generation == _accountGeneration &&
            actor == Player?.PlayerId;
        try
        {
            // Linking requires a live account. A plain sign-in requires that no live account is
            // held, although an expired one may be renewed.
            if (!Current() || (link ? !actor.HasValue || LoginExpired : actor.HasValue && !LoginExpired))
                throw UserFacingError.Create(L.Account_Session_Changed);
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // Five minutes cover the whole round trip: start, browser return and exchange.
            timeout.CancelAfter(TimeSpan.FromMinutes(5));
            var client = new AccountClient(server, async () =>
            {
                if (!Current()) throw new OperationCanceledException();
                var token = await AccessTokenAsync();
                if (!Current()) throw new OperationCanceledException();
                return token;
            });
            try
            {
                // The state and verifier are random secrets. Only a challenge derived from the
                // verifier is sent at start, and the verifier itself is sent at exchange.
                var state = ExternalLoginProtocol.RandomSecret();
                var verifier = ExternalLoginProtocol.RandomSecret();
                ExternalLoginAttempt? attempt = null;
                var returned = await new ExternalLoginLauncher().LaunchAsync(async returnUri =>
                {
                    if (!Current()) throw new OperationCanceledException();
                    attempt = await client.StartAsync(new StartExternalLogin(provider, returnUri,
                        ExternalLoginProtocol.Challenge(verifier), state, link, password), timeout.Token);
                    // The password is dropped as soon as the start request has used it.
                    password = null;
                    return attempt.AuthorizationUri;
                }, state, timeout.Token);
                timeout.Token.ThrowIfCancellationRequested();
                // The returned parameters must echo the state and must not carry a raw "code";
                // only an exchange value is accepted.
                if (!Current() || returned.GetValueOrDefault(ExternalLoginProtocol.ReturnState) != state ||
                    returned.ContainsKey("code")) throw new OperationCanceledException();
                var exchange = returned.GetValueOrDefault(ExternalLoginProtocol.Exchange);
                if (attempt is null || !ExternalLoginProtocol.IsSecret(exchange))
                    throw UserFacingError.Create(L.Account_Confirmation_TryAgain);
                var result = await client.ExchangeAsync(new ExchangeExternalLogin(
                    attempt.AttemptId, exchange, verifier, state, DeviceName()), link, timeout.Token);
                // The session stays unclaimed until it is adopted below. If it is still unclaimed,
                // finally passes it to AcceptAccountAsync.
                unclaimed = result.Session;
                // Once the exchange has succeeded the wait is not cancellable, so the session is
                // always either adopted or handed back.
                await _gate.WaitAsync(CancellationToken.None);
                try
                {
                    if (!Current() || timeout.IsCancellationRequested) throw new OperationCanceledException();
                    // Linking keeps the current account. The server must report the link and must
                    // return no new session.
                    if (link)
                    {
                        // The linked account that began this request remains in charge.
                        if (!result.Linked || result.Session is not null)
                            throw UserFacingError.Create(L.Account_Confirmation_Link);
                        NotifyAccountChanged();
                        return;
                    }
                    var account = result.Session ?? throw UserFacingError.Create(L.Account_Confirmation_Missing);
                    // Re-authenticating as a different player is refused, which leaves the session
                    // unclaimed.
                    if (actor is not null && account.Player.PlayerId != actor)
                        throw UserFacingError.Create(L.Account_Switch_Different);
                    if (actor is null) _checkpoint = null;
                    old = Platform; Platform = null;
                    if (old is not null) old.Changed -= OnPlatformChanged;
                    _account = account; unclaimed = null; _pendingRefreshId = null;
                    _accountGeneration++; LoginExpired = false;
                    await PersistAsync();
                    if (StorageNotice is null)
                        Preferences.Default.Set(SignedOutKey, false);
                    NotifyAccountChanged();
                }
                finally { _gate.Release(); }
            }
            finally { client.Dispose(); }
        }
        finally
        {
            password = null;
            // This runs after any failure past the exchange, including a refused switch or a stale
            // state.
            if (unclaimed is not null) await AcceptAccountAsync(unclaimed, server);
            if (old is not null)
            {
                try { await old.DisposeAsync(); }
                catch (Exception error) { AppFaultLog.Record("account.retire-platform", error); }
            }
            _externalGate.Release();
        }
    }
    /// <summary>
    /// Fetches a token first, then rechecks that the player, generation and server are unchanged.
    /// The client reuses that fixed token.
    /// </summary>
    public async Task UnlinkExternalAsync(string provider, string? password, CancellationToken ct)
    {
        await InitializeAsync();
        var actor = Player?.PlayerId;
        var generation = _accountGeneration;
        var server = Server;
        var token = await AccessTokenAsync();
        if (actor is null || actor != Player?.PlayerId || generation != _accountGeneration ||
            server != Server || _signingOut) throw new OperationCanceledException();
        using var client = new AccountClient(server, () => Task.FromResult(token));
        await client.UnlinkAsync(new UnlinkExternalLogin(provider, password), ct);
        NotifyAccountChanged();
    }
    /// <summary>
    /// Posts the session's refresh token to the refresh endpoint and discards the reply. The client
    /// has redirects disabled, no origin handler and a 10-second timeout. Network errors and
    /// timeouts are swallowed.
    /// </summary>
    private async Task AcceptAccountAsync(AccountSession account, Uri? server = null)
    {
        try
        {
            using var http = new HttpClient(
                new HttpClientHandler { AllowAutoRedirect = false })
            {
                BaseAddress = server ?? Server,
                Timeout = TimeSpan.FromSeconds(10)
            };
            using var revoked = await http.PostAsJsonAsync<RefreshAccountSession>(
                "api/account/refresh", new(account.RefreshToken));
        }
        catch (Exception error) when (error is HttpRequestException or TaskCanceledException) { }
    }
    /// <summary>
    /// Works in two gated phases: first it marks the sign-out and takes the platform, then it
    /// revokes and clears the account. The platform is disposed in between, outside the gate.
    /// </summary>
    public async Task<string> SignOutAsync()
    {
        await InitializeAsync();
        // A signed-out client must not surface notifications received for its predecessor.
        await PushNotificationSession.UnregisterAsync();
        PlatformSession? platform;
        await _gate.WaitAsync();
        try
        {
            // A second concurrent call returns at once without repeating the work.
            if (_signingOut) return L.Account_SigningOut;
            // The flag is set before anything else, so a failed secure-storage removal still
            // prevents restoring the login.
            Preferences.Default.Set(SignedOutKey, true);
            _signingOut = true; platform = Platform; Platform = null;
        }
        finally { _gate.Release(); }
        if (platform is not null)
        {
            platform.Changed -= OnPlatformChanged;
            try { await platform.DisposeAsync(); }
            catch (Exception error) { AppFaultLog.Record("account.dispose-platform", error); }
        }
        await _gate.WaitAsync();
        try
        {
            var revoked = true;
            // The refresh token is posted with the access token as bearer. A success status counts
            // as revoked; an error status or a network failure reports a local-only sign-out.
            if (_account is { } account)
            {
                try
                {
                    using var http = Http();
                    http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                        "Bearer", account.AccessToken);
                    using var response = await http.PostAsJsonAsync<RefreshAccountSession>(
                        "api/account/refresh", new(account.RefreshToken));
                    revoked = response.IsSuccessStatusCode;
                }
                catch (Exception error) when (error is HttpRequestException or TaskCanceledException)
                { revoked = false; }
            }
            // The account is cleared whether or not revocation succeeded. The generation bump
            // cancels any token work still waiting.
            _account = null; _checkpoint = null; _pendingRefreshId = null; LoginExpired = false; _accountGeneration++;
            await PersistAsync();
            NotifyAccountChanged();
            return revoked ? L.Account_SignedOut : L.Account_SignedOutLocally;
        }
        finally { _signingOut = false; _gate.Release(); }
    }
    /// <summary>
    /// Only the in-memory checkpoint is updated here; it is written by the next PersistAsync.
    /// </summary>
    private void OnPlatformChanged()
    {
        _checkpoint = Platform?.CaptureCheckpoint();
        NotifyAccountChanged();
    }
    /// <summary>
    /// Removes the entry when no account is held, and otherwise stores the login with the current
    /// server, checkpoint and pending identifier. Success clears StorageNotice. On failure the
    /// notice is set, and the method throws only when required is true.
    /// </summary>
    private async Task PersistAsync(bool required = false)
    {
        await _storage.WaitAsync();
        try
        {
            try
            {
                if (_account is null) SecureStorage.Default.Remove(StorageKey);
                else await SecureStorage.Default.SetAsync(StorageKey,
                    JsonSerializer.Serialize(new StoredLogin(Server.AbsoluteUri, _account, _checkpoint,
                        _pendingRefreshId)));
                StorageNotice = null;
            }
            catch
            {
                StorageNotice = L.Account_Storage_SaveFailed;
                if (required) throw UserFacingError.Create(L.Account_Storage_CheckpointFailed);
            }
        }
        finally { _storage.Release(); }
    }
    /// <summary>
    /// Makes the checkpoint the held one, then requires the write to succeed.
    /// </summary>
    private Task SaveCheckpointAsync(ClientSessionCheckpoint checkpoint)
    {
        _checkpoint = checkpoint;
        return PersistAsync(required: true);
    }
    /// <summary>
    /// Notifies only on the first transition to expired, so repeated failures raise Changed once.
    /// </summary>
    private void NotifyLoginExpired()
    {
        if (LoginExpired) return;
        LoginExpired = true;
        NotifyAccountChanged();
    }
    private void NotifyAccountChanged() => _notifications.Request();
    /// <summary>
    /// Maps 401, 409 and 429 to fixed messages. Other failures use the server's AccountError body,
    /// and a body that cannot be read becomes a connection error.
    /// </summary>
    private static async Task<Exception> ErrorAsync(HttpResponseMessage response)
    {
        if (response.StatusCode == HttpStatusCode.Unauthorized) return UserFacingError.Create(L.Account_Error_WrongCredentials);
        if (response.StatusCode == HttpStatusCode.Conflict) return UserFacingError.Create(L.Account_Error_UserNameTaken);
        if (response.StatusCode == HttpStatusCode.TooManyRequests)
            return UserFacingError.Create(L.Account_Error_TooManyAttempts);
        try
        {
            var error = await response.Content.ReadFromJsonAsync<AccountError>();
            return AccountErrorText.Exception(error, L.Account_Error_RequestFailed);
        }
        catch { return UserFacingError.Create(L.Account_Error_Connection); }
    }
}
