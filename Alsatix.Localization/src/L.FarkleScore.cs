namespace Alsatix.Localization;

public static partial class L
{
    public static string FarkleScore_NofScoring => UiText.Get("FarkleScore.NofScoring");
}
