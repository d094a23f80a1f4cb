/*
 * Immutable records for a player's seat, a full saved game including dice, held mask and random
 * state, and the outcome of one submitted turn action.
 */
using Alsatix.Contracts;
namespace Alsatix.Farkle;
public sealed record FarkleSeat(int Points=0,bool Withdrawn=false);
public sealed record FarkleSavedState(string RulesVersion,int CurrentPlayer,int Round,string Phase,FarkleSeat[] Seats,int[] Dice,int HeldMask,int TurnPoints,int RollNumber,byte[] RandomSecret,long RandomCounter,int? Winner=null,int RolledMask=0,int RevealStage=0,bool RevealFrozen=false,bool RevealPending=false);
public sealed record FarkleResult(bool Accepted,int Player,FarkleMove? Play=null,int[]? Rolled=null,int Points=0,bool Farkled=false,bool HotDice=false,bool Golden=false);
