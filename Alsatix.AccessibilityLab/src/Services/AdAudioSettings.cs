namespace Alsatix.AccessibilityLab.Services;

/// <summary>Whether rewarded advertisements play muted, kept on the device.</summary>
internal static class AdAudioSettings
{
    internal static class Preference
    {
        private const string MutedKey = "ads.muted";

        public static bool Muted
        {
            get => Preferences.Default.Get(MutedKey, false);
            set => Preferences.Default.Set(MutedKey, value);
        }
    }
}
