using System;

namespace Alsatix.Contracts;

/// <summary>One launch of a rocket ability.</summary>
public sealed record RocketMoment(
    long Sequence, Guid Id, Guid Launcher, string Name,
    Guid CouncilId, string CouncilName, DateTimeOffset At);

/// <summary>One page of rocket moments.</summary>
public sealed record RocketMomentsPage(RocketMoment[] Items, long? Next);
