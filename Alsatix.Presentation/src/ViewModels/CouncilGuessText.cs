/*
 * Produces localized Guess text from the server's phase and outcome values. Changes compares the
 * previous and current snapshots and emits messages in order: new clues, the latest attempt, point
 * gains and departures, then status on a step change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alsatix.Contracts;
using Alsatix.Localization;

namespace Alsatix.Presentation.ViewModels;

/// <summary>
/// Model-side display text for Guess, preserving the server's stable phase and outcome values.
/// </summary>
public static class CouncilGuessText
{
    /// <summary>
    /// Unknown ids fall back to a generic member label, not the host.
    /// </summary>
    public static string Name(CouncilGuess game, Guid id) => game.Players.FirstOrDefault(player => player.PlayerId == id)?.Name ?? L.LoungeGuess_Member;

    /// <summary>
    /// In the writing phase, non-compact text starts with a turn counter. Players who have already
    /// solved see the solved line instead of the describer.
    /// </summary>
    public static string Status(CouncilGuess game, Guid viewer, bool compact = false) => game?.Phase switch
    {
        var value when value == OpenCouncil.PhaseRegistration => L.LoungeGuess_Registration(game.Registered.Length, CouncilActivityCatalog.GuessMaximumPlayers),
        var value when value == OpenCouncil.PhaseWriting => (compact ? "" : L.LoungeGuess_Turn(game.Turn, game.Players.Length)) + (game.Describer == viewer ? L.LoungeGuess_YourDescription : game.Players.Any(player => player.PlayerId == viewer && player.Solved) ? L.LoungeGuess_Solved : compact ? L.LoungeGuess_Seat((Array.FindIndex(game.Players, player => player.PlayerId == game.Describer) + 1).ToString(CultureInfo.CurrentCulture)) : L.LoungeGuess_Describer(Name(game, game.Describer!.Value))),
        var value when value == OpenCouncil.PhaseFinished => game.Outcome switch { var result when result == OpenCouncil.OutcomeMax => (game.Winners.Length == 1 ? L.LoungeGuess_WinnerPrefix : L.LoungeGuess_TiePrefix) + string.Join(L.Common_ListSeparator, game.Winners.Select(id => Name(game, id))), var result when result == OpenCouncil.OutcomeNone => L.LoungeGuess_NoPoints, var result when result == OpenCouncil.OutcomeNotEnough => L.LoungeGuess_TooFew, var result when result == OpenCouncil.OutcomeExpired => L.LoungeGuess_Expired, _ => L.LoungeGuess_Cancelled },
        _ => L.LoungeGuess_WaitUpdate
    };

    public static string Attempt(CouncilGuessAttempt attempt) => attempt.Correct ? L.LoungeGuess_Correct(attempt.Points) : L.LoungeGuess_Wrong;

    public static string[] Changes(CouncilSnapshot? previous, CouncilSnapshot current)
    {
        if (previous == null || previous.Room.Id != current.Room.Id || previous.ViewerId != current.ViewerId || previous.Activities == null || current.Activities?.Guess is not { } game) return Array.Empty<string>();
        var before = previous.Activities.Guess;
        if (before?.Id != game.Id) return game.Phase == OpenCouncil.PhaseRegistration ? new[] { L.LoungeGuess_Opened } : Array.Empty<string>();
        var messages = new List<string>();
        // Within the same step, clues already seen are skipped: 2 before and 3 now lists only the
        // third. After a step change every clue is listed.
        foreach (var clue in game.Clues.Skip(before.Step == game.Step ? before.Clues.Length : 0)) messages.Add(L.LoungeGuess_Clue(clue.Text));
        // Attempts are reported once per attempt number.
        if (game.Attempt is { } attempt && attempt.Number != before.Attempt?.Number) messages.Add(Attempt(attempt));
        foreach (var player in game.Players)
        {
            var old = before.Players.FirstOrDefault(value => value.PlayerId == player.PlayerId);
            // Players missing from the earlier snapshot produce no messages.
            if (old != null)
            {
                // Point gains are announced only for other players and only on an increase.
                if (player.PlayerId != current.ViewerId && player.Points > old.Points) messages.Add(L.LoungeGuess_Points(player.Name, player.Points));
                // A departure is reported on the change from active to inactive.
                if (!player.Active && old.Active) messages.Add(L.LoungeGuess_Left(player.Name));
            }
        }
        if (game.Step != before.Step) messages.Add(Status(game, current.ViewerId));
        return messages.ToArray();
    }
}
