namespace Alsatix.Presentation;

/// <summary>The phases of the council's bomb game.</summary>
public static class BombTable
{
    public const string Registration = "Registration";
    public const string Live = "Playing";
    public const string Finished = "Finished";
}
