/*
 * Immutable record contracts for growth events: a versioned inventory snapshot, per-event views
 * with progress toward a target and reward and claim flags, a daily mission completion, and an
 * envelope carrying policy version and server time.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;
public sealed record InventorySnapshot(long Version, IReadOnlyList<InventoryItemView> Items);
/// <summary>
/// When Display is null, System.Text.Json leaves it out of the serialized output entirely instead
/// of writing a null.
/// </summary>
public sealed record GrowthEventView(
    string Id, string Title, string Description,
    DateTimeOffset StartsAt, DateTimeOffset EndsAt,
    int Progress, int Target, GrowthReward Reward, bool Eligible, bool Claimed, string AssetId,
    string? Destination = null, string? Group = null, int Stage = 0,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] GrowthDisplayInfo? Display = null);
public sealed record DailyMissionCompletion(string QuoteId, long Diamonds, int IncompleteCount, GrowthReward Reward);
/// <summary>
/// Completion defaults to null, so the envelope can be built without one.
/// </summary>
public sealed record GrowthEvents(string PolicyVersion, DateTimeOffset ServerTime, IReadOnlyList<GrowthEventView> Events,
    DailyMissionCompletion? Completion = null);
