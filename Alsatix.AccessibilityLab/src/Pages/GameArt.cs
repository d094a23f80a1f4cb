namespace Alsatix.AccessibilityLab.Pages;

/// <summary>The welcome screen's mark, wordmark and control ids.</summary>
internal static class GameArt
{
    public const string Brand = "alsatix";
    public const string Username = "usernameEntryButton";
    public const string Guest = "guestPlayButton";
    public const string Privacy = "privacyPolicyButton";
    public const string Retry = "retryAccountProvidersButton";
    public const string Cancel = "accountCancelButton";
    public const string Provider = "continue-";
    public const string Terms = "readTermsButton";
    public const string Check = "acceptTermsButton";

    public static ImageSource Mark() => ImageSource.FromFile("logo_dark.png");
}
