/*
 * Runs an asynchronous preparation at most once at a time and, on success, marks itself ready
 * before calling the apply action. A failure from prepare or apply leaves it not ready and reports
 * the exception. The preparing flag is cleared in finally, so a later Ensure can try again.
 */
namespace Alsatix.Presentation.Services;

/// <summary>One-shot ordinary-table ambience startup. The caller applies the result on its UI
/// thread only if <see cref="Ready"/> remains true, preserving immediate mute/close invalidation
/// even while a stream is still preparing.</summary>
public sealed class TableAmbiencePreparation
{
    private bool _preparing;

    public bool Ready { get; private set; }

    public void Ensure(
        System.Func<System.Threading.Tasks.Task> prepare,
        System.Action apply,
        System.Action<System.Exception> failed)
    {
        if (Ready || _preparing)
        {
            return;
        }

        // This is set before the task starts, so calls that arrive while prepare is awaited return
        // at once instead of starting a second one.
        _preparing = true;
        _ = AwaitAsync(prepare, apply, failed);
    }

    private async System.Threading.Tasks.Task AwaitAsync(
        System.Func<System.Threading.Tasks.Task> prepare,
        System.Action apply,
        System.Action<System.Exception> failed)
    {
        try
        {
            await prepare();
            Ready = true;
            apply();
        }
        catch (System.Exception ex)
        {
            Ready = false;
            failed(ex);
        }
        finally
        {
            _preparing = false;
        }
    }
}
