// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Windows.Foundation;

namespace Windows.Storage;

public sealed class StorageFile
{
    public static IAsyncOperation<StorageFile> GetFileFromPathAsync(string path) => Completed<StorageFile>.Instance;
}
