/*
 * Records for private messages between players: a message that can carry a gift, an attachment, a
 * quoted reply, reactions and a deleted flag, plus a per-player conversation summary and a fixed
 * reaction set. When serialized with System.Text.Json, the quote and the conversation leave out a
 * null gift or attachment.
 */
using System;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record PrivateMessage(
    long Sequence,
    Guid Sender,
    Guid Recipient,
    string Text,
    DateTimeOffset SentAt,
    PrivateGiftReceipt? Gift = null,
    PrivateAttachment? Attachment = null)
{
    public PrivateMessageQuote? Reply { get; init; }
    /// <summary>
    /// Starts as an empty array, not null.
    /// </summary>
    public PrivateMessageReaction[] Reactions { get; init; } = [];
    public bool Deleted { get; init; }
}

public sealed record PrivateMessageQuote(long Sequence, Guid Sender, string Text, string Kind,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] PrivateAttachment? Attachment = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] PrivateGiftReceipt? Gift = null);
public sealed record PrivateMessageReaction(Guid Actor, string Emoji);
public sealed record PrivateMessageReactions(long Sequence, PrivateMessageReaction[] Reactions);

public static class PrivateReactions
{
    /// <summary>
    /// Parallel to Names: the emoji at index i has the name at index i, so both arrays must keep
    /// the same order and length.
    /// </summary>
    public static readonly string[] Emojis = ["👍", "❤\uFE0F", "😂", "😮", "😢", "🙏"];
    public static readonly string[] Names = ["إعجاب", "قلب", "ضحك", "دهشة", "حزن", "شكر"];
    /// <summary>
    /// Returns the name at the emoji's index, or the emoji itself if it is not in the list: "😂"
    /// gives "ضحك", and "🔥" gives "🔥". The match is exact, so a heart without U+FE0F is not found.
    /// </summary>
    public static string Name(string emoji)
    {
        var index = Array.IndexOf(Emojis, emoji);
        return index < 0 ? emoji : Names[index];
    }
}

public sealed record PrivateConversation(
    Guid PlayerId,
    string Preview,
    DateTimeOffset UpdatedAt,
    int Unread,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] PrivateGiftReceipt? Gift = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] PrivateAttachment? Attachment = null);
