/*
 * Declares a die contract that yields integer rolls, and two race-game kinds.
 */
namespace Alsatix.RaceGames;

public interface IRaceDie { int Roll(); }
public enum RaceGameKind { Ludo, Snakes }
