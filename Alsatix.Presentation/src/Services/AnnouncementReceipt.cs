/*
 * Declares immutable records pairing a match-kind string with the observations it matched, each
 * carrying send, attempt, age and count details.
 */
using Alsatix.Client;

namespace Alsatix.Presentation.Services;

public sealed record AnnouncementReceipt(
    string MatchKind,
    IReadOnlyList<AnnouncementObservation> Matches)
{
    /// <summary>
    /// Named values for MatchKind; the record itself accepts any string.
    /// </summary>
    public const string Uncorrelated = "uncorrelated";
    public const string Terminal = "terminal";
    public const string Duplicate = "duplicate";
}

public sealed record AnnouncementObservation(
    string SendId,
    string Source,
    GameActionStamp Attempt,
    int Length,
    bool CompletionExpected,
    long AgeMs,
    int ReceiptMatches);
