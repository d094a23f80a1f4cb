namespace Alsatix.AccessibilityLab;

/// <summary>Web pages the app opens in the browser.</summary>
public static class Endpoints
{
    public const string PrivacyUrl = "https://alsatix.org/privacy/accessibilitylab/";
    public const string TermsUrl = "https://alsatix.org/terms/accessibilitylab/";
}
