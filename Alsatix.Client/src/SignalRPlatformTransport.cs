using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

public sealed class SignalRPlatformTransport : IPlatformTransport, IPlatformChangeSource, IPlatformKeepAlive, IPlatformConnectionRecovery
{
    private HubConnection _connection;
    private readonly Func<HubConnection>? _factory;
    private long? _lastReplacement;
    private bool _disposed;
    private readonly SemaphoreSlim _connectionGate = new(1);
    private readonly CancellationTokenSource _lifetime = new();
    private readonly List<Task> _retired = [];
    private TimeSpan _serverTimeout = TimeSpan.FromSeconds(30);

    public event Action<string>? ServerChanged;
    public event Action? StateChanged;

    // Reconnect policy. When the session is gone the handshake fails with
    // AccountSessionExpiredException and this policy stops retrying. The
    // first attempt keeps its zero delay, and later gaps grow rather than
    // repeating at a fixed pace, so a connection drop that repeats quickly
    // backs off instead of battering the server.
    public sealed class ReconnectUntilSignedOut : IRetryPolicy
    {
        private static readonly TimeSpan[] Steps =
        [
            TimeSpan.Zero,
            TimeSpan.FromSeconds(1),
            TimeSpan.FromSeconds(2),
            TimeSpan.FromSeconds(3),
            TimeSpan.FromSeconds(5),
            TimeSpan.FromSeconds(8)
        ];

        public TimeSpan? NextRetryDelay(RetryContext retryContext)
        {
            for (Exception? error = retryContext.RetryReason; error is not null; error = error.InnerException)
                if (error is AccountSessionExpiredException) return null;
            return retryContext.PreviousRetryCount < Steps.Length
                ? Steps[retryContext.PreviousRetryCount]
                : TimeSpan.FromSeconds(10);
        }
    }

    public SignalRPlatformTransport(Uri server, Func<Task<string?>> accessTokenProvider)
    {
        ArgumentNullException.ThrowIfNull(server);
        ArgumentNullException.ThrowIfNull(accessTokenProvider);
        if (!server.IsAbsoluteUri || server.Scheme is not ("https" or "http") ||
            !string.IsNullOrEmpty(server.UserInfo) || !string.IsNullOrEmpty(server.Query) || !string.IsNullOrEmpty(server.Fragment))
            throw new ArgumentException("The server address must be an HTTP or HTTPS address without credentials, a query or a fragment.", nameof(server));

        // Access-Token provider. It runs when the connection is
        // negotiated, which includes during reconnects, so a fresh token
        // is requested every time instead of presenting the one shown at
        // login. The provider cannot be cancelled by the SignalR connection,
        // so its wait is bounded by a deadline and by the transport's lifetime.
        Func<Task<string?>> boundedAccess = () => accessTokenProvider().WaitAsync(TimeSpan.FromSeconds(15), _lifetime.Token);
        Uri baseAddress = new Uri(server.AbsoluteUri.TrimEnd('/') + "/");
        _factory = () => new HubConnectionBuilder()
            .WithUrl(new Uri(baseAddress, AlsatixRoutes.Hub), options =>
            {
                options.Headers[AlsatixHeaders.Contract] = 49.ToString(CultureInfo.InvariantCulture);
                options.Headers[AlsatixHeaders.Platform] = ClientBuild.Platform;
                options.Headers[AlsatixHeaders.Language] = UiText.Language;
                options.Headers[AlsatixHeaders.App] = 12.ToString(CultureInfo.InvariantCulture);
                options.AccessTokenProvider = boundedAccess;
                options.HttpMessageHandlerFactory = inner => new ServerOriginHandler(baseAddress, inner);
            })
            .WithAutomaticReconnect(new ReconnectUntilSignedOut())
            .Build();
        _connection = _factory();
        Wire(_connection);
    }

    public SignalRPlatformTransport(HubConnection connection)
    {
        _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        Wire(_connection);
    }

    public SignalRPlatformTransport(Func<HubConnection> factory)
    {
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _connection = factory();
        Wire(_connection);
    }

    private void Wire(HubConnection b)
    {
        // The connection is captured because lifecycle callbacks outlive the connection they were
        // attached to whenever recovery swaps in a replacement. A callback from a connection that is
        // no longer _connection must not announce state against the replacement's session.
        b.Closed += error => Observe(b, "connection-closed", error);
        b.Reconnecting += error => Observe(b, "connection-reconnecting", error);
        b.Reconnected += _ => Observe(b, "connection-reconnected");
        b.On<string>(AlsatixRoutes.EventServerChanged, announced => { if (Current(b)) ServerChanged?.Invoke(announced); });
    }

    private bool Current(HubConnection b) => !_disposed && ReferenceEquals(b, _connection);

    public SessionConnectionState State => _connection.State switch
    {
        HubConnectionState.Connected => SessionConnectionState.Connected,
        HubConnectionState.Connecting => SessionConnectionState.Connecting,
        HubConnectionState.Reconnecting => SessionConnectionState.Reconnecting,
        _ => SessionConnectionState.Disconnected
    };

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Runs under the same lock as disposal and connection recovery so that Start, Recover and Dispose never act on
        // the connection at the same time. Dispose cancels `_lifetime` before it takes the lock, so a caller blocked behind
        // disposal observes that cancellation here and never restarts a disposing connection.
        using CancellationTokenSource work = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetime.Token);
        await _connectionGate.WaitAsync(work.Token).ConfigureAwait(false);
        try { await StartCurrentAsync(work.Token).ConfigureAwait(false); }
        finally { _connectionGate.Release(); }
    }

    private async Task StartCurrentAsync(CancellationToken token)
    {
        if (_connection.State is not HubConnectionState.Disconnected) return;
        using CancellationTokenSource deadline = CancellationTokenSource.CreateLinkedTokenSource(token);
        deadline.CancelAfter(TimeSpan.FromSeconds(20));
        await _connection.StartAsync(deadline.Token).ConfigureAwait(false);
        Record("connection-started");
        StateChanged?.Invoke();
    }

    // A connection may only be started once it has parked in
    // Disconnected; starting during an active attempt fails.
    public async Task RecoverAsync(bool probeConnected, CancellationToken cancellationToken)
    {
        using CancellationTokenSource work = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetime.Token);
        await _connectionGate.WaitAsync(work.Token).ConfigureAwait(false);
        try
        {
            if (_connection.State == HubConnectionState.Connected)
            {
                // A connection may still claim to be connected after it
                // stopped working. A failed round trip means the connection
                // does not work and is replaced below.
                if (!probeConnected) return;
                using CancellationTokenSource probe = CancellationTokenSource.CreateLinkedTokenSource(work.Token);
                probe.CancelAfter(TimeSpan.FromSeconds(3));
                try
                {
                    await _connection.InvokeCoreAsync<int>(AlsatixRoutes.MethodTicks, [], probe.Token)
                                     .WaitAsync(probe.Token).ConfigureAwait(false);
                    return;
                }
                catch (OperationCanceledException) when (work.IsCancellationRequested) { throw; }
                catch (AccountSessionExpiredException) { throw; }
                catch (Exception error) { Record("transport.health", error); }
            }
            if (_connection.State == HubConnectionState.Disconnected)
            {
                await StartCurrentAsync(work.Token).ConfigureAwait(false);
                return;
            }
            // At most one replacement per fifteen seconds, so rapid
            // reconnects cannot park the client in a replacement/close loop
            // and each connection establishment gets its chance to finish.
            if (_lastReplacement is { } recovered &&
                Stopwatch.GetElapsedTime(recovered) < TimeSpan.FromSeconds(15)) return;
            _lastReplacement = Stopwatch.GetTimestamp();
            HubConnection? retired = _factory is null ? null : _connection;
            // A factory (both the URL constructor and the injected one) owns replacement as
            // well as construction; without one the connection is stopped and started again.
            if (_factory is { } replacement)
            {
                // Carry the server timeout a caller has set over onto the replacement.
                HubConnection recreated = replacement();
                recreated.ServerTimeout = _serverTimeout;
                _connection = recreated;
                Wire(recreated);
                // Drop the stops that have already settled, so a long process that recovers many times does not
                // accumulate one task per recovery.
                _retired.RemoveAll(static task => task.IsCompleted);
                _retired.Add(Stop(retired!));
            }
            else
            {
                using CancellationTokenSource probe = CancellationTokenSource.CreateLinkedTokenSource(work.Token);
                probe.CancelAfter(TimeSpan.FromSeconds(8));
                await _connection.StopAsync(probe.Token).WaitAsync(probe.Token).ConfigureAwait(false);
            }
            Record("connection-recovered");
            StateChanged?.Invoke();
            // Start the connection that is current now, which recovery has just replaced above.
            await StartCurrentAsync(work.Token).ConfigureAwait(false);
            return;
        }
        finally
        {
            _connectionGate.Release();
        }
    }

    private static async Task Stop(HubConnection connection)
    {
        try
        {
            // Disposal carries no cancellation of its own: the stop must be allowed to finish.
            await connection.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception error) { Record("connection-dispose-failed", error); }
    }

    public async Task<T?> InvokeAsync<T>(string method, object?[] arguments, CancellationToken cancellationToken)
    {
        HubConnection connection = _connection;
        string? correlation = arguments.Select(DiagnosticTrace.BusinessId).FirstOrDefault(value => value is not null)
            ?? DiagnosticTrace.Create();
        long started = Stopwatch.GetTimestamp();
        ClientDiagnostics.Record("transport.invoke", "started", "debug", correlation,
            (nameof(method), method), (nameof(connection), connection.ConnectionId), ("state", connection.State));
        try
        {
            T? result = await connection.InvokeCoreAsync<T>(method, arguments, cancellationToken).ConfigureAwait(false);
            ClientDiagnostics.Record("transport.invoke", "completed", "debug", correlation,
                (nameof(method), method), (nameof(connection), connection.ConnectionId),
                ("elapsedMs", (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds),
                ("outcome", result is CommandResult command ? command.Outcome.ToString() : "undefined"));
            return result;
        }
        catch (Exception error)
        {
            var failure = NetworkFailure.Classify(error, cancellationToken.IsCancellationRequested);
            ClientDiagnostics.Record("transport.invoke", "failed", cancellationToken.IsCancellationRequested ? "warning" : "error", correlation,
                (nameof(method), method), (nameof(connection), connection.ConnectionId), ("state", connection.State),
                ("failureKind", failure.Kind), ("failureStage", failure.Stage),
                ("elapsedMs", (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds), ("error", ClientDiagnostics.Describe(error)));
            throw;
        }
    }

    // Lifecycle callbacks from a connection that recovery has since replaced are ignored.
    private Task Observe(HubConnection connection, string operation, Exception? error = null)
    {
        if (Current(connection))
        {
            Record(operation, error);
            StateChanged?.Invoke();
        }
        return Task.CompletedTask;
    }

    private static void Record(string operation, Exception? error = null)
    {
        // A failing listener must not disturb the connection.
        try { Diagnostic?.Invoke(operation, error); }
        catch { }
    }

    // Connection lifecycle diagnostics of every transport.
    public static event Action<string, Exception?>? Diagnostic;

    // The server timeout is three keep-alive intervals, held between 10 and 30
    // seconds, and carries over to replacement connections.
    public void UseServerKeepAlive(TimeSpan interval) =>
        _connection.ServerTimeout = _serverTimeout = TimeSpan.FromSeconds(Math.Clamp(interval.TotalSeconds * 3, 10, 30));

    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;
        await _lifetime.CancelAsync().ConfigureAwait(false);
        await _connectionGate.WaitAsync().ConfigureAwait(false);
        try
        {
            _retired.Add(Stop(_connection));
            // A bounded wait: a stop request stalled by the network must not keep the host application running after it has
            // closed its window. What remains in flight is then reclaimed when the process exits.
            try { await Task.WhenAll(_retired).WaitAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false); }
            catch (TimeoutException) { Record("ssl-stream-disposed"); }
        }
        finally { _connectionGate.Release(); }
    }
}

// Measures one round trip to the server over HTTP. The request is
// cache-suppressed, so the measured time includes no proxy's stored response.
public static class ServerLatency
{
    public static async Task<double> MeasureAsync(HttpClient client, Uri server, CancellationToken ct)
    {
        var uri = new Uri(new Uri(server.AbsoluteUri.TrimEnd('/') + "/"), AlsatixRoutes.Ticks);
        using var request = new HttpRequestMessage(HttpMethod.Get, uri);
        request.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true };
        long started = Stopwatch.GetTimestamp();
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();  // a rejection would also complete below, but only as a round trip to the proxy
        return Stopwatch.GetElapsedTime(started).TotalMilliseconds;
    }
}

public sealed class ServerOriginHandler : DelegatingHandler
{
    private readonly Uri _server;

    public static event Action<Uri, string>? AccessRejected;

    public ServerOriginHandler(Uri server, HttpMessageHandler innerHandler) : base(innerHandler)
    {
        ArgumentNullException.ThrowIfNull(server);
        if (!server.IsAbsoluteUri || server.Scheme is not ("https" or "http"))
            throw new ArgumentException("The server address must be an HTTP or HTTPS address.", nameof(server));
        _server = server;
        // Redirects are not followed, so no request leaves the configured server.
        if (innerHandler is HttpClientHandler client && client.AllowAutoRedirect) client.AllowAutoRedirect = false;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Uri? destination = request.RequestUri;
        if (destination is null || !destination.IsAbsoluteUri ||
            !string.Equals(destination.Scheme, _server.Scheme, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(destination.IdnHost, _server.IdnHost, StringComparison.OrdinalIgnoreCase) ||
            destination.Port != _server.Port || !string.IsNullOrEmpty(destination.UserInfo))
            throw new HttpRequestException("The request is not addressed to the configured server.");
        // Every request also reports its contract version and platform.
        if (!request.Headers.Contains(AlsatixHeaders.Contract))
            request.Headers.TryAddWithoutValidation(AlsatixHeaders.Contract, 49.ToString(CultureInfo.InvariantCulture));
        request.Headers.Remove(AlsatixHeaders.Platform);
        request.Headers.TryAddWithoutValidation(AlsatixHeaders.Platform, ClientBuild.Platform);
        // The active user-interface language is authoritative: it is used for catalog selection and, where an
        // error still reaches a person, for its wording.
        request.Headers.AcceptLanguage.Clear();
        request.Headers.AcceptLanguage.ParseAdd(UiText.Language);
        // Each request is bound to the device before it is sent.
        await DeviceBinding.Apply(request, cancellationToken).ConfigureAwait(false);
        // One HTTP interaction receives one diagnostic identifier, so the record on each side is joinable without
        // reconstructing a request from its route and timestamps. A caller-provided value is replaced, which prevents
        // concurrent operations from sharing one trace identifier.
        string trace = DiagnosticTrace.Create();
        request.Headers.Remove(DiagnosticTrace.Header);
        request.Headers.TryAddWithoutValidation(DiagnosticTrace.Header, trace);
        long started = Stopwatch.GetTimestamp();
        string route = DiagnosticText.Route(destination);
        ClientDiagnostics.Record("http", "started", "debug", trace, ("method", request.Method.Method), ("route", route));
        try
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            ClientDiagnostics.Record("http", "completed", response.IsSuccessStatusCode ? "debug" : "warning", trace,
                ("method", request.Method.Method), ("route", route), ("statusCode", (int)response.StatusCode),
                ("elapsedMs", (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds));
            if (response.StatusCode == HttpStatusCode.UpgradeRequired) ClientBuild.RequireUpdate();
            // A rejected bearer token is reported to listeners; it never appears in the diagnostic log.
            if (response.StatusCode == HttpStatusCode.Unauthorized &&
                request.Headers.Authorization is { Scheme: DeviceBinding.Scheme } bearer && bearer.Parameter is { Length: > 0 } rejected)
                AccessRejected?.Invoke(_server, rejected);
            return response;
        }
        catch (Exception error)
        {
            var failure = NetworkFailure.Classify(error, cancellationToken.IsCancellationRequested);
            ClientDiagnostics.Record("http", "failed", cancellationToken.IsCancellationRequested ? "warning" : "error", trace,
                ("method", request.Method.Method), ("route", route), ("elapsedMs", (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds),
                ("transportFailure", "client-http"), ("failureKind", failure.Kind), ("failureStage", failure.Stage),
                ("cancellationRequested", cancellationToken.IsCancellationRequested), ("error", ClientDiagnostics.Describe(error)));
            throw;
        }
    }
}
