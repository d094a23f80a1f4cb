namespace Alsatix.Contracts;

/// <summary>A well formed play intent that failed deterministic rules validation.</summary>
public sealed record MilleBornesRejectedPlay(MilleBornesPlay Play, string Reason);
