/*
 * Builds the screen-sharing status line and the list of announcements for one room snapshot.
 * Status reads only the current snapshot, while Changes compares two snapshots of the same room
 * and viewer.
 */
using Alsatix.Contracts;
using Alsatix.Localization;
namespace Alsatix.Presentation.ViewModels;
// Texto único para participantes y palcos en vivo.
public static class CouncilShareText
{
	public static string Status(CouncilSnapshot room)
	{
		CouncilShare? share=room.Activities?.Share;
		return share is null ? L.LoungeShare_Nobody : share.Sharer.PlayerId==room.ViewerId ? L.LoungeShare_Yours : L.LoungeShare_Active(share.Sharer.Name);
	}
	/// <summary>
	/// Returns nothing after a room switch, a viewer switch or a missing activity block, so the
	/// first snapshot after any of these never announces a share.
	/// </summary>
	public static string[] Changes(CouncilSnapshot? previous,CouncilSnapshot current)
	{
		if(previous is null||previous.Room.Id!=current.Room.Id||previous.ViewerId!=current.ViewerId||previous.Activities is null||current.Activities is null) return [];
		var old=previous.Activities.Share;
		var sharing=current.Activities.Share;
		// Comparing by share Id covers both nulls: no share before and after gives null == null,
		// so nothing is announced. Replacing sharer A with sharer B yields two lines, "ended" and
		// then "started".
		if(old?.Id==sharing?.Id) return [];
		var items=new System.Collections.Generic.List<string>();
		if(old is not null) items.Add(L.LoungeShare_Ended);
		if(sharing is not null) items.Add(sharing.Sharer.PlayerId==current.ViewerId?L.LoungeShare_YouStarted:L.LoungeShare_Started(sharing.Sharer.Name));
		return [..items];
	}
}
