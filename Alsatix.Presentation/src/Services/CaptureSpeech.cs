namespace Alsatix.Presentation.Services;

/// <summary>Describes Jackaroo captures per captured token.</summary>
public static class CaptureSpeech {
	/// <summary>Lists each token that was on the board before and is back at base after, with its number and colour.</summary>
	public static string Describe(System.Collections.Generic.IEnumerable<(int Player, int Index, int Position)> before,
		System.Collections.Generic.IEnumerable<(int Player, int Index, int Position)> after, System.Func<int, string> colour) {
		var prior = before.ToDictionary(t => (t.Player, t.Index), t => t.Position);
		return string.Join(om.apj.s(), after
			.Where(t => t.Position < 0 && prior.TryGetValue((t.Player, t.Index), out int p) && p >= 0)
			.Select(t => Alsatix.Localization.L.Race_CaptureDetail(t.Index + 1, colour(t.Player))));
	}

	/// <summary>Long colour name of a seat; with two players the seats take alternate colours.</summary>
	public static string JackarooColour(int player, int count) => (count == 2 ? player * 2 : player) switch {
		0 => Alsatix.Localization.L.Race_Red,
		1 => Alsatix.Localization.L.Race_Green,
		2 => Alsatix.Localization.L.Race_Yellow,
		_ => Alsatix.Localization.L.Race_Blue,
	};

	/// <summary>Short colour name of a seat; with two players the seats take alternate colours.</summary>
	public static string JackarooShortColour(int player, int count) => (count == 2 ? player * 2 : player) switch {
		0 => Alsatix.Localization.L.Race_ShortRed,
		1 => Alsatix.Localization.L.Race_ShortGreen,
		2 => Alsatix.Localization.L.Race_ShortYellow,
		_ => Alsatix.Localization.L.Race_ShortBlue,
	};
}
