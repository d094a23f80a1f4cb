/*
 * Picks a move for the game's current player according to the phase: a trump call, a trick
 * estimate or a card. Expected scores how many tricks a hand should take under a given trump and
 * drives both calling and estimating. Card play weighs the tricks still needed against whether a
 * legal card can beat the trick's current winner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alsatix.Contracts;
namespace Alsatix.Estimation;
/// <summary>
/// Any phase other than calling or estimating is treated as card play, with need being the estimate
/// minus tricks already taken.
/// </summary>
public static class EstimationBot {public static EstimationMove Choose(EstimationGame game){int p=game.CurrentPlayer;var hand=game.HandIds(p);var legal=game.LegalMoves();if(legal.Count==0)throw new InvalidOperationException("No legal move.");return game.Phase switch{"calling"=>Call(hand,legal),"estimating"=>Estimate(hand,game.Trump,legal),_=>Card(hand,game.TrickIds,game.Trump,game.Estimate(p)-game.Tricks(p),legal)};}
/// <summary>
/// Trump 4 counts as no trump: long suits then score instead of trump length. For example, a
/// five-card trump suit adds (5-3)*.9=1.8. Voids and singletons count only with three or more
/// trumps.
/// </summary>
public static double Expected(IReadOnlyList<int> hand,int trump){double value=0;int trumpCount=trump==4?0:hand.Count(card=>OnlineEstimationRules.Suit(card)==trump);for(int suit=0;suit<4;suit++){var cards=hand.Where(card=>OnlineEstimationRules.Suit(card)==suit).Select(OnlineEstimationRules.Strength).ToArray();if(cards.Contains(12))value+=1;if(cards.Contains(11)&&cards.Length>=2)value+=cards.Contains(12)?.9:.65;if(cards.Contains(10)&&cards.Length>=3)value+=(cards.Contains(12)||cards.Contains(11))?.6:.3;if(suit==trump)value+=Math.Max(0,cards.Length-3)*.9;else if(trump==4){if(cards.Length>=5&&cards.Max()>=11)value+=(cards.Length-4)*.6;}
else if(trumpCount>=3)value+=cards.Length==0?1.3:cards.Length==1?.7:0;}return value;}
public static EstimationMove Call(IReadOnlyList<int> hand,IReadOnlyList<EstimationMove> legal){
 // Ties between trumps go to the lower index. Adding .35 before flooring rounds 3.7 up to 4 but
 // 3.6 down to 3.
 var calls=legal.Where(move=>move.Kind==EstimationMoveKind.Call).ToArray();int best=Enumerable.Range(0,5).OrderByDescending(trump=>Expected(hand,trump)).ThenBy(trump=>trump).First();int tricks=(int)Math.Floor(Expected(hand,best)+.35);return calls.Where(move=>move.Trump==best&&move.Tricks<=tricks).OrderBy(move=>move.Tricks).FirstOrDefault()??(legal.Contains(EstimationMove.Pass)?EstimationMove.Pass:calls.Where(move=>move.Trump==best).OrderBy(move=>move.Tricks).FirstOrDefault()??calls[0]);}
/// <summary>
/// Ties between equally close estimates go to the smaller one.
/// </summary>
public static EstimationMove Estimate(IReadOnlyList<int> hand,int trump,IReadOnlyList<EstimationMove> legal){double expected=Expected(hand,trump);return legal.OrderBy(move=>Math.Abs(move.Tricks-expected)).ThenBy(move=>move.Tricks).First();}
public static EstimationMove Card(IReadOnlyList<int> hand,IReadOnlyList<int> trick,int trump,int need,IReadOnlyList<EstimationMove> legal){
 var ids=legal.Select(move=>move.CardId).ToArray();
 // With highest set, equal strengths prefer a non-trump card; otherwise non-trumps come first,
 // then the weakest.
 int CheapestOf(IEnumerable<int> from,bool highest)=>highest?from.OrderByDescending(OnlineEstimationRules.Strength).ThenBy(card=>OnlineEstimationRules.Suit(card)==trump?1:0).First():from.OrderBy(card=>OnlineEstimationRules.Suit(card)==trump?1:0).ThenBy(OnlineEstimationRules.Strength).First();
 if(trick.Count==0)return EstimationMove.Card(need>0?CheapestOf(ids,true):CheapestOf(ids,false));
 int winning=trick[0];foreach(int card in trick.Skip(1))if(EstimationGame.Beats(card,winning,trump))winning=card;
 var beaters=ids.Where(card=>EstimationGame.Beats(card,winning,trump)).ToArray();var safe=ids.Except(beaters).ToArray();
 // The fourth card to play takes the trick with its weakest beater; earlier players use the
 // strongest.
 if(need>0&&beaters.Length>0)return EstimationMove.Card(trick.Count==3?CheapestOf(beaters,false):CheapestOf(beaters,true));
 // Sheds the strongest non-winning card, non-trumps first.
 if(need<=0&&safe.Length>0)return EstimationMove.Card(safe.OrderBy(card=>OnlineEstimationRules.Suit(card)==trump?1:0).ThenByDescending(OnlineEstimationRules.Strength).First());
 return EstimationMove.Card(beaters.Length==0?CheapestOf(ids,false):CheapestOf(ids,true));}}
