namespace Alsatix.AccessibilityLab;

/// <summary>The names of the voice pages' script bridges.</summary>
public static class Bridge
{
    public const string BridgeCommand = "alsatixVoice";
    public const string BridgeListen = "alsatixListen";
    public const string BridgePhrases = "alsatixPhrases";
}
