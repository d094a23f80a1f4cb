/*
 * Turns the spy game state into accessible text: role names, player names, compact and full
 * status, the round result, and announcements. Changes diffs the previous and current snapshots
 * and reuses Status and Result, so every caller gets the same wording.
 */
using System;
using System.Linq;
using Alsatix.Contracts;
using Alsatix.Localization;
namespace Alsatix.Presentation.ViewModels;
// Texto único para jugadores y palcos en vivo.
public static class CouncilSpyText
{
	public static string Role(string role)=>role==Wire.SpyRole?L.LoungeSpy_Spy:role==Wire.CitizenRole?L.LoungeSpy_Citizen:L.LoungeSpy_Hidden;
	/// <summary>
	/// Falls back to a generic member label when the id matches no player.
	/// </summary>
	public static string Name(CouncilSpy game,Guid id)=>game.Players.FirstOrDefault(player=>player.PlayerId==id)?.Name??L.LoungeSpy_Member;
	/// <summary>
	/// The seat is shown one-based, so seat 0 reads "1". A dash is used when the speaker is not
	/// among the players.
	/// </summary>
	public static string CompactStatus(CouncilSpy game,Guid viewer)=>game.Phase==Wire.Description
		? game.Speaker==viewer
			? L.LoungeSpy_YourDescription
			: L.LoungeSpy_Seat(game.Players.FirstOrDefault(player=>player.PlayerId==game.Speaker)?.Seat is {} seat ? (seat+1).ToString(UiText.Culture) : Wire.Dash)
		: game.Phase==Wire.Voting
			? (game.Selected is null?L.LoungeSpy_ChooseVote:L.LoungeSpy_VoteRecorded)
			: Status(game,viewer);
	/// <summary>
	/// The finished phase maps each known outcome to its own text. The "expired" literal has its
	/// own case, and any other outcome reads as cancelled.
	/// </summary>
	public static string Status(CouncilSpy game,Guid viewer)=>game.Phase switch
	{
		Wire.Registration=>L.LoungeSpy_Registration(game.Registered.Length,10),
		Wire.Description=>L.LoungeSpy_Round(game.Round)+(game.Runoff?L.LoungeSpy_Runoff:Wire.Dash)+Wire.MiddleDot+(game.Speaker==viewer?L.LoungeSpy_YourWordDescription:L.LoungeSpy_DescriptionTurn(game.Speaker is {} speaker?Name(game,speaker):L.LoungeSpy_Wait)),
		Wire.Voting=>L.LoungeSpy_Round(game.Round)+(game.Runoff?L.LoungeSpy_RunoffVoting:L.LoungeSpy_Voting)+Wire.MiddleDot+(game.Selected is null?L.LoungeSpy_ChooseSuspect:L.LoungeSpy_VoteRecorded),
		Wire.Finished=>game.Outcome switch{Wire.CitizensWin=>L.LoungeSpy_CitizensWin,Wire.SpiesWin=>L.LoungeSpy_SpiesWin,Wire.Draw=>L.LoungeSpy_Draw,"expired"=>L.LoungeSpy_Expired,_=>L.LoungeSpy_Cancelled},
		_=>L.LoungeSpy_WaitUpdate
	};
	public static string Result(CouncilSpy game){
		var result=game.LastResult;
		if(result is null) return Wire.Dash;
		// A null Eliminated means the vote tied. Otherwise the eliminated player's name and
		// revealed role are both shown.
		var eliminated=result.Eliminated is {} id ? L.LoungeSpy_Eliminated(Name(game,id),Role(game.Players.First(player=>player.PlayerId==id).Role)) : L.LoungeSpy_Tied;
		// Tallies become "name separator votes" pairs joined by the list separator. For example,
		// two tallies produce "Ana: 2, Luis: 1" in the current culture's format.
		return L.LoungeSpy_RoundResult(result.Round)+(result.Runoff?L.LoungeSpy_Runoff:Wire.Dash)+Wire.MiddleDot+string.Join(L.Common_ListSeparator,result.Tallies.Select(tally=>$"{Name(game,tally.PlayerId)}{Wire.Separator}{tally.Votes}"))+Wire.MiddleDot+eliminated;
	}
	public static string[] Changes(CouncilSnapshot? previous,CouncilSnapshot current)
	{
		// A previous snapshot is required, along with the same room, the same viewer and a spy
		// game in the current snapshot.
		if(previous is null||previous.Room.Id!=current.Room.Id||previous.ViewerId!=current.ViewerId||previous.Activities is null||current.Activities?.Spy is not {} game) return [];
		var old=previous.Activities.Spy;
		// A different game Id means a new game. It is announced only while that game is still in
		// registration. Once this check passes, old is non-null.
		if(old?.Id!=game.Id) return game.Phase==Wire.Registration ? [L.LoungeSpy_Opened] : [];
		var items=new System.Collections.Generic.List<string>();
		// Only clues whose Step is above the highest old step are announced. DefaultIfEmpty(-1)
		// makes every clue new when the old list is empty; with old steps 0 and 1, only step 2
		// onward is read.
		foreach(var clue in game.Clues.Where(item=>item.Step>old!.Clues.Select(next=>next.Step).DefaultIfEmpty(-1).Max())) items.Add(L.LoungeSpy_Description(Name(game,clue.PlayerId),clue.Text));
		if(game.LastResult is {} result) if(old.LastResult?.Round!=result.Round||old.LastResult.Runoff!=result.Runoff) items.Add(Result(game));
		// Players who were alive before and are dead now are announced as having left, unless they
		// are the one just eliminated, who is already covered by Result.
		foreach(var player in game.Players.Where(player=>!player.Alive&&old!.Players.Any(next=>next.PlayerId==player.PlayerId&&next.Alive)&&game.LastResult?.Eliminated!=player.PlayerId)) items.Add(L.LoungeSpy_Left(player.Name,Role(player.Role)));
		if(game.Step!=old.Step) items.Add(Status(game,current.ViewerId));
		return [..items];
	}
}
