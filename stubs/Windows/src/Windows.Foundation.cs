// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
namespace Windows.Foundation;

public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

public interface IAsyncAction
{
}

public interface IAsyncOperation<TResult>
{
}

public struct Point(double x, double y)
{
    public double X { get; set; } = x;
    public double Y { get; set; } = y;
}

internal sealed class Completed<TResult> : IAsyncAction, IAsyncOperation<TResult>
{
    internal static readonly Completed<TResult> Instance = new();
}
