/*
 * Builds the About screen once, in its constructor, as a fixed stack of styled labels and buttons
 * added to the inherited Body in display order. The buttons either run a platform action, such as
 * a clipboard copy with a spoken confirmation, sharing or opening a browser, or they push another
 * page through Open. The version text is computed once and used by both the label and the copy
 * button.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class AboutPage : ClubPage
{
    public AboutPage() : base(L.Settings_About)
    {
        Body.Add(GameStyle.Title(L.Onboarding_Welcome, 30));
        Body.Add(GameStyle.Label(L.About_Introduction));
        var team = new VerticalStackLayout { Spacing = 12 };
        team.Add(GameStyle.SectionTitle(L.About_Team));
        team.Add(GameStyle.Label(L.About_TeamIntroduction, 16, GameStyle.Muted));
        // Three fixed strings, each shown as a bold 19-point label inside the team surface.
        foreach (var name in new[] { ada.ctq.sA(), ada.ctq.sa(), ada.ctq.sB() })
        {
            team.Add(GameStyle.Label(name, 19, bold: true));
        }
        Body.Add(GameStyle.Surface(team));
        Body.Add(GameStyle.Label(L.About_Thanks));
        Body.Add(GameStyle.Label(L.About_Tagline, 20, bold: true));
        // Version and build are read once here, and the copy handler captures this same string, so
        // the clipboard gets exactly the text that is displayed.
        var version = L.About_Version(Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString, Microsoft.Maui.ApplicationModel.AppInfo.Current.BuildString);
        Body.Add(GameStyle.Label(version, 15, GameStyle.Muted));
        Body.Add(GameStyle.Button(L.About_CopyVersion, ada.ctq.sb(), async () =>
        {
            await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(version);
            // Copying gives no visible feedback, so the result is spoken to screen-reader users.
            Microsoft.Maui.Accessibility.SemanticScreenReader.Default.Announce(L.About_Copied);
        }));
        Body.Add(GameStyle.Button(L.About_Contact, ada.ctq.sC(), () => Open(new ContactPage())));
        Body.Add(GameStyle.Button(L.Privacy_Title, ada.ctq.sc(), () => Open(new PrivacyPage())));
        Body.Add(GameStyle.Button(L.About_Licenses, ada.ctq.sD(), () => Open(new AppLicensesPage())));
        Body.Add(GameStyle.Button(L.About_Share, ada.ctq.sd(), async () => await AppShare.ShareAsync()));
        // On Windows the update check stays inside the app; every other platform opens the
        // download address in an external browser instead.
        if (OperatingSystem.IsWindows())
        {
            Body.Add(GameStyle.Button(L.WindowsUpdate_Check, ada.ctq.sE(), () => Open(new WindowsUpdatePage())));
        }
        else
        {
            Body.Add(GameStyle.Button(L.About_Store, ada.ctq.se(), async () =>
                await Microsoft.Maui.ApplicationModel.Browser.Default.OpenAsync(Alsatix.Client.ClientBuild.DownloadUrl)));
        }
        Notice(L.About_Credits);
    }
}
