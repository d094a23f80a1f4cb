/*
 * Holds one pending rewarded-ad attempt per server and actor. Its random AttemptId exists before
 * any server ticket, and TicketId and the show flags are filled in as the flow advances. The
 * in-memory store keeps at most one attempt per pair, and writing null clears that pair.
 */
namespace Alsatix.Presentation.Services;

/// <summary>
/// The device-local key to one reward before the server has issued its ticket. The random
/// local id is the create request's deduplication key, so replay never needs to restart the
/// provider or infer the ticket from the reward type and time.
/// </summary>
/// <param name="AttemptId">Cross-process replay identity.</param>
/// <param name="TicketId">The server ticket once a create response or ticket lookup identifies it.</param>
/// <param name="ShowStarted">Distinguishes safely retryable creation failures from sealed providers.</param>
public sealed record RewardedAdAttempt(
    Guid AttemptId, Guid? TicketId, bool ShowStarted, DateTimeOffset CreatedAt,
    DateTimeOffset? ShowStartedAt = null);

public sealed class MemoryRewardedAdAttemptStore : IRewardedAdAttemptStore
{
    /// <summary>
    /// Keys on the server's AbsoluteUri string, so two Uri objects for the same address share one
    /// slot.
    /// </summary>
    private readonly Dictionary<(string Server, Guid Actor), RewardedAdAttempt> _attempts = new();

    public Task<RewardedAdAttempt?> ReadAsync(Uri server, Guid actor)
    {
        // The lock guards the dictionary for callers on different threads, and the task is
        // returned already completed.
        lock (_attempts) return Task.FromResult(_attempts.GetValueOrDefault(
            (server.AbsoluteUri, actor)));
    }

    public Task WriteAsync(Uri server, Guid actor, RewardedAdAttempt? attempt)
    {
        lock (_attempts)
        {
            // Writing null deletes the entry, while any other value replaces what was stored.
            if (attempt is null) _attempts.Remove((server.AbsoluteUri, actor));
            else _attempts[(server.AbsoluteUri, actor)] = attempt;
        }
        return Task.CompletedTask;
    }
}
