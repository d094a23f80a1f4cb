/*
 * Starts an asynchronous preparation and then applies it. Calls made while it is ready or running
 * are ignored, and a failed attempt can be retried.
 */
namespace Alsatix.Presentation.Services;

public sealed class TableAmbiencePreparation
{
    private bool _preparing;

    public bool Ready { get; private set; }

    public void Ensure(Func<Task> prepare, Action apply, Action<Exception> failed)
    {
        if (Ready || _preparing)
        {
            return;
        }
        _ = PrepareAsync(prepare, apply, failed);
    }

    private async Task PrepareAsync(Func<Task> prepare, Action apply, Action<Exception> failed)
    {
        // This is set before the first await, so an Ensure call made right after already sees it
        // and returns.
        _preparing = true;
        try
        {
            await prepare();
            Ready = true;
            apply();
        }
        catch (Exception exception)
        {
            // This is also reached if apply throws, so Ready reverts to false and the error is
            // passed to failed.
            Ready = false;
            failed(exception);
        }
        finally
        {
            _preparing = false;
        }
    }
}
