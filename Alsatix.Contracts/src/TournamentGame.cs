/*
 * Record giving a tournament game's rules version, name and allowed time controls.
 */
namespace Alsatix.Contracts;

public sealed record TournamentGame(
    string RulesVersion,
    string Name,
    string[] TimeControls);
