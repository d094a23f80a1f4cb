namespace Alsatix.AccessibilityLab.Services;

/// <summary>Preference keys of the social cues, and the lane that plays the connection cues.</summary>
internal static class SocialSoundSettings
{
    internal const string Key = "sound.social";
    internal const string ConnectionKey = "sound.social.connection";
    internal const int ConnectionLane = 2;
}
