namespace Alsatix.AccessibilityLab;

/// <summary>Fixed values the pages compare with or show.</summary>
public static class Constants
{
    /// <summary>The region code of the culture that stands for no country; it is left out of the country list.</summary>
    public const string NluCountryCode = "001";
    public const string ProfileCategory = "profile";
    public const string ReceiptSeparator = " · ";
    public const string WinOutcome = "win";
    public const string WinOutcomeAlternate = "won";
    public const string LossOutcome = "loss";
    public const string LossOutcomeAlternate = "lost";
    public const string DrawOutcome = "draw";
    public const string ForfeitOutcome = "forfeit";
    public const string WithdrawnOutcomeAlternate = "withdrawn";
    public const string TimeoutOutcome = "timeout";
    public const string DateTimeFormat = "g";
}
