namespace Alsatix.Presentation;

/// <summary>The actions of a council activity edit (CouncilActivityEdit.Action).</summary>
public static class CouncilActivityActions
{
    public const string Start = "start";
    public const string Stop = "stop";
    public const string Clear = "clear";
    public const string Create = "create";
    public const string Join = "join";
    public const string Leave = "leave";
    public const string Begin = "begin";
    public const string Cancel = "cancel";
    public const string Guess = "guess";
    public const string Describe = "describe";
    public const string Respond = "respond";
    public const string Pause = "pause";
    public const string Resume = "resume";
    public const string Next = "next";
}
