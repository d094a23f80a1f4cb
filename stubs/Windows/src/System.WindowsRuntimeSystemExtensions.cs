// Inert stand-in for the Windows App SDK / WinRT types that Alsatix.AccessibilityLab calls; nothing here runs on this machine.
using System.Runtime.CompilerServices;
using Windows.Foundation;

namespace System;

public static class WindowsRuntimeSystemExtensions
{
    public static Task AsTask(this IAsyncAction source, CancellationToken cancellationToken) => Task.CompletedTask;

    public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken) => Task.FromResult(default(TResult)!);

    public static TaskAwaiter GetAwaiter(this IAsyncAction source) => Task.CompletedTask.GetAwaiter();

    public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source) => Task.FromResult(default(TResult)!).GetAwaiter();
}
