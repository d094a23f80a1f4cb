namespace Alsatix.Contracts;

public sealed record BotChatRequest(
    Guid Id,
    Guid MatchId,
    Guid ParticipantId,
    string Text);

/// <summary>The reply to a <see cref="BotChatRequest"/>, correlated back by id.</summary>
public sealed record BotChatReply(
    Guid RequestId,
    Guid MatchId,
    string? ParticipantName = null,
    string? Text = null,
    string? Error = null);

/// <summary>
/// The reply to a <see cref="BotVoiceRequest"/>, correlated back by id.
/// </summary>
public sealed record BotVoiceReply(
    Guid RequestId,
    Guid MatchId,
    string? BotName = null,
    string? Text = null,
    string? AudioBase64 = null,
    string? Error = null);
