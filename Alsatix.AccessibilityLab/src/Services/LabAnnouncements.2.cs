/*
 * Turns lab events into screen-reader announcements and ignores any event whose Id matches one of
 * the last 256 accepted. An accepted event updates LastText and the counters, raises Changed, then
 * is announced and recorded for diagnostics; Repeat speaks LastText again without changing state.
 */
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

public sealed class LabAnnouncements
{
    private const int RetainedEventCount = 256;

    /// <summary>
    /// Works as a pair with _order: the set answers whether an Id was seen, and the queue keeps
    /// arrival order so the oldest Id can be evicted.
    /// </summary>
    private readonly HashSet<Guid> _seen = new();
    private readonly Queue<Guid> _order = new();

    public string LastText { get; private set; } = L.Lab_Explore;
    public int AcceptedEventCount { get; private set; }
    public int IgnoredDuplicateCount { get; private set; }
    public event Action? Changed;

    public bool Publish(LabEvent labEvent)
    {
        // A duplicate only increments IgnoredDuplicateCount and raises Changed; LastText is kept
        // and nothing is spoken.
        if (!_seen.Add(labEvent.Id))
        {
            Alsatix.Presentation.Services.GameActionTrace.Mark("lab.event.ignored_duplicate");
            IgnoredDuplicateCount++;
            Changed?.Invoke();
            return false;
        }

        _order.Enqueue(labEvent.Id);
        // On the 257th accepted event the first Id is dequeued and removed from _seen, so that Id
        // would be accepted again.
        while (_order.Count > RetainedEventCount)
            _seen.Remove(_order.Dequeue());

        LastText = Describe(labEvent);
        AcceptedEventCount++;
        Changed?.Invoke();
        GameInteractionSession.Announce(LastText);
        ScreenReaderAnnouncementDiagnostics.Record(LastText, "lab");
        return true;
    }

    public void Repeat()
    {
        GameInteractionSession.Announce(LastText);
        ScreenReaderAnnouncementDiagnostics.Record(LastText, "lab");
    }

    /// <summary>
    /// Kinds with no case of their own, such as PieceRemoved or Instruction, announce Subject as it
    /// is.
    /// </summary>
    private static string Describe(LabEvent labEvent) => labEvent.Kind switch
    {
        LabEventKind.PieceSelected => L.Lab_Selected(labEvent.Subject),
        LabEventKind.PieceAdded => L.Lab_Added(labEvent.Subject),
        LabEventKind.PieceUpdated => L.Lab_Updated(labEvent.Subject),
        LabEventKind.DominoTried => L.Lab_Tried(labEvent.Subject),
        LabEventKind.SelectionCancelled => L.Lab_Cleared,
        _ => labEvent.Subject
    };
}
