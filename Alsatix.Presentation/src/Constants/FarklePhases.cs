namespace Alsatix.Presentation;

/// <summary>The turn phases of a Farkle match (FarkleView.Phase), as FarkleGame writes them.</summary>
public static class FarklePhases
{
    public const string Roll = "roll";
    public const string Keep = "select";
    public const string Free = "decision";
}
