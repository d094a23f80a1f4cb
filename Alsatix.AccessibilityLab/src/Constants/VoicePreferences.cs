namespace Alsatix.AccessibilityLab;

/// <summary>Device preferences of the lounge voice.</summary>
public static class VoicePreferences
{
    public const string NoiseSuppressionKey = "voice.noise-suppression";
}
