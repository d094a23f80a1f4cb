/*
 * Collapses bursts of Request calls into one posted run of update; the pending flag blocks further
 * posts until that run starts.
 */
namespace Alsatix.Presentation.Services;

/// <summary>Published latest-only notification; the callback reads current state.</summary>
public sealed class CoalescedUiUpdate(Action<Action> post, Action update)
{
    private int _pending;

    public void Request()
    {
        if (Interlocked.Exchange(ref _pending, 1) != 0)
            return;
        try
        {
            post(Run);
        }
        catch
        {
            Interlocked.Exchange(ref _pending, 0);
            throw;
        }
    }

    private void Run()
    {
        // The flag is cleared before update runs, so a request made during update posts a new run.
        Interlocked.Exchange(ref _pending, 0);
        update();
    }
}
