/*
 * Stores the theme choice as "system", "light" or "dark" and applies it both to the MAUI
 * application theme and to the root element of each WinUI window. Windows are hooked through
 * AttachWindow because their native view may not exist yet; HandlerChanged and Created reapply the
 * theme once it does.
 */
namespace Alsatix.AccessibilityLab.Services;

public static class AppearanceSettings
{
    const string PreferenceKey = "appearance.theme";

    /// <summary>
    /// Any unknown or missing stored string reads as 0, the system theme.
    /// </summary>
    public static int SelectedIndex => Preferences.Default.Get(PreferenceKey, "system") switch
    {
        "light" => 1,
        "dark" => 2,
        _ => 0,
    };

    public static void ApplySavedTheme(Application application)
    {
        application.UserAppTheme = ToAppTheme(SelectedIndex);
        foreach (var window in application.Windows)
            ApplyToWindow(window);
    }

    public static void AttachWindow(Window window)
    {
        window.HandlerChanged += AttachedWindowHandlerChanged;
        window.Created += AttachedWindowCreated;
        ApplyToWindow(window);
    }

    public static void Select(int index)
    {
        // Out-of-range indexes are ignored and leave the stored choice unchanged.
        if (index is < 0 or > 2)
            return;
        Preferences.Default.Set(PreferenceKey, index switch
        {
            1 => "light",
            2 => "dark",
            _ => "system",
        });
        if (Application.Current is { } application)
            ApplySavedTheme(application);
    }

    static void AttachedWindowHandlerChanged(object? sender, EventArgs args)
    {
        if (sender is Window window)
            ApplyToWindow(window);
    }

    static void AttachedWindowCreated(object? sender, EventArgs args)
    {
        if (sender is Window window)
            ApplyToWindow(window);
    }

    static void ApplyToWindow(Window window)
    {
        // Returns silently until the handler exposes a WinUI window whose content is a
        // FrameworkElement, which is why the attach events retry later.
        if (window.Handler?.PlatformView is not Microsoft.UI.Xaml.Window nativeWindow)
            return;
        if (nativeWindow.Content is not Microsoft.UI.Xaml.FrameworkElement root)
            return;

        // Only write the property when it actually changes, so repeated
        // HandlerChanged events do not cause needless theme churn.
        Microsoft.UI.Xaml.ElementTheme elementTheme = SelectedIndex switch
        {
            1 => Microsoft.UI.Xaml.ElementTheme.Light,
            2 => Microsoft.UI.Xaml.ElementTheme.Dark,
            _ => Microsoft.UI.Xaml.ElementTheme.Default,
        };
        if (root.RequestedTheme != elementTheme)
            root.RequestedTheme = elementTheme;
    }

    /// <summary>
    /// Index 0 maps to Unspecified so the app follows the system theme.
    /// </summary>
    static AppTheme ToAppTheme(int index) => index switch
    {
        1 => AppTheme.Light,
        2 => AppTheme.Dark,
        _ => AppTheme.Unspecified,
    };
}
