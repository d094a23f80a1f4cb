/*
 * Produces the text for the surprise-box game: prize, box and status descriptions, plus
 * announcements computed by diffing two snapshots. Prizes that are still hidden stay hidden in the
 * text, because Prize shows a placeholder whenever the prize is null.
 */
using System.Linq;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
namespace Alsatix.Presentation.ViewModels;
// Texto único para jugadores y palco; nunca revela caja ni destinatarios ocultos.
public static class CouncilSurpriseText
{
	/// <summary>
	/// The text distinguishes a hidden prize (null), an empty box (no GiftId), and a gift. A gift
	/// uses its catalog name, or a generic label when the id is not in the catalog, followed by the
	/// quantity.
	/// </summary>
	public static string Prize(CouncilSurprisePrize? prize) => prize is null ? L.LoungeSurprise_Hidden : prize.GiftId is null ? L.LoungeSurprise_Empty : (CouncilProgressCatalog.Gifts.FirstOrDefault(gift=>gift.Id==prize.GiftId) is {} gift ? GrowthCatalogText.Gift(gift) : L.LoungeSurprise_Gift)+UiText.LabelSeparator+prize.Quantity;
	/// <summary>
	/// Box numbers are shown one-based. The recipient is appended only when present.
	/// </summary>
	public static string Box(CouncilSurpriseBox box) => L.LoungeSurprise_Box(box.Index+1)+Prize(box.Prize)+(box.Recipient is {} recipient ? L.LoungeSurprise_Recipient(recipient.Name) : UiText.Empty);
	public static string Status(CouncilSurprise? game,System.Guid viewer)=>game is null?L.LoungeSurprise_StartPrompt:game.Phase==Wire.Finished?game.Outcome switch{Wire.Completed=>L.LoungeSurprise_Completed,Wire.TimedOut=>L.LoungeSurprise_TimeLimit,Wire.HostLeft=>L.LoungeSurprise_HostLeft,_=>L.LoungeSurprise_Cancelled}:game.Current is null?L.LoungeSurprise_Waiting:game.Current.PlayerId==viewer?L.LoungeSurprise_YourTurn:L.LoungeSurprise_Turn(game.Current.Name);
	public static string[] Changes(CouncilSnapshot? previous,CouncilSnapshot current)
	{
		if(previous is null||previous.Room.Id!=current.Room.Id||previous.ViewerId!=current.ViewerId||previous.Activities is null) return [];
		// An identical Id and Revision means nothing changed, so the method returns with no work
		// done.
		var game=current.Activities?.Surprise;var old=previous.Activities.Surprise;if(game is null||(game.Id==old?.Id&&game.Revision==old?.Revision)) return [];
		var items=new System.Collections.Generic.List<string>();
		// A new game Id gives a single prefixed status line and skips the per-box diff.
		if(game.Id!=old?.Id) items.Add(L.LoungeSurprise_AnnouncementPrefix+Status(game, current.ViewerId)); else
		{
			// Old boxes are looked up by position using the new box's Index. A box counts as newly
			// opened unless the old box at that position was already opened.
			foreach(var box in game.Boxes.Where(box=>box.Opened&&old.Boxes.ElementAtOrDefault(box.Index)?.Opened!=true)) items.Add(Box(box));
			// A change of phase or turn takes priority. Otherwise, a new proposed box is announced
			// one-based, and only to the host.
			if(old.Phase!=game.Phase||old.Current?.PlayerId!=game.Current?.PlayerId) items.Add(Status(game, current.ViewerId)); else if(game.Proposed is {} proposed&&old.Proposed!=proposed&&game.Host.PlayerId==current.ViewerId) items.Add(L.LoungeSurprise_Proposed(proposed+1));
		}
		return [..items];
	}
}
