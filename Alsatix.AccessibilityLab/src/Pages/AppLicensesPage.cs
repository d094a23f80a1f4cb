using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// Shows the attribution notices shipped in the application package. The file
/// is read from the package when the page appears until it has been loaded.
/// </summary>
public sealed class AppLicensesPage : ClubPage
{
    private readonly Microsoft.Maui.Controls.Label _text = GameStyle.Label(L.About_LoadingLicenses, 15);
    private bool _loaded;

    public AppLicensesPage() : base(L.About_Licenses)
    {
        Body.Add(_text);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (_loaded)
        {
            return;
        }
        try
        {
            using var stream = await Microsoft.Maui.Storage.FileSystem.Current.OpenAppPackageFileAsync(ada.ctq.aaJ());
            using var reader = new StreamReader(stream);
            _text.Text = await reader.ReadToEndAsync();
            _loaded = true;
        }
        catch (Exception exception)
        {
            AppFaultLog.Record(ada.ctq.aaj(), exception);
            _text.Text = L.About_LicensesFailed;
        }
    }
}
