/*
 * Defines the event kinds and the record that LabAnnouncements describes and deduplicates by Id.
 */
namespace Alsatix.AccessibilityLab.Services;

public enum LabEventKind
{
    PieceSelected,
    PieceAdded,
    PieceUpdated,
    PieceRemoved,
    DominoTried,
    BoardCleared,
    SelectionCancelled,
    TutorialStarted,
    TutorialCompleted,
    ToolChanged,
    Instruction
}

public sealed record LabEvent(
    Guid Id, LabEventKind Kind, string Subject, string? Destination = null)
{
    /// <summary>
    /// Each call draws a fresh Guid, so an event counts as a duplicate only when one with the same
    /// Id is published again.
    /// </summary>
    public static LabEvent New(LabEventKind kind, string subject, string? destination = null)
        => new(Guid.NewGuid(), kind, subject, destination);
}
