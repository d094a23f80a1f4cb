namespace Alsatix.Presentation;

/// <summary>The area, level and action names of the domino table's diagnostic records (ClientDiagnostics.Record).</summary>
public static class DominoDiagnostics
{
    public const string Source = "domino";
    public const string Domain = "info";
    public const string CommandSubmitted = "domino.command.submitted";
    public const string PresentationStarted = "domino.presentation.started";
    public const string PresentationStepStarted = "domino.presentation.step";
    public const string PresentationFinished = "domino.presentation.finished";
}
