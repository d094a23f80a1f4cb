using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

public static partial class InvestigationText
{
    /// <summary>The question kind a question tool asks in this scenario: QuestionA the scenario's first, QuestionB its second.</summary>
    public static InvestigationQuestionKind Question(int scenario, InvestigationToolKind tool) =>
        Fixture(scenario).Questions[tool == InvestigationToolKind.QuestionB ? 1 : 0];
}
