/*
 * Builds the contact screen: one button opens the in-app inbox page, and three channel buttons
 * open fixed external addresses. Each channel button tries the system launcher first and falls
 * back to the external browser. Any failure is logged and announced rather than thrown.
 */
using Alsatix.Client;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// Contact the team through the channel best suited to each need. A private
/// message opens the built-in inbox, while public channels open outside the app.
/// </summary>
public sealed class ContactPage : ClubPage
{
    internal const string Telegram = "https://t.me/example_channel";
    internal const string YouTube = "https://www.youtube.com/@example-channel";
    /// <summary>
    /// This is a computed property, so the address follows the current UI language every time it is
    /// read.
    /// </summary>
    internal static string Website => UiText.Language == ada.ctq.bW()
        ? ada.ctq.sf()
        : ada.ctq.sF();

    public ContactPage() : base(L.About_Contact)
    {
        Body.Add(GameStyle.Label(L.Contact_Intro));
        Body.Add(GameStyle.Button(L.Contact_Messages, ada.ctq.sG(), () => Open(new OfficialInboxPage())));
        Body.Add(Channel(L.Contact_Telegram, ada.ctq.sg(), Telegram));
        Body.Add(Channel(L.Contact_YouTube, ada.ctq.sh(), YouTube));
        Body.Add(Channel(L.Contact_Website, ada.ctq.si(), Website));
    }

    private static Microsoft.Maui.Controls.Button Channel(string title, string label, string address)
    {
        var button = GameStyle.Button(title, label, async () =>
        {
            try
            {
                // If the launcher reports that it could not open the URI, the address opens in the
                // external browser; a malformed address makes new Uri throw, which the catch
                // handles.
                if (!await Microsoft.Maui.ApplicationModel.Launcher.Default.TryOpenAsync(new Uri(address)))
                {
                    await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(address,
                        Microsoft.Maui.ApplicationModel.BrowserLaunchMode.External);
                }
            }
            catch (Exception exception)
            {
                AppFaultLog.Record(ada.ctq.aDb(), exception);
                Microsoft.Maui.Accessibility.SemanticScreenReader.Default.Announce(L.Contact_OpenFailed);
            }
        });
        // Screen readers get a description built from the title by L.Contact_Outside.
        SemanticProperties.SetDescription(button, L.Contact_Outside(title));
        return button;
    }
}
