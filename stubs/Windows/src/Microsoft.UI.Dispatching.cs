// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Microsoft.UI.Dispatching;

public delegate void DispatcherQueueHandler();

public sealed class DispatcherQueue
{
    public static DispatcherQueue? GetForCurrentThread() => null;

    public bool TryEnqueue(DispatcherQueueHandler callback) => false;
}
