/*
 * Turns private messages, conversation previews and quotes into display text. When the raw text
 * exactly matches the generated marker for a gift, image or voice note, it is swapped for a
 * localized label. Anything else passes through unchanged. Also localizes reaction codes and
 * builds timestamps with delivery status.
 */
using System.Globalization;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Texte d’affichage du message privé.
/// </summary>
public static class PrivateChatText
{
    public static string Body(PrivateMessage message)
        => Body(message.Text, message.Attachment, message.Gift);

    public static string Body(PrivateConversation conversation)
        => Body(conversation.Preview, conversation.Attachment, conversation.Gift);

    /// <summary>
    /// A quote keeps its attachment only when the attachment kind matches the quote kind, and its
    /// gift only for gift quotes.
    /// </summary>
    public static string Body(PrivateMessageQuote quote)
        => Body(
            quote.Text,
            quote.Attachment?.Kind == quote.Kind ? quote.Attachment : null,
            quote.Kind == PrivateMessageKinds.Gift ? quote.Gift : null);

    private static string Body(
        string text,
        PrivateAttachment? attachment,
        PrivateGiftReceipt? gift)
    {
        // A gift message is relabelled only when its text still equals the generated prefix, name,
        // suffix and invariant quantity. Text the sender wrote stays as is.
        if (gift is not null && gift.Quantity > 0 && attachment is null)
        {
            var fallback = PrivateMessageText.GiftPrefix
                + gift.Name
                + PrivateMessageText.GiftSuffix
                + gift.Quantity.ToString(CultureInfo.InvariantCulture);
            return text == fallback
                ? L.Chat_GiftMessage(
                    GrowthCatalogText.Title(CouncilProgressCatalog.InventoryId(gift.Id), gift.Name),
                    gift.Quantity)
                : text;
        }
        // A gift with zero quantity or with an attachment, and a message with no attachment, both
        // show their raw text.
        if (gift is not null || attachment is null) return text;
        // A voice marker includes the duration, so a negative duration produces no marker.
        string? media = attachment.Kind switch
        {
            PrivateMedia.Image => PrivateMessageText.ImagePrefix,
            PrivateMedia.Voice when attachment.Seconds >= 0 =>
                PrivateMessageText.VoicePrefix
                    + attachment.Seconds.ToString(CultureInfo.InvariantCulture)
                    + PrivateMessageText.VoiceSuffix,
            _ => null
        };
        // The text must either equal the marker or begin with the marker plus the separator. Any
        // other text is shown as written.
        if (media is null || text != media
            && !text.StartsWith(media + PrivateMessageText.MediaSeparator,
                StringComparison.Ordinal))
        {
            return text;
        }
        string label = attachment.Kind == PrivateMedia.Image
            ? L.Chat_ImageMessage
            : L.Chat_VoiceMessage(attachment.Seconds);
        // A bare marker shows only the label. Otherwise the caption starts two characters past the
        // marker.
        return text.Length == media.Length
            ? label
            : L.Chat_MediaCaption(label, text[(media.Length + 2)..]);
    }

    /// <summary>
    /// Known reaction codes map to localized names. Any other string is returned as it is.
    /// </summary>
    public static string Reaction(string emoji) => emoji switch
    {
        PrivateMessageText.MetaLike => L.ChatReaction_Like,
        PrivateMessageText.MetaHeart => L.ChatReaction_Heart,
        PrivateMessageText.MetaLaugh => L.ChatReaction_Laugh,
        PrivateMessageText.MetaSurprise => L.ChatReaction_Surprise,
        PrivateMessageText.MetaSad => L.ChatReaction_Sad,
        PrivateMessageText.MetaThanks => L.ChatReaction_Thanks,
        _ => emoji
    };

    public static string Timestamp(
        DateTimeOffset sentAt,
        bool own,
        bool read,
        bool delivered)
    {
        // The time is converted to local time and formatted with the UI culture. Messages from
        // others show only the time.
        string time = sentAt.ToLocalTime().ToString(
            PrivateMessageText.TimeFormat, UiText.Culture);
        if (!own) return time;
        // Read takes precedence over delivered, and delivered over sent.
        string status = read ? L.Chat_Read :
            delivered ? L.Chat_Delivered : L.Chat_SentStatus;
        return L.Chat_TimestampStatus(time, status);
    }
}
