namespace Alsatix.Presentation;

/// <summary>The results of a move in the council's crocodile game.</summary>
public static class CrocodileActivity
{
    public const string Safe = "safe";
    public const string Bite = "bite";
}
