// Inert stand-in for the missing hidden-string holder AccessibilityUi: it decodes nothing and every member returns "".
public static class AccessibilityUi
{
    public static string CouncilFireBright() => "";
    public static string CouncilFireDeep() => "";
    public static string CouncilFireHot() => "";
    public static string CouncilFireWarm() => "";
    public static string CouncilMotionKey() => "";
    public static string CouncilRocketFault() => "";
    public static string CouncilRocketImage() => "";
    public static string CouncilRocketPalette4() => "";
    public static string CouncilRocketPalette5() => "";
    public static string ResultCardGradientEnd() => "";
    public static string ResultCardGradientStart() => "";
}
