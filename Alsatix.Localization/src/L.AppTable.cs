namespace Alsatix.Localization;

public static partial class L
{
    public static string GameHelp_Back => UiText.Get("GameHelp.Back");
    public static string Aria_Label => UiText.Get("Aria.Label");
    public static string Regions_Activate => UiText.Get("Regions.Activate");
    public static string Ui_Generic_DotDotDot => UiText.Get("Ui.Generic.DotDotDot");
    public static string TabAccessibilityLab => UiText.Get("TabAccessibilityLab");
    public static string Unavailable => UiText.Get("Unavailable");
    public static string Table_NavRobin => UiText.Get("Table.NavRobin");
    public static string FaultSite_ReplayNotice => UiText.Get("FaultSite.ReplayNotice");
    public static string Table_Voice_Hold => UiText.Get("Table.Voice.Hold");
    public static string Table_Voice_Hearing => UiText.Get("Table.Voice.Hearing");
}
