namespace Alsatix.AccessibilityLab;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>().ConfigureFonts(fonts =>
        {
            fonts.AddFont("RyvoText.ttf", "RyvoText");
            fonts.AddFont("RyvoBold.ttf", "RyvoBold");
            fonts.AddFont("RyvoHeavy.ttf", "RyvoHeavy");
            fonts.AddFont("RyvoDisplay.ttf", "RyvoDisplay");
            fonts.AddFont("RyvoMono.ttf", "RyvoMono");
            fonts.AddFont("RyvoText.ttf", "BodyFont");
            fonts.AddFont("RyvoBold.ttf", "ButtonFont");
            fonts.AddFont("RyvoHeavy.ttf", "TitleFont");
        });
        return builder.Build();
    }
}
