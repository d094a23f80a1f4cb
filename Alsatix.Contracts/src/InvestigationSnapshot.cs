namespace Alsatix.Contracts;

/// <summary>What one connection receives: a version and its view.</summary>
public sealed record InvestigationSnapshot(long Version, InvestigationView View);
