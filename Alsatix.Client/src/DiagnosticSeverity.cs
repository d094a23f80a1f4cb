namespace Alsatix.Client;

/// <summary>Levels passed to <see cref="ClientDiagnostics.Record"/>.</summary>
public static class DiagnosticSeverity
{
    public const string Operational = "info";
}
