/*
 * Turns game numbers into spoken text for dice and dominoes. Face, Pair and OrderedPair take the
 * persian flag as an argument, while the Domino and Dice helpers read it from the two static
 * switches, so setting PersianDomino or PersianDice once changes every later call to those
 * helpers.
 */
using System.Globalization;
using Alsatix.Localization;

namespace Alsatix.Presentation.Services;

public static class GameNumberSpeech
{
    public static bool PersianDomino { get; set; }

    public static bool PersianDice { get; set; }

    /// <summary>
    /// Only faces 0 to 6 have an entry here; Face and OrderedPair check that range first, so the
    /// throwing arm is not reached through them.
    /// </summary>
    private static string Persian(int face) => face switch
    {
        0 => L.Speech_Persian0,
        1 => L.Speech_Persian1,
        2 => L.Speech_Persian2,
        3 => L.Speech_Persian3,
        4 => L.Speech_Persian4,
        5 => L.Speech_Persian5,
        6 => L.Speech_Persian6,
        _ => throw new ArgumentOutOfRangeException(nameof(face))
    };

    private static string Double(int face) => face switch
    {
        0 => L.Speech_Double0,
        1 => L.Speech_Double1,
        2 => L.Speech_Double2,
        3 => L.Speech_Double3,
        4 => L.Speech_Double4,
        5 => L.Speech_Double5,
        6 => L.Speech_Double6,
        _ => throw new ArgumentOutOfRangeException(nameof(face))
    };

    /// <summary>
    /// Outside 0 to 6 the Persian flag is ignored, so Face(7, true) gives the invariant digits "7"
    /// rather than throwing.
    /// </summary>
    public static string Face(int value, bool persian) =>
        persian && value is >= 0 and <= 6 ? Persian(value) : value.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Puts the larger face first, so Pair(2, 5) and Pair(5, 2) both read as OrderedPair(5, 2).
    /// </summary>
    public static string Pair(int first, int second, bool persian)
    {
        var hand = Math.Max(first, second);
        var other = Math.Min(first, second);
        return OrderedPair(hand, other, persian);
    }

    public static string OrderedPair(int first, int second, bool persian)
    {
        if (!persian)
        {
            return L.Speech_Pair(Face(first, false), Face(second, false));
        }
        // A Persian double in range gets its own word, so (3, 3) reads as Double(3), while (7, 7)
        // falls back to the pair form.
        return first == second && first is >= 0 and <= 6
            ? Double(first)
            : L.Speech_PersianPair(Face(first, true), Face(second, true));
    }

    public static string Domino(int value) => Face(value, PersianDomino);

    public static string DominoPair(int first, int second) => Pair(first, second, PersianDomino);

    /// <summary>
    /// Keeps the order given, unlike DominoPair.
    /// </summary>
    public static string DominoChainPair(int first, int second) => OrderedPair(first, second, PersianDomino);

    public static string Dice(int value) => Face(value, PersianDice);

    public static string DicePair(int first, int second) => Pair(first, second, PersianDice);

    public static string Six => PersianDice ? Dice(6) : L.Speech_Six;
}
