using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>One chat in the Chat tab's sidebar: a private conversation or a group.</summary>
public sealed record ChatEntry(Guid Id, bool IsGroup, DateTimeOffset UpdatedAt, int Unread, PrivateConversation? Conversation, FriendGroupSummary? Group);
