/*
 * The Windows endpoint volume reader is not in the repo. This build reads no device volume:
 * Read answers null, which the share level counts as full volume.
 */
namespace Alsatix.AccessibilityLab.Platforms.Windows;

internal static class EndpointVolume
{
    internal static double? Read() => null;
}
