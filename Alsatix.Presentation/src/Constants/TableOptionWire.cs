namespace Alsatix.Presentation;

/// <summary>Wire values of private table options (PrivateTableOptions).</summary>
public static class TableOptionWire
{
    public const string DisconnectWait = "wait";
    public const string DisconnectBot = "bot";
    public const string None = "none";
}
