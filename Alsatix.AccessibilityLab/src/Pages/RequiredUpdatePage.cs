/*
 * Blocking screen for a required client update. One button opens the download location in an
 * external browser, a second runs the caller's retry delegate, and a shared status label reports
 * failures. The caller invokes ShowRetryFailure when its retry check fails.
 */
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Client;
using Alsatix.Localization;
using L = Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Pages;

public sealed class RequiredUpdatePage : ContentPage
{
    private readonly Label _status;
    public RequiredUpdatePage(Func<Task> retry)
    {
        _status = GameStyle.Label(LibService.Enums.enu.nbe, 16, GameStyle.Muted, false);
        Title = L.RequiredUpdate_Title;
        Services.LiveLanguage.BindFlowDirection(this);
        var open = GameStyle.Button(OperatingSystem.IsWindows() ? L.WindowsRelease_Download : L.RequiredUpdate_Store, LibService.Enums.enu.giy, async () =>
        {
            // Any failure to launch the browser is caught and shown in the status label. It is
            // also announced to screen readers, because the text appears without a change of
            // focus.
            try { await Browser.Default.OpenAsync(ClientBuild.DownloadUrl, BrowserLaunchMode.External); }
            catch { _status.Text = OperatingSystem.IsWindows() ? L.WindowsRelease_OpenFailed : L.RequiredUpdate_StoreFailed; SemanticScreenReader.Default.Announce(_status.Text); }
        }, false, false, false);
        var refresh = GameStyle.Button(L.RequiredUpdate_Retry, LibService.Enums.enu.gix, async () => await retry(), true, false, false);
        Content = new ScrollView { Content = new VerticalStackLayout { Padding = 24, Spacing = 20,
            Children = { GameStyle.Title(L.RequiredUpdate_Heading, 28), GameStyle.Label(L.RequiredUpdate_Message, 19, null, false), open, refresh, _status } } };
    }

    public void ShowRetryFailure() => _status.Text = OperatingSystem.IsWindows() ? L.WindowsRelease_CheckFailed : L.RequiredUpdate_CheckFailed;
    /// <summary>
    /// Returning true consumes the back press, so this page cannot be dismissed that way.
    /// </summary>
    protected override bool OnBackButtonPressed() => true;
}
