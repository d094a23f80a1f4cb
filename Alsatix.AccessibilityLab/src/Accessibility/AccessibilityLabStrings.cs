namespace Alsatix.Localization;

/// <summary>Fixed names the table audio uses: package paths, cache names and fault-log ids.</summary>
public static class AccessibilityLabStrings
{
    public const string Svc_TableAmbiencePackagePrefix = "GameMedia/";
    public const string Svc_TableAmbienceStemPrefix = "ambience-";
    public const string Svc_TableAmbienceMiddle = ".";
    public const string Svc_TableAmbienceMp3Extension = "mp3";
    public const string Svc_TableAmbienceOggExtension = "ogg";
    public const string Svc_TableAmbiencePartialFormat = "N";
    public const string Svc_TableAmbiencePartialSuffix = ".partial";
    public const string Svc_TableAmbienceCreateOperation = "Starting the table ambience.";
    public const string Svc_TableAmbienceResumeFailed = "table-ambience.resume";
    public const string Svc_TableAmbienceClearFailed = "table-ambience.clear";
    public const string Svc_TableAmbienceLoadFailed = "table-ambience.load";
    public const string Svc_TableAudioPreloadFailed = "table-audio.preload";
    public const string Svc_TableAudioPlaybackFailed = "table-audio.play.";
    public const string Svc_TableAudioVoiceReleaseFailed = "table-audio.release";
}
