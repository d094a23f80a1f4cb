/*
 * Turns a match's completion outcome into localized text for the current language. Describe
 * prefers the structured CompletionReason. When that is absent, ReadHistoricalNote tries to
 * recover a reason code from the server's literal note, first by exact match against the English
 * and Arabic catalog strings, then by the legacy Arabic requirements sentence. A note that is not
 * recognised is shown unchanged.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>
/// يعرض المشاركة في العائلة وسياسة المكافأة كسبب ثابت، مع قبول الملاحظة
/// التاريخية الحرفية للخادم قبل بروتوكول اكتمال المباراة.
/// </summary>
public static partial class GrowthCompletionText
{
    /// <summary>
    /// InsufficientProgress is localized only when both counts are present and non-negative. Any
    /// other code, or a missing count, falls through to the raw CompletionNote, which can be null
    /// or blank, so callers must check the result.
    /// </summary>
    public static string Describe(MatchXpSummary summary)
    {
        var reason = summary.CompletionReason ?? ReadHistoricalNote(summary.CompletionNote);
        return reason?.Code switch
        {
            GrowthCompletionReasonCodes.Ineligible => Localization.L.Growth_Completion_Ineligible,
            GrowthCompletionReasonCodes.WithdrawnOrCancelled => Localization.L.Growth_Completion_WithdrawnOrCancelled,
            GrowthCompletionReasonCodes.PreviousGrantPolicy => Localization.L.Growth_Completion_PreviousPolicy,
            GrowthCompletionReasonCodes.InsufficientProgress when
                reason.RequiredMoves is >= 0 and var moves
                && reason.RequiredSeconds is >= 0 and var seconds
                => Localization.L.Growth_Completion_Requirements(moves, seconds),
            _ => summary.CompletionNote,
        };
    }

    /// <summary>
    /// Returns null for a null or unrecognised note. Comparisons are ordinal against both the en-GB
    /// and ar-EG resources, so a note recorded in either language maps to the same code whatever
    /// the current UI language is.
    /// </summary>
    private static GrowthCompletionReason? ReadHistoricalNote(string? note)
    {
        if (note is null)
        {
            return null;
        }

        if (string.Equals(note, Localization.Alsatix_en_GB.Growth_Completion_Ineligible, StringComparison.Ordinal)
            || string.Equals(note, Localization.Alsatix_ar_EG.Growth_Completion_Ineligible, StringComparison.Ordinal))
        {
            return new GrowthCompletionReason(GrowthCompletionReasonCodes.Ineligible, null, null);
        }

        if (string.Equals(note, Localization.Alsatix_en_GB.Growth_Completion_WithdrawnOrCancelled, StringComparison.Ordinal)
            || string.Equals(note, Localization.Alsatix_ar_EG.Growth_Completion_WithdrawnOrCancelled, StringComparison.Ordinal))
        {
            return new GrowthCompletionReason(GrowthCompletionReasonCodes.WithdrawnOrCancelled, null, null);
        }

        if (string.Equals(note, Localization.Alsatix_en_GB.Growth_Completion_PreviousPolicy, StringComparison.Ordinal)
            || string.Equals(note, Localization.Alsatix_ar_EG.Growth_Completion_PreviousPolicy, StringComparison.Ordinal))
        {
            return new GrowthCompletionReason(GrowthCompletionReasonCodes.PreviousGrantPolicy, null, null);
        }

        // دعم دائم لنقطة التسليم العربية المستعملة قبل توحيد النص عند العميل.
        if (note.Length > 300)
        {
            return null;
        }

        // Notes over 300 characters have already been rejected by this point. The pattern is
        // anchored with \A and \z, so the whole note must be the sentence, with no trailing text
        // or newline.
        var match = LegacyInsufficientProgress().Match(note);
        // Both numbers parse with NumberStyles.None, so only digits are accepted, and a value too
        // large for int makes the method return null. For example, a matching note carrying 12 and
        // 30 becomes InsufficientProgress(12, 30).
        return match.Success
            && int.TryParse(
                match.Groups[1].Value,
                NumberStyles.None,
                CultureInfo.InvariantCulture,
                out var moves)
            && int.TryParse(
                match.Groups[2].Value,
                NumberStyles.None,
                CultureInfo.InvariantCulture,
                out var seconds)
            ? new GrowthCompletionReason(
                GrowthCompletionReasonCodes.InsufficientProgress,
                moves,
                seconds)
            : null;
    }

    [GeneratedRegex(
        @"\Aمكافأة الإكمال تتطلب ([0-9]+) نقلات منك ومرور ([0-9]+) ثانية من اللعب، وألا تنتهي المباراة بانسحاب\.\z",
        RegexOptions.CultureInvariant,
        100)]
    private static partial Regex LegacyInsufficientProgress();
}
