/*
 * The official questions: QuestionA asks the scenario's first question kind and QuestionB its
 * second, with the move's Suspect, Suspect2, Place and Value as the question's arguments.
 */
using Alsatix.Contracts;

namespace Alsatix.Investigation;

public sealed partial class InvestigationGame {
	/// <summary>
	/// The fact a question tool asks about, or null when the move does not form one. Suspects are
	/// 0–3, places 1–4, a trait 0–1 and a motive 0–3; a suspect is never asked about at the place
	/// they claim.
	/// </summary>
	public InvestigationFact? Question(InvestigationToolKind tool, InvestigationMove move) {
		if (tool is not (InvestigationToolKind.QuestionA or InvestigationToolKind.QuestionB)) return null;
		bool Suspect(int x) => x is >= 0 and < 4;
		bool Place(int t) => t is > 0 and < 5;
		var (s, s2, place, value) = (move.Suspect, move.Suspect2, move.Place, move.Value);
		return ScenarioInfo.Questions[tool == InvestigationToolKind.QuestionA ? 0 : 1] switch {
			InvestigationQuestionKind.AnyoneAt when Place(place) => new(InvestigationFactKind.Occupied, place),
			InvestigationQuestionKind.Together when Suspect(s) && Suspect(s2) && s != s2 => new(InvestigationFactKind.Together, s, s2),
			InvestigationQuestionKind.CountAt when Place(place) => new(InvestigationFactKind.Count, place),
			InvestigationQuestionKind.MethodTrait when value is 0 or 1 => new(InvestigationFactKind.Trait, value, 1),
			InvestigationQuestionKind.MotiveAmong when value is >= 0 and < 4 && Suspect(s) && Suspect(s2) && s != s2 => new(InvestigationFactKind.MotiveAmong, value, s, s2),
			InvestigationQuestionKind.WasAt when Suspect(s) && Place(place) && _s.Case.Claims[s] != place => new(InvestigationFactKind.At, s, place),
			_ => null,
		};
	}
}
