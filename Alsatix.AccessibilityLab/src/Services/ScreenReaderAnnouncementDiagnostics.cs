/*
 * Passes announcements straight to the MAUI screen reader and drops the reason. The watch, read
 * and flush hooks do nothing, diagnostics report off, and VoiceOver state is unknown.
 */
using Microsoft.Maui.Accessibility;
namespace Alsatix.AccessibilityLab.Services;
internal static class ScreenReaderAnnouncementDiagnostics
{
    internal static void Announce(string message, string? reason) =>
        SemanticScreenReader.Default.Announce(message);
    internal static void StartWatching() {
    }
    internal static void RequestRead() {
    }
    internal static void Flush() {
    }
    internal static bool Enabled => false;
    internal static bool? VoiceOverRunning => null;
}
