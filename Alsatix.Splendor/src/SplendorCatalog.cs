/*
 * Holds the fixed card and noble tables and hands out copies of their entries by id. Each lookup
 * copies the entry and gives it a fresh cost array, so no caller can alter the static tables
 * through what it receives. AllCards goes through the same lookup, so every card in that list
 * carries its own cost array as well.
 */
using Alsatix.Contracts;
namespace Alsatix.Splendor;

public static class SplendorCatalog
{
    /// <summary>
    /// The first argument of each entry equals its index in the array, and Card(id) relies on that
    /// to find an entry by position. Each cost array has five entries, one per colour that Cost in
    /// the bot reads.
    /// </summary>
    static readonly SplendorCard[] Cards =
    [
        new(0,1,4,0,[1,1,1,1,0]),new(1,1,4,0,[1,2,1,1,0]),new(2,1,4,0,[2,2,0,1,0]),new(3,1,4,0,[0,0,1,3,1]),new(4,1,4,0,[0,0,2,1,0]),new(5,1,4,0,[2,0,2,0,0]),new(6,1,4,0,[0,0,3,0,0]),new(7,1,4,1,[0,4,0,0,0]),
        new(8,1,1,0,[1,0,1,1,1]),new(9,1,1,0,[1,0,1,2,1]),new(10,1,1,0,[1,0,2,2,0]),new(11,1,1,0,[0,1,3,1,0]),new(12,1,1,0,[1,0,0,0,2]),new(13,1,1,0,[0,0,2,0,2]),new(14,1,1,0,[0,0,0,0,3]),new(15,1,1,1,[0,0,0,4,0]),
        new(16,1,0,0,[0,1,1,1,1]),new(17,1,0,0,[0,1,2,1,1]),new(18,1,0,0,[0,2,2,0,1]),new(19,1,0,0,[3,1,0,0,1]),new(20,1,0,0,[0,0,0,2,1]),new(21,1,0,0,[0,2,0,0,2]),new(22,1,0,0,[0,3,0,0,0]),new(23,1,0,1,[0,0,4,0,0]),
        new(24,1,2,0,[1,1,0,1,1]),new(25,1,2,0,[1,1,0,1,2]),new(26,1,2,0,[0,1,0,2,2]),new(27,1,2,0,[1,3,1,0,0]),new(28,1,2,0,[2,1,0,0,0]),new(29,1,2,0,[0,2,0,2,0]),new(30,1,2,0,[0,0,0,3,0]),new(31,1,2,1,[0,0,0,0,4]),
        new(32,1,3,0,[1,1,1,0,1]),new(33,1,3,0,[2,1,1,0,1]),new(34,1,3,0,[2,0,1,0,2]),new(35,1,3,0,[1,0,0,1,3]),new(36,1,3,0,[0,2,1,0,0]),new(37,1,3,0,[2,0,0,2,0]),new(38,1,3,0,[3,0,0,0,0]),new(39,1,3,1,[4,0,0,0,0]),
        new(40,2,4,1,[3,2,2,0,0]),new(41,2,4,1,[3,0,3,0,2]),new(42,2,4,2,[0,1,4,2,0]),new(43,2,4,2,[0,0,5,3,0]),new(44,2,4,2,[5,0,0,0,0]),new(45,2,4,3,[0,0,0,0,6]),
        new(46,2,1,1,[0,2,2,3,0]),new(47,2,1,1,[0,2,3,0,3]),new(48,2,1,2,[5,3,0,0,0]),new(49,2,1,2,[2,0,0,1,4]),new(50,2,1,2,[0,5,0,0,0]),new(51,2,1,3,[0,6,0,0,0]),
        new(52,2,0,1,[0,0,3,2,2]),new(53,2,0,1,[2,3,0,3,0]),new(54,2,0,2,[0,0,1,4,2]),new(55,2,0,2,[0,0,0,5,3]),new(56,2,0,2,[0,0,0,5,0]),new(57,2,0,3,[6,0,0,0,0]),
        new(58,2,2,1,[3,0,2,3,0]),new(59,2,2,1,[2,3,0,0,2]),new(60,2,2,2,[4,2,0,0,1]),new(61,2,2,2,[0,5,3,0,0]),new(62,2,2,2,[0,0,5,0,0]),new(63,2,2,3,[0,0,6,0,0]),
        new(64,2,3,1,[2,0,0,2,3]),new(65,2,3,1,[0,3,0,2,3]),new(66,2,3,2,[1,4,2,0,0]),new(67,2,3,2,[3,0,0,0,5]),new(68,2,3,2,[0,0,0,0,5]),new(69,2,3,3,[0,0,0,6,0]),
        new(70,3,4,3,[3,3,5,3,0]),new(71,3,4,4,[0,0,0,7,0]),new(72,3,4,4,[0,0,3,6,3]),new(73,3,4,5,[0,0,0,7,3]),
        new(74,3,1,3,[3,0,3,3,5]),new(75,3,1,4,[7,0,0,0,0]),new(76,3,1,4,[6,3,0,0,3]),new(77,3,1,5,[7,3,0,0,0]),
        new(78,3,0,3,[0,3,3,5,3]),new(79,3,0,4,[0,0,0,0,7]),new(80,3,0,4,[3,0,0,3,6]),new(81,3,0,5,[3,0,0,0,7]),
        new(82,3,2,3,[5,3,0,3,3]),new(83,3,2,4,[0,7,0,0,0]),new(84,3,2,4,[3,6,3,0,0]),new(85,3,2,5,[0,7,3,0,0]),
        new(86,3,3,3,[3,5,3,0,3]),new(87,3,3,4,[0,0,7,0,0]),new(88,3,3,4,[0,3,6,3,0]),new(89,3,3,5,[0,0,7,3,0]),
    ];
    /// <summary>
    /// The noble ids likewise equal their array positions, and each cost array has five colour
    /// entries.
    /// </summary>
    static readonly SplendorNoble[] Nobles =
    [
        new(0,[4,4,0,0,0],3),new(1,[0,4,4,0,0],3),new(2,[0,0,4,4,0],3),new(3,[0,0,0,4,4],3),new(4,[4,0,0,0,4],3),
        new(5,[3,3,3,0,0],3),new(6,[0,3,3,3,0],3),new(7,[0,0,3,3,3],3),new(8,[3,0,0,3,3],3),new(9,[3,3,0,0,3],3),
    ];
    /// <summary>
    /// Returns a card by id. Ids outside 0 to 89 throw instead of indexing past the array.
    /// </summary>
    public static SplendorCard Card(int id)
    {
        if (id < 0 || id >= Cards.Length) throw new ArgumentOutOfRangeException(nameof(id));

        // A with expression copies the record but keeps the same array reference, so the cost is
        // cloned explicitly. Without the clone, a change to the returned Cost would change the
        // shared catalog entry.
        return Cards[id] with { Cost = (int[])Cards[id].Cost.Clone() };
    }
    public static SplendorNoble Noble(int id)
    {
        if (id < 0 || id >= Nobles.Length) throw new ArgumentOutOfRangeException(nameof(id));

        // The cost is cloned for the same reason as in Card.
        return Nobles[id] with { Cost = (int[])Nobles[id].Cost.Clone() };
    }
    /// <summary>
    /// Builds a new array on every read, one Card call per id, so the catalog is never shared with
    /// callers.
    /// </summary>
    public static IReadOnlyList<SplendorCard> AllCards => Enumerable.Range(0, Cards.Length).Select(Card).ToArray();
}
