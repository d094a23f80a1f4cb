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
        if (gift is not null && gift.Quantity > 0 && attachment is null)
        {
            var fallback = L.PrivateMessageText_GiftPrefix
                + gift.Name
                + L.PrivateMessageText_GiftSuffix
                + gift.Quantity.ToString(CultureInfo.InvariantCulture);
            return text == fallback
                ? L.Chat_GiftMessage(
                    GrowthCatalogText.Title(CouncilProgressCatalog.InventoryId(gift.Id), gift.Name),
                    gift.Quantity)
                : text;
        }
        if (gift is not null || attachment is null) return text;
        string? media = attachment.Kind switch
        {
            PrivateMedia.Image => L.PrivateMessageText_ImagePrefix,
            PrivateMedia.Voice when attachment.Seconds >= 0 =>
                L.PrivateMessageText_VoicePrefix
                    + attachment.Seconds.ToString(CultureInfo.InvariantCulture)
                    + L.PrivateMessageText_VoiceSuffix,
            _ => null
        };
        if (media is null || text != media
            && !text.StartsWith(media + L.PrivateMessageText_MediaSeparator,
                StringComparison.Ordinal))
        {
            return text;
        }
        string label = attachment.Kind == PrivateMedia.Image
            ? L.Chat_ImageMessage
            : L.Chat_VoiceMessage(attachment.Seconds);
        return text.Length == media.Length
            ? label
            : L.Chat_MediaCaption(label, text[(media.Length + 2)..]);
    }

    public static string Reaction(string emoji) => emoji switch
    {
        L.PrivateMessageText_MetaLike => L.ChatReaction_Like,
        L.PrivateMessageText_MetaHeart => L.ChatReaction_Heart,
        L.PrivateMessageText_MetaLaugh => L.ChatReaction_Laugh,
        L.PrivateMessageText_MetaSurprise => L.ChatReaction_Surprise,
        L.PrivateMessageText_MetaSad => L.ChatReaction_Sad,
        L.PrivateMessageText_MetaThanks => L.ChatReaction_Thanks,
        _ => emoji
    };

    public static string Timestamp(
        DateTimeOffset sentAt,
        bool own,
        bool read,
        bool delivered)
    {
        string time = sentAt.ToLocalTime().ToString(
            L.PrivateMessageText_TimeFormat, UiText.Culture);
        if (!own) return time;
        string status = read ? L.Chat_Read :
            delivered ? L.Chat_Delivered : L.Chat_SentStatus;
        return L.Chat_TimestampStatus(time, status);
    }
}
