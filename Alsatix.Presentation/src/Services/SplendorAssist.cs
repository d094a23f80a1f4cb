/*
 * Works out, for one player, what each Splendor card still costs after bonuses and held tokens,
 * ranks cards by that shortfall, and picks a take-three move. Need is the base. Closest runs Need
 * over every market and reserved card, and TakeFor uses both. TakeFor scores each legal
 * distinct-gem grab with serves, against the target's shortfall and against up to three other near
 * cards. Nothing is stored between calls, so every result depends only on the views passed in.
 */
using System.Linq;

namespace Alsatix.Presentation.Services;

/// <summary>Pure planning for the keys the human reads the board through: how far a card is
/// from the player, which gems would help, and which noble is close.</summary>
public static class SplendorAssist
{
    /// <summary>What <paramref name="player"/> still lacks to buy <paramref name="card"/>: the
    /// cost charged against that player's own gem bonuses and then the same colour of held
    /// tokens, alongside the gold the player holds.</summary>
    public static SplendorNeed Need(
        Alsatix.Contracts.SplendorPlayerView player, Alsatix.Contracts.SplendorCard card)
    {
        // Missing arrays count as holding nothing. Slot 5 of tokens is gold, which is never
        // charged here and is only reported separately.
        var tokens = player.Tokens ?? new int[6];
        var bonuses = player.Bonuses ?? new int[5];
        var take = new int[5];
        for (var colour = 0; colour < 5; colour++)
        {
            // Bonuses pay first, then same-colour tokens. A cost of 4 with bonus 1 and 2 tokens
            // leaves 3 and then lacks 1. Each step is floored at zero, so a surplus never becomes
            // negative.
            var left = System.Math.Max(0, card.Cost[colour] - bonuses[colour]);
            take[colour] = System.Math.Max(0, left - tokens[colour]);
        }

        return new SplendorNeed(take, tokens.Length > 5 ? tokens[5] : 0);
    }

    /// <summary>The gems still owed toward <paramref name="noble"/> by colour, after the bonuses
    /// <paramref name="player"/> already owns.</summary>
    public static int[] NobleShort(Alsatix.Contracts.SplendorPlayerView player, Alsatix.Contracts.SplendorNoble noble)
    {
        var owned = player.Bonuses ?? new int[5];
        // The result length follows noble.Cost, and colours past the end of owned count as zero
        // owned.
        return noble.Cost.Select((wanted, colour) =>
            System.Math.Max(0, wanted - (colour < owned.Length ? owned[colour] : 0))).ToArray();
    }

    /// <summary>Every open market card and every card <paramref name="player"/> reserved, closest
    /// first: least missing beats points, and points, level and id order within an equal
    /// shopping list.</summary>
    public static System.Collections.Generic.IReadOnlyList<(Alsatix.Contracts.SplendorCard Card, bool Reserved, SplendorNeed Need)> Closest(
        Alsatix.Contracts.SplendorView view, Alsatix.Contracts.SplendorPlayerView player)
    {
        // Market cards come before reserved ones in the concatenation. The list is materialised,
        // so Need runs once per card on each call.
        return view.Market.Select(c => (Card: c, Reserved: false))
            .Concat(view.Reserved.Select(c => (Card: c, Reserved: true)))
            .Select(x => (x.Card, x.Reserved, Need: Need(player, x.Card)))
            .OrderBy(x => x.Need.Missing).ThenByDescending(x => x.Card.Points).ThenBy(x => x.Card.Level).ThenBy(x => x.Card.Id)
            .ToArray();
    }

    /// <summary>The strongest legal three-different-gem grab for <paramref name="player"/> toward
    /// <paramref name="target"/>: tokens the target still needs, then least excess over the
    /// ten-token hand limit, then tokens closing other near cards. Null when the target is
    /// already affordable or no legal grab helps it.</summary>
    public static Alsatix.Contracts.SplendorMove? TakeFor(
        Alsatix.Contracts.SplendorView view, Alsatix.Contracts.SplendorPlayerView player, Alsatix.Contracts.SplendorCard target)
    {
        var need = Need(player, target);
        if (need.Ready)
        {
            return null;
        }

        // Held counts every token, gold included, against the ten-token limit. With 8 held, a
        // three-gem take gives Relief 1.
        var held = System.Linq.Enumerable.Sum(player.Tokens ?? new int[6]);
        // Up to three other cards that are not yet affordable, taken in Closest order, become
        // tie-breakers between grabs that help the target equally.
        var others = System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Where(Closest(view, player), x => x.Card.Id != target.Id && !x.Need.Ready)
                    .Take(3), x => x.Need.Short)
            .ToArray();
        return view.LegalPlays
            .Where(m => m.Kind == Alsatix.Contracts.SplendorMoveKind.Take && m.Tokens is { Length: 6 })
            .Select(m => (M: m, Helps: serves(m.Tokens!, need.Short),
                          Relief: System.Math.Max(0, held + System.Linq.Enumerable.Sum(m.Tokens!) - 10),
                          OtherHelps: System.Linq.Enumerable.Sum(others, x => serves(m.Tokens!, x))))
            .Where(x => x.Helps > 0)
            .OrderByDescending(x => x.Helps).ThenBy(x => x.Relief).ThenByDescending(x => x.OtherHelps)
            .Select(x => x.M).FirstOrDefault();
    }

    /// <summary>How many pieces of <paramref name="take"/> actually cover the card described by
    /// <paramref name="lacking"/>.</summary>
    internal static int serves(int[] take, int[] lacking)
    {
        // Only the five coloured slots count, each capped by what is lacking. For example, take
        // [1,1,1,0,0] against lacking [2,0,1,0,0] serves 2.
        return System.Linq.Enumerable.Sum(System.Linq.Enumerable.Range(0, 5),
            colour => System.Math.Min(take[colour], lacking[colour]));
    }
}
