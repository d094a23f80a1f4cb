/*
 * Immutable view of one growth reward with eligibility and claim flags; JSON leaves out a null
 * Display.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record GrowthRewardView(
    string Id, string Title, string Description, GrowthReward Reward,
    bool Eligible, bool Claimed, int? RequiredLevel = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] GrowthDisplayInfo? Display = null);
