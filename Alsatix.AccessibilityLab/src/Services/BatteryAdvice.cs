/*
 * Exposes an async page hook that completes immediately without doing anything.
 */
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace Alsatix.AccessibilityLab.Services;

static class BatteryAdvice
{
    const string ShownKey = "battery.advice.shown";

    internal static async Task MaybeShow(Page page)
    {
        await Task.CompletedTask;
    }
}
