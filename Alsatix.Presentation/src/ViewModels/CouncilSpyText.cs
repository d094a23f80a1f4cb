/*
 * Renders the Spy game as localized text. Role and Name resolve roles and player ids, falling back
 * to hidden or neutral words. CompactStatus shows the speaker's seat one-based, or an empty seat
 * when the speaker is absent, and otherwise defers to Status. Status reports registration against
 * a fixed ten, the round with its runoff marker, the vote state or the settled outcome. Any
 * unknown outcome reads as cancelled. Changes diffs two snapshots of one game into messages in a
 * fixed order: new clues, then a new result, then other departures, then the status when the step
 * moved.
 */
namespace Alsatix.Presentation.ViewModels;

using Alsatix.Contracts;
using Alsatix.Localization;

/// <summary>Renders a shared Spy status and revealed turn and round history.</summary>
public static class CouncilSpyText
{
    /// <summary>Whether the viewer plays in the room's Spy game.</summary>
    public static bool DirectlyMentions(CouncilSnapshot? room) =>
        room?.Activities?.Spy?.Players.Any(item => item.PlayerId == room.ViewerId) == true;

    /// <summary>Whether a result code refuses a Spy vote.</summary>
    public static bool VoteCode(string code) => code == CouncilCode.AlreadyVoted;

    /// <summary>The status text as shown on screen.</summary>
    public static string Visible(string status) => status;

    /// <summary>Names a side revealed by a completed game.</summary>
    /// <returns>A localized spy or citizen word.</returns>
    public static string Role(string role) =>
        role == CouncilSpyRoles.Spy ? L.LoungeSpy_Spy : role == CouncilSpyRoles.Citizen ? L.LoungeSpy_Citizen : L.LoungeSpy_Hidden;

    /// <summary>Finds a player's name without exposing hidden roles mid-game.</summary>
    /// <returns>The player name or a neutral fallback.</returns>
    public static string Name(CouncilSpy game, Guid id) =>
        game.Players.FirstOrDefault(item => item.PlayerId == id)?.Name ?? L.LoungeSpy_Member;

    /// <summary>Compactly names the local turn or output status without exposing unrevealed words.</summary>
    /// <returns>One shareable status value.</returns>
    public static string CompactStatus(CouncilSpy game, Guid viewer) => game.Phase switch
    {
        CouncilSpyPhases.Describing when game.Speaker != viewer =>
            L.LoungeSpy_Seat((game.Players.FirstOrDefault(item => item.PlayerId == game.Speaker)?.Seat + 1)
                                     ?.ToString(Alsatix.Localization.UiText.Culture) ?? ""),
        CouncilSpyPhases.Describing =>
            L.LoungeSpy_YourDescription,
        CouncilSpyPhases.Voting => game.Selected is null ? L.LoungeSpy_ChooseVote : L.LoungeSpy_VoteRecorded,
        _ => Status(game, viewer),
    };

    /// <summary>Describes whose input or outcome the current observed game waits on.</summary>
    /// <returns>A shareable status value.</returns>
    public static string Status(CouncilSpy game, Guid viewer) => game.Phase switch
    {
        CouncilSpyPhases.Registration => L.LoungeSpy_Registration(game.Registered.Length, 10),
        CouncilSpyPhases.Describing => L.LoungeSpy_Round(game.Round) +
               (game.Runoff ? L.LoungeSpy_Runoff : "") + " · " +
               (game.Speaker == viewer
                    ? L.LoungeSpy_YourWordDescription
                    : L.LoungeSpy_DescriptionTurn(game.Speaker is { } speaker ? Name(game, speaker) : L.LoungeSpy_Wait)),
        CouncilSpyPhases.Voting => L.LoungeSpy_Round(game.Round) +
               (game.Runoff ? L.LoungeSpy_RunoffVoting : L.LoungeSpy_Voting) + " · " +
               (game.Selected is null ? L.LoungeSpy_ChooseSuspect : L.LoungeSpy_VoteRecorded),
        CouncilSpyPhases.Settled => game.Outcome switch
        {
            CouncilSpyOutcomes.CitizensWon => L.LoungeSpy_CitizensWin,
            CouncilSpyOutcomes.SpiesWon => L.LoungeSpy_SpiesWin,
            CouncilSpyOutcomes.Draw => L.LoungeSpy_Draw,
            CouncilSpyOutcomes.Expired => L.LoungeSpy_Expired,
            _ => L.LoungeSpy_Cancelled,
        },
        _ => L.LoungeSpy_WaitUpdate,
    };

    /// <summary>Summarizes a completed turn, tally, elimination, and visible role.</summary>
    /// <returns>One result sentence.</returns>
    public static string Result(CouncilSpy game)
    {
        // A game without a last result yields an empty string rather than a sentence.
        if (game.LastResult is not { } result) return "";
        // Each tally entry becomes a name followed by its vote count, and the entries are joined
        // with the localized list separator.
        var tally = string.Join(L.Common_ListSeparator,
            result.Tallies.Select(item => $"{Name(game, item.PlayerId)}{L.LoungeSpy_VoteCount(item.Votes)}"));
        // The eliminated id must appear in Players, because First throws when no player matches. A
        // result with no eliminated player reads as a tie.
        return L.LoungeSpy_RoundResult(result.Round) + (result.Runoff ? L.LoungeSpy_Runoff : "") +
               " · " + tally + " · " +
               (result.Eliminated is { } id
                    ? L.LoungeSpy_Eliminated(Name(game, id), Role(game.Players.First(item => item.PlayerId == id).Role))
                    : L.LoungeSpy_Tied);
    }

    /// <summary>Announces a new shared Spy and newly revealed non-current public clues.</summary>
    /// <returns>Zero or more concise transition messages.</returns>
    public static string[] Changes(CouncilSnapshot? previous, CouncilSnapshot current)
    {
        // Uses the same room, viewer and activities guard as the share notices. It also needs a
        // current game before announcing anything.
        if (previous is null || previous.Room.Id != current.Room.Id || previous.ViewerId != current.ViewerId
            || previous.Activities is null || current.Activities?.Spy is not { } game) return [];

        var old = previous.Activities.Spy;
        // A new or different game id announces an opening only while registration is open, so
        // joining a game already under way stays silent. Past this point, old is known to be
        // non-null.
        if (old?.Id != game.Id)
            return game.Phase == CouncilSpyPhases.Registration ? [L.LoungeSpy_Opened] : [];

        List<string> output = [];
        // Takes the highest clue step already seen, or -1 when there were none, so every clue step
        // above it is new. For example, old steps 0, 1 and 2 give 2, so clues at steps 3 and 4 are
        // announced.
        var maxStep = old.Clues.Select(item => item.Step).DefaultIfEmpty(-1).Max();
        foreach (var clue in game.Clues.Where(item => item.Step > maxStep))
            output.Add(L.LoungeSpy_Description(Name(game, clue.PlayerId), clue.Text));

        // A result counts as new when its round or runoff flag changed. For example, round 2
        // followed by the round 2 runoff reports twice.
        if (game.LastResult is { } result && (old.LastResult?.Round != result.Round || old.LastResult.Runoff != result.Runoff))
            output.Add(Result(game));

        // Announces players who went from alive to dead, except the one eliminated in the current
        // result, whose removal the result sentence already reports.
        foreach (var player in game.Players.Where(item => !item.Alive &&
                    old.Players.Any(prior => prior.PlayerId == item.PlayerId && prior.Alive) &&
                    game.LastResult?.Eliminated != item.PlayerId))
            output.Add(L.LoungeSpy_Left(player.Name, Role(player.Role)));

        // The full status comes last and only when the game step changed, so it follows the events
        // that caused the change.
        if (game.Step != old.Step) output.Add(Status(game, current.ViewerId));
        return [.. output];
    }
}
