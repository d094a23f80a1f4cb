/*
 * CanUse checks whether the suspect appears in Capability's list for that method index.
 */
using Alsatix.Contracts;

namespace Alsatix.Investigation;


public sealed record InvestigationPublic(int[] Claims, InvestigationFact[] Statements, int[][] Capability)
{
    public bool CanUse(int suspect, int method) => Capability[method].Contains(suspect);
}
