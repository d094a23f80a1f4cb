/*
 * Immutable records carry friend group data: a summary with counts, members, sequenced messages,
 * and a view bundling them.
 */
using System;

namespace Alsatix.Contracts;

public sealed record FriendGroupSummary(
    Guid Id,
    string Name,
    Guid Owner,
    string Membership,
    int Members,
    int Unread,
    DateTimeOffset UpdatedAt);

public sealed record FriendGroupMember(Guid PlayerId, string Name, string Avatar, string Status);

public sealed record FriendGroupMessage(
    long Sequence,
    Guid Sender,
    string SenderName,
    string Text,
    DateTimeOffset SentAt);

/// <summary>
/// Before is nullable and has the same long type as FriendGroupMessage.Sequence.
/// </summary>
public sealed record FriendGroupView(
    FriendGroupSummary Group,
    FriendGroupMember[] Members,
    FriendGroupMessage[] Messages,
    long? Before);
