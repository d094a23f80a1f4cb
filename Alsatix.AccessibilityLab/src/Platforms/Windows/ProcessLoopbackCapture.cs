/*
 * The Windows process-loopback capture behind audio sharing is not in the repo. This build has
 * none: Supported is false, so the share button stays hidden and nothing is captured.
 */
using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Platforms.Windows;

internal sealed class ProcessLoopbackCapture : AudioShareSource
{
    internal static bool Supported => false;

    internal override Task ReadyAsync() => throw new PlatformNotSupportedException();

    public override ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
