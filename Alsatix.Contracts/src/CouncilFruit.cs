/*
 * Immutable records describing a fruit activity's players, its fruit items, and each cut that
 * eliminates a player.
 */
namespace Alsatix.Contracts;

public sealed record CouncilFruitPlayer(Guid PlayerId, string Name, string Status);

public sealed record CouncilFruitItem(int Index, string Name, bool Removed, Guid? RevealedPlayer);

public sealed record CouncilFruitCut(int Step, Guid Chooser, int Fruit, Guid Eliminated);
