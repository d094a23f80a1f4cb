namespace Alsatix.Contracts;

/// <summary>First-class queue/repeat edits.</summary>
public sealed record CouncilMediaEdit(string Operation, Guid? ItemId = null, long PositionMs = 0, long ExpectedRevision = 0, string? Repeat = null);
