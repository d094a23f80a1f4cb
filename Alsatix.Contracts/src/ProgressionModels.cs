using System.Text.Json.Serialization;

namespace Alsatix.Contracts;

public sealed record MatchXpEntry(string Reason, int Count, long RequestedXp, long GrantedXp);

/// <param name="CompletionReason">Structured reason for the completion bonus, or
/// <c>null</c> when there is none. Null-omitted on the wire.</param>
public sealed record MatchXpSummary(
    Guid MatchId,
    IReadOnlyList<MatchXpEntry> Entries,
    long GrantedXp,
    int Level,
    long RemainingXp,
    IReadOnlyList<LevelMilestone> UnlockedTitles,
    string? CompletionNote = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    GrowthCompletionReason? CompletionReason = null);

/// <summary>
/// Structured reason a match's completion bonus was granted. <c>Code</c> carries the
/// reason code; <c>RequiredMoves</c> and <c>RequiredSeconds</c> are optional dimension values.
/// </summary>
public sealed record GrowthCompletionReason(string Code, int? RequiredMoves = null, int? RequiredSeconds = null);

public sealed record LevelMilestone(int Level, string Title);

public static class LevelMilestones
{
    public static IReadOnlyList<LevelMilestone> All { get; } = Array.AsReadOnly(
    [
        new LevelMilestone(10, "صاحب الخطوة"),
        new LevelMilestone(20, "نجم الطاولة"),
        new LevelMilestone(30, "خبير اللعب"),
        new LevelMilestone(40, "صاحب الحيلة"),
        new LevelMilestone(50, "سيد التحدي"),
        new LevelMilestone(60, "قائد الطاولة"),
        new LevelMilestone(70, "كبير المحترفين"),
        new LevelMilestone(80, "أسطورة اللعب"),
        new LevelMilestone(90, "أسطورة الطاولة")
    ]);

    public static LevelMilestone? Current(int level) =>
        All.LastOrDefault(m => m.Level <= level);

    public static LevelMilestone? Next(int level) =>
        All.FirstOrDefault(m => m.Level > level);
}

public sealed record CurrencyAmount(string Currency, long Amount);
public sealed record ItemAmount(string ItemId, int Quantity);
public sealed record GrowthReward(IReadOnlyList<CurrencyAmount> Currencies, IReadOnlyList<ItemAmount> Items);
