using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Alsatix.Contracts;

namespace Alsatix.Client;

/// <summary>Thread-safe client snapshot over a versioned platform command transport.</summary>
public sealed partial class PlatformSession : IAsyncDisposable
{
    void ApplyQueue(QueueResult result)
    {
        var ticket = result.Ticket; if (ticket is null) return;
        var current = Queue;
        if (current is not null && current.TicketId == ticket.TicketId && current.Revision >= ticket.Revision)
        { _ticketId = current.TicketId; return; }
        var turnChanged = _ticketId != ticket.TicketId || Queue?.TicketId != ticket.TicketId;
        Queue = ticket; _ticketId = ticket.TicketId;
        if (_pendingJoin?.TicketId == ticket.TicketId) _pendingJoin = null;
        if (ticket.MatchId is { } id) { if (_matchId != id) { Snapshot = null; ChessSnapshot = null; RaceSnapshot = null; JackarooSnapshot = null; NinetyNineSnapshot = null; ScopaSnapshot = null; EstimationSnapshot = null; MilleBornesSnapshot = null; SplendorSnapshot = null; FarkleSnapshot = null; BackgammonSnapshot = null; } _matchId = id; }
        else if (turnChanged || ticket.Status is QueueTicketStatus.Left or QueueTicketStatus.StaleGeneration)
        {
            Snapshot = null; ChessSnapshot = null; RaceSnapshot = null; JackarooSnapshot = null;
            NinetyNineSnapshot = null; ScopaSnapshot = null; EstimationSnapshot = null;
            MilleBornesSnapshot = null; SplendorSnapshot = null; FarkleSnapshot = null;
            BackgammonSnapshot = null; _matchId = null;
        }
        RaiseChanged();
    }

    async Task PollAsync(CancellationToken token)
    {
        var initialRequest = Interlocked.Exchange(ref _snapshotRequested, 0) != 0;
        if (initialRequest)
        {
            try { _ticketId = null; await RefreshQueueAsync().ConfigureAwait(false); }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException or OperationCanceledException or Contracts.ProtocolCompatibilityException) { return; }
        }
        var delay = TimeSpan.FromMilliseconds(450);
        await _refreshSignal.WaitAsync(delay, token).ConfigureAwait(false);
        while (!_disposed && !token.IsCancellationRequested)
        {
            var social = Interlocked.Exchange(ref _socialRequested, 0) != 0;
            try
            {
                if (Interlocked.Exchange(ref _refreshRequested, 0) != 0 || Queue?.MatchId is not null || Queue?.Status == QueueTicketStatus.Left)
                    await RefreshQueueAsync().ConfigureAwait(false);
                if (social && !_disposed && !token.IsCancellationRequested)
                {
                    try { await _A().ConfigureAwait(false); }
                    catch (ApprovalCompatibilityException ex) { _approvalValidationError = ex.Message; }
                    try { await _B().ConfigureAwait(false); }
                    catch (StatisticalCompatibilityException ex) { _statisticsValidationError = ex.Message; }
                }
                delay = ConnectionWeak || PendingCommand is not null || ReconnectNotice is not null || (Queue is not null && Queue.Status != QueueTicketStatus.Left) ? TimeSpan.FromMilliseconds(750) : TimeSpan.FromSeconds(5);
            }
            catch (Exception ex) when (ex is IOException or ObjectDisposedException or OperationCanceledException or Contracts.ProtocolCompatibilityException)
            { delay = TimeSpan.FromSeconds(5); }
            await _refreshSignal.WaitAsync(delay, token).ConfigureAwait(false);
        }
    }

    void OnServerChanged(string change)
    {
        if (!_disposed && change.StartsWith("ticket:", StringComparison.Ordinal) && Guid.TryParse(change.AsSpan(9), out var player) && player != Guid.Empty)
        { InvalidatePublicIdentity(player); return; }
        if (!_disposed && change == "official:changed") { OfficialChanged?.Invoke(); return; }
        if (!_disposed && change == "council:changed") { CouncilChanged?.Invoke(); return; }
        if (!_disposed && change == "communication:changed") { CommunicationChanged?.Invoke(); change = "chat:changed"; }
        if (!_disposed && change == "chat:changed") { CommunicationChanged?.Invoke(); return; }
        if (!_disposed && change == "team:changed") { TeamChanged?.Invoke(); return; }
        if (!_disposed && change == "growth:changed") { GrowthChanged?.Invoke(); return; }
        if (_disposed || change is not ("chat:changed" or "gift:changed" or "team:changed" or "snapshot:changed")) return;
        if (change == "snapshot:changed") { OfficialChanged?.Invoke(); CouncilChanged?.Invoke(); CommunicationChanged?.Invoke(); TeamChanged?.Invoke(); GrowthChanged?.Invoke(); }
        if (change is "gift:changed" or "snapshot:changed") Interlocked.Exchange(ref _socialRequested, 1);
        if (change == "chat:changed") Interlocked.Exchange(ref _snapshotRequested, 1); else if (change != "gift:changed") Interlocked.Exchange(ref _refreshRequested, 1);
        try { _refreshSignal.Release(); } catch (SemaphoreFullException) { }
    }

    /// <summary>Raises change notifications for the changed identity and refreshes the table when it is seated there.</summary>
    public void InvalidatePublicIdentity(Guid player)
    {
        if (_disposed || player == Guid.Empty) return;
        PublicIdentityChanged?.Invoke(player);
        TeamChanged?.Invoke();
        if (TableBinding?.Players.Any(p => p.Player == player) != true) return;
        CommunicationChanged?.Invoke();
        Interlocked.Exchange(ref _snapshotRequested, 1);
        try { _refreshSignal.Release(); } catch (SemaphoreFullException) { }
    }

    async Task RefreshQueueAsync()
    {
        if (Interlocked.Exchange(ref _snapshotRequested, 0) != 0) _ticketId = null;
        var queue = (Queue?.TicketId) is { } id ? await this.A((c) => new QueueQueryRequest(id, c), static r => r.Snapshot, static c => new QueueQueryRequest(c.CommandId)).ConfigureAwait(false) : null;
        A(queue, true);
    }

    bool CanReadMatchOnly => _eliminatedObservation is null && !IsSpectating && _pendingSpectating is null && _matchId is not null && Queue?.Status == QueueTicketStatus.Running && Queue.MatchId == _matchId && PendingCommand is null;

    Task RefreshMatchAsync(CancellationToken token) => A(async (_) =>
    {
        if (Interlocked.Exchange(ref _snapshotRequested, 0) != 0) _ticketId = null;
        if (_lobbyRefreshUnavailable) _ticketId = Queue?.TicketId;
        var snapshot = CanReadMatchOnly
            ? await A((c) => new MatchStateRequest(_matchId!.Value, c), static r => r.Snapshot, static c => new MatchStateRequest(c.CommandId)).ConfigureAwait(false)
            : (Queue == null ? null : await A((c) => new LobbyStateRequest(Queue.TicketId, c), static r => r.Snapshot, static c => new LobbyStateRequest(c.CommandId)).ConfigureAwait(false));
        A(snapshot, allowUnchangedRunning: true);
        return true;
    }, token);

    /// <summary>Raised after a confirmed changed-event transport disconnect is measured.</summary>
    public static event Action<TimeSpan, bool>? ReconnectMeasured;
    /// <summary>Raised after an unavailable terminal episode and its authoritative origin outcome.</summary>
#pragma warning disable CA1003
    public static event Action<ConnectionOutageMeasurement>? ReconnectObserved;
#pragma warning restore CA1003

    void OnTransportStateChanged()
    {
        if (_disposed) return;
        var state = _transport.State;
        PublishOutage(_outage.Observe(state == SessionConnectionState.Reconnecting, state == SessionConnectionState.Connected));
        if (state == SessionConnectionState.Reconnecting) _reconnectingSince ??= Stopwatch.GetTimestamp();
        else if (_reconnectingSince is { } since) { _reconnectingSince = null; try { ReconnectMeasured?.Invoke(Stopwatch.GetElapsedTime(since), state == SessionConnectionState.Connected); } catch { } }
        if (state != SessionConnectionState.Connected) { _protocolValidated = false; _communicationVersion = null; _chatVersion = null; }
        var generation = Interlocked.Increment(ref _reconnectGeneration);
        if (state == SessionConnectionState.Reconnecting && ConnectionState == SessionConnectionState.Connected && _reconnectGrace > TimeSpan.Zero)
        { _ = ExpireReconnectGraceAsync(generation); return; }
        ConnectionState = state == SessionConnectionState.Connected ? SessionConnectionState.Connected : state;
        if (state == SessionConnectionState.Connected) OnServerChanged("snapshot:changed");
        RaiseChanged();
    }

    async Task ExpireReconnectGraceAsync(long generation)
    {
        await Task.Delay(_reconnectGrace, _lifetime.Token).ConfigureAwait(false);
        if (generation == Interlocked.Read(ref _reconnectGeneration) && ConnectionState == SessionConnectionState.Reconnecting) { ConnectionState = SessionConnectionState.Disconnected; RaiseChanged(); }
    }

    bool TryApplyReply(CommandRequest pending, CommandResult result)
    {
        if (result is not { Outcome: CommandOutcome.Success, ReplyPayload: { ValueKind: JsonValueKind.Object } reply, Version: { } version })
            return false;
        try
        {
            switch (pending.CommandType)
            {
                case CommandTypes.DominoApply when Snapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<DominoView>(reply, current.View) is { } domino && A(domino.MatchId, domino.ViewerId, current.View.MatchId, current.View.ViewerId))
                        Snapshot = new DominoSnapshot(applied, domino);
                    else return false;
                    break;
                case CommandTypes.ChessApply when ChessSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<ChessView>(reply, current.View) is { } chess && A(chess.MatchId, chess.ViewerId, current.View.MatchId, current.View.ViewerId))
                        ChessSnapshot = new ChessSnapshot(applied, chess);
                    else return false;
                    break;
                case CommandTypes.RaceApply when RaceSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<RaceView>(reply, current.View) is { } race && A(race.MatchId, race.ViewerId, current.View.MatchId, current.View.ViewerId))
                        RaceSnapshot = new RaceSnapshot(applied, race);
                    else return false;
                    break;
                case CommandTypes.NinetyNineApply when NinetyNineSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<NinetyNineView>(reply, current.View) is { } ninetyNine && A(ninetyNine.MatchId, ninetyNine.ViewerId, current.View.MatchId, current.View.ViewerId))
                        NinetyNineSnapshot = new NinetyNineSnapshot(applied, ninetyNine);
                    else return false;
                    break;
                case CommandTypes.ScopaApply when ScopaSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<ScopaView>(reply, current.View) is { } scopa && A(scopa.MatchId, scopa.ViewerId, current.View.MatchId, current.View.ViewerId))
                        ScopaSnapshot = new ScopaSnapshot(applied, scopa);
                    else return false;
                    break;
                case CommandTypes.EstimationApply when EstimationSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<EstimationView>(reply, current.View) is { } estimation && A(estimation.MatchId, estimation.ViewerId, current.View.MatchId, current.View.ViewerId))
                        EstimationSnapshot = new EstimationSnapshot(applied, estimation);
                    else return false;
                    break;
                case CommandTypes.MilleBornesApply when MilleBornesSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<MilleBornesView>(reply, current.View) is { } milleBornes && A(milleBornes.MatchId, milleBornes.ViewerId, current.View.MatchId, current.View.ViewerId))
                        MilleBornesSnapshot = new MilleBornesSnapshot(applied, milleBornes);
                    else return false;
                    break;
                case CommandTypes.FarkleApply when FarkleSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<FarkleView>(reply, current.View) is { } farkle && A(farkle.MatchId, farkle.ViewerId, current.View.MatchId, current.View.ViewerId))
                        FarkleSnapshot = new FarkleSnapshot(applied, farkle);
                    else return false;
                    break;
                case CommandTypes.SplendorApply when SplendorSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<SplendorView>(reply, current.View) is { } splendor && A(splendor.MatchId, splendor.ViewerId, current.View.MatchId, current.View.ViewerId))
                        SplendorSnapshot = new SplendorSnapshot(applied, splendor);
                    else return false;
                    break;
                case CommandTypes.JackarooApply when JackarooSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<JackarooView>(reply, current.View) is { } jackaroo && A(jackaroo.MatchId, jackaroo.ViewerId, current.View.MatchId, current.View.ViewerId))
                        JackarooSnapshot = new JackarooSnapshot(applied, jackaroo);
                    else return false;
                    break;
                case CommandTypes.BackgammonApply when BackgammonSnapshot is { } current && A(current.Version, current.View.MatchId, current.View.ViewerId, out var applied):
                    if (MergeReply<BackgammonView>(reply, current.View) is { } backgammon && A(backgammon.MatchId, backgammon.ViewerId, current.View.MatchId, current.View.ViewerId))
                        BackgammonSnapshot = new BackgammonSnapshot(applied, backgammon);
                    else return false;
                    break;
                default: return false;
            }
            return true;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or NotSupportedException or FormatException)
        { return false; }
    }

    static T? MergeReply<T>(JsonElement payload, T current) where T : class
    {
        if (JsonNode.Parse(payload.GetRawText()) is not JsonObject reply) return null;
        if (reply["rows"] is JsonArray rows && JsonSerializer.SerializeToNode(current, JsonSerializerOptions.Web)?["rows"] is JsonArray authoritative)
        {
            var cells = authoritative.OfType<JsonObject>().Where(static r => r["row"] is not null)
                .GroupBy(static r => r["row"]!.ToJsonString()).ToDictionary(static g => g.Key, g => g.Last());
            foreach (var row in rows.OfType<JsonObject>())
            {
                if (row["row"] is not { } key || !cells.TryGetValue(key.ToJsonString(), out var cell)) continue;
                foreach (var metric in new[] { "combatStat", "paceStat", "pressStat" })
                {
                    if (row[metric] is not null) continue;
                    var value = cell[metric]; if (value is not null) row[metric] = value.DeepClone();
                }
            }
        }
        return reply.Deserialize<T>(JsonSerializerOptions.Web);
    }

    void RaiseChanged() => Changed?.Invoke();

    static void PublishOutage(ConnectionOutageMeasurement? measurement)
    {
        if (measurement is null) return;
        try { ReconnectObserved?.Invoke(measurement); } catch { }
    }

    async Task ChessClockLoopAsync()
    {
        while (!_disposed && !_lifetime.IsCancellationRequested)
        {
            var local = ChessSnapshot; var remote = local;
            if (local is not { } current || ConnectionWeak || PendingCommand is not null) await Task.Delay(ChessTimedPolicy.LocalClockInterval, _lifetime.Token).ConfigureAwait(false);
            else await this.A(async (_) =>
            {
                remote ??= await A((c) => new ChessStateRequest(current.View.MatchId, c), static r => r.Snapshot, static c => new ChessStateRequest(c.CommandId)).ConfigureAwait(false);
                var page = await A((c) => new ChessTimedAdvanceRequest(remote!.View.MatchId, remote.View.ViewerId, remote.Version, c, SyncBudget: BoardGame.MaximumClockCatchUp), static r => r.StatusPayload, static c => new ChessStateRequest(c.CommandId)).ConfigureAwait(false);
                if (page is not null && A(current.Version, remote!.View.MatchId, remote.View.ViewerId, out var expected)) MergeReply<ChessView>(page.Value, remote.View);
                return true;
            }, _lifetime.Token).ConfigureAwait(false);
            await Task.Delay(page_delay(ChessSnapshot), _lifetime.Token).ConfigureAwait(false);
        }
        static TimeSpan page_delay(ChessSnapshot? snapshot) => snapshot?.View.TakebackPending is false && snapshot.View.PromotionPending is false && snapshot.View.Deadline is null ? TimeSpan.FromSeconds(30) : ChessTimedPolicy.LocalClockInterval;
    }

    /// <summary>Disposes transport and lifetime.</summary>
    public async ValueTask DisposeAsync()
    {
        if (_disposed) return;
        _disposed = true;
        PublishOutage(_outage.Observe(false, false));
        _transport.StateChanged -= OnTransportStateChanged;
        if (_transport is IPlatformChangeSource source) source.ServerChanged -= OnServerChanged;
        await _lifetime.CancelAsync().ConfigureAwait(false);
        if (_polling is not null) await _polling.ConfigureAwait(false);
        if (_probing is not null) await _probing.ConfigureAwait(false);
        await _gate.WaitAsync().ConfigureAwait(false);
        try { await _transport.DisposeAsync().ConfigureAwait(false); ConnectionState = SessionConnectionState.Disconnected; }
        finally { _gate.Release(); _lifetime.Dispose(); }
    }

    /// <summary>The last authenticated eliminated-role separate read; not product queue state.</summary>
    public Guid? ObservingEliminatedMatchId => _eliminatedObservation;

    /// <summary>Reads a server-marked eliminated-role match and suppresses queue flood.</summary>
    public Task ObserveEliminatedMatchAsync(Guid match, string rules, CancellationToken ct = default) =>
        A((c) => _A(match, rules, null, c), ct);

    /// <summary>Stops only the separate eliminated-role read; active queue and seats remain independent.</summary>
    public Task LeaveEliminatedObservationAsync(CancellationToken ct = default) => A(K, ct);

    async Task ObserveMatchLoopAsync(CancellationToken token)
    {
        while (!_disposed)
        {
            if (Interlocked.Exchange(ref _proactiveApprovalStateRequested, 0) != 0)
                try { await _A().ConfigureAwait(false); } catch (ApprovalCompatibilityException ex) { _approvalValidationError = ex.Message; }
            if (Interlocked.Exchange(ref _proactiveStatisticsStateRequested, 0) != 0)
                try { await _B().ConfigureAwait(false); } catch (StatisticalCompatibilityException ex) { _statisticsValidationError = ex.Message; }
            if (!CanReadMatchOnly || Snapshot is not null || ChessSnapshot is not null || RaceSnapshot is not null || JackarooSnapshot is not null || NinetyNineSnapshot is not null || ScopaSnapshot is not null || EstimationSnapshot is not null || MilleBornesSnapshot is not null || SplendorSnapshot is not null || FarkleSnapshot is not null || BackgammonSnapshot is not null) { await Task.Delay(200, token).ConfigureAwait(false); continue; }
            var match = _matchId!.Value;
            try {
                var state = await this.A((c) => new MatchStateRequest(match, c), static r => r.Snapshot, static c => new MatchStateRequest(c.CommandId)).ConfigureAwait(false);
                if (state is { View.Operation: OperationStatus.Active, MatchId: var returned } && returned == match && CanReadMatchOnly && _matchId == match) A(state, true);
            } catch (ApprovalCompatibilityException ex) { _approvalValidationError = ex.Message; }
            catch (StatisticalCompatibilityException ex) { _statisticsValidationError = ex.Message; }
            catch (Alsatix.Contracts.ProtocolCompatibilityException) { }
            catch (ObjectDisposedException) { }
            catch (Exception ex) when (SessionNetworkFailure.Follow(_transport, ex)) { }
            await Task.Delay(5000, token).ConfigureAwait(false);
        }
    }

    async Task<EliminatedView> ReadEliminatedAsync(Guid match, string rules, TableMatchBinding? binding, CancellationToken token)
    {
        if (_disposed || match == Guid.Empty) throw new InvalidOperationException(Ex.MatchView());
        var option = rules switch { AlsatixRules.Identifier => 0, AlsatixRules.NinetyNineIdentifier => 18, _ => (int?)null };
        if (option is null) throw new InvalidOperationException(Ex.RuleRequired());
        var raw = await A((c) => new EliminatedObservationRequest(match, option.Value, c, TableBinding: binding), static r => new EliminatedView(r.Snapshot, r.NinetyNine), static c => new EliminatedObservationRequest(c.CommandId, 0)).ConfigureAwait(false);
        try
        {
            if (raw.Domino is { View: { Visibility: VisibilityContract.Observer or VisibilityContract.PublicProjection } d } dominoSnapshot &&
                d.MatchId == match && d.ReadOnly && d.ActorInviteId is null && d.ActorId is null && d.ActionPayload is null &&
                !d.YourTurn && !d.CanHint && d.Hint is null && ddt(d) &&
                d.Players is [var a, var b] && a.InviteId == d.ViewerInviteId && a.Card == d.ViewerCard && !a.IsSelf &&
                b.InviteId == d.ActorInviteId && b.Card == d.ActorCard && b.IsSelf && b.Card is not null &&
                dominoSnapshot.Version == raw.Version)
                return new EliminatedView(dominoSnapshot, null);
            if (raw.NinetyNine is { View: { Visibility: VisibilityContract.Observer or VisibilityContract.PublicProjection } n99 } nnSnapshot &&
                n99.MatchId == match && n99.ReadOnly && n99.ActorInviteId is null && n99.ActorId is null &&
                n99.ActionPayload is null && !n99.YourTurn && !n99.CanCommand &&
                n99.Players is [var x, var y] && x.DemandCard is null && y.IsSelf &&
                n099(n99) && n99.EliminationOrder.Count == 2 && n99.Eliminated.Count == 1 &&
                nnSnapshot.Version == raw.Version)
                return new EliminatedView(null, nnSnapshot);
        }
        catch (Alsatix.Contracts.ProtocolCompatibilityException) { throw; }
        catch (Exception ex) { throw new Alsatix.Contracts.ProtocolCompatibilityException(Ex.MatchView(), ex); }
        throw new Alsatix.Contracts.ProtocolCompatibilityException(Ex.MatchView());
    }

    void ApplyEliminated(EliminatedView view)
    {
        C();
        Snapshot = view.Domino;
        NinetyNineSnapshot = view.NinetyNine;
    }

    /// <summary>Whether authenticated foreground identity+current-match recovery is in flight.</summary>
    public bool IsRecoveringFromInterruption { get; private set; }

    /// <summary>Invoked by the coordinator for every suspected interruption.</summary>
    public void Interrupted()
    {
        if (_disposed) return;
        Interlocked.Increment(ref _interruption);
        IsRecoveringFromInterruption = true;
        RaiseChanged();
    }

    /// <summary>Rebinds the explicit new connection to PlayerId+current MatchId and derives all realtime transport flags from authoritative state.</summary>
    public async Task RecoverFromInterruptionAsync(CancellationToken cancellationToken = default, string? diagnosticCorrelation = null)
    {
        var trace = diagnosticCorrelation ?? Guid.NewGuid().ToString("N");
        var attempt = 0;
        Interlocked.Exchange(ref _connectionCheckRequested, 1);
        var generation = Interlocked.Read(in _interruption);
        using var work = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _lifetime.Token);
        while (!_disposed && generation == Interlocked.Read(in _interruption))
        {
            work.Token.ThrowIfCancellationRequested();
            var started = Stopwatch.GetTimestamp();
            attempt++;
            var outcome = "StillRecovering"; Exception? failure = null;
            try
            {
                await ConnectAsync(work.Token).ConfigureAwait(false);
                if (work.IsCancellationRequested || generation != Interlocked.Read(in _interruption)) return;
                if (PendingCommand is null && ConnectionState == SessionConnectionState.Connected)
                { outcome = "Recovered"; IsRecoveringFromInterruption = false; RaiseChanged(); return; }
                outcome = "NotConnected";
            }
            catch (OperationCanceledException ex) when (work.IsCancellationRequested) { failure = ex; outcome = "Cancelled"; throw; }
            catch (AccountSessionExpiredException ex) { failure = ex; outcome = "SessionExpired"; A(generation); throw; }
            catch (InvalidOperationException ex) when (ex.Message == Ex.PlatformUnavailable()) { failure = ex; outcome = Ex.PlatformUnavailable(); A(generation); throw; }
            catch (Exception ex) { failure = ex; outcome = "Failed"; }
            finally
            {
                var classified = failure is null ? null : NetworkFailure.Classify(failure, work.IsCancellationRequested);
                ClientDiagnostics.Record("client.session", "attempt", "interruption", trace, ("attempt", attempt), ("outcome", outcome), ("connection", ConnectionState), ("durationMs", (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds), ("networkKind", classified?.Kind), ("networkStage", classified?.Stage), ("failureType", failure?.GetType().FullName));
            }
            await Task.Delay(TimeSpan.FromSeconds(2), work.Token).ConfigureAwait(false);
        }
    }

    /// <summary>Whether action-bound transport checks are reporting connection weakness.</summary>
    public bool ConnectionWeak { get; private set; }

    /// <summary>Starts one background probe when the platform exposes a manual dependency boundary.</summary>
    public void WatchLink(TimeSpan interval)
    {
        if (interval <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(interval));
        if (_disposed || _probing is not null) return;
        _probing = A(interval);
    }
}
