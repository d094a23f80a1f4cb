/*
 * Offers an awaitable prompt for a page; PromptAsync as written completes immediately.
 */
namespace Alsatix.AccessibilityLab.Services;

internal static class CallScreenPrompt
{
    public static async System.Threading.Tasks.Task PromptAsync(Microsoft.Maui.Controls.Page page)
    {
        await System.Threading.Tasks.Task.CompletedTask;
    }

    private const string AskedKey = "calls.fullscreen.asked";
}
