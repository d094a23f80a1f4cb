using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// The one microphone handoff shared across the app's WebViews.
/// </summary>
internal static class VoiceMicrophoneRoute
{
    internal static MicrophoneHandoff Shared { get; } = new();
}
