using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Opens the operating system's native share sheet for installation.
/// TR: Kurulum için işletim sisteminin kendi paylaşma ekranını açar.
/// </summary>
static class AppShare
{
    /// <summary>Shares the platform-approved installation link.</summary>
    public static async Task Share()
    {
        try
        {
            await Microsoft.Maui.ApplicationModel.DataTransfer.Share.Default.RequestAsync(
                new Microsoft.Maui.ApplicationModel.DataTransfer.ShareTextRequest
                {
                    Title = L.About_Share,
                    Text = L.About_ShareMessage(ClientBuild.DownloadUrl),
                });
        }
        catch (Exception ex)
        {
            AppFaultLog.Report("share.failed", ex);
        }
    }
}
