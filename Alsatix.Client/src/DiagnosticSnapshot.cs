namespace Alsatix.Client;

/// <summary>A current linked view of durable diagnostic journals and the current queue state.</summary>
public sealed record DiagnosticSnapshot(string[] Lines, long Dropped, long WriteFailures);
