namespace Alsatix.Presentation;

/// <summary>The private table actions sent by TableActionAsync and session commands.</summary>
public static class TableActions
{
    public const string Accept = "accept";
    public const string Cancel = "cancel";
    public const string Leave = "decline";
    public const string Ready = "ready";
    public const string Start = "start";
    public const string StartWithBots = "start-bots";
    public const string Remove = "remove";
    public const string Transfer = "transfer";
    public const string ReplayRematch = "replay-rematch";
    public const string ReplayConfigure = "replay-configure";
}
