/*
 * Describes tic-tac-toe state as accessible text: the symbol for each cell, the labels for each
 * cell, and the game status.
 */
using System;
using Alsatix.Contracts;
using Alsatix.Localization;
namespace Alsatix.Presentation.ViewModels;
// Texto único para jugadores y palcos en vivo; el movimiento visual no ocultan el marcador accesible.
public static class CouncilTicTacToeText
{
	/// <summary>
	/// Board value 1 is X and 2 is O. Any other value reads as empty.
	/// </summary>
	public static string Symbol(int value)=>value switch{1=>L.LoungeTicTacToe_X,2=>L.LoungeTicTacToe_O,_=>L.LoungeTicTacToe_Empty};
	public static string Cell(CouncilTicTacToe game,int index)
	{
		// The board is a row-major 3×3 grid. For example, index 5 gives cell 6, row 2, column 3.
		var text=L.LoungeTicTacToe_Cell(index+1,index/3+1,index%3+1,Symbol(game.Board[index]));
		return Array.Exists(game.WinningCells,cell=>cell==index)?L.LoungeTicTacToe_WinningCell(text):text;
	}
	public static string Status(CouncilTicTacToe? game,System.Guid viewer)
	{
		if(game is null) return L.LoungeTicTacToe_NotStarted;
		if(game.Phase==Wire.Registration) return L.LoungeTicTacToe_Registration(game.Registered.Length);
		// Players is indexed by Turn, and the symbol uses Turn+1, so turn 0 plays X and turn 1
		// plays O. A missing player entry gives an empty name.
		if(game.Phase==Wire.Playing) return game.Players[game.Turn]?.PlayerId!=viewer?L.LoungeTicTacToe_Turn(game.Players[game.Turn]?.Name??UiText.Empty,Symbol(game.Turn+1)):L.LoungeTicTacToe_YourTurn(Symbol(game.Turn+1));
		if(game.Outcome==Wire.Draw) return L.LoungeTicTacToe_Draw;
		if(game.Outcome==Wire.Cancelled) return L.LoungeTicTacToe_Cancelled;
		var name=Array.Find(game.Players,player=>player?.PlayerId==game.Winner)?.Name??L.LoungeTicTacToe_Player;
		// Any finished outcome other than won, forfeit, draw or cancelled reads as a win on time.
		// The winner's name falls back to a generic player label.
		return game.Outcome==Wire.Won?L.LoungeTicTacToe_Won(name):game.Outcome==Wire.AbandonedLoss?L.LoungeTicTacToe_WonForfeit(name):L.LoungeTicTacToe_WonTimeout(name);
	}
}
