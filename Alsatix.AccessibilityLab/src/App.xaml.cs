/*
 * Starts the application: the constructor loads stored settings and applies a saved theme, and
 * CreateWindow builds a window, picks its first page, then hands the window to a series of session
 * and settings helpers before returning it.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
            // Settings load here, before CreateWindow runs, so the LanguageSettings state it
            // checks is already read.
            ReadingSettings.Load();
            LanguageSettings.Load();
            AppearanceSettings.ApplySavedTheme(this);
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            // FirstLanguagePage is shown only while WaitsForFirstPack is true; otherwise the app
            // opens on WelcomePage.
            Page page = LanguageSettings.WaitsForFirstPack
                ? new FirstLanguagePage()
                : new WelcomePage();
            var window = new Window(page)
            {
                Title = L.App_Title,
                Width = 1240,
                Height = 880,
                MinimumWidth = 380,
                MinimumHeight = 560
            };
            // Records the window's destruction in a shared flag.
            window.Destroying += (_, _) => WindowsUiFaults.WindowClosed = true;
            AppearanceSettings.AttachWindow(window);
            BackgroundMusicSession.Attach(window, this);
            ForegroundScreenSession.Track(window);
            GameExitSession.Track(window);
            GameResumeSession.Attach(window);
            PrivateCallSession.Attach(window);
            PushNotificationSession.Attach(window);
            SocialSoundSession.Attach(window);
            InvitationSession.Start(window);
            AppUpdateSession.Start(window);
            LanguageSettings.Attach(window);
            PerformanceDiagnostics.Attach(window);
            WindowsKeyboardSession.Attach(window);
            return window;
        }
    }
}
