using System.Linq;

namespace Alsatix.Presentation.Services;

/// <summary>What a player still lacks for one card, by colour, and the gold the player holds to cover it.</summary>
public sealed record SplendorNeed(int[] Short, int Gold)
{
    public int Missing => System.Math.Max(0, Short.Sum() - Gold);
    public bool Ready => Missing == 0;
}
