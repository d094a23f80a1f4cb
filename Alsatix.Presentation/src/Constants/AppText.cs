using Alsatix.Localization;

namespace Alsatix.Presentation;

/// <summary>The messages of a rejected voice recording.</summary>
public static class AppText
{
    public static string RecordedVoiceFormat => L.RecordedVoice_Format;
    public static string RecordedVoiceIncomplete => L.RecordedVoice_Incomplete;
    public static string RecordedVoiceCorrupt => L.RecordedVoice_Corrupt;
}
