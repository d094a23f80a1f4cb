/*
 * Separates showing a rewarded ad for a player and server ticket from the reward flow, and defines
 * an exception that carries an outcome for failures raised before the provider starts.
 */
namespace Alsatix.Presentation.Services;

/// <summary>Provider presentation, separate from the server-verifiable reward flow.</summary>
public interface IRewardedAdPresenter
{
    Task<RewardedAdOutcome> ShowAsync(Guid playerId, Guid ticketId,
        CancellationToken token);

    /// <summary>True only for deterministic development and closed-track rehearsals. A
    /// disabled env file instead has no presenter, so no reward server record is created.</summary>
    bool TestUnit => false;
}

/// <summary>
/// Sealed /types failure raised before any provider activity. The coordinator uses this only
/// when it proves that a server ticket exists; a phone/server capability disagreement cannot
/// create additional server records.
/// </summary>
public sealed class RewardedAdLoadException(RewardedAdOutcome outcome) : Exception
{
    public RewardedAdOutcome Outcome { get; } = outcome;
}
