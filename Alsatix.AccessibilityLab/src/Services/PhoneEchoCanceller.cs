/*
 * Reports phone echo cancellation as unavailable, and its Attach call has no effect.
 */
namespace Alsatix.AccessibilityLab.Services;

internal static class PhoneEchoCanceller
{
    internal static bool Available => false;

    internal static void Attach(string id, string path)
    {
    }
}
