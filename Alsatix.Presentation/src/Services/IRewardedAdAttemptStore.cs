namespace Alsatix.Presentation.Services;

/// <summary>Keeps at most one pending rewarded-ad attempt per server and actor; writing null clears it.</summary>
public interface IRewardedAdAttemptStore
{
    Task<RewardedAdAttempt?> ReadAsync(Uri server, Guid actor);
    Task WriteAsync(Uri server, Guid actor, RewardedAdAttempt? attempt);
}
