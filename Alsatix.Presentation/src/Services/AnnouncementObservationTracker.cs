/*
 * Keeps a lock-guarded list of registered announcements in the order they were added, each stamped
 * with a timestamp from the injected TimeProvider. Every public method first prunes entries older
 * than TextRetention, so stored text is dropped two minutes after registration at the latest.
 * Register limits the list to MaximumRetained entries. ObserveReceipt matches a receipt's text
 * against stored entries, CloseObservationWindows marks entries whose 30-second window has passed,
 * and OpenObservations lists the entries still inside it. Callers only get snapshots, which carry
 * the text's length but not the text.
 */
namespace Alsatix.Presentation.Services;

/// <summary>
/// A bounded source-lifetime registry for announcement completion futures.
/// </summary>
public sealed class AnnouncementObservationTracker
{
    public const int MaximumRetained = 64;

    public static readonly TimeSpan ObservationWindow = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan TextRetention = TimeSpan.FromMinutes(2);

    private readonly TimeProvider _time;
    private readonly object _gate = new();
    private readonly List<Entry> _entries = [];
    private long _evicted;

    public AnnouncementObservationTracker(TimeProvider? time = null)
    {
        _time = time ?? TimeProvider.System;
    }

    public long EvictedCount { get { lock (_gate) return _evicted; } }

    public AnnouncementObservation Register(
        string text, string source, GameActionStamp attempt, bool completionExpected)
    {
        lock (_gate)
        {
            Prune();
            // Prune runs first, so only unexpired entries count toward the cap. Index 0 is the
            // oldest because entries are always appended. For example, when 64 entries are live,
            // the 65th Register removes the first one and raises _evicted to 1.
            if (_entries.Count >= MaximumRetained)
            {
                _entries.RemoveAt(0);
                _evicted++;
            }
            var entry = new Entry(text, source, attempt, completionExpected, _time.GetTimestamp());
            _entries.Add(entry);
            return Snapshot(entry);
        }
    }

    /// <summary>Correlates a trusted terminal receipt without exposing text.</summary>
    public AnnouncementReceipt ObserveReceipt(string? text)
    {
        lock (_gate)
        {
            Prune();
            // A null text matches nothing and yields Uncorrelated. Entries registered with
            // completionExpected false can never match.
            var matches = text is null
                ? Array.Empty<Entry>()
                : _entries.Where(e => e.CompletionExpected
                    && string.Equals(e.Text, text, StringComparison.Ordinal)).ToArray();
            // Every matching entry's counter rises, including when the result is Duplicate.
            foreach (var e in matches) e.ReceiptMatches++;
            var state = matches.Length switch
            {
                0 => AnnouncementReceipt.Uncorrelated,
                1 => AnnouncementReceipt.Terminal,
                _ => AnnouncementReceipt.Duplicate,
            };
            return new AnnouncementReceipt(state,
                matches.Select(Snapshot).ToArray());
        }
    }

    /// <summary>
    /// Ends the diagnostic-only observation window. Bounded text may remain
    /// briefly for a genuine late trusted receipt; it never enters completion.
    /// </summary>
    public IReadOnlyList<AnnouncementObservation> CloseObservationWindows()
    {
        lock (_gate)
        {
            Prune();
            // ObservationEnded skips entries that are already closed, so a single call to this
            // method returns each entry at most once.
            var closed = _entries.Where(ObservationEnded).ToArray();
            foreach (var entry in closed) entry.ObservationClosed = true;
            return closed.Select(Snapshot).ToArray();
        }
    }

    /// <summary>
    /// The entries whose observation window is still open.
    /// </summary>
    public IReadOnlyList<AnnouncementObservation> OpenObservations()
    {
        lock (_gate)
        {
            Prune();
            // An entry leaves this list once 30 seconds have passed, even if
            // CloseObservationWindows has not yet marked it.
            return _entries.Where(e => !e.ObservationClosed
                && Elapsed(e) < ObservationWindow)
                .Select(Snapshot).ToArray();
        }
    }

    private TimeSpan Elapsed(Entry entry) => _time.GetElapsedTime(entry.Started);

    /// <summary>
    /// An entry whose age is exactly TextRetention is removed.
    /// </summary>
    private void Prune() =>
        _entries.RemoveAll(e => Elapsed(e) >= TextRetention);

    private AnnouncementObservation Snapshot(Entry entry) => new(
        entry.Id,
        entry.Source,
        entry.Attempt,
        entry.Text.Length,
        entry.CompletionExpected,
        (long)Elapsed(entry).TotalMilliseconds,
        entry.ReceiptMatches);

    private bool ObservationEnded(Entry entry) =>
        !entry.ObservationClosed && Elapsed(entry) >= ObservationWindow;

    private sealed class Entry
    {
        internal readonly string Id;
        internal readonly string Text;
        internal readonly string Source;
        internal readonly GameActionStamp Attempt;
        internal readonly bool CompletionExpected;
        internal readonly long Started;
        internal int ReceiptMatches;
        internal bool ObservationClosed;

        public Entry(string text, string source, GameActionStamp attempt,
            bool expected, long started)
        {
            // The Id is a new 32-character hex Guid, independent of the text.
            Id = Guid.NewGuid().ToString("N");
            Text = text;
            Source = source;
            Attempt = attempt;
            CompletionExpected = expected;
            Started = started;
        }
    }
}
