namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids of the private table's replay options.</summary>
public static class TestIds
{
    public const string PrivateReplayGame = "PrivateReplay.Game";
    public const string PrivateReplayClock = "PrivateReplay.Clock";
    public const string PrivateReplayDisconnection = "PrivateReplay.Disconnection";
    public const string PrivateReplayGroup = "";
    public const string PrivateReplayStart = "PrivateReplay.Start";
}
