/*
 * Re-checks an incoming call through a caller-supplied read, making at most three attempts and
 * returning the call only while it is still valid, otherwise null. Each attempt first checks the
 * caller's expiry and identity, then runs the read under its own deadline, and after a transient
 * failure waits a growing backoff before the next attempt. Caller cancellation is rethrown; every
 * other failure is reported and ends in null.
 */
using Alsatix.Contracts;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Verifies that an incoming call is still current for this recipient.</summary>
internal static class IncomingCallVerification
{
    public static async Task<PrivateCall?> VerifyIdentifiedCall(
        Guid actor,
        Guid peer,
        Guid id,
        DateTimeOffset expires,
        Func<bool> sameIdentity,
        Func<CancellationToken, Task<PrivateCall>> verify,
        Action<int, Exception> report,
        CancellationToken cancellation,
        TimeProvider? clock = null,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        TimeSpan? requestLimit = null)
    {
        clock ??= TimeProvider.System;
        delay ??= Task.Delay;
        for (var attempt = 1; attempt <= 3; attempt++)
        {
            cancellation.ThrowIfCancellationRequested();
            var remaining = expires - clock.GetUtcNow();
            if (remaining <= TimeSpan.Zero || !sameIdentity())
            {
                return null;
            }

            var replaySafeRead = CancellationTokenSource
                .CreateLinkedTokenSource(cancellation);
            try
            {
                var limit = requestLimit ?? TimeSpan.FromSeconds(6);
                // The read deadline is the shorter of the remaining window and the limit, which is
                // 6 seconds by default: with 4 seconds left it is 4, with 20 left it is 6.
                replaySafeRead.CancelAfter(remaining < limit
                    ? remaining
                    : limit);
                // Backoff grows with the attempt: 500 ms after the first, 1000 ms after the
                // second.
                var backoff = TimeSpan.FromMilliseconds(500 * attempt);
                try
                {
                    var call = await verify(replaySafeRead.Token)
                        .WaitAsync(replaySafeRead.Token);
                    // A result that arrives just as the caller cancels is thrown away rather than
                    // returned.
                    cancellation.ThrowIfCancellationRequested();
                    // Identity is checked again after the await, and the returned copy's expiry is
                    // clamped to the earlier of the server's and the caller's, so it never
                    // outlives the window asked about.
                    return sameIdentity()
                        && IncomingCallLifetime.IsLive(
                            call,
                            actor,
                            peer,
                            id,
                            expires,
                            clock.GetUtcNow())
                        ? call with
                        {
                            ExpiresAt = call.ExpiresAt < expires
                                ? call.ExpiresAt
                                : expires
                        }
                        : null;
                }
                catch (OperationCanceledException) when (
                    cancellation.IsCancellationRequested)
                {
                    // Only the caller's own cancellation escapes; a timeout from the per-attempt
                    // deadline falls to the next handler and is reported like any other failure.
                    throw;
                }
                catch (Exception exception)
                {
                    report(attempt, exception);
                    // Read failures stay fail-closed; a transient transport
                    // fault is retried with backoff bounded by both the
                    // remaining window and the cancellation.
                    if (attempt == 3 || !NetworkFaultDetails.IsTransient(exception))
                    {
                        return null;
                    }

                    backoff = NetworkFaultDetails.ApplyServerBackoff(exception, backoff);
                }

                remaining = expires - clock.GetUtcNow();
                if (remaining <= TimeSpan.Zero || !sameIdentity())
                {
                    return null;
                }

                // A pause that would reach past expiry ends the check with null instead of
                // waiting.
                if (backoff >= remaining)
                {
                    return null;
                }

                await delay(backoff, cancellation);
            }
            finally
            {
                replaySafeRead.Dispose();
            }
        }

        return null;
    }
}
