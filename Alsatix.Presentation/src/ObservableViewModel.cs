/*
 * Wraps a toolkit async relay command so an async delegate runs at most once at a time. RunAsync
 * skips the call if the predicate fails or _running is already set, and clears the flag in finally
 * even when the delegate fails. It also notifies listeners before and after each run. Execute is
 * the ICommand entry and sends exceptions to the error callback or the trace log.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Alsatix.Presentation;

public abstract class ObservableViewModel : ObservableObject
{
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? property = null)
    {
        return SetProperty(ref field, value, property);
    }

    protected void Raise([CallerMemberName] string? property = null)
    {
        OnPropertyChanged(property);
    }
}

public sealed class AsyncCommand : ICommand
{
    private readonly AsyncRelayCommand _command;
    private readonly Func<Task> _execute;
    private readonly Func<bool>? _canExecute;
    private readonly Action<Exception>? _onError;
    private int _running;

    public AsyncCommand(
        Func<Task> execute,
        Func<bool>? canExecute = null,
        Action<Exception>? onError = null,
        bool disableWhileExecuting = true)
    {
        _execute = execute;
        _canExecute = canExecute;
        _onError = onError;
        _command = new AsyncRelayCommand(
            RunAsync,
            () => !(disableWhileExecuting && Volatile.Read(in _running) != 0) && (_canExecute?.Invoke() ?? true),
            disableWhileExecuting ? AsyncRelayCommandOptions.None : AsyncRelayCommandOptions.AllowConcurrentExecutions);
    }

    public event EventHandler? CanExecuteChanged
    {
        add => _command.CanExecuteChanged += value;
        remove => _command.CanExecuteChanged -= value;
    }

    public bool CanExecute(object? parameter)
    {
        return _command.CanExecute(parameter);
    }

    public Task ExecuteAsync()
    {
        return _command.ExecuteAsync(null);
    }

    private async Task RunAsync()
    {
        // CompareExchange moves _running from 0 to 1 atomically, so a second caller that sees 1
        // returns at once, and _execute never overlaps even when concurrent executions are
        // allowed.
        if (!(_canExecute?.Invoke() ?? true) || Interlocked.CompareExchange(ref _running, 1, 0) != 0)
        {
            return;
        }

        NotifyCanExecuteChanged();

        try
        {
            await _execute();
        }
        finally
        {
            Interlocked.Exchange(ref _running, 0);
            NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Being async void, nothing awaits this method, so exceptions are caught here rather than left
    /// to escape.
    /// </summary>
    public async void Execute(object? parameter)
    {
        try
        {
            await ExecuteAsync();
        }
        catch (Exception e)
        {
            if (_onError is null)
            {
                System.Diagnostics.Trace.TraceError(e.ToString());
                return;
            }

            _onError(e);
        }
    }

    public void NotifyCanExecuteChanged()
    {
        _command.NotifyCanExecuteChanged();
    }
}
