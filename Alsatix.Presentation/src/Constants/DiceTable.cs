namespace Alsatix.Presentation;

/// <summary>The phases of the council's dice table.</summary>
public static class DiceTable
{
    public const string Live = "Rolling";
}
