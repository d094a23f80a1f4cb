namespace Alsatix.Presentation;

/// <summary>The track operations of a council's media (CouncilMediaEdit.Operation).</summary>
public static class CouncilMediaTrackActions
{
    public const string Select = "select";
    public const string MoveUp = "move_up";
    public const string MoveDown = "move_down";
    public const string Remove = "remove";
}
