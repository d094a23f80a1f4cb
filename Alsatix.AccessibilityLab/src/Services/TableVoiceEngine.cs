/*
 * Runs a table voice chat by pairing a SignalR hub connection, used for signaling, with a web page
 * in a hidden WebView that handles the media. JoinAsync loads the server's voice page and waits
 * for the page's "ready" event. It then opens the hub, registers handlers, joins the table and
 * hands the room to the page. App-to-page commands are run as script through SendAsync, and
 * page-to-app events arrive as cancelled custom-scheme navigations in OnNavigating. A generation
 * counter, bumped by every join and leave, turns late handlers from an earlier session into
 * no-ops. Hub events that arrive before the page has joined are queued and replayed, and every
 * state change is published through Changed.
 */
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Web.WebView2.Core;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public sealed partial class TableVoiceEngine : ITableVoiceService, IAsyncDisposable
{
    /// <summary>
    /// Supplies the server address, the signed-in player and access tokens; its Changed event makes
    /// a joined engine leave when the player or server no longer matches what was captured at join.
    /// </summary>
    private readonly OnlineServices _online;
    /// <summary>
    /// While non-null, Refresh shows this text as the status and sets HasError; it is cleared when
    /// a join starts, when any peer connection reports "connected", and on leave.
    /// </summary>
    private string? _voiceError;
    private HubConnection? _hub;
    private CancellationTokenSource? _lifetime;
    /// <summary>
    /// Incremented by JoinAsync and LeaveAsync; hub handlers and the keep-alive loop capture the
    /// value at join and do nothing once it has moved on.
    /// </summary>
    private int _generation;
    private bool _microphoneAllowed;
    /// <summary>
    /// Each enable or disable bumps this, and an enable only proceeds while its captured value is
    /// still current. Example: an enable captures 5, then SetMicrophoneAsync(false) bumps it to 6
    /// and DisableMicrophoneAsync to 7, so the pending enable sees 5 != 7 and stops.
    /// </summary>
    private long _microphoneIntent;
    /// <summary>
    /// Becomes true only after the join message, initial mutes and volume have been sent to the
    /// page; until then QueueAsync holds page commands in _pendingEvents.
    /// </summary>
    private bool _engineJoined;
    /// <summary>
    /// This engine's own output flag; the volume sent to the page also goes to zero while any owner
    /// is in OutputSuppressors.
    /// </summary>
    private bool _outputSuppressed;
    /// <summary>
    /// Each microphone change replaces this completion and issues a new random request id, so a
    /// page reply carrying an older id cannot complete a newer request.
    /// </summary>
    private TaskCompletionSource? _microphoneCompletion;
    private string? _microphoneRequest;
    /// <summary>
    /// Address of the loaded voice page; apart from bridge events, only this page and the off page
    /// may be navigated to.
    /// </summary>
    private string? _document;
    /// <summary>
    /// Actor and server captured at join; OnOnlineChanged compares them with the current sign-in,
    /// and LeaveAsync clears them.
    /// </summary>
    private Guid? _joinedActor;
    private Guid? _diagnosticMatch;
    private Uri? _joinedServer;
    /// <summary>
    /// Holds the other voice service that was asked to suppress for this engine, so that the same
    /// instance is released later.
    /// </summary>
    private CouncilVoiceService? _echoSalon;
    /// <summary>
    /// Loading this page unloads the voice page, and its successful navigation confirms that the
    /// microphone is off.
    /// </summary>
    private const string VoiceOffDocument = "about:blank";
    private static string DiagnosticLabel => Alsatix.Localization.L.DiagnosticRoute_NormalTable;

    /// <summary>
    /// Weak references let engines be collected; SuppressOutputAsync prunes the dead entries.
    /// </summary>
    private static readonly List<WeakReference<TableVoiceEngine>> Instances = [];
    internal static bool AnyJoined
        => Instances.Any(c => c.TryGetTarget(out var engine) && engine.State.Joined);

    /// <summary>
    /// Owners currently silencing output across every engine; as a set, an owner added twice is
    /// removed by a single call.
    /// </summary>
    private static readonly HashSet<object> OutputSuppressors = [];

    /// <summary>
    /// Adds or removes the owner, then makes every live engine recompute its volume against the
    /// updated set.
    /// </summary>
    internal static async Task SuppressOutputAsync(object owner, bool suppress)
    {
        if (suppress)
        {
            OutputSuppressors.Add(owner);
        }
        else
        {
            OutputSuppressors.Remove(owner);
        }

        // Iterates over a copy because dead references are removed from the list inside the loop.
        foreach (var reference in Instances.ToArray())
        {
            if (!reference.TryGetTarget(out var engine))
            {
                Instances.Remove(reference);
                continue;
            }
            // Passes the engine's own flag back unchanged, so only the shared suppressor count
            // alters the result.
            await engine.SetOutputSuppressedAsync(engine._outputSuppressed);
        }
    }
    /// <summary>
    /// Sends volume 0 when either flag applies, otherwise 1. It only sends while joined, because
    /// JoinAsync sends the zero volume itself once the page has joined.
    /// </summary>
    public async Task SetOutputSuppressedAsync(bool suppressed)
    {
        _outputSuppressed = suppressed;
        if (State.Joined)
            await SendAsync(new { type = "volume", production = suppressed || OutputSuppressors.Count > 0 ? 0 : 1 });
    }
    private void Trace(string stage, string detail) => DeviceDiagnostics.Record("voice", stage, _diagnosticMatch?.ToString("D"), ("peers", DiagnosticLabel), ("connection", _hub?.ConnectionId), ("error", detail));

    public event Action? Changed;
    /// <summary>
    /// Runs on every Changed. It compares "joined with microphone on" with whether a service is
    /// held, so repeated notifications do nothing. If no carry session exists, nothing is held and
    /// the next change tries again.
    /// </summary>
    private void SyncEchoCarry()
    {
        var active = State.Joined && State.MicrophoneEnabled;
        if (active == (_echoSalon != null)) return;
        if (active)
        {
            var salon = CouncilCarrySession.Current?.Voice;
            if (salon != null) { _echoSalon = salon; SetEchoCarryAsync(salon, true); }
            return;
        }
        if (_echoSalon is { } current) { _echoSalon = null; SetEchoCarryAsync(current, false); }
    }

    /// <summary>
    /// Started without being awaited, so failures are logged here rather than rethrown.
    /// </summary>
    private async Task SetEchoCarryAsync(CouncilVoiceService salon, bool open)
    {
        try { await salon.SuppressAsync(this, open); } catch (Exception exception) { AppFaultLog.Record(nameof(TableVoiceEngine), exception); }
    }
    /// <summary>
    /// Peers are keyed by connection id, while local mutes are keyed by player id. Speaking and
    /// connected hold the connection ids that the page reports, and all of them are cleared on
    /// leave.
    /// </summary>
    private readonly Dictionary<string, VoicePeer> _peers = [];
    private readonly HashSet<Guid> _muted = [];
    private readonly HashSet<string> _speaking = [];
    private readonly HashSet<string> _connected = [];
    /// <summary>
    /// Completed by the page's "ready" event and replaced at each join; continuations run
    /// asynchronously, so JoinAsync does not resume inside the navigation handler.
    /// </summary>
    private TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Tracks whether the page last reported the microphone off; while it is false, a disable
    /// forces a full leave to unload the page.
    /// </summary>
    private bool _offConfirmed = true;
    private readonly Queue<Func<Task>> _pendingEvents = [];

    public VoiceEngineWebView Host { get; } = new();
    public TableVoiceState State { get; private set; } = new(false, false, false, Alsatix.Localization.L.TableVoice_Off, [], false);

    /// <summary>
    /// Registers the instance for output suppression and hides the WebView from the accessibility
    /// tree. It also wires the page bridge, the permission hook and sign-in changes; DisposeAsync
    /// undoes the subscriptions.
    /// </summary>
    public TableVoiceEngine(OnlineServices online)
    {
        _online = online;
        Instances.Add(new WeakReference<TableVoiceEngine>(this));
        Changed += SyncEchoCarry;
        AutomationProperties.SetIsInAccessibleTree(Host, false);
        Host.Navigating += OnNavigating;
        Host.Navigated += OnNavigated;
        Host.HandlerChanged += OnHandlerChanged;
        _online.Changed += OnOnlineChanged;
    }

    /// <summary>
    /// Leaves when the player id, server or login validity no longer match the joined pair.
    /// Example: switching to another player gives a different PlayerId, so a joined or connecting
    /// engine leaves.
    /// </summary>
    private void OnOnlineChanged()
    {
        var expectedActor = _joinedActor;
        var expectedServer = _joinedServer;
        if (_online.Player?.PlayerId != expectedActor
            || _online.Server != expectedServer
            || _online.LoginExpired)
        {
            if (State.Joined || State.Connecting)
                _ = LeaveAsync();
        }
    }

    /// <summary>
    /// Does nothing if already joined or connecting. Missing server or player throws a user-facing
    /// error before any state changes.
    /// </summary>
    public async Task JoinAsync(Guid matchId)
    {
        if (State.Joined || State.Connecting)
            return;
        _diagnosticMatch = matchId;
        var server = _online.Server ?? throw Alsatix.Localization.UserFacingError.Create(Alsatix.Localization.L.TableVoice_ServiceUnavailable);
        var actor = (_online.Player ?? throw Alsatix.Localization.UserFacingError.Create(Alsatix.Localization.L.TableVoice_SignIn)).PlayerId;
        _joinedActor = actor;
        _joinedServer = server;
        // This join's generation, captured by every handler registered below.
        var generation = ++_generation;
        _lifetime = new CancellationTokenSource();
        var token = _lifetime.Token;
        State = State with { Connecting = true, HasError = false, Status = Alsatix.Localization.L.TableVoice_Connecting };
        Notify();

        try
        {
            _voiceError = null;
            Trace("join", "connecting");
            // The voice page is resolved relative to the server address.
            _document = new Uri(server, "voice.html").AbsoluteUri;
            _ready = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Host.Source = _document;
            // Waits at most 20 seconds for the page; a timeout goes to the general catch (leave,
            // then connect-failed), and a leave cancels the wait through the token.
            await _ready.Task.WaitAsync(TimeSpan.FromSeconds(20), token);
            Trace("signaling", "ready");
            var connection = new HubConnectionBuilder().WithUrl(new Uri(server, "hubs/voice"), options =>
            {
                options.Headers[AlsatixHeaders.Contract] = 49.ToString(CultureInfo.InvariantCulture);
                // Supplies a token only while the current player and server still equal those
                // captured at join; otherwise it returns null, so this connection does not send
                // another sign-in's token.
                options.AccessTokenProvider = () =>
                {
                    var player = _online.Player;
                    return player?.PlayerId == actor && _online.Server == server
                        ? _online.AccessTokenAsync()
                        : Task.FromResult<string?>(null);
                };
                options.HttpMessageHandlerFactory = inner => new ServerOriginHandler(server, inner);
            }).Build();
            _hub = connection;
            // Every hub handler runs on the main thread, so peer collections are only touched
            // there. Page commands go through QueueAsync and wait if the page has not joined yet.
            connection.On<VoicePeer>("Peer", peer => OnMainThread(async () =>
            {
                if (generation != _generation) return;
                _peers[peer.ConnectionId] = peer;
                await QueueAsync(async () =>
                {
                    await SendAsync(new { type = "peer", id = peer.ConnectionId });
                    // A new peer is muted in the page if the user muted that player locally or if
                    // the peer may not publish.
                    if (_muted.Contains(peer.PlayerId) || !peer.CanPublish)
                        await SendAsync(new { type = "mute", id = peer.ConnectionId, muted = true });
                });
                Refresh();
            }));
            connection.On<string>("Left", id => OnMainThread(async () =>
            {
                if (generation != _generation) return;
                _peers.Remove(id);
                _speaking.Remove(id);
                _connected.Remove(id);
                await QueueAsync(() => SendAsync(new { type = "leave", id }));
                Refresh();
            }));
            // Only updates peers already known; an unknown connection id is ignored.
            connection.On<string, bool>("Microphone", (id, enabled) => OnMainThread(() =>
            {
                if (generation == _generation && _peers.TryGetValue(id, out var peer))
                {
                    _peers[id] = peer with { MicrophoneEnabled = enabled };
                    Refresh();
                }
                return Task.CompletedTask;
            }));
            // Revoking speaking rights also clears the peer's microphone flag, and the page mute
            // stays on while either the right is missing or a local mute exists.
            connection.On<string, bool>("Speaking", (id, allowed) => OnMainThread(async () =>
            {
                if (generation != _generation || !_peers.TryGetValue(id, out var peer)) return;
                _peers[id] = peer with { CanPublish = allowed, MicrophoneEnabled = allowed && peer.MicrophoneEnabled };
                await QueueAsync(() => SendAsync(new { type = "mute", id, muted = !allowed || _muted.Contains(peer.PlayerId) }));
                Refresh();
            }));
            // A moderator action turns the local microphone off, then shows the muted-by-moderator
            // status.
            connection.On("Authority", () => OnMainThread(async () =>
            {
                if (generation != _generation) return;
                await SetMicrophoneAsync(false);
                Fail(Alsatix.Localization.L.TableVoice_ModeratorMuted);
            }));
            connection.On<VoiceSignal>("Signal", signal => OnMainThread(async () =>
            {
                if (generation != _generation) return;
                await QueueAsync(() => SendAsync(new { type = "answer", signal }));
            }));
            // Leaves first and fails second, because LeaveAsync resets State to "off" and would
            // overwrite the error status.
            connection.On<string>("Failure", _ => OnMainThread(async () =>
            {
                if (generation != _generation) return;
                await LeaveAsync();
                Fail(Alsatix.Localization.L.TableVoice_Closed);
            }));
            // Closed must return a Task, so the work is posted to the main thread. LeaveAsync
            // bumps the generation before disposing the hub, so a close caused by leaving is
            // ignored here.
            connection.Closed += _ =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (generation != _generation) return;
                    await LeaveAsync();
                    Fail(Alsatix.Localization.L.TableVoice_DisconnectedMuted);
                });
                return Task.CompletedTask;
            };
            await connection.StartAsync(token);
            var room = await connection.InvokeAsync<VoiceRoom>("JoinTable", matchId, token);
            Trace("signaling", $"peers={room.Peers.Length}");
            // A leave during the join invoke cancels the token or changes the generation; either
            // way, the page is not told to join.
            token.ThrowIfCancellationRequested();
            if (generation != _generation) return;
            // Room peers are stored before the page joins, so later mute and leave events can find
            // them.
            foreach (var peer in room.Peers) _peers[peer.ConnectionId] = peer;
            await SendAsync(new { type = "join", room, muteSelf = PhoneEchoCanceller.Available });
            foreach (var peer in room.Peers.Where(IsMutedPeer))
                await SendAsync(new { type = "mute", id = peer.ConnectionId, muted = true });
            // The order is join, initial mutes, then volume, then queued hub events, so replayed
            // events act on a page that already knows the room.
            _engineJoined = true;
            if (_outputSuppressed || OutputSuppressors.Count > 0)
            {
                await SendAsync(new { type = "volume", production = 0 });
            }
            while (_pendingEvents.TryDequeue(out var pending))
                await pending();
            // A session always starts with the local microphone off.
            State = State with { Joined = true, Connecting = false, MicrophoneEnabled = false, Status = Alsatix.Localization.L.TableVoice_ConnectedMuted };
            Refresh();
            // The keep-alive loop is not awaited; it stops when this join's token is cancelled.
            _ = KeepAliveAsync(connection, generation, token);
        }
        catch (Exception exception) when (exception is OperationCanceledException)
        {
            // Only leaves if this join is still current, so it cannot tear down a newer session.
            if (generation == _generation)
                await LeaveAsync();
        }
        catch (Exception exception)
        {
            // The fault is recorded even for a superseded join, but the leave and error status
            // apply only to the current one.
            DeviceDiagnostics.Fault("voice", exception, _diagnosticMatch?.ToString("D"));
            Trace("connect", exception.GetType().Name);
            if (generation != _generation)
                return;
            await LeaveAsync();
            Fail(Alsatix.Localization.L.TableVoice_ConnectFailed);
        }
    }

    /// <summary>
    /// Sends a heartbeat every 20 seconds and leaves with an expired status on the first tick more
    /// than 105 minutes after join. A heartbeat failure leaves with a disconnected status, while
    /// cancellation ends silently.
    /// </summary>
    private async Task KeepAliveAsync(HubConnection hub, int epoch, CancellationToken token)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(20));
        var joinedAt = DateTimeOffset.UtcNow;
        try
        {
            while (await timer.WaitForNextTickAsync(token))
            {
                if (DateTimeOffset.UtcNow - joinedAt > TimeSpan.FromMinutes(105))
                {
                    await OnMainThread(async () =>
                    {
                        if (epoch != _generation) return;
                        await LeaveAsync();
                        Fail(Alsatix.Localization.L.TableVoice_Expired);
                    });
                    break;
                }
                await hub.InvokeAsync("Heartbeat", token);
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            DeviceDiagnostics.Fault("voice", exception, _diagnosticMatch?.ToString("D"));
            await OnMainThread(async () =>
            {
                if (epoch != _generation) return;
                await LeaveAsync();
                Fail(Alsatix.Localization.L.TableVoice_Disconnected);
            });
        }
    }

    /// <summary>
    /// Disabling is direct. Enabling passes the shared microphone route the disable callback, the
    /// apply callback and a predicate that holds only while this is the latest request and the
    /// engine is joined.
    /// </summary>
    public async Task SetMicrophoneAsync(bool enabled)
    {
        var intent = ++_microphoneIntent;
        if (!enabled)
        {
            await DisableMicrophoneAsync();
            return;
        }
        await VoiceMicrophoneRoute.Shared.EnableAsync(this, DisableMicrophoneAsync, () => ApplyMicrophoneAsync(true, intent),
            () => intent == _microphoneIntent && State.Joined);
    }

    /// <summary>
    /// Returns whether the page has confirmed the microphone is off. If it has not, leaving unloads
    /// the page, after which the route is released.
    /// </summary>
    private async Task<bool> DisableMicrophoneAsync()
    {
        _microphoneIntent++;
        await ApplyMicrophoneAsync(false, _microphoneIntent);
        if (!_offConfirmed)
        {
            await LeaveAsync();
            _offConfirmed = true;
            VoiceMicrophoneRoute.Shared.Release(this);
        }
        return _offConfirmed;
    }

    /// <summary>
    /// Ignored when not joined; an enable is also dropped if a newer request has already been made.
    /// </summary>
    private async Task ApplyMicrophoneAsync(bool enabled, long intent)
    {
        if (!State.Joined) return;
        var generation = _generation;
        if (enabled && intent != _microphoneIntent) return;
        if (enabled) _offConfirmed = false;
        _microphoneAllowed = enabled;
        // Cancels any previous waiter, which ends quietly through the OperationCanceledException
        // catch.
        _microphoneCompletion?.TrySetCanceled();
        var completion = _microphoneCompletion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _microphoneRequest = Guid.NewGuid().ToString("D");
        var request = _microphoneRequest;
        try
        {
            if (_hub is { } hub) await hub.InvokeAsync("SetMicrophone", enabled);
            // The hub call is awaited first, so an enable rechecks that it is still the latest
            // request, in the same session and joined before telling the page.
            if (enabled && (intent != _microphoneIntent || generation != _generation || !State.Joined)) return;
            await SendAsync(new { type = "microphone", enabled, request });
            // Waits up to 20 seconds for a page reply with this request id; a timeout is handled
            // as a failure below.
            await completion.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }
        catch (OperationCanceledException) { }
        catch (Exception exception)
        {
            // Failures from superseded requests or sessions are ignored, so only the latest
            // request can mark the microphone as failed.
            if (generation != _generation || request != _microphoneRequest) return;
            Trace("microphone", exception.GetType().Name);
            _microphoneAllowed = false;
            _voiceError = Alsatix.Localization.L.TableVoice_MicrophoneFailed;
            // Best-effort attempt to switch the page microphone off; a failure here is swallowed.
            try { await SendAsync(new { type = "microphone", enabled = false }); } catch { }
            Refresh();
        }
    }

    /// <summary>
    /// Applies to every connection of the player. Unmuting leaves the page mute on for peers that
    /// may not publish. Commands are sent directly, not queued.
    /// </summary>
    public async Task SetPeerMutedAsync(Guid playerId, bool muted)
    {
        if (muted) _muted.Add(playerId);
        else _muted.Remove(playerId);
        foreach (var peer in _peers.Values.Where(c => c.PlayerId == playerId))
            await SendAsync(new { type = "mute", id = peer.ConnectionId, muted = muted || !peer.CanPublish });
        Refresh();
    }

    /// <summary>
    /// Bumps generation and intent first, so in-flight handlers and microphone requests become
    /// no-ops, and it cancels the lifetime token. The hub is detached before any await and disposed
    /// last, after State has been reset.
    /// </summary>
    public async Task LeaveAsync()
    {
        _generation++;
        _microphoneIntent++;
        _microphoneAllowed = false;
        _joinedActor = null;
        _joinedServer = null;
        _engineJoined = false;
        _pendingEvents.Clear();
        _microphoneCompletion?.TrySetCanceled();
        _microphoneCompletion = null;
        _microphoneRequest = null;
        _lifetime?.Cancel();
        _lifetime?.Dispose();
        _lifetime = null;
        var connection = _hub;
        _hub = null;
        try { await SendAsync(new { type = "close" }); } catch { }
        // Setting the source throws InvalidOperationException once the native view is gone; that
        // case is only traced.
        try { Host.Source = VoiceOffDocument; }
        catch (InvalidOperationException) { Trace("close", "native-destroyed"); }
        // If the microphone is not yet confirmed off, the route is released later by OnNavigated
        // when the off page finishes loading.
        if (_offConfirmed) VoiceMicrophoneRoute.Shared.Release(this);
        _peers.Clear();
        _speaking.Clear();
        _muted.Clear();
        _connected.Clear();
        _voiceError = null;
        State = new TableVoiceState(false, false, false, Alsatix.Localization.L.TableVoice_Off, [], false);
        Notify();
        if (connection is not null) { try { await connection.DisposeAsync(); } catch { } }
    }

    /// <summary>
    /// Confirms the microphone is off only when the off page loaded successfully and no session is
    /// active, then releases the shared route.
    /// </summary>
    private void OnNavigated(object? sender, WebNavigatedEventArgs args)
    {
        if (args.Url == VoiceOffDocument && args.Result == WebNavigationResult.Success &&
            !State.Joined && !State.Connecting)
        {
            _offConfirmed = true;
            VoiceMicrophoneRoute.Shared.Release(this);
        }
    }
    /// <summary>
    /// URLs with the bridge prefix carry URL-escaped JSON events from the page and are always
    /// cancelled. Any other navigation is cancelled unless it targets the voice page or the off
    /// page. Being async void, the handler catches its own failures.
    /// </summary>
    private async void OnNavigating(object? sender, WebNavigatingEventArgs args)
    {
        const string Prefix = "taibelvoice://event/";
        if (args.Url.StartsWith(Prefix, StringComparison.Ordinal))
        {
            args.Cancel = true;
            try
            {
                try
                {
                    using var document = JsonDocument.Parse(Uri.UnescapeDataString(args.Url[Prefix.Length..]));
                    var root = document.RootElement;
                    var type = root.GetProperty("type").GetString();
                    // "ready" is accepted in any state; every other event is ignored unless a
                    // session is joined or connecting.
                    if (type == "ready") { _ready.TrySetResult(); return; }
                    if (!State.Joined && !State.Connecting) return;
                    if (type == "answer" && _hub is { } answer)
                    {
                        await answer.InvokeAsync("Signal", new VoiceSignal(
                            root.GetProperty("id").GetString()!,
                            root.GetProperty("from").GetString()!,
                            root.GetProperty("data").GetString()!));
                    }
                    else if (type == "microphone")
                    {
                        // A reply carrying a string request id other than the current one is stale
                        // and dropped; a reply without an id is accepted.
                        if (root.TryGetProperty("request", out var request) && request.ValueKind == JsonValueKind.String && request.GetString() != _microphoneRequest) return;
                        var enabled = root.GetProperty("enabled").GetBoolean();
                        _offConfirmed = !enabled;
                        // Shown as enabled only if the app still allows it. Example: the page
                        // reports enabled, but a disable has since cleared _microphoneAllowed, so
                        // State shows off and the hub is told false.
                        var production = enabled && _microphoneAllowed;
                        Trace(type, production ? "enabled" : "disabled");
                        State = State with { MicrophoneEnabled = production };
                        Refresh();
                        if (_hub is { } authority) await authority.InvokeAsync("SetMicrophone", production);
                        if (root.TryGetProperty("request", out var resolved) && resolved.GetString() == _microphoneRequest)
                            _microphoneCompletion?.TrySetResult();
                    }
                    else if (type == "speaking") { var id = root.GetProperty("id").GetString()!; if (root.GetProperty("enabled").GetBoolean()) _speaking.Add(id); else _speaking.Remove(id); Refresh(); }
                    else if (type == "connection")
                    {
                        var id = root.GetProperty("id").GetString()!;
                        var status = root.GetProperty("status").GetString()!;
                        // Any peer reaching "connected" clears the previous error, so Refresh
                        // shows the normal status again.
                        if (status == "connected") { _connected.Add(id); _voiceError = null; }
                        else _connected.Remove(id);
                        // Only the listed statuses are traced; others still update the connected
                        // set.
                        if (status is "new" or "checking" or "connected" or "failed" or "disconnected" or "closed") Trace("connection", status);
                        Refresh();
                    }
                    else if (type == "diagnostic")
                    {
                        Trace($"{type}", $"{root.GetProperty("incoming").GetInt64()}/{root.GetProperty("outgoing").GetInt64()};ice={root.GetProperty("remote").GetBoolean()};output={root.GetProperty("output").GetBoolean()}");
                    }
                    else if (type == "diagnosticDetail")
                    {
                        var detail = root.GetProperty("diagnosticDetail").GetString() ?? "";
                        Trace("diagnosticDetail", detail);
                        // The detail text is passed to PhoneEchoCanceller as well as being traced.
                        PhoneEchoCanceller.Attach(DiagnosticLabel, detail);
                    }
                    else if (type == "error" || type == "peerError")
                    {
                        // An error carrying the current request id is a microphone failure that
                        // fails the pending wait; any other error is shown as a peer failure. An
                        // unlisted step is traced as the event type instead.
                        var forRequest = root.TryGetProperty("request", out var request) && request.ValueKind == JsonValueKind.String && request.GetString() == _microphoneRequest;
                        var step = root.TryGetProperty("step", out var value) ? value.GetString() : null;
                        Trace("error", step is "media" or "join" or "peer" or "answer" or "microphone" or "close" ? step : type);
                        _voiceError = forRequest ? Alsatix.Localization.L.TableVoice_MicrophoneFailed : Alsatix.Localization.L.TableVoice_PeerFailed;
                        if (forRequest)
                        {
                            _microphoneAllowed = false;
                            _microphoneCompletion?.TrySetException(new InvalidOperationException("microphone"));
                        }
                        Refresh();
                    }
                }
                catch (Exception exception)
                {
                    // Malformed JSON, a missing property or a failed hub call ends the whole
                    // session with a bridge-failed status.
                    DeviceDiagnostics.Fault("voice", exception, _diagnosticMatch?.ToString("D"));
                    Trace("bridge", exception.GetType().Name);
                    await LeaveAsync();
                    Fail(Alsatix.Localization.L.TableVoice_BridgeFailed);
                }
            }
            finally
            {
                // Runs after every bridge event, including "ready" and ignored ones; a failure
                // here is only traced.
                try { await Host.RunScriptAsync(VoiceEngineScript.OutputStateProbe); } catch (Exception exception) { Trace("outputState", exception.GetType().Name); }
            }
        }
        else args.Cancel = args.Url != _document && args.Url != VoiceOffDocument;
    }
    /// <summary>
    /// Traces a failure with the message's "type" property, or "invoke" if it has none, then
    /// rethrows. Example: a failing mute command is traced as "mute;" plus the exception type name.
    /// </summary>
    private async Task SendAsync(object value)
    {
        try { await Host.RunScriptAsync(VoiceEngineScript.Evaluate(value)); }
        catch (Exception exception)
        {
            var kind = value.GetType().GetProperty("type")?.GetValue(value) ?? "invoke";
            Trace("engine", kind + ";" + exception.GetType().Name);
            throw;
        }
    }
    /// <summary>
    /// Runs the action immediately once the page has joined; otherwise it is stored for JoinAsync
    /// to replay in order.
    /// </summary>
    private Task QueueAsync(Func<Task> action)
    {
        if (_engineJoined) return action();
        _pendingEvents.Enqueue(action);
        return Task.CompletedTask;
    }

    private static Task OnMainThread(Func<Task> action) => MainThread.InvokeOnMainThreadAsync(action);
    /// <summary>
    /// An error takes precedence over everything else. Otherwise a joined status follows peers,
    /// connections and microphone. Example: joined with two peers, none connected, gives Linking;
    /// once one connects with the microphone off, it gives ReadyMicOff. The peer list is rebuilt
    /// each time.
    /// </summary>
    private void Refresh()
    {
        var status = _voiceError ?? (State.Joined
            ? (_peers.Count == 0
                ? (State.MicrophoneEnabled ? Alsatix.Localization.L.TableVoice_WaitingMicOn : Alsatix.Localization.L.TableVoice_WaitingMicOff)
                : (_connected.Count == 0 ? Alsatix.Localization.L.TableVoice_Linking : (State.MicrophoneEnabled ? Alsatix.Localization.L.TableVoice_ReadyMicOn : Alsatix.Localization.L.TableVoice_ReadyMicOff)))
            : State.Status);
        State = State with { Status = status, HasError = _voiceError is not null, Peers = [.. _peers.Values.Select(ToPeer)] };
        Notify();
    }
    /// <summary>
    /// Replaces only the status and the error flag, keeping the rest of State.
    /// </summary>
    private void Fail(string status) { State = State with { Status = status, HasError = true }; Notify(); }
    private void Notify() => Changed?.Invoke();
    /// <summary>
    /// Hooks permission requests once the native WebView2 is available; failing to initialise it
    /// shows a device-failed status.
    /// </summary>
    private async void OnHandlerChanged(object? sender, EventArgs args)
    {
        if (Host.Handler?.PlatformView is Microsoft.UI.Xaml.Controls.WebView2 platform)
        {
            try
            {
                await platform.EnsureCoreWebView2Async();
                platform.CoreWebView2.PermissionRequested += OnPermissionRequested;
            }
            catch { Fail(Alsatix.Localization.L.TableVoice_DeviceFailed); }
        }
        await Task.CompletedTask;
    }
    private bool IsMutedPeer(Alsatix.Contracts.VoicePeer peer) => !peer.CanPublish || _muted.Contains(peer.PlayerId);
    /// <summary>
    /// A peer only shows as speaking while its microphone flag is also on.
    /// </summary>
    private TableVoicePeer ToPeer(Alsatix.Contracts.VoicePeer peer) => new(peer.PlayerId, peer.Name, peer.MicrophoneEnabled, _speaking.Contains(peer.ConnectionId) && peer.MicrophoneEnabled, _muted.Contains(peer.PlayerId), peer.IsSpectator);
    /// <summary>
    /// Compares scheme, host and port with the current server; it returns false when the address
    /// cannot be parsed or when no server is set.
    /// </summary>
    private bool IsServerOrigin(string uri)
    {
        if (Uri.TryCreate(uri, UriKind.Absolute, out var origin))
        {
            var server = _online.Server;
            if (server is not null)
                return origin.GetLeftPart(UriPartial.Authority) == server.GetLeftPart(UriPartial.Authority);
        }
        return false;
    }
    private void OnPermissionRequested(CoreWebView2 sender, CoreWebView2PermissionRequestedEventArgs args)
    {
        // The microphone is allowed only while the app allows it, and autoplay only during a
        // session; both also need the server's origin, and nothing is saved to the profile.
        var allow = (args.PermissionKind == CoreWebView2PermissionKind.Microphone && _microphoneAllowed) || (args.PermissionKind == CoreWebView2PermissionKind.Autoplay && (State.Joined || State.Connecting));
        args.State = allow && IsServerOrigin(args.Uri) ? CoreWebView2PermissionState.Allow : CoreWebView2PermissionState.Deny;
        args.SavesInProfile = false;
        args.Handled = true;
    }
    /// <summary>
    /// Unsubscribes from sign-in changes before leaving, so the leave cannot be triggered again,
    /// then detaches the WebView events.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _online.Changed -= OnOnlineChanged;
        await LeaveAsync();
        Host.Navigating -= OnNavigating;
        Host.Navigated -= OnNavigated;
        Host.HandlerChanged -= OnHandlerChanged;
    }
}
