/*
 * Refreshes the client's view of its current game with one round-trip to the server. An eliminated
 * player's observation and spectator mode each go to their own refresh routine. Otherwise the
 * match id and the queue's rules version pick one per-game hub call. Each game branch fetches a
 * typed snapshot, drops it if it is null or belongs to another match, and keeps it only when it is
 * not stale next to the stored one. An accepted snapshot replaces the stored one, the branch
 * resets other game snapshot properties and calls RaiseChanged; a rejected fetch changes nothing
 * and raises nothing.
 */
using System.Net.Http.Json;

using Microsoft.AspNetCore.SignalR.Client;

using Alsatix.Contracts;

using Alsatix.Localization;



namespace Alsatix.Client;



/// <summary>Une session de jeu sur la plateforme MVP.</summary>

public sealed partial class PlatformSession : IAsyncDisposable

{

    /// <summary>
    /// Polls once per call, so callers set the cadence. The session states are checked in priority
    /// order: an eliminated observation wins even when spectating or a match id is also set. With
    /// none of the three set, the method returns without contacting the server.
    /// </summary>
    public async Task RefreshAsync(CancellationToken token = default)
    {
        if (_eliminatedObservation is not null)
        {
            await RefreshEliminatedObservationAsync(token).ConfigureAwait(false);
        }
        else if (IsSpectating)
        {
            // Spectating is checked before the match id, so a session that is spectating never
            // takes the per-game branches below, even with a match id set.
            await PollSpectatorSnapshotAsync(token).ConfigureAwait(false);
        }
        else if (_matchId is { } m)
        {
            // The rules checks run in this order and the first one that matches wins, so a rules
            // version accepted by more than one check goes to the earlier game. A null Queue or
            // Preferences passes null into every check. Chess is matched by exact equality with
            // its Version rather than a Supports call, and a version matched by no check falls
            // through to the domino snapshot at the end.
            if (BackgammonRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // The match id was copied into m before this await, so the reply is checked
                // against the match this call asked for, even if the session's match id changes
                // while the call is pending. ConfigureAwait(false) lets the rest of the method,
                // RaiseChanged included, continue off the caller's synchronization context.
                var snap = await _transport.InvokeAsync<BackgammonSnapshot>(HubMethods.GetBackgammon, [m], token).ConfigureAwait(false);
                // A null reply, or one whose view names a different match, is ignored outright:
                // the stored snapshot stays as it is and no change is raised.
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = BackgammonSnapshot;
                    // Accept when nothing is stored, when the stored snapshot is for another
                    // match, or when the reply is not older. An equal version counts only if the
                    // player list differs element by element. Worked cases with stored version 5:
                    // reply 6 is accepted; reply 4 is rejected; reply 5 with the same players is
                    // rejected; reply 5 with a changed player list is accepted.
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        // The snapshot is assigned and the other game snapshots are nulled before
                        // listeners are told, so a leftover snapshot from an earlier game is not
                        // read next to this one.
                        BackgammonSnapshot = snap;
                        Snapshot = null;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        JackarooSnapshot = null;
                        NinetyNineSnapshot = null;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        MilleBornesSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        // Raised once, after every property is set, so handlers see the complete
                        // new state rather than a half-updated one.
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineFarkleRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // Same fetch, match-check and staleness rule as the backgammon branch, applied to
                // the Farkle hub method and property.
                var snap = await _transport.InvokeAsync<FarkleSnapshot>(HubMethods.GetFarkle, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = FarkleSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        // The Farkle snapshot is set first, then the other game properties are
                        // reset in their own order, and the notification comes last.
                        FarkleSnapshot = snap;
                        SplendorSnapshot = null;
                        NinetyNineSnapshot = null;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        MilleBornesSnapshot = null;
                        Snapshot = null;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        BackgammonSnapshot = null;
                        JackarooSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineSplendorRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // Splendor follows the same pattern; only the hub method, the snapshot type and
                // the stored property change.
                var snap = await _transport.InvokeAsync<SplendorSnapshot>(HubMethods.GetSplendor, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = SplendorSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        SplendorSnapshot = snap;
                        FarkleSnapshot = null;
                        NinetyNineSnapshot = null;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        MilleBornesSnapshot = null;
                        Snapshot = null;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        BackgammonSnapshot = null;
                        JackarooSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineMilleBornesRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // Mille Bornes uses the same pattern with its own hub method and property.
                var snap = await _transport.InvokeAsync<MilleBornesSnapshot>(HubMethods.GetMilleBornes, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = MilleBornesSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        MilleBornesSnapshot = snap;
                        NinetyNineSnapshot = null;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        Snapshot = null;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        BackgammonSnapshot = null;
                        JackarooSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineNinetyNineRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // Ninety-Nine uses the same pattern with its own hub method and property.
                var snap = await _transport.InvokeAsync<NinetyNineSnapshot>(HubMethods.GetNinetyNine, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = NinetyNineSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        NinetyNineSnapshot = snap;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        MilleBornesSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        Snapshot = null;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        BackgammonSnapshot = null;
                        JackarooSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineScopaRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // Scopa uses the same pattern with its own hub method and property.
                var snap = await _transport.InvokeAsync<ScopaSnapshot>(HubMethods.GetScopa, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = ScopaSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        ScopaSnapshot = snap;
                        EstimationSnapshot = null;
                        NinetyNineSnapshot = null;
                        MilleBornesSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        Snapshot = null;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        BackgammonSnapshot = null;
                        JackarooSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineEstimationRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // Estimation uses the same pattern with its own hub method and property.
                var snap = await _transport.InvokeAsync<EstimationSnapshot>(HubMethods.GetEstimation, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = EstimationSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        EstimationSnapshot = snap;
                        ScopaSnapshot = null;
                        NinetyNineSnapshot = null;
                        MilleBornesSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        Snapshot = null;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        BackgammonSnapshot = null;
                        JackarooSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineJackarooRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // Jackaroo uses the same pattern with its own hub method and property.
                var snap = await _transport.InvokeAsync<JackarooSnapshot>(HubMethods.GetJackaroo, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = JackarooSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        JackarooSnapshot = snap;
                        NinetyNineSnapshot = null;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        MilleBornesSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        Snapshot = null;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        BackgammonSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineInvestigationRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // The investigation branch fetches and validates exactly like the others, but
                // resets state through ClearSnapshots instead of nulling each property by hand.
                var snap = await _transport.InvokeAsync<InvestigationSnapshot>(HubMethods.GetInvestigation, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = InvestigationSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        // ClearSnapshots runs before the assignment, so whatever it resets cannot
                        // overwrite the snapshot that was just accepted.
                        ClearSnapshots();
                        InvestigationSnapshot = snap;
                        RaiseChanged();
                    }
                }
            }
            else if (OnlineRaceRules.Supports(Queue?.Preferences?.RulesVersion))
            {
                // The race branch is tested after every Supports check above it, so a rules
                // version that an earlier check also accepts never reaches it.
                var snap = await _transport.InvokeAsync<RaceSnapshot>(HubMethods.GetRace, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    // The stored race snapshot is the baseline for the staleness test; when it is
                    // null or for another match, the reply is taken without comparing versions.
                    var current = RaceSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        RaceSnapshot = snap;
                        Snapshot = null;
                        ChessSnapshot = null;
                        JackarooSnapshot = null;
                        NinetyNineSnapshot = null;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        MilleBornesSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        BackgammonSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else if (Queue?.Preferences?.RulesVersion == OnlineChessRules.Version)
            {
                // Chess is selected only when the rules version equals OnlineChessRules.Version
                // exactly, and only after every Supports check above has failed.
                var snap = await _transport.InvokeAsync<ChessSnapshot>(HubMethods.GetChess, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = ChessSnapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        // The chess snapshot is stored and the other game snapshots are nulled
                        // before the single change notification.
                        ChessSnapshot = snap;
                        JackarooSnapshot = null;
                        NinetyNineSnapshot = null;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        MilleBornesSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        BackgammonSnapshot = null;
                        Snapshot = null;
                        RaceSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
            else
            {
                // Fallback for any rules version that no branch above matched, including a null
                // one. It asks for the domino snapshot through the general GetSnapshot hub method.
                var snap = await _transport.InvokeAsync<DominoSnapshot>(HubMethods.GetSnapshot, [m], token).ConfigureAwait(false);
                if (snap is not null && snap.View.MatchId == m)
                {
                    var current = Snapshot;
                    if (current is null || current.View.MatchId != m
                        || (current.Version <= snap.Version && (current.Version != snap.Version || !current.View.Players.SequenceEqual(snap.View.Players))))
                    {
                        // Domino state lives in the unqualified Snapshot property. The other game
                        // snapshots are nulled after it is set, as in the branches above.
                        Snapshot = snap;
                        ChessSnapshot = null;
                        RaceSnapshot = null;
                        JackarooSnapshot = null;
                        NinetyNineSnapshot = null;
                        ScopaSnapshot = null;
                        EstimationSnapshot = null;
                        MilleBornesSnapshot = null;
                        SplendorSnapshot = null;
                        FarkleSnapshot = null;
                        BackgammonSnapshot = null;
                        RaiseChanged();
                    }
                }
            }
        }

    }
}
