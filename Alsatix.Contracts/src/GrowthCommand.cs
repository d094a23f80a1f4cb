using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

/// <summary>
/// Strict profile command; unknown members are rejected.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed record GrowthCommand(
    Guid RequestId, GrowthCommandKind Kind, string? TargetId = null, long? ExpectedVersion = null,
    string? DisplayName = null, string? AvatarId = null, string? ExpectedPolicyVersion = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? CountryCode = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Bio = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] ProfileAppearance? Appearance = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] long? ExpectedNameChangeDiamonds = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Gender = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] bool? ShowGender = null);

