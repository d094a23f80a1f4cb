/*
 * Runs a read, then a live connection only if the read returned true; each step's exception goes
 * to its own callback and is not rethrown, so a failed read skips the connection.
 */
namespace Alsatix.AccessibilityLab.Services;

internal static class InvitationRefreshFlow
{
    internal static async Task Apply(
        Func<Task<bool>> readAndApply,
        Func<Task> connectLive,
        Action<Exception> readFailed,
        Action<Exception> liveFailed)
    {
        try
        {
            if (!await readAndApply())
            {
                return;
            }
        }
        catch (Exception exception)
        {
            readFailed(exception);
            return;
        }

        try
        {
            await connectLive();
        }
        catch (Exception exception)
        {
            liveFailed(exception);
        }
    }
}
