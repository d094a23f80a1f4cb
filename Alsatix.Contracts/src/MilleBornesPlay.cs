/*
 * Names a card to play by ID, optionally aimed at a player.
 */
namespace Alsatix.Contracts;

public sealed record MilleBornesPlay(int CardId, int? TargetPlayer = null);
