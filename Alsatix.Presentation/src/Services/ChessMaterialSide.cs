using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

public sealed partial record ChessMaterialSide
{
    private static string GroupText(ChessCaptureGroup group) => L.ChessMaterial_Group(ChessMaterialSummary.Name(group.Kind), group.Count);
}
