/*
 * Keeps a client-side view of one player's queue ticket, match snapshots and connection health,
 * driven by transport state events and short server change strings. Queue results decide which
 * match the per-game snapshots belong to and clear them when the ticket or match changes. Server
 * change strings are mapped to events and to interlocked request flags, and a semaphore wakes
 * background refresh work that reads those flags. Accepted command replies are merged into the
 * matching game snapshot only when they follow the current version. Interruption recovery, the
 * link probe and disposal share the lifetime token, the gate and the interruption counter.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>Thread-safe client snapshot over a versioned platform command transport.</summary>
public sealed partial class PlatformSession : IAsyncDisposable
{
    void ApplyQueue(QueueResult result)
    {
        // A result without a ticket changes nothing and raises no Changed event.
        var ticket = result.Ticket; if (ticket is null) return;
        var current = Queue;
        // A repeat or older revision of the ticket already held is ignored, but _ticketId is still
        // resynced to it; for example, holding revision 5 and receiving revision 4 or 5 returns
        // here.
        if (current is not null && current.TicketId == ticket.TicketId && current.Revision >= ticket.Revision)
        { _ticketId = current.TicketId; return; }
        // Queue still holds the previous ticket here, so this compares the incoming ticket with
        // both the remembered id and the ticket currently shown.
        var turnChanged = _ticketId != ticket.TicketId || Queue?.TicketId != ticket.TicketId;
        Queue = ticket; _ticketId = ticket.TicketId;
        // A join waiting on this same ticket is settled once the server reports that ticket.
        if (_pendingJoin?.TicketId == ticket.TicketId) _pendingJoin = null;
        // A ticket that names a match keeps the snapshots if that match is already bound, but
        // clears every game snapshot before switching to a different match id.
        if (ticket.MatchId is { } id) { if (_matchId != id) { Snapshot = null; ChessSnapshot = null; RaceSnapshot = null; JackarooSnapshot = null; NinetyNineSnapshot = null; ScopaSnapshot = null; EstimationSnapshot = null; MilleBornesSnapshot = null; SplendorSnapshot = null; FarkleSnapshot = null; BackgammonSnapshot = null; InvestigationSnapshot = null; } _matchId = id; }
        else if (turnChanged || ticket.Status is QueueTicketStatus.Cancelled or QueueTicketStatus.Expired)
        {
            // With no match on the ticket, snapshots and the bound match are dropped when the
            // ticket changed or has ended as cancelled or expired.
            Snapshot = null; ChessSnapshot = null; RaceSnapshot = null; JackarooSnapshot = null;
            NinetyNineSnapshot = null; ScopaSnapshot = null; EstimationSnapshot = null;
            MilleBornesSnapshot = null; SplendorSnapshot = null; FarkleSnapshot = null;
            BackgammonSnapshot = null; InvestigationSnapshot = null; _matchId = null;
        }
        RaiseChanged();
    }

    /// <summary>
    /// Maps one server change string to events, to request flags for background work, or to both;
    /// after disposal only the ticket branch's own guard stops it.
    /// </summary>
    void OnServerChanged(string change)
    {
        // A "ticket:" prefix has seven characters, so the remainder must parse as a non-empty
        // player guid; "ticket:" followed by an empty guid falls through and is dropped by the
        // filter below.
        if (!_disposed && change.StartsWith("ticket:", StringComparison.Ordinal) && Guid.TryParse(change.AsSpan(7), out var player) && player != Guid.Empty)
        { InvalidatePublicIdentity(player); return; }
        if (!_disposed && change == "official:changed") { OfficialChanged?.Invoke(); return; }
        if (!_disposed && change == "council:changed") { CouncilChanged?.Invoke(); return; }
        // A communication change raises its event and is then handled as a chat change, which
        // raises the same event again before returning.
        if (!_disposed && change == "communication:changed") { CommunicationChanged?.Invoke(); change = "chat:changed"; }
        if (!_disposed && change == "chat:changed") { CommunicationChanged?.Invoke(); return; }
        if (!_disposed && change == "team:changed") { TeamChanged?.Invoke(); return; }
        if (!_disposed && change == "growth:changed") { GrowthChanged?.Invoke(); return; }
        // Only the listed strings go on to set request flags; any unknown change string is ignored
        // here.
        if (_disposed || change is not ("chat:changed" or "gift:changed" or "team:changed" or "snapshot:changed")) return;
        // A full snapshot change also tells every section listener to reload.
        if (change == "snapshot:changed") { OfficialChanged?.Invoke(); CouncilChanged?.Invoke(); CommunicationChanged?.Invoke(); TeamChanged?.Invoke(); GrowthChanged?.Invoke(); }
        // Each flag is set to 1 rather than counted, so several changes before the worker runs
        // collapse into one request.
        if (change is "gift:changed" or "snapshot:changed") Interlocked.Exchange(ref _socialRequested, 1);
        if (change == "chat:changed") Interlocked.Exchange(ref _snapshotRequested, 1); else if (change != "gift:changed") Interlocked.Exchange(ref _refreshRequested, 1);
        // A full semaphore already holds a pending wake-up, so the overflow exception is swallowed
        // instead of passed to the caller.
        try { _refreshSignal.Release(); } catch (SemaphoreFullException) { }
    }

    /// <summary>Raises change notifications for the changed identity and refreshes the table when it is seated there.</summary>
    public void InvalidatePublicIdentity(Guid player)
    {
        // Identity listeners are always told, but the table refresh below is requested only when
        // that player holds a seat in the current binding.
        if (_disposed || player == Guid.Empty) return;
        PublicIdentityChanged?.Invoke(player);
        TeamChanged?.Invoke();
        if (TableBinding?.Players.Any(p => p.PlayerId == player) != true) return;
        CommunicationChanged?.Invoke();
        Interlocked.Exchange(ref _snapshotRequested, 1);
        try { _refreshSignal.Release(); } catch (SemaphoreFullException) { }
    }

    /// <summary>
    /// True only for a plain matched player: not observing an eliminated match, not spectating or
    /// about to spectate, bound to the match the matched ticket names, and with no command in
    /// flight.
    /// </summary>
    bool CanReadMatchOnly => _eliminatedObservation is null && !IsSpectating && _pendingSpectating is null && _matchId is not null && Queue?.Status == QueueTicketStatus.Matched && Queue.MatchId == _matchId && PendingCommand is null;

    /// <summary>Raised after a confirmed changed-event transport disconnect is measured.</summary>
    public static event Action<TimeSpan, bool>? ReconnectMeasured;
    /// <summary>Raised after an unavailable terminal episode and its authoritative origin outcome.</summary>
#pragma warning disable CA1003
    public static event Action<ConnectionOutageMeasurement>? ReconnectObserved;
#pragma warning restore CA1003

    /// <summary>
    /// Runs on each transport state change and updates outage tracking, reconnect timing, protocol
    /// validation and the published ConnectionState.
    /// </summary>
    void OnTransportStateChanged()
    {
        if (_disposed) return;
        var state = _transport.State;
        // The outage tracker sees every transition; a measurement comes back only when an episode
        // ends, and PublishOutage drops nulls.
        PublishOutage(_outage.Observe(state == SessionConnectionState.Reconnecting, state == SessionConnectionState.Connected));
        // The first Reconnecting transition starts the clock; later Reconnecting transitions keep
        // the original start time.
        if (state == SessionConnectionState.Reconnecting) _reconnectingSince ??= Stopwatch.GetTimestamp();
        else if (_reconnectingSince is { } since) { _reconnectingSince = null; try { ReconnectMeasured?.Invoke(Stopwatch.GetElapsedTime(since), state == SessionConnectionState.Connected); } catch { } }
        // Any state other than Connected forgets protocol validation and the communication and
        // chat versions, so they must be established again after reconnecting.
        if (state != SessionConnectionState.Connected) { _protocolValidated = false; _communicationVersion = null; _chatVersion = null; }
        // Each transition gets a new generation number, which is passed to the grace expiry
        // started just below.
        var generation = Interlocked.Increment(ref _reconnectGeneration);
        // Dropping from a published Connected state into Reconnecting with a positive grace leaves
        // ConnectionState unchanged and starts the grace expiry instead of reporting the drop.
        if (state == SessionConnectionState.Reconnecting && ConnectionState == SessionConnectionState.Connected && _reconnectGrace > TimeSpan.Zero)
        { _ = ExpireReconnectGraceAsync(generation); return; }
        ConnectionState = state == SessionConnectionState.Connected ? SessionConnectionState.Connected : state;
        // Reaching Connected is treated as a full snapshot change, so every section reloads and
        // refresh flags are set.
        if (state == SessionConnectionState.Connected) OnServerChanged("snapshot:changed");
        RaiseChanged();
    }

    /// <summary>
    /// Applies an accepted reply to the one game snapshot matching the command type, returning
    /// false whenever it cannot, so that snapshot stays as it was.
    /// </summary>
    bool TryApplyReply(CommandRequest pending, CommandResult result)
    {
        // Only accepted results that carry an object reply payload and a version are candidates.
        if (result is not { Outcome: CommandOutcome.Accepted, ReplyPayload: { ValueKind: JsonValueKind.Object } reply, Version: { } version })
            return false;
        try
        {
            switch (pending.CommandType)
            {
                // Each case needs an existing snapshot for that game and a result that Follows its
                // version and match, which yields the applied version used for the new snapshot.
                case CommandTypes.DominoApply when Snapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    // A merged view naming a different match or viewer is refused rather than
                    // stored under the current snapshot.
                    if (MergeReply<DominoView>(reply, current.View) is { } domino && SameMatchAndTeam(domino.MatchId, domino.ViewerId, current.View.MatchId, current.View.ViewerId))
                        Snapshot = new DominoSnapshot(applied, domino);
                    else return false;
                    break;
                case CommandTypes.ChessApply when ChessSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<ChessView>(reply, current.View) is { } chess && SameMatchAndTeam(chess.MatchId, chess.ViewerId, current.View.MatchId, current.View.ViewerId))
                        ChessSnapshot = new ChessSnapshot(applied, chess);
                    else return false;
                    break;
                case CommandTypes.RaceApply when RaceSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<RaceView>(reply, current.View) is { } race && SameMatchAndTeam(race.MatchId, race.ViewerId, current.View.MatchId, current.View.ViewerId))
                        RaceSnapshot = new RaceSnapshot(applied, race);
                    else return false;
                    break;
                case CommandTypes.NinetyNineApply when NinetyNineSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<NinetyNineView>(reply, current.View) is { } ninetyNine && SameMatchAndTeam(ninetyNine.MatchId, ninetyNine.ViewerId, current.View.MatchId, current.View.ViewerId))
                        NinetyNineSnapshot = new NinetyNineSnapshot(applied, ninetyNine);
                    else return false;
                    break;
                case CommandTypes.ScopaApply when ScopaSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<ScopaView>(reply, current.View) is { } scopa && SameMatchAndTeam(scopa.MatchId, scopa.ViewerId, current.View.MatchId, current.View.ViewerId))
                        ScopaSnapshot = new ScopaSnapshot(applied, scopa);
                    else return false;
                    break;
                case CommandTypes.EstimationApply when EstimationSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<EstimationView>(reply, current.View) is { } estimation && SameMatchAndTeam(estimation.MatchId, estimation.ViewerId, current.View.MatchId, current.View.ViewerId))
                        EstimationSnapshot = new EstimationSnapshot(applied, estimation);
                    else return false;
                    break;
                case CommandTypes.MilleBornesApply when MilleBornesSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<MilleBornesView>(reply, current.View) is { } milleBornes && SameMatchAndTeam(milleBornes.MatchId, milleBornes.ViewerId, current.View.MatchId, current.View.ViewerId))
                        MilleBornesSnapshot = new MilleBornesSnapshot(applied, milleBornes);
                    else return false;
                    break;
                case CommandTypes.FarkleApply when FarkleSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<FarkleView>(reply, current.View) is { } farkle && SameMatchAndTeam(farkle.MatchId, farkle.ViewerId, current.View.MatchId, current.View.ViewerId))
                        FarkleSnapshot = new FarkleSnapshot(applied, farkle);
                    else return false;
                    break;
                case CommandTypes.SplendorApply when SplendorSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<SplendorView>(reply, current.View) is { } splendor && SameMatchAndTeam(splendor.MatchId, splendor.ViewerId, current.View.MatchId, current.View.ViewerId))
                        SplendorSnapshot = new SplendorSnapshot(applied, splendor);
                    else return false;
                    break;
                case CommandTypes.JackarooApply when JackarooSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<JackarooView>(reply, current.View) is { } jackaroo && SameMatchAndTeam(jackaroo.MatchId, jackaroo.ViewerId, current.View.MatchId, current.View.ViewerId))
                        JackarooSnapshot = new JackarooSnapshot(applied, jackaroo);
                    else return false;
                    break;
                case CommandTypes.BackgammonApply when BackgammonSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<BackgammonView>(reply, current.View) is { } backgammon && SameMatchAndTeam(backgammon.MatchId, backgammon.ViewerId, current.View.MatchId, current.View.ViewerId))
                        BackgammonSnapshot = new BackgammonSnapshot(applied, backgammon);
                    else return false;
                    break;
                case CommandTypes.InvestigationApply when InvestigationSnapshot is { } current && Follows(result, current.Version, current.View.MatchId, out var applied):
                    if (MergeReply<InvestigationView>(reply, current.View) is { } investigation && SameMatchAndTeam(investigation.MatchId, investigation.ViewerId, current.View.MatchId, current.View.ViewerId))
                        InvestigationSnapshot = new InvestigationSnapshot(applied, investigation);
                    else return false;
                    break;
                // Any other command type, or a case whose guard failed, leaves all snapshots
                // unchanged.
                default: return false;
            }
            return true;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or NotSupportedException or FormatException)
        { return false; }
    }

    /// <summary>
    /// Turns a reply payload into a view, filling row statistics the reply leaves out from the
    /// current view; it returns null when the payload is not a JSON object.
    /// </summary>
    static T? MergeReply<T>(JsonElement payload, T current) where T : class
    {
        if (JsonNode.Parse(payload.GetRawText()) is not JsonObject reply) return null;
        // The merge runs only when both the reply and the serialized current view have a rows
        // array; otherwise the reply is deserialized as sent.
        if (reply["rows"] is JsonArray rows && JsonSerializer.SerializeToNode(current, JsonSerializerOptions.Web)?["rows"] is JsonArray authoritative)
        {
            // Current rows are keyed by the raw JSON of their row value, so 3 and "3" are
            // different keys, and the last row with a duplicate key wins.
            var cells = authoritative.OfType<JsonObject>().Where(static r => r["row"] is not null)
                .GroupBy(static r => r["row"]!.ToJsonString()).ToDictionary(static g => g.Key, g => g.Last());
            foreach (var row in rows.OfType<JsonObject>())
            {
                // Reply rows without a row value, or without a matching current row, are left as
                // sent.
                if (row["row"] is not { } key || !cells.TryGetValue(key.ToJsonString(), out var cell)) continue;
                foreach (var metric in new[] { "combatStat", "paceStat", "pressStat" })
                {
                    // A metric present in the reply is kept; a missing one or one sent as JSON
                    // null reads as null and is filled from the current row, so reply {"row":3}
                    // with current {"row":3,"paceStat":7} gets paceStat 7.
                    if (row[metric] is not null) continue;
                    // The value is cloned because a JsonNode can belong to only one parent, and
                    // the current row already owns it.
                    var value = cell[metric]; if (value is not null) row[metric] = value.DeepClone();
                }
            }
        }
        return reply.Deserialize<T>(JsonSerializerOptions.Web);
    }

    void RaiseChanged() => Changed?.Invoke();

    /// <summary>
    /// Null means no outage episode ended; listener exceptions are swallowed so publishing cannot
    /// fail the caller.
    /// </summary>
    static void PublishOutage(ConnectionOutageMeasurement? measurement)
    {
        if (measurement is null) return;
        try { ReconnectObserved?.Invoke(measurement); } catch { }
    }

    /// <summary>Disposes transport and lifetime.</summary>
    public async ValueTask DisposeAsync()
    {
        // A second call returns at once after the first has set the flag.
        if (_disposed) return;
        _disposed = true;
        // Observing neither reconnecting nor connected closes any open outage episode so it is
        // published before teardown.
        PublishOutage(_outage.Observe(false, false));
        _transport.StateChanged -= OnTransportStateChanged;
        if (_transport is IPlatformChangeSource source) source.ServerChanged -= OnServerChanged;
        // Cancelling the lifetime first lets the polling and probing loops finish, and they are
        // awaited before the transport goes away.
        await _lifetime.CancelAsync().ConfigureAwait(false);
        if (_polling is not null) await _polling.ConfigureAwait(false);
        if (_probing is not null) await _probing.ConfigureAwait(false);
        // Taking the gate waits for any operation holding it to finish before the transport is
        // disposed; the gate is released and the lifetime disposed even if disposal throws.
        await _gate.WaitAsync().ConfigureAwait(false);
        try { await _transport.DisposeAsync().ConfigureAwait(false); ConnectionState = SessionConnectionState.Disconnected; }
        finally { _gate.Release(); _lifetime.Dispose(); }
    }

    /// <summary>The last authenticated eliminated-role separate read; not product queue state.</summary>
    public Guid? ObservingEliminatedMatchId => _eliminatedObservation;

    /// <summary>Stops only the separate eliminated-role read; active queue and seats remain independent.</summary>
    public Task LeaveEliminatedObservationAsync(CancellationToken ct = default) => InvokeSessionOperationAsync(ClearEliminatedObservationAsync, ct);

    /// <summary>
    /// Clears every game snapshot, then shows only the domino and ninety-nine views carried by the
    /// eliminated read; all other games stay null.
    /// </summary>
    void ApplyEliminated(EliminatedView view)
    {
        ClearSnapshots();
        Snapshot = view.Domino;
        NinetyNineSnapshot = view.NinetyNine;
    }

    /// <summary>Whether authenticated foreground identity+current-match recovery is in flight.</summary>
    public bool IsRecoveringFromInterruption { get; private set; }

    /// <summary>Invoked by the coordinator for every suspected interruption.</summary>
    public void Interrupted()
    {
        if (_disposed) return;
        // Bumping the counter marks a new interruption, which makes any running recovery loop stop
        // at its next check.
        Interlocked.Increment(ref _interruption);
        IsRecoveringFromInterruption = true;
        RaiseChanged();
    }

    /// <summary>Rebinds the explicit new connection to PlayerId+current MatchId and derives all realtime transport flags from authoritative state.</summary>
    public async Task RecoverFromInterruptionAsync(CancellationToken cancellationToken = default, string? diagnosticCorrelation = null)
    {
        // Retries connection every two seconds until connected with no command pending, or until
        // cancelled, disposed or superseded by a newer interruption.
        var trace = diagnosticCorrelation ?? Guid.NewGuid().ToString("N");
        var attempt = 0;
        // Requests a connection check before the first attempt.
        Interlocked.Exchange(ref _connectionCheckRequested, 1);
        // Only the interruption current at entry is recovered here; a later Interrupted call ends
        // this loop without clearing IsRecoveringFromInterruption.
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
                await EnsureConnectedAsync(work.Token).ConfigureAwait(false);
                // Cancellation or a newer interruption during the connect ends the attempt
                // quietly, leaving the recovery flag for the newer call.
                if (work.IsCancellationRequested || generation != Interlocked.Read(in _interruption)) return;
                // A pending command or a state other than Connected counts as not yet recovered,
                // and the loop tries again.
                if (PendingCommand is null && ConnectionState == SessionConnectionState.Connected)
                { outcome = "Recovered"; IsRecoveringFromInterruption = false; RaiseChanged(); return; }
                outcome = "NotConnected";
            }
            catch (OperationCanceledException ex) when (work.IsCancellationRequested) { failure = ex; outcome = "Cancelled"; throw; }
            catch (AccountSessionExpiredException ex) { failure = ex; outcome = "SessionExpired"; EndInterruptionRecovery(generation); throw; }
            catch (InvalidOperationException ex) when (ex.Message == L.Errors_Network) { failure = ex; outcome = L.Errors_Network; EndInterruptionRecovery(generation); throw; }
            catch (Exception ex) { failure = ex; outcome = "Failed"; }
            finally
            {
                // Every attempt is recorded in the finally block with its outcome, connection
                // state, duration and failure classification, whether it succeeded, failed or
                // threw.
                var classified = failure is null ? null : NetworkFailure.Classify(failure, work.IsCancellationRequested);
                ClientDiagnostics.Record("client.session", "attempt", "interruption", trace, ("attempt", attempt), ("outcome", outcome), ("connection", ConnectionState), ("durationMs", (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds), ("networkKind", classified?.Kind), ("networkStage", classified?.Stage), ("failureType", failure?.GetType().FullName));
            }
            // Cancellation during the delay throws out of the method instead of starting another
            // attempt.
            await Task.Delay(TimeSpan.FromSeconds(2), work.Token).ConfigureAwait(false);
        }
    }

    /// <summary>Whether action-bound transport checks are reporting connection weakness.</summary>
    public bool ConnectionWeak { get; private set; }

    /// <summary>Starts one background probe when the platform exposes a manual dependency boundary.</summary>
    public void WatchLink(TimeSpan interval)
    {
        // A zero or negative interval throws even after disposal, before the other checks.
        if (interval <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(interval));
        // At most one probe runs; later calls, and calls after disposal, do nothing.
        if (_disposed || _probing is not null) return;
        _probing = RunHubHeartbeatAsync(interval);
    }
}
