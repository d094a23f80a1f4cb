/*
 * Decides whether the viewer bound to a table may watch now: it finds the snapshot whose match id
 * equals the binding's and blocks only when that match is active and waits on the viewer. Mille
 * Bornes and chess get their own checks; other games share status and turn-player fields.
 */
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

public static class TableAdPolicy
{
	public static bool ViewerMayWatch(PlatformSession session)
	{
		// Without a table binding, watching is always allowed.
		if (session.TableBinding is not { } binding) return true;
		var match = binding.MatchId;
		var viewer = binding.ViewerId;
		if (session.MilleBornesSnapshot?.View is { } mille && mille.MatchId == match)
		{
			var seat = mille.Players.FirstOrDefault(item => item.ParticipantId == viewer)?.SeatIndex;
			// Since && binds tighter than ||, an inactive match alone allows watching. Example:
			// active, another player's turn, viewer seat 2 among responders [1,2] without passing
			// gives false.
			return mille.Status != MatchStatus.Active.ToString() || mille.TurnPlayerId != viewer
				&& (seat is null || mille.Reaction is not { Responders: var responders } || !responders.Contains((int)seat) || mille.Reaction.Passed.Contains((int)seat));
		}
		// Chess compares the side to move with the viewer's side, not player ids.
		if (session.ChessSnapshot?.View is { } chess && chess.MatchId == match) return chess.Status != MatchStatus.Active.ToString() || chess.Turn != chess.ViewerSide;
		(string Status, Guid? TurnPlayerId)? turn = session.Snapshot?.View is { MatchId: var ko } okey && ko == match ? (okey.Status, okey.TurnPlayerId) :
			session.RaceSnapshot?.View is { MatchId: var rm } race && rm == match ? (race.Status, race.TurnPlayerId) :
			session.BackgammonSnapshot?.View is { MatchId: var bm } backgammon && bm == match ? (backgammon.Status, backgammon.TurnPlayerId) :
			session.JackarooSnapshot?.View is { MatchId: var jm } jackaroo && jm == match ? (jackaroo.Status, jackaroo.TurnPlayerId) :
			session.NinetyNineSnapshot?.View is { MatchId: var nm } ninety && nm == match ? (ninety.Status, ninety.TurnPlayerId) :
			session.ScopaSnapshot?.View is { MatchId: var sm } scopa && sm == match ? (scopa.Status, scopa.TurnPlayerId) :
			session.EstimationSnapshot?.View is { MatchId: var em } estimation && em == match ? (estimation.Status, estimation.TurnPlayerId) :
			session.InvestigationSnapshot?.View is { MatchId: var im } investigation && im == match ? (investigation.Status, investigation.TurnPlayerId) :
			session.SplendorSnapshot?.View is { MatchId: var spm } splendor && spm == match ? (splendor.Status, splendor.TurnPlayerId) :
			session.FarkleSnapshot?.View is { MatchId: var frm } farkle && frm == match ? (farkle.Status, farkle.TurnPlayerId) :
			null;
		// No matching snapshot, or a null status or turn player, allows watching.
		return turn is not ({ } status, { } turnPlayer) || status != MatchStatus.Active.ToString() || turnPlayer != viewer;
	}
}
