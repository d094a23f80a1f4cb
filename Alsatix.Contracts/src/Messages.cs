/*
 * Defines immutable records that carry Council data: seats with mute, join and seat-request flags,
 * chat messages that may quote an earlier message, and point rankings. A reply quote is a separate
 * snapshot record, so it keeps the quoted text as captured. Records compare by value, and the
 * reply quote is left out of System.Text.Json output when it is null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>One Council seat.</summary>
public sealed record CouncilMember(
    Guid PlayerId,
    string Name,
    string Avatar,
    string Role,
    int? Seat,
    bool Muted,
    bool RequestedSeat,
    bool Joined,
    int? RequestedSeatIndex = null,
    CouncilLevelProgress? Club = null,
    bool VoiceMuted = false,
    bool TextMuted = false,
    string[]? Cosmetics = null,
    bool IsDeputy = false);

/// <summary>A snapshot of a Council message preserved for replies.</summary>
public sealed record CouncilMessageQuote(
    long Sequence,
    Guid PlayerId,
    string Name,
    string Text);

/// <summary>
/// One Council message, numbered by Sequence. When Reply is null, the reply property is omitted
/// from the JSON.
/// </summary>
public sealed record CouncilMessage(
    long Sequence,
    Guid PlayerId,
    string Name,
    string Kind,
    string Text,
    Guid? Target,
    string? Item,
    int Quantity,
    DateTimeOffset At,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    CouncilMessageQuote? Reply = null);

/// <summary>
/// One player's point total in a Council ranking.
/// </summary>
public sealed record CouncilRanking(Guid PlayerId, string Name, long Points);
