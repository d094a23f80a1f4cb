namespace Alsatix.AccessibilityLab;

/// <summary>Automation ids of the Splendor table's action buttons and option items.</summary>
internal static class GameActionPalette
{
    public const string Retry = "Splendor.Retry";
    public const string Pass = "Splendor.Pass";
    public const string Clear = "Splendor.Clear";
    public const string Assist = "Splendor.Assist";
    public const string Actions = "Splendor.Store";
    public const string HoldingsLine = "Splendor.Holdings.";
    public const string Information = "Splendor.Holdings";
    public const string Cancel = "Splendor.Withdraw";
}
