/*
 * Immutable record carrying a player's id, name, points, level, optional badge and flag.
 */
namespace Alsatix.Contracts;

public sealed record CouncilClubStanding(
    Guid PlayerId,
    string Name,
    long Points,
    int Level,
    string? Badge,
    bool Lit
);
