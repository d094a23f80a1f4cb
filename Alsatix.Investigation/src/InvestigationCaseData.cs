/*
 * Declares a data-only record for one case, with no logic of its own.
 */
namespace Alsatix.Investigation;

using Alsatix.Contracts;

/// <summary>
/// Record equality compares the array members by reference, not by their contents.
/// </summary>
public sealed record InvestigationCaseData(
    int Culprit,
    int Keeper,
    int KeeperPlace,
    int[] Motive,
    int Method,
    int[] Claims,
    InvestigationFact[] Statements,
    int[][] Capability,
    InvestigationFact[] Pool,
    InvestigationTestimony SpareTestimony,
    int[] Decisive);
