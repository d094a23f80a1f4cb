namespace Alsatix.Presentation;

/// <summary>Fixed texts of the person lists; an unknown relation shows no state.</summary>
public static class Catalog
{
    public const string PlayerStateUnknown = "";
}
