/*
 * Declares immutable records for pages of social moments and their comments, evidence for a
 * reported moment, and fixed spectating rules; both page records pair their items with a nullable
 * Next value.
 */
namespace Alsatix.Contracts;

public sealed record SocialMoment(
    long Sequence,
    Guid Author,
    string Name,
    string Avatar,
    string Text,
    bool HasImage,
    string ImageDescription,
    DateTimeOffset At,
    int Likes,
    int Comments,
    bool Liked,
    bool Own,
    bool PendingReview = false);

public sealed record SocialMomentsPage(
    IReadOnlyList<SocialMoment> Items,
    long? Next);

public sealed record MomentComment(
    long Sequence,
    Guid Author,
    string Name,
    string Text,
    DateTimeOffset At,
    bool CanDelete);

public sealed record MomentCommentsPage(
    IReadOnlyList<MomentComment> Items,
    long? Next);

public sealed record ReportedMomentEvidence(
    string? Text,
    string? ImageDescription,
    byte[]? Image);

public static class SpectatingRules
{
    public const int EntryFee = 200;
    public const int LegacyEntryFee = 50;
    public const int Capacity = 6;

    /// <summary>
    /// Only the two known fees pass through, so Charge(200) and Charge(50) return the fee
    /// unchanged, while any other amount, such as 100, yields null.
    /// </summary>
    public static int? Charge(int acceptedFee) =>
        acceptedFee is LegacyEntryFee or EntryFee ? acceptedFee : null;

    /// <summary>
    /// The match is exact and case-sensitive, so "Public" returns false.
    /// </summary>
    public static bool ValidVisibility(string value) =>
        value is "public" or "friends" or "closed";
}
