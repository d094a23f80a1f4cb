using Alsatix.Localization;
namespace Alsatix.Presentation.Services;
/// <summary>The rules text for each backgammon rules version.</summary>
public static class BackgammonText {
	public static string Guide(string rulesVersion) =>
		rulesVersion == om.apj.Dw() ? L.Backgammon_RulesMahbusa
		: rulesVersion == om.apj.DX() ? L.Backgammon_RulesThirtyOne
		: null!;
}
