/*
 * Logs Domino state changes through ClientDiagnostics. Observe writes one record for every
 * received state; when the previous state belongs to the same match, it also checks that the newly
 * listed actions follow on without gaps and writes one record per new action. Seat turns
 * participant ids into seat indices, and Reason limits trace reasons to a fixed set.
 */
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Domino lifecycle trace. Each record holds only the match identity, version, sequence numbers, seats and a
/// state summary; no UI text or player speech.
/// </summary>
public static class DominoTurnDiagnostics
{
    /// <summary>
    /// Yields null when the id is null or matches no seated player.
    /// </summary>
    public static int? Seat(DominoView view, Guid? player) => view.Players.FirstOrDefault(p => p.ParticipantId == player)?.SeatIndex;

    public static void Observe(DominoView? before, DominoView after, long version, bool online, bool spectator, bool animate)
    {
        ClientDiagnostics.Record("domino", "domino.state.received", "state object received", after.MatchId.ToString("N"),
            ("version", version), ("round", after.RoundNumber), ("rules", after.RulesVersion), ("sequence", after.ActionSequence),
            ("before_actions", before?.ActionSequence), ("turn_seat", Seat(after, after.TurnPlayerId)), ("status", after.Status),
            ("online", online), ("spectator", spectator), ("animate", animate), ("board", after.Board.Count), ("stock", after.StockCount));
        // Actions can only be compared against an earlier state of the same match; otherwise only
        // the state record above is written.
        if (before is null || before.MatchId != after.MatchId) return;
        var actions = (after.LastActions ?? []).Where(a => a.Sequence > before.ActionSequence).OrderBy(a => a.Sequence).ToArray();
        // New actions must fill the gap exactly, e.g. before 5 and after 8 needs sequences 6, 7,
        // 8; a falling sequence also fails.
        bool contiguous = after.ActionSequence >= before.ActionSequence && actions.Length == after.ActionSequence - before.ActionSequence
            && actions.Select((a, i) => a.Sequence == before.ActionSequence + i + 1L).All(x => x);
        if (!contiguous) ClientDiagnostics.Record("domino", "domino.action.sequence", "non-contiguous action log", after.MatchId.ToString("N"),
            ("before", before.ActionSequence), ("after", after.ActionSequence), ("actions", actions.Length));
        // At most 64 new actions are recorded per state.
        foreach (DominoLastAction action in actions.Take(64))
        {
            DominoPlayerView? player = after.Players.FirstOrDefault(p => p.ParticipantId == action.PlayerId);
            DominoTurnTrace? trace = action.TurnTrace;
            // trace_matched_action is null for Ready actions or a missing trace; otherwise it is
            // true when the turn before belonged to the acting player.
            ClientDiagnostics.Record("domino", "domino.turn.authority", "state object received", after.MatchId.ToString("N"),
                ("version", version), ("sequence", action.Sequence), ("kind", action.Kind), ("seat", player?.SeatIndex),
                ("bot", player?.IsBot), ("turn_before", Seat(after, trace?.Before)), ("turn_after", Seat(after, trace?.After)),
                ("source", trace?.Source.ToString() ?? "legacy_state"),
                ("reason", Reason(trace?.Reason)),
                ("trace_matched_action", trace is not null && action.Kind != DominoActionKind.Ready ? trace.Before == action.PlayerId : (bool?)null),
                ("sequence_contiguous", contiguous));
        }
    }

    /// <summary>
    /// Null or unknown reasons are recorded as "legacy_state".
    /// </summary>
    private static string Reason(string? reason) => reason is "completed_move" or "action_starts_or_expires" or "passed_by_deal"
        or "autopass_by_deal" or "action_finishes" or "action_timeout" ? reason : "legacy_state";
}
