/*
 * Turns Fruit Salad game state sent by the server into localized display text, and compares two
 * snapshots to produce event messages. FruitName and Mark map the server's fruit keys to localized
 * strings. Name resolves a player id for Status, Item and Changes. Changes reads the previous and
 * current CouncilSnapshot and returns the messages in a fixed order: cut, departures, proposal,
 * then status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// Model-side noun and outcome names for Fruit Salad. The server reports outcomes; the client localizes.
/// </summary>
public static class CouncilFruitText
{
    /// <summary>
    /// Keys must match exactly and are case-sensitive. An unrecognised key is returned unchanged,
    /// so a fruit with no translation still shows its raw name.
    /// </summary>
    public static string FruitName(string name) => name switch
    {
        "Apple" => L.LoungeFruitName_Apple,
        "Banana" => L.LoungeFruitName_Banana,
        "Orange" => L.LoungeFruitName_Orange,
        "عنب" => L.LoungeFruitName_Grapes,
        "بطيخ" => L.LoungeFruitName_Watermelon,
        "فراولة" => L.LoungeFruitName_Strawberry,
        "كرز" => L.LoungeFruitName_Cherry,
        "أناناس" => L.LoungeFruitName_Pineapple,
        "مانجو" => L.LoungeFruitName_Mango,
        "كيوي" => L.LoungeFruitName_Kiwi,
        "ليمون" => L.LoungeFruitName_Lemon,
        "Pear" => L.LoungeFruitName_Pear,
        "خوخ" => L.LoungeFruitName_Peach,
        "مشمش" => L.LoungeFruitName_Apricot,
        "رمان" => L.LoungeFruitName_Pomegranate,
        "Fig" => L.LoungeFruitName_Fig,
        "تمر" => L.LoungeFruitName_Dates,
        "Coconut" => L.LoungeFruitName_Coconut,
        "Papaya" => L.LoungeFruitName_Papaya,
        "جوافة" => L.LoungeFruitName_Guava,
        "Plum" => L.LoungeFruitName_Plum,
        "Melon" => L.LoungeFruitName_Melon,
        "توت" => L.LoungeFruitName_Berries,
        "أفوكادو" => L.LoungeFruitName_Avocado,
        "Dragon fruit" => L.LoungeFruitName_DragonFruit,
        _ => name
    };

    /// <summary>
    /// Only some fruits have a mark. Any other key returns an empty string, so callers can append
    /// the result without a null check.
    /// </summary>
    public static string Mark(string name) => name switch
    {
        "Apple" => L.LoungeFruitMark_Apple,
        "Banana" => L.LoungeFruitMark_Banana,
        "أناناس" => L.LoungeFruitMark_Pineapple,
        "Orange" => L.LoungeFruitMark_Orange,
        "عنب" => L.LoungeFruitMark_Grapes,
        "بطيخ" => L.LoungeFruitMark_Watermelon,
        "فراولة" => L.LoungeFruitMark_Strawberry,
        "خوخ" => L.LoungeFruitMark_Peach,
        "كيوي" => L.LoungeFruitMark_Kiwi,
        "ليمون" => L.LoungeFruitMark_Lemon,
        "Pear" => L.LoungeFruitMark_Pear,
        "مانجو" => L.LoungeFruitMark_Mango,
        "كرز" => L.LoungeFruitMark_Cherry,
        "Melon" => L.LoungeFruitMark_Melon,
        "توت" => L.LoungeFruitMark_Berries,
        "أفوكادو" => L.LoungeFruitMark_Avocado,
        "Coconut" => L.LoungeFruitMark_Coconut,
        _ => ""
    };

    /// <summary>
    /// Ids not found in Players resolve to the host's name rather than failing.
    /// </summary>
    public static string Name(CouncilFruit game, Guid id) => game.Players.FirstOrDefault(player => player.PlayerId == id)?.Name ?? game.Host.Name;

    /// <summary>
    /// A null game gives a null phase and falls through to the start prompt. While choosing, the
    /// chooser sees "your turn". Compact mode shows a one-based seat number, so a chooser at array
    /// index 2 appears as 3. Otherwise the chooser's name is shown. A finished game with an outcome
    /// not listed here reads as cancelled.
    /// </summary>
    public static string Status(CouncilFruit game, Guid viewer, bool compact = false) => game?.Phase switch
    {
        var value when value == OpenCouncil.PhaseRegistration => L.LoungeFruit_Registration(game.Registered.Length),
        var value when value == OpenCouncil.PhaseWriting => game.Chooser == viewer ? L.LoungeFruit_YourTurn : compact ? L.LoungeFruit_PlayerTurn(Array.FindIndex(game.Players, player => player.PlayerId == game.Chooser) + 1) : L.LoungeFruit_Chooser(Name(game, game.Chooser!.Value)),
        var value when value == OpenCouncil.PhaseFinished => game.Outcome switch { var result when result == OpenCouncil.OutcomeFinished => L.LoungeFruit_Winner(Name(game, game.Winner!.Value)), var result when result == OpenCouncil.OutcomeClosed => L.LoungeFruit_HostLeft, var result when result == OpenCouncil.OutcomeTimeLimit => L.LoungeFruit_TimeLimit, var result when result == OpenCouncil.OutcomeExpired => L.LoungeFruit_Expired, _ => L.LoungeFruit_Cancelled },
        _ => L.LoungeFruit_StartPrompt
    };

    /// <summary>
    /// Builds the text from the fruit name, then either the revealed owner or the hidden-owner
    /// text, then the removed suffix if the item is removed.
    /// </summary>
    public static string Item(CouncilFruit game, CouncilFruitItem item) => FruitName(item.Name) + (item.RevealedPlayer is { } owner ? L.LoungeFruit_Owner(Name(game, owner)) : L.LoungeFruit_OwnerHidden) + (item.Removed ? L.LoungeFruit_Removed : "");

    public static string[] Changes(CouncilSnapshot? previous, CouncilSnapshot current)
    {
        // No messages are produced for the first snapshot, after a room or viewer switch, or when
        // no game is present, so no stale backlog is announced.
        if (previous == null || previous.Room.Id != current.Room.Id || previous.ViewerId != current.ViewerId || previous.Activities == null || current.Activities?.Fruit is not { } game) return Array.Empty<string>();
        var before = previous.Activities.Fruit;
        // A different game id means a new game. It is announced only while registration is open.
        if (before?.Id != game.Id) return game.Phase == OpenCouncil.PhaseRegistration ? new[] { L.LoungeFruit_Opened } : Array.Empty<string>();
        var messages = new List<string>();
        // A cut is reported once per cut step, so repeated snapshots of the same cut stay silent.
        if (game.LastCut is { } cut && cut.Step != before.LastCut?.Step) messages.Add(L.LoungeFruit_Cut(FruitName(game.Fruits[cut.Fruit].Name), Name(game, cut.Eliminated)));
        // A departure is reported only when the departed player's fruit has been revealed, and it
        // names that fruit.
        foreach (var player in game.Players)
            if (player.Status == OpenCouncil.StatusLeft && before.Players.Any(value => value.PlayerId == player.PlayerId && value.Status == OpenCouncil.PhaseWriting) && game.Fruits.FirstOrDefault(value => value.RevealedPlayer == player.PlayerId) is { } fruit) messages.Add(L.LoungeFruit_Left(player.Name, FruitName(fruit.Name)));
        // A proposal is announced on a new step or when the proposed index changes. A withdrawal
        // is only reported within the same step, because a step change clears it anyway.
        if (game.Proposed is { } proposal && (before.Step != game.Step || before.Proposed != proposal)) messages.Add(L.LoungeFruit_Proposed(FruitName(game.Fruits[proposal].Name)));
        else if (before.Step == game.Step && before.Proposed is not null && game.Proposed is null) messages.Add(L.LoungeFruit_ProposalRemoved);
        // Each step change ends with the fresh status line for the viewer.
        if (game.Step != before.Step) messages.Add(Status(game, current.ViewerId));
        return messages.ToArray();
    }
}
