namespace Alsatix.Presentation.ViewModels;

/// <summary>Last-action kinds of the card games' views (their LastAction.Kind), and the kind of an
/// investigation private result.</summary>
public static class Actions
{
    public const string Deal = "deal";
    public const string InvestigationDraw = "investigate";
    public const string InvestigationEvidence = "equip";
    public const string InvestigationTool = "tool";
    public const string InvestigationRecord = "event";
    public const string InvestigationAccuse = "confront";
    public const string InvestigationExpose = "seal";
    public const string InvestigationFinalAccuse = "accuse";
    public const string InvestigationGuardianAccuse = "guardianAccuse";
    public const string InvestigationPeek = "bait";
}
