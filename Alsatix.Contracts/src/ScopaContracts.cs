/*
 * Fixes the Scopa room rules that both ends share, and the shape of a seat's action. Sides and
 * Side map seats to running totals: with four players, seats 0 and 2 feed total 0 and seats 1 and
 * 3 feed total 1, while with two or three players each seat keeps its own total. A ScopaAction
 * optionally carries the ScopaPlay it makes.
 */
namespace Alsatix.Contracts;

/// <summary>How Alsatix competes at Scopa, named in the room's rules and gated by generation.</summary>
public static class OnlineScopaRules
{
    /// <summary>
    /// The rule-set name for standard play, which RulesGeneration.Required ranks at generation 10.
    /// </summary>
    public const string Version = "scopa-v1";

    /// <summary>
    /// Matched by its own exact arm in RulesGeneration.Required ahead of the Supports arm, so it
    /// asks for generation 11.
    /// </summary>
    public const string FifteenVersion = "scopa-fifteen-v1";

    public const int Fifteen = 15;

    /// <summary>
    /// Exact, case-sensitive match on the two known names; any other spelling or casing returns
    /// false.
    /// </summary>
    public static bool Supports(string version) =>
        version == Version || version == FifteenVersion;

    /// <summary>Whether a room plays <see cref="FifteenVersion"/>.</summary>
    public static bool IsFifteen(string version) => version == FifteenVersion;

    /// <summary>Scopa's full deck.</summary>
    public const int DeckSize = 40;

    public const int SevenOfDiamonds = 16;

    /// <summary>The total that ends a game.</summary>
    public const int TargetPoints = 11;

    /// <summary>How far ahead a winner must be.</summary>
    public const int MinimumLead = 2;

    /// <summary>The pause between the final card of a hand and the next deal.</summary>
    public const int NextRoundDelaySeconds = 12;

    /// <summary>Four players play as two teams.</summary>
    public static bool TeamPlay(int players) => players == 4;

    /// <summary>How many running totals a room keeps.</summary>
    public static int Sides(int players) => TeamPlay(players) ? 2 : players;

    /// <summary>Which total a seat feeds: under teams, alternate seats share one.</summary>
    public static int Side(int seat, int players) => TeamPlay(players) ? seat % 2 : seat;
}

/// <summary>One played card, and the cards it takes up with it.</summary>
public sealed record ScopaPlay(int CardId, long Capture = 0);

/// <summary>One action a seat takes at Scopa: its kind, and the card played when it plays one.</summary>
public sealed record ScopaAction(
    ScopaActionKind Kind,
    ScopaPlay? Play = null);
