using Microsoft.Maui.ApplicationModel;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// The way into the site's top-up purchase for the running account, opened in the browser.
/// </summary>
internal static class WebsiteTopUp
{
    /// <summary>
    /// Whether the top-up is offered on this system at all.
    /// </summary>
    public static bool Available => OperatingSystem.IsWindows();

    /// <summary>
    /// Remembers the account's id and public number, when the profile carries a number.
    /// </summary>
    public static void Observe(PlayerProfileView profile)
    {
        if (profile is not null && profile.PublicNumber > 0)
            _known = (profile.PlayerId, profile.PublicNumber);
    }

    private static (Guid Id, long Number)? _known;

    /// <summary>
    /// The site page behind the purchase button, in the current language, narrowed to one account by its number when that is known
    /// </summary>
    public static Uri Destination(long number) => new Uri("https://site.example/" +
        (UiText.Language == "ar" ? "web/games/casino/tablegames" : "web/en/games/casino/tablegames") +
        (number > 0 ? "?player=" + number.ToString(System.Globalization.CultureInfo.InvariantCulture) : ""));

    /// <summary>Opens the purchase page for the signed-in account in the external browser</summary>
    public static async Task Open()
    {
        var account = _known;
        var number = account is { } known && OnlineServices.Current.Player?.PlayerId == known.Id ? known.Number : 0L;
        try
        {
            await BrowserExtensions.OpenAsync(Browser.Default, Destination(number), BrowserLaunchMode.External);
        }
        catch (Exception exception)
        {
            AppFaultLog.Report("website-topup-open", exception);
        }
    }
}
