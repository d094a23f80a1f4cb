namespace Alsatix.AccessibilityLab.Services;

/// <summary>Whether this device has accepted the terms of use.</summary>
internal static class TermsAcceptance
{
    private const string Key = "terms.accepted.v1";

    public static bool Accepted => Preferences.Default.Get(Key, false);

    public static void Mark() => Preferences.Default.Set(Key, true);

    public static Task Open() => Browser.Default.OpenAsync(Endpoints.TermsUrl);
}
