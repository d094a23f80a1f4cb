/*
 * Record pairing recent champions with top legends for a tournament's honors.
 */
namespace Alsatix.Contracts;

public sealed record TournamentHonors(
    TournamentChampion[] Recent,
    TournamentLegend[] Top);
