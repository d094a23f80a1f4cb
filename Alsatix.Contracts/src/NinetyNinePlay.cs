namespace Alsatix.Contracts;

/// <summary>Player-entered Ninety-Nine action. Only the current player may submit it.</summary>
public sealed record NinetyNinePlay(int CardId, int Value = 0);
