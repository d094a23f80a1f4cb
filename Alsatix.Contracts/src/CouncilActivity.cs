/*
 * Declares immutable records for council activity; polls, clocks, topics and singing sessions each
 * carry an Id and a Revision, with person and option records nested inside.
 */
using System;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record CouncilActivityPerson(Guid PlayerId, string Name);

/// <summary>
/// PlayerId is nullable, so an option may hold only Text.
/// </summary>
public sealed record CouncilPollOption(
    string Text,
    Guid? PlayerId,
    int Votes,
    bool Selected);

public sealed record CouncilPoll(
    Guid Id,
    long Revision,
    string Title,
    bool Multiple,
    int Cost,
    DateTimeOffset EndsAt,
    bool Finished,
    CouncilPollOption[] Options);

/// <summary>
/// Mode and Phase are plain strings; no set of values is enforced here.
/// </summary>
public sealed record CouncilClock(
    Guid Id,
    long Revision,
    string Mode,
    string Phase,
    long ElapsedMilliseconds,
    int DurationSeconds,
    DateTimeOffset SampledAt);

public sealed record CouncilTopic(
    Guid Id,
    long Revision,
    string Text,
    bool Visible);

public sealed record CouncilSinging(
    Guid Id,
    long Revision,
    bool Open,
    CouncilActivityPerson? Current,
    CouncilActivityPerson[] Queue);
