/*
 * Chooses a move from the legal plays: keeping scoring dice first, then banking once the turn wins
 * or passes a threshold set by free dice, else rolling.
 */
using System;
using System.Linq;
using System.Numerics;
using Alsatix.Contracts;
namespace Alsatix.Farkle;
public static class FarkleBot
{
    public static FarkleMove Choose(FarkleView v)
    {
        var moves = v.LegalPlays;
        if (moves.Count == 0) throw new InvalidOperationException("No legal move.");
        var scoring = moves.Where(m=>m.Kind==FarkleMoveKind.Select).ToArray();
        if (scoring.Length>0)
            return scoring.OrderByDescending(m=>FarkleScoring.Score(v.Dice,m.Mask)).ThenBy(m=>BitOperations.PopCount((uint)m.Mask)).First();
        var bank = moves.FirstOrDefault(m=>m.Kind==FarkleMoveKind.Bank);
        // All six held means six free dice, threshold 200.
        int unheld=6-BitOperations.PopCount((uint)v.HeldMask); if(unheld==0)unheld=6;
        int score=v.Players[v.CurrentPlayer].Points;
        int threshold=unheld switch{1 or 2=>30,3=>55,4=>85,5=>130,_=>200};
        if(bank is not null && (score+v.TurnPoints>=v.Target || v.TurnPoints>=threshold))return bank;
        return moves.First(m=>m.Kind==FarkleMoveKind.Roll);
    }
}
