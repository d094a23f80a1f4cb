/*
 * Stores one hidden scenario and derives each suspect's true whereabouts from it, which Lied and
 * Solution then read without changing.
 */
namespace Alsatix.Investigation;

public sealed class InvestigationWorld
{
    public int Culprit { get; }
    public int Keeper { get; }
    public int KeeperPlace { get; }
    public int[] Motive { get; }
    public int Method { get; }
    public int[] Location { get; }

    public InvestigationWorld(int culprit, int keeper, int keeperPlace, int[] motive, int method, int[] claims)
    {
        Culprit = culprit;
        Keeper = keeper;
        KeeperPlace = keeperPlace;
        Motive = motive;
        Method = method;
        // Assumes four suspects: the culprit is placed at 0, the keeper at keeperPlace, and the
        // rest at their claims; if culprit equals keeper, 0 wins.
        Location = Enumerable.Range(0, 4).Select(x => x == culprit ? 0 : x == keeper ? keeperPlace : claims[x]).ToArray();
    }

    /// <summary>
    /// Returns -1 when no suspect has that motive, and the lowest index if several share it.
    /// </summary>
    public int Holder(int motive) => Array.IndexOf(Motive, motive);
    public bool Lied(int suspect) => suspect == Culprit || suspect == Keeper;
    public (int Culprit, int Motive, int Method) Solution => (Culprit, Motive[Culprit], Method);
}
