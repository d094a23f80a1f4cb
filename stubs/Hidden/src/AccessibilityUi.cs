// Inert stand-in for the missing hidden-string holder AccessibilityUi: it decodes nothing; every member returns its own holder-qualified name as a placeholder, so no two hidden keys
// or handles share one and none is empty.
public static class AccessibilityUi
{
    public static string CouncilFireBright() => "AccessibilityUi.CouncilFireBright";
    public static string CouncilFireDeep() => "AccessibilityUi.CouncilFireDeep";
    public static string CouncilFireHot() => "AccessibilityUi.CouncilFireHot";
    public static string CouncilFireWarm() => "AccessibilityUi.CouncilFireWarm";
    public static string CouncilMotionKey() => "AccessibilityUi.CouncilMotionKey";
    public static string CouncilRocketFault() => "AccessibilityUi.CouncilRocketFault";
    public static string CouncilRocketImage() => "AccessibilityUi.CouncilRocketImage";
    public static string CouncilRocketPalette4() => "AccessibilityUi.CouncilRocketPalette4";
    public static string CouncilRocketPalette5() => "AccessibilityUi.CouncilRocketPalette5";
    public static string ResultCardGradientEnd() => "AccessibilityUi.ResultCardGradientEnd";
    public static string ResultCardGradientStart() => "AccessibilityUi.ResultCardGradientStart";
}
