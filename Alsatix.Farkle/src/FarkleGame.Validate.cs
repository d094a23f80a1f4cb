using Alsatix.Contracts;
using static Alsatix.Farkle.FarkleScoring;

namespace Alsatix.Farkle;
public sealed partial class FarkleGame
{
	private void Validate()
	{
		if(!OnlineFarkleRules.Supports(_s.RulesVersion)||PlayerCount is < 2 or > 4||CurrentPlayer<0||CurrentPlayer>=PlayerCount||_s.Round<1
			||_s.Phase is not ("roll" or "select" or "decision" or "completed")||_s.Dice.Length!=6||_s.Dice.Any(n=>n is < 0 or > 6)
			||_s.HeldMask is < 0 or > 63||_s.RolledMask is < 0 or > 63||_s.RevealStage is < 0 or > FinalStage||_s.TurnPoints<0||_s.RollNumber<0
			||_s.RandomSecret.Length!=32||_s.RandomCounter<0||_s.Seats.Any(p=>p.Points<0)
			||(!Reveals&&(_s.RolledMask!=0||_s.RevealStage!=0||_s.RevealFrozen||_s.RevealPending)))
			throw new ArgumentException("Invalid Farkle state.");
		var active=Enumerable.Range(0,PlayerCount).Where(i=>!_s.Seats[i].Withdrawn).ToArray();
		if(Completed)
		{
			if(_s.Winner is not int w||w<0||w>=PlayerCount||_s.Seats[w].Withdrawn||!(IsComplete(_s.Seats[w])||active.Length==1)||_s.TurnPoints!=0||_s.RevealPending)
				throw new ArgumentException("Invalid Farkle winner.");
			return;
		}
		if(_s.Winner is not null||active.Length<2||_s.Seats[CurrentPlayer].Withdrawn||_s.Seats.Any(IsComplete))
			throw new ArgumentException("Invalid active seats.");
		bool rolled=_s.Dice.All(n=>n is >= 1 and <= 6);
		int stages=rolled?MaxStage(RollGroups):0;
		bool valid=_s.Phase switch
		{
			"roll"=>_s.Dice.All(n=>n==0)&&_s.HeldMask==0&&_s.TurnPoints==0&&_s.RollNumber==0&&_s.RolledMask==0&&_s.RevealStage==0&&!_s.RevealFrozen&&!_s.RevealPending,
			"select"=>rolled&&_s.RollNumber>0&&_s.HeldMask!=63&&(_s.HeldMask==0||Score(_s.Dice,_s.HeldMask)>0)&&Groups(_s.Dice,63&~_s.HeldMask).Count>0&&!_s.RevealFrozen
				&&(!Reveals||_s.RolledMask==(63&~_s.HeldMask)&&_s.RevealStage<=stages&&_s.RevealPending==_s.RevealStage<stages),
			_=>rolled&&_s.RollNumber>0&&_s.HeldMask!=0&&_s.TurnPoints>0&&Score(_s.Dice,_s.HeldMask)>0&&_s.RevealFrozen==Reveals&&!_s.RevealPending
		};
		if(!valid)throw new ArgumentException("Invalid Farkle turn.");
	}
}
