/*
 * Holds saved-game and play-result records and a bot that picks a play for Ninety-Nine. The bot
 * scores each legal play by previewing the new total and the life losses it would cause, then
 * takes the highest score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsatix.Contracts;
namespace Alsatix.NinetyNine;
public sealed record NinetyNineSavedState(string RulesVersion, int CurrentPlayer, int Dealer, int Total, int Direction, int Round, int[] Lives, int[][] Hands, int[] Deck, int[] Discard, string RandomSecret, long RandomCounter, int? Winner = null, int ActionCount = 0);
public sealed record NinetyNineResult(bool Accepted, int Player, NinetyNinePlay? Play = null, int Before = 0, int After = 0, int[]? Losses = null, bool RoundEnded = false, int Round = 1);
public static class NinetyNineBot
{
  /// <summary>
  /// Reads the lives of all players, including eliminated ones, so the list index matches the
  /// player number.
  /// </summary>
  public static NinetyNinePlay Choose(NinetyNineGame game) => Choose(game.Total, game.CurrentPlayer, Enumerable.Range(0, game.PlayerCount).Select(game.Lives).ToArray(), game.LegalPlays(), game.RulesVersion);
  /// <summary>
  /// An empty legal list throws. Equal scores go to the lowest CardId, then the lowest Value, so
  /// the same inputs always pick the same play.
  /// </summary>
  public static NinetyNinePlay Choose(int total, int actor, IReadOnlyList<int> lives, IReadOnlyList<NinetyNinePlay> legal, string rulesVersion)
  { if (legal.Count==0) throw new ArgumentException("No legal play.", nameof(legal)); return legal.OrderByDescending(p=>Score(total,actor,lives,p,rulesVersion)).ThenBy(p=>p.CardId).ThenBy(p=>p.Value).First(); }
  /// <summary>
  /// Each life the actor loses costs 100 and losing all of them costs 10000. Each life lost by a
  /// living opponent adds 60, and knocking one out adds 500. Rank 1, 2, 9 or 10 costs 8. Below 99,
  /// the nearest of 33, 66 or 99 at or above the new total adds 12/(gap+1). For example, a new
  /// total of 30 adds 12/4=3.
  /// </summary>
  private static double Score(int total,int actor,IReadOnlyList<int> lives,NinetyNinePlay play,string rulesVersion)
  { int next=NinetyNineGame.PreviewTotal(total,play); var losses=NinetyNineGame.Penalties(total,next,actor,lives,rulesVersion); double score=-losses[actor]*100; if(losses[actor]>=lives[actor]) score-=10000; for(int i=0;i<lives.Count;i++) if(i!=actor&&lives[i]>0) { score+=losses[i]*60; if(losses[i]>=lives[i]) score+=500; } int r=NinetyNineGame.Card(play.CardId).Rank; if(r is 1 or 2 or 9 or 10) score-=8; if(next<99) score+=new[]{33,66,99}.Where(t=>t>=next).Select(t=>12.0/(t-next+1)).FirstOrDefault(); return score; }
}
