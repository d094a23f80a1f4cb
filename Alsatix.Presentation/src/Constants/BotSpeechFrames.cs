namespace Alsatix.Presentation;

/// <summary>Wave format identifiers of recorded speech.</summary>
public static class BotSpeechFrames
{
    /// <summary>KSDATAFORMAT_SUBTYPE_PCM, the sub-format of a WAVE_FORMAT_EXTENSIBLE PCM recording.</summary>
    public const string KsDataFormatSubtypePcm = "00000001-0000-0010-8000-00aa00389b71";
}
