/*
 * A positional record holding a game snapshot: hands, deck, table, piles, scores, and the random
 * secret with its counter; trailing fields have defaults.
 */
using Alsatix.Contracts;
namespace Alsatix.Scopa;
public sealed record ScopaSavedState(string RulesVersion,int CurrentPlayer,int Dealer,int Round,bool TeamPlay,
 int[] Scores,int[][] Hands,int[] Deck,int[] Table,int[][] Piles,int[] Sweeps,bool[] Out,int[] Removed,
 string RandomSecret,long RandomCounter,int? LastCapture=null,bool RoundOver=false,ScopaRoundScore? LastRound=null,
 int? Winner=null,int ActionCount=0);
