using Alsatix.Contracts;
namespace Alsatix.Presentation.Services;
/// <summary>
/// Each backgammon seat's dice and used-state, read independently so that one seat rolling
/// does not replace another seat's last roll.
/// </summary>
public static class BackgammonSeatDice {
	public static SeatDice For(BackgammonView view, int seat) {
		if (view is null || !(view.Status == om.apj.Q() || view.Status == om.apj.BG()))
			return SeatDice.None;
		if (view.Opening) {
			// The opening shows a single unrevealed die while active, and nothing once finished.
			if (view.Status != om.apj.Q()) return SeatDice.None;
			return new SeatDice(new int[1], new bool[1], 0);
		}
		IReadOnlyList<BackgammonLastAction> recent = view.RecentActions ?? [];
		IEnumerable<BackgammonLastAction> last = view.LastAction is null ? [] : [view.LastAction];
		BackgammonLastAction? roll = recent.Concat(last)
			.Where(a => a is not null && a.Kind == om.apj.Dx() && a.Dice is { Length: 2 } && a.Player == seat)
			.OrderBy(a => a.Sequence).LastOrDefault();
		if (view.Status == om.apj.Q() && view.CurrentPlayer == seat)
			return view.RemainingDice.Length == 0
				? new SeatDice(new int[2], new bool[2], 0)
				: new SeatDice(view.Dice.ToArray(), Used(view), (int)(roll?.Sequence ?? 0L));
		if (roll is not null) return new SeatDice(roll.Dice!.ToArray(), [true, true], (int)roll.Sequence);
		return SeatDice.None;
	}

	public static bool[] Used(BackgammonView v) {
		if (v.Dice.Length != 2 || v.Status != om.apj.Q()) return new bool[2];
		if (v.Dice[0] == v.Dice[1])
			return new[] { v.RemainingDice.Length <= 2, v.RemainingDice.Length == 0 };
		List<int> left = v.RemainingDice.ToList();
		return new[] { !left.Remove(v.Dice[0]), !left.Remove(v.Dice[1]) };
	}
}
