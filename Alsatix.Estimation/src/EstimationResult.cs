/*
 * Result record for one move, with optional trick and round outcomes.
 */
using Alsatix.Contracts;

namespace Alsatix.Estimation;

/// <summary>
/// Only Accepted and Player are required; Round defaults to 1.
/// </summary>
public sealed record EstimationResult(
    bool Accepted,
    int Player,
    EstimationMove? Move = null,
    bool CallerSet = false,
    int? TrickWinner = null,
    bool RoundEnded = false,
    int Round = 1);
