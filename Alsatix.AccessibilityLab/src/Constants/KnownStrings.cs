namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids the language refresh must recognise.</summary>
internal static class KnownStrings
{
    internal static class TaiwanVoiceMatchmaking
    {
        /// <summary>The language picker of Settings: its items are language names, never relocalized.</summary>
        public const string LanguageID = "settings.language";
    }
}
