/*
 * Immutable snapshot of a whole game for saving and restoring, holding hands, card piles, boards,
 * a pending reaction, results and the random generator's secret and counter.
 */
namespace Alsatix.MilleBornes;

public sealed record MilleBornesSavedState(string RulesVersion,int CurrentPlayer,
string Phase,int[][] Hands,int[] Deck,int[] Discard,int[] Played,
MilleBornesBoard[] Boards,bool[] Withdrawn,
MilleBornesPendingAttack? Reaction,bool Completed,int[] Winners,
string RandomSecret,long RandomCounter,int ActionCount=0,int Reshuffles=0)
{
 /// <summary>
 /// Computed from RulesVersion on each read, not stored.
 /// </summary>
 public bool TeamPlay=>Contracts.OnlineMilleBornesRules.IsTeams(RulesVersion);
 /// <summary>
 /// Null when Winners is empty; otherwise the first listed winner.
 /// </summary>
 public int? Winner=>Winners.Length==0?null:Winners[0];
}
