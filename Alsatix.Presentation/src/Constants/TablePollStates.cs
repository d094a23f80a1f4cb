namespace Alsatix.Presentation;

/// <summary>The match statuses of a table binding during which a seat can still be left (TableMatchBinding.Status).</summary>
public static class TablePollStates
{
    public const string Pending = "waiting";
    public const string Active = "playing";
}
