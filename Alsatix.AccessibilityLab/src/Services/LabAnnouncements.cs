/*
 * Turns lab events into localized screen-reader text and announces each event id only once.
 * Publish checks the id against a bounded set of recent ids, updates the last text and counters,
 * raises Changed, then records the text to the interaction session and the announcement
 * diagnostics. Repeat re-records the last text without touching any state.
 */
namespace Alsatix.AccessibilityLab.Services;

public sealed class LabAnnouncements
{
    /// <summary>
    /// Only the 256 most recently accepted ids are remembered: when the 257th arrives, the oldest
    /// is dequeued and dropped from the set, so that id would be accepted again if republished.
    /// </summary>
    private const int RetainedEventCount = 256;

    private readonly HashSet<Guid> _seen = [];
    private readonly Queue<Guid> _order = [];

    public event Action? Changed;

    public string LastText { get; private set; } = Alsatix.Localization.L.Lab_Explore;
    public int AcceptedEventCount { get; private set; }
    public int IgnoredDuplicateCount { get; private set; }

    public bool Publish(LabEvent labEvent)
    {
        // A duplicate leaves LastText unchanged but still raises Changed, so listeners see the new
        // ignored count.
        if (!_seen.Add(labEvent.Id))
        {
            Alsatix.Presentation.Services.GameActionTrace.Mark("lab.announce.deduplicate");
            IgnoredDuplicateCount++;
            Changed?.Invoke();
            return false;
        }

        _order.Enqueue(labEvent.Id);
        while (_order.Count > RetainedEventCount)
        {
            _seen.Remove(_order.Dequeue());
        }

        LastText = FormatText(labEvent);
        AcceptedEventCount++;
        Changed?.Invoke();
        GameInteractionSession.Speak(LastText);
        ScreenReaderAnnouncementDiagnostics.Announce(LastText, "agent-event");
        return true;
    }

    public void Repeat()
    {
        GameInteractionSession.Speak(LastText);
        ScreenReaderAnnouncementDiagnostics.Announce(LastText, "agent-event");
    }

    /// <summary>
    /// SelectionCancelled ignores the subject, while Instruction and any other kind announce the
    /// subject text as given.
    /// </summary>
    private static string FormatText(LabEvent labEvent) => labEvent.Kind switch
    {
        LabEventKind.PieceSelected => Alsatix.Localization.L.Lab_Selected(labEvent.Subject),
        LabEventKind.PieceAdded => Alsatix.Localization.L.Lab_Added(labEvent.Subject),
        LabEventKind.PieceUpdated => Alsatix.Localization.L.Lab_Updated(labEvent.Subject),
        LabEventKind.DominoTried => Alsatix.Localization.L.Lab_Tried(labEvent.Subject),
        LabEventKind.SelectionCancelled => Alsatix.Localization.L.Lab_Cleared,
        _ => labEvent.Subject,
    };
}
