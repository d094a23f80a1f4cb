namespace Alsatix.Presentation;

/// <summary>The plain markers the server writes into the text of gift, media and reaction messages.</summary>
public static class PrivateMessageText
{
    public const string GiftPrefix = "🎁 ";
    public const string GiftSuffix = " × ";
    public const string ImagePrefix = "📷";
    public const string VoicePrefix = "🎤 ";
    public const string VoiceSuffix = "s";
    public const string MediaSeparator = ": ";
    public const string MetaLike = "👍";
    public const string MetaHeart = "❤\uFE0F";
    public const string MetaLaugh = "😂";
    public const string MetaSurprise = "😮";
    public const string MetaSad = "😢";
    public const string MetaThanks = "🙏";
    public const string TimeFormat = "t";
}
