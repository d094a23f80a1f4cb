namespace Alsatix.Presentation.Services;

/// <summary>Displays an opportunity that has already been authorized by the server belonging to the correct player.</summary>
public interface IRewardedAdPresenter
{
    Task<RewardedAdOutcome> ShowAsync(Guid playerId, Guid ticketId, CancellationToken token);
}
