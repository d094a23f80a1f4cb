// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using Windows.Foundation;

namespace Windows.Storage.Streams;

public interface IRandomAccessStream : IDisposable
{
    ulong Size { get; }

    void Seek(ulong position);
}

public sealed class InMemoryRandomAccessStream : IRandomAccessStream
{
    public ulong Size => 0;

    public void Seek(ulong position)
    {
    }

    public void Dispose()
    {
    }
}

public sealed class DataReader : IDisposable
{
    public DataReader(IRandomAccessStream inputStream)
    {
    }

    public IAsyncOperation<uint> LoadAsync(uint count) => Completed<uint>.Instance;

    public void ReadBytes(byte[] value)
    {
    }

    public void Dispose()
    {
    }
}
