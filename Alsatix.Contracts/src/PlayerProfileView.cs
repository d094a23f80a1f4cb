/*
 * Immutable player profile snapshot holding identity, level progress, per-game stats and optional
 * cosmetic, VIP and award data.
 */
using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Only Bio and LevelTitle are dropped from JSON when null; other null optionals are written as
/// null.
/// </summary>
public sealed record PlayerProfileView(
    Guid PlayerId, string UserName, string DisplayName, string AvatarId, long Version, int Level, long TotalXp,
    IReadOnlyList<PlayerGameStats> Stats, bool StatsComplete = true, string? CountryCode = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Bio = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? LevelTitle = null, long PublicNumber = 0,
    string? FrameId = null, string TitleSelection = "auto",
    string[]? FeaturedBadgeIds = null, RocketAppearance? Rocket = null,
    string[]? Cosmetics = null, VipMembership? Vip = null,
    string? Gender = null, bool ShowGender = true,
    TournamentTitle[]? TournamentAwards = null);
