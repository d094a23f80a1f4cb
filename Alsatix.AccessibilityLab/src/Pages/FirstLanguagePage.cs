using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// Shown on first install: fetches the first language pack, then moves on to
/// the Welcome screen.
/// </summary>
public sealed class FirstLanguagePage : ContentPage
{
    public FirstLanguagePage()
    {
        GameStyle.BindLobbyBackground(this);

        var logo = new Image
        {
            Source = ImageSource.FromFile("splash.png"),
            HeightRequest = 120,
            Aspect = Aspect.AspectFit,
            InputTransparent = true
        };
        // Decorative graphic, not a label.
        AutomationProperties.SetIsInAccessibleTree(logo, false);

        Content = new VerticalStackLayout
        {
            Spacing = 24,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Children =
            {
                logo,
                new ActivityIndicator { IsRunning = true, Color = GameStyle.Gold }
            }
        };
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await LanguageSettings.FetchFirstPackAsync();

        // Move on whether or not the pack could be fetched.
        if (Window is { } w && w.Page == this)
            w.Page = new WelcomePage();
    }
}
