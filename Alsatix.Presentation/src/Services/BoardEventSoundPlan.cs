/*
 * Chooses sound cues for board-game actions: LudoArrival picks at most one landing cue for a Ludo
 * move, and Backgammon compares two successive views and returns the steps for the newest action,
 * taking default lengths from BoardSoundCatalog.
 */
using Alsatix.Contracts;
namespace Alsatix.Presentation.Services;

/// <summary>Maps completed Race/Backgammon actions to bounded cues, independent of speech language.</summary>
public static class BoardEventSoundPlan {
	public static GameSound? LudoArrival(RaceLastActionView action, int playerCount, Alsatix.RaceGames.RaceGameKind kind,
		System.Collections.Generic.IReadOnlyList<int>? colours = null) {
		// Only forward Ludo moves of a token that end below 56 qualify; no-moves and backward
		// moves give no cue.
		if (kind != Alsatix.RaceGames.RaceGameKind.Ludo || action.Token is null || action.NoMove || action.To <= action.From || action.To >= 56)
			return null;
		// Crossing into 51 or above wins over the safe-square check, so a move from 48 to 52
		// yields CueHomeLane.
		if (action.From < 51 && action.To >= 51) return GameSound.CueHomeLane;
		if (action.To is >= 0 and <= 50 && Alsatix.RaceGames.LudoGame.IsSafe(Alsatix.RaceGames.LudoBoard.TrackIndex(
			action.TokenPlayer ?? action.Player, action.To, playerCount, colours))) return GameSound.CueSafe;
		return null;
	}

	public static GameSoundStep[] Backgammon(BackgammonView before, BackgammonView after) {
		// Only a single-step advance counts: the new sequence must be the previous one plus one,
		// with no earlier action counting as 0, and the match and the viewer must be the same, so
		// skipped or replayed updates give no sound.
		if (before.MatchId != after.MatchId || before.ViewerId != after.ViewerId || after.LastAction is not { } action
			|| action.Sequence != (before.LastAction?.Sequence ?? 0L) + 1L) return [];
		var steps = new System.Collections.Generic.List<GameSoundStep>();
		if (action.Kind == om.apj.Dx()) steps.Add(new GameSoundStep(action.Golden ? GameSound.MagicDice : GameSound.Dice, action.Golden ? 2000 : 500, 1));
		else if (action.Kind == om.apj.DY() && action.Move is { } move) {
			steps.Add(action.Locked ? GameBoardSoundCatalog.Step(GameSound.BackgammonLock)
				: new GameSoundStep(action.Hit ? GameSound.BackgammonHit : GameSound.BackgammonStep, action.Hit ? 700 : 180, 1));
			if (move.From == 0) steps.Add(BoardSoundCatalog.Step(GameSound.CueReenter));
			if (move.To == 25) steps.Add(BoardSoundCatalog.Step(GameSound.CueBearOff));
		}
		if (action.RoundPoints is not null && after.Status == om.apj.Q()) steps.Add(BoardSoundCatalog.Step(GameSound.CueRound));
		// A viewer with no seat hears the round cue instead of a win or a loss.
		if (after.Status == om.apj.BG() && before.Status != om.apj.BG()) {
			int? seat = after.Players.FirstOrDefault(p => p.ParticipantId == after.ViewerId)?.SeatIndex;
			steps.Add(new GameSoundStep(seat is null ? GameSound.CueRound : after.Winner == seat ? GameSound.Win : GameSound.Lose, 1600, 1));
		}
		else if (after.Status == om.apj.Q() && after.CurrentPlayer != action.Player && after.RemainingDice.Length == 0 && (action.Kind == om.apj.Dx() || (action.Kind == om.apj.DY() && before.CurrentPlayer == action.Player && before.RemainingDice.Length > 1)))
			steps.Add(BoardSoundCatalog.Step(GameSound.CueBlocked));
		return steps.ToArray();
	}
}
