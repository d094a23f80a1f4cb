/*
 * Routes table voice either to a local engine owned by each service instance or to a single static
 * shared session whose engine stays hosted in a window and can be borrowed by any instance.
 * UsePrivateSessionAsync reuses that session only while table, player, server and window all
 * match. Otherwise it closes the session and builds a new one, then leaves the local engine and
 * borrows the shared one. Microphone, mute and output calls go to whichever engine is active. The
 * shared session closes itself when the online player or server changes, the login expires or its
 * window is destroyed.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public sealed class TableVoiceService : ITableVoiceService, IAsyncDisposable
{
    /// <summary>
    /// Holds the identity key (table, actor, server, window) of the shared engine. The constructor
    /// subscribes to online changes and window destruction, and CloseSessionAsync removes both
    /// handlers.
    /// </summary>
    sealed class SessionEngine
    {
        internal readonly Guid Table, Actor;
        internal readonly Uri Server;
        internal readonly Window Window;
        internal readonly TableVoiceEngine Engine;
        internal readonly PersistentVoiceHost Host;
        internal readonly OnlineServices Online;
        internal readonly TableVoiceHandoff Handoff;
        internal bool Closed;

        internal SessionEngine(
            Guid table,
            Guid actor,
            Uri server,
            Window window,
            TableVoiceEngine engine,
            PersistentVoiceHost host,
            OnlineServices online)
        {
            Table = table;
            Actor = actor;
            Server = server;
            Window = window;
            Engine = engine;
            Host = host;
            Online = online;
            Handoff = new(engine, TimeProvider.System);
            online.Changed += OnOnlineChanged;
            window.Destroying += OnWindowDestroying;
        }

        internal async void OnOnlineChanged()
        {
            // Any mismatch or an expired login closes the session, even if the player only
            // switched servers.
            if (Online.Player?.PlayerId != Actor || Online.Server != Server || Online.LoginExpired)
                await TableVoiceService.CloseSessionAsync(this);
        }

        internal async void OnWindowDestroying(object? sender, EventArgs a)
            => await TableVoiceService.CloseSessionAsync(this);
    }

    /// <summary>
    /// Static, so at most one shared session exists across all service instances.
    /// </summary>
    static SessionEngine? _session;
    readonly OnlineServices _online;
    readonly TableVoiceEngine _local;
    SessionEngine? _borrowed;
    bool _attached;
    bool _disposed;
    public VoiceEngineWebView Host => _local.Host;
    public TableVoiceState State => Active.State;
    /// <summary>
    /// After the borrowed session closes, calls fall back to the local engine even though _borrowed
    /// is still set.
    /// </summary>
    TableVoiceEngine Active => _borrowed is { Closed: false } session ? session.Engine : _local;
    public event Action? Changed;
    public TableVoiceService(OnlineServices online)
    {
        _online = online;
        _local = new(online);
        _local.Changed += OnEngineChanged;
    }
    void OnEngineChanged() => Changed?.Invoke();
    internal static Task ConfigureRendererAsync(object renderer, bool forced) => TableVoiceEngine.SuppressOutputAsync(renderer, forced);
    internal static void PrepareHandoff(Guid table)
    {
        var session = _session;
        // A prepare request for another table, or one arriving with no open session, is ignored.
        if (session is null || session.Closed || session.Table != table) return;
        session.Handoff.Prepare();
        // Schedules expiry after TableVoiceHandoff.Timeout on the session window's dispatcher, and
        // skips it if the session closed in the meantime.
        session.Window.Dispatcher.DispatchDelayed(TableVoiceHandoff.Timeout, async () =>
        {
            if (!session.Closed)
                await session.Handoff.ExpireAsync();
        });
    }
    /// <summary>Quiets the shared table voice while a call or a voice note holds the audio.</summary>
    internal static Task Apply(object owner, bool suppressed) =>
        _session is { Closed: false } session ? session.Engine.SetOutputSuppressedAsync(suppressed) : Task.CompletedTask;
    public async Task<bool> UsePrivateSessionAsync(Guid tableId)
    {
        if (_disposed
            || _online.Player is not { } actor
            || _online.Server is not { } server
            || Host.Window is not { } window)
            return false;
        var current = _session;
        // For example, the same table opened from a different window fails the reference check and
        // closes the old session.
        if (current is not null
            && (current.Closed || current.Table != tableId
                || current.Actor != actor.PlayerId
                || current.Server != server
                || !ReferenceEquals(current.Window, window)))
            await CloseSessionAsync(current);
        if (_session is null)
        {
            var owned = new TableVoiceEngine(_online);
            var host = new PersistentVoiceHost(owned.Host, false);
            try { host.Attach(window); }
            catch { host.Dispose(); await owned.DisposeAsync(); throw; }
            _session = new(tableId, actor.PlayerId, server, window, owned, host, _online);
        }
        var session = _session;
        if (!ReferenceEquals(_borrowed, session))
        {
            // Detaches this instance's handoff from any earlier borrowed session, or leaves the
            // local engine when nothing is borrowed.
            await SuspendAsync();
            if (_borrowed is not null) { _borrowed.Engine.Changed -= OnEngineChanged; _borrowed = null; }
            await _local.LeaveAsync();
            // Re-checks state after the awaits, because disposal, a close or a login change may
            // have happened while they ran.
            if (_disposed || session.Closed || actor.PlayerId != (_online.Player?.PlayerId)
                || server != _online.Server) return false;
            _borrowed = session;
            _borrowed.Engine.Changed += OnEngineChanged;
        }
        // Runs even when the session was already borrowed, so a call after SuspendAsync
        // reattaches.
        _borrowed.Handoff.Attach(this);
        _attached = true;
        OnEngineChanged();
        return true;
    }
    public async Task JoinAsync(Guid matchId)
    {
        if (_disposed) return;
        if (_borrowed is { } session && !session.Closed)
        {
            // A join for a different table or identity is silently dropped rather than moved to
            // the local engine.
            if (session.Table != matchId || session.Actor != (_online.Player?.PlayerId)
                || session.Server != _online.Server) return;
            await session.Engine.JoinAsync(matchId);
        }
        else
        {
            // Stops the shared session's handoff first, so the two engines do not both carry table
            // audio.
            if (_session is not null) await _session.Handoff.StopAsync();
            await _local.JoinAsync(matchId);
        }
    }
    public Task SetMicrophoneAsync(bool enabled) => Active.SetMicrophoneAsync(enabled);
    public Task SetPeerMutedAsync(Guid playerId, bool muted) => Active.SetPeerMutedAsync(playerId, muted);
    public Task SetOutputSuppressedAsync(bool suppressed) => Active.SetOutputSuppressedAsync(suppressed);
    /// <summary>
    /// Stops only the handoff; the shared engine is disposed solely by CloseSessionAsync.
    /// </summary>
    public Task LeaveAsync() => _borrowed is { Closed: false } session ? session.Handoff.StopAsync() : _local.LeaveAsync();
    public Task SuspendAsync()
    {
        if (_borrowed is not { } session) return _local.LeaveAsync();
        // Detaches at most once per attach, so repeated suspends are no-ops.
        if (!_attached) return Task.CompletedTask;
        _attached = false;
        return session.Handoff.DetachAsync(this);
    }
    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;
        await SuspendAsync();
        // Unsubscribes but leaves the shared engine running for other instances.
        if (_borrowed is not null) _borrowed.Engine.Changed -= OnEngineChanged;
        _local.Changed -= OnEngineChanged;
        await _local.DisposeAsync();
    }
    static async Task CloseSessionAsync(SessionEngine session)
    {
        // Closing twice is harmless, and the static field is cleared only if it still points at
        // this session, so a newer session is kept.
        if (session.Closed) return;
        session.Closed = true;
        if (ReferenceEquals(_session, session)) _session = null;
        session.Online.Changed -= session.OnOnlineChanged;
        session.Window.Destroying -= session.OnWindowDestroying;
        await session.Engine.DisposeAsync();
        session.Host.Dispose();
    }
}
