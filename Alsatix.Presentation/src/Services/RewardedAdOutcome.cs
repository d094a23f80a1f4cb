namespace Alsatix.Presentation.Services;

/// <summary>Outcome of a displayed opportunity. It does not mean yet that the reward has been granted.</summary>
public enum RewardedAdOutcome { Earned, Closed, NoFill, Failed }
