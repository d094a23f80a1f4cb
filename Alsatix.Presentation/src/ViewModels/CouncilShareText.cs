/*
 * Turns a salon snapshot into share text. Status reads the current share, and Changes compares
 * consecutive snapshots. Both decide between "you" and another player by comparing the sharer's
 * player id with the snapshot's viewer id.
 */
namespace Alsatix.Presentation.ViewModels;

using Alsatix.Contracts;
using Alsatix.Localization;

/// <summary>Builds a concise salon status and transition notice.</summary>
public static class CouncilShareText
{
    /// <summary>Returns the current share status for the viewer.</summary>
    /// <returns>A concise current-share description.</returns>
    public static string Status(CouncilSnapshot room)
    {
        // A missing activities block and a missing share both produce the "nobody" text.
        var share = room.Activities?.Share;
        return share is null
            ? L.LoungeShare_Nobody
            : share.Sharer.PlayerId == room.ViewerId
            ? L.LoungeShare_Yours
            : L.LoungeShare_Active(share.Sharer.Name);
    }

    /// <summary>Detects notable transitions while keeping frequent clock ticks silent.</summary>
    /// <returns>Zero or more event messages.</returns>
    public static string[] Changes(CouncilSnapshot? previous, CouncilSnapshot current)
    {
        // Compares only snapshots of the same room and viewer that both carry activities. Without
        // this, a first snapshot or a room switch would announce a share that was already running.
        if (previous is null || previous.Room.Id != current.Room.Id || previous.ViewerId != current.ViewerId
            || previous.Activities is null || current.Activities is null)
            return [];

        var before = previous.Activities.Share;
        var after = current.Activities.Share;
        // Shares are compared by id only, so two nulls or the same share with edited fields stay
        // silent. When a share is replaced by another, both the end and the start are announced.
        if (before?.Id == after?.Id) return [];

        List<string> changes = [];
        // The end is added before the start so the messages read in the order they happened.
        if (before is not null) changes.Add(L.LoungeShare_Ended);
        if (after is not null)
            changes.Add(after.Sharer.PlayerId == current.ViewerId
                ? L.LoungeShare_YouStarted
                : L.LoungeShare_Started(after.Sharer.Name));
        return [.. changes];
    }
}
