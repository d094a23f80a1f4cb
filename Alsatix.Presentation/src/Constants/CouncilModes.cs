namespace Alsatix.Presentation;

/// <summary>The feed modes of a council (CouncilGovernance.Mode, CouncilCatalog.Modes).</summary>
public static class CouncilModes
{
    public const string Chat5 = "chat5";
    public const string Chat7 = "chat7";
    public const string Chat10 = "chat10";
    public const string Chat15 = "chat15";
    public const string Broadcast5 = "broadcast5";
    public const string Broadcast11 = "broadcast11";
    public const string Team10 = "team10";
}
