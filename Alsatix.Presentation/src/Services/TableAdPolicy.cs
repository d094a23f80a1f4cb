/*
 * Decides whether the billboard may play by finding the game snapshot whose match id equals the
 * bound table's. It then asks whether the viewer is the one who must act there. Snapshots are
 * tried in a fixed order and the first match decides. With no binding, or no snapshot for the
 * bound match, ads are allowed.
 */
using System.Linq;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Whether the ordinary billboard may play when a viewer is already at the bound table.
/// Ads may play while someone else is on the move; when the viewer must act at their own game
/// they yield.</summary>
public static class TableAdPolicy
{
    public static bool ViewerMayWatch(PlatformSession session)
    {
        if (session.TableBinding is not { } binding)
        {
            return true;
        }

        var match = binding.MatchId;
        var viewer = binding.ViewerId;
        // While its status equals qa.aua.Q(), Mille Bornes blocks ads in two cases: it is the
        // viewer's turn, or the viewer's seat is among the reaction's responders and has not yet
        // passed. An unknown seat or no reaction counts as nothing pending.
        if (session.MilleBornesSnapshot?.View is { } mb && mb.MatchId == match)
        {
            var mine = mb.Players.FirstOrDefault(p => p.ParticipantId == viewer)?.SeatIndex;
            return mb.Status != qa.aua.Q() ||
                   (mb.TurnPlayerId != viewer &&
                    (mine is not { } seat || mb.Reaction is not { } reaction ||
                     !reaction.Responders.Contains(seat) || reaction.Passed.Contains(seat)));
        }
        if (session.ChessSnapshot?.View is { } chess && chess.MatchId == match)
        {
            // Chess has no turn player id, so the side to move is compared with the viewer's side.
            return chess.Status != qa.aua.Q() || chess.Turn != chess.ViewerSide;
        }
        if (session.Snapshot?.View is { } domino && domino.MatchId == match)
        {
            return domino.Status != qa.aua.Q() || domino.TurnPlayerId != viewer;
        }
        if (session.RaceSnapshot?.View is { } race && race.MatchId == match)
        {
            return race.Status != qa.aua.Q() || race.TurnPlayerId != viewer;
        }
        if (session.BackgammonSnapshot?.View is { } backgammon && backgammon.MatchId == match)
        {
            return backgammon.Status != qa.aua.Q() || backgammon.TurnPlayerId != viewer;
        }
        if (session.JackarooSnapshot?.View is { } jackaroo && jackaroo.MatchId == match)
        {
            return jackaroo.Status != qa.aua.Q() || jackaroo.TurnPlayerId != viewer;
        }
        if (session.NinetyNineSnapshot?.View is { } ninetyNine && ninetyNine.MatchId == match)
        {
            return ninetyNine.Status != qa.aua.Q() || ninetyNine.TurnPlayerId != viewer;
        }
        if (session.ScopaSnapshot?.View is { } scopa && scopa.MatchId == match)
        {
            return scopa.Status != qa.aua.Q() || scopa.TurnPlayerId != viewer;
        }
        if (session.EstimationSnapshot?.View is { } estimation && estimation.MatchId == match)
        {
            return estimation.Status != qa.aua.Q() || estimation.TurnPlayerId != viewer;
        }
        if (session.InvestigationSnapshot?.View is { } investigation && investigation.MatchId == match)
        {
            return investigation.Status != qa.aua.Q() || investigation.TurnPlayerId != viewer;
        }
        if (session.SplendorSnapshot?.View is { } splendor && splendor.MatchId == match)
        {
            return splendor.Status != qa.aua.Q() || splendor.TurnPlayerId != viewer;
        }
        // Farkle is the last check and is written as one expression, so a missing snapshot or one
        // for another match also returns true.
        return session.FarkleSnapshot?.View is not { } farkle || farkle.MatchId != match ||
               farkle.Status != qa.aua.Q() || farkle.TurnPlayerId != viewer;
    }
}
