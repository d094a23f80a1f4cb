namespace Alsatix.Contracts;

/// <summary>One repeatable point task, extra tasks may be added without changing the league API.</summary>
public sealed record CouncilTaskProgress(
    string Id,
    string Name,
    string Description,
    long Progress,
    long Target,
    long Points,
    long DailyLimit);

/// <summary>Public levels and one private next-step progress bar.</summary>
public sealed record CouncilLevelProgress(
    int Level,
    long Points,
    long LevelStartsAt,
    long NextLevelAt,
    string Badge,
    bool Lit);
