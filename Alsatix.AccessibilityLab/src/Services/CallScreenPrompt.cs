/*
 * PromptAsync returns an already completed task and shows nothing on the given page.
 */
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Services;

internal static class CallScreenPrompt
{
    private const string AskedKey = "calls.fullscreen.asked";

    public static async Task PromptAsync(Page page)
    {
        await Task.CompletedTask;
    }
}
