/*
 * Forwards exception-to-text formatting to the shared presentation helper.
 */
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public static class OnlineText
{
    public static string Error(Exception exception) => Presentation.Services.OnlineText.Error(exception);
}
