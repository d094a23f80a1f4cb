/*
 * Runs a 2 to 4 player Farkle game whose state lives in one immutable record, replaced with `with`
 * copies on each change. Dice come from a counter-keyed HMAC stream over a 32-byte secret, so a
 * saved state replays the same rolls. Observe builds each player's view and its legal moves, and
 * Play accepts only a move found in that list. Under rules versions that reveal, rolled scoring
 * groups are uncovered stage by stage through AdvanceReveal, and dice in groups above the revealed
 * stage show as 0.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using Alsatix.Contracts;
using static Alsatix.Contracts.FarkleMoveKind;
using static Alsatix.Farkle.FarkleScoring;

namespace Alsatix.Farkle;
public sealed partial class FarkleGame
{

	private FarkleSavedState _s;
	public int PlayerCount => _s.Seats.Length;
	public int CurrentPlayer => _s.CurrentPlayer;
	public bool Completed => _s.Phase == "completed";
	public bool Reveals => OnlineFarkleRules.Reveals(_s.RulesVersion);
	public bool RevealPending => _s.RevealPending;
	/// <summary>
	/// Accepts 2 to 4 players and a supported rules version; without a seed a random 32-byte secret
	/// is drawn, and the seed is copied so the caller's array stays separate. The starting seat is
	/// the first draw from the stream.
	/// </summary>
	public FarkleGame(int players, byte[]? seed = null, string rulesVersion = "farkle-v1")
	{
		if(players is < 2 or > 4 || !OnlineFarkleRules.Supports(rulesVersion)) throw new ArgumentException("Invalid setup.");
		seed??=RandomNumberGenerator.GetBytes(32);
		if(seed.Length!=32) throw new ArgumentException("Invalid random secret.");
		_s=new(rulesVersion,0,1,"roll",Enumerable.Range(0,players).Select(_=>new FarkleSeat(0,false)).ToArray(),new int[6],0,0,0,seed.ToArray(),0,null,0,0,false,false);
		_s=_s with{CurrentPlayer=Random(players)};
	}
	/// <summary>
	/// Restored state is copied first and then checked by Validate.
	/// </summary>
	private FarkleGame(FarkleSavedState state){_s=Copy(state);Validate();}
	public static FarkleGame Restore(FarkleSavedState state)=>new(state);
	public FarkleSavedState Save()=>Copy(_s);
	/// <summary>
	/// Fresh Seats, Dice and RandomSecret arrays keep callers from sharing arrays with the game.
	/// </summary>
	private static FarkleSavedState Copy(FarkleSavedState s)=>s with{Seats=s.Seats.ToArray(),Dice=s.Dice.ToArray(),RandomSecret=s.RandomSecret.ToArray()};
	private int Random(int max)
	{
		// Rejection sampling keeps results uniform: for max 6, uint.MaxValue % 6 is 3, so limit is
		// 4294967292, a multiple of 6, and draws at or above it are retried.
		uint limit=uint.MaxValue-uint.MaxValue%(uint)max;
		while(true)
		{
			byte[] counter=new byte[8];BinaryPrimitives.WriteInt64LittleEndian(counter,_s.RandomCounter);
			// The counter rises on every draw, including rejected ones; checked makes it throw
			// instead of wrapping.
			_s=_s with{RandomCounter=checked(_s.RandomCounter+1)};
			uint n=BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(_s.RandomSecret,counter));
			if(n<limit)return(int)(n%(uint)max);
		}
	}
	private IReadOnlyList<FarkleGroup> RollGroups => Groups(_s.Dice,_s.RolledMask);
	private int MaxStage(IReadOnlyList<FarkleGroup> groups)=>groups.Count==0?0:groups.Max(g=>g.Stage);
	private int HiddenMask()
	{
		// Nothing is hidden outside select, once a selection has frozen the reveal, or under rules
		// that do not reveal.
		if(!Reveals||_s.Phase!="select"||_s.RevealFrozen)return 0;
		var groups=RollGroups;int hidden=0;
		for(int i=0;i<6;i++)if((_s.RolledMask&(1<<i))!=0&&DieStage(groups,i)>_s.RevealStage)hidden|=1<<i;
		return hidden;
	}
	public FarkleView Observe(Guid match,Guid viewer,IReadOnlyList<FarklePlayerView> identities,int viewerSeat,string? status=null,FarkleLastActionView? last=null,IReadOnlyList<FarkleLastActionView>? recent=null)
	{
		var players=identities.OrderBy(p=>p.SeatIndex).Select(p=>p with{Points=_s.Seats[p.SeatIndex].Points,Withdrawn=_s.Seats[p.SeatIndex].Withdrawn}).ToArray();
		int hidden=HiddenMask();
		var dice=_s.Dice.Select((n,i)=>(hidden&(1<<i))!=0?0:n).ToArray();
		// The last action's rolled values are masked the same way, and the matching entry in
		// recent is swapped for the masked copy.
		if(hidden!=0&&last is not null)
		{
			var rolled=last.Rolled;
			if(rolled is not null)
			{
				var masked=last with{Rolled=rolled.Select((n,i)=>(hidden&(1<<i))!=0?0:n).ToArray()};
				recent=recent?.Select(a=>a.Sequence==last.Sequence?masked:a).ToArray();
				last=masked;
			}
		}
		var v=new FarkleView(match,_s.RulesVersion,status??(Completed?"completed":"playing"),viewer,PlayerCount,CurrentPlayer,Completed||status is "waiting" or "cancelled"?null:players[CurrentPlayer].ParticipantId,_s.Round,_s.Phase,OnlineFarkleRules.Target(_s.RulesVersion),_s.TurnPoints,dice,_s.HeldMask,_s.RollNumber,_s.Winner,_s.Winner is int winner?[players[winner].ParticipantId]:Array.Empty<Guid>(),players,Array.Empty<FarkleMove>(),last,recent??Array.Empty<FarkleLastActionView>(),null,hidden,_s.RevealStage,_s.RevealPending);
		// Only the viewer in the current seat, while status is playing, gets legal moves.
		return v with{LegalPlays=viewerSeat==CurrentPlayer&&v.Status=="playing"?LegalMoves(v):Array.Empty<FarkleMove>()};
	}
	private IReadOnlyList<FarkleMove> LegalMoves(FarkleView v)
	{
		if(!Reveals)return Legal(v);
		if(v.Status!="playing")return Array.Empty<FarkleMove>();
		var m=new List<FarkleMove>();
		if(_s.Phase is "roll" or "decision")m.Add(new(Roll,0));
		// Only groups already revealed and not overlapping held dice are offered.
		if(_s.Phase is "select" or "decision"){foreach(var g in RollGroups.Where(g=>g.Stage<=_s.RevealStage&&(g.Mask&_s.HeldMask)==0))m.Add(new(Select,g.Mask));}
		// Banking needs 50 turn points while the seat has 0 points, otherwise 30.
		if(_s.Phase=="decision"&&_s.TurnPoints>=(_s.Seats[_s.CurrentPlayer].Points==0?50:30))m.Add(new(Bank,0));
		return m;
	}
	/// <summary>
	/// Placeholder identities with the viewer in the current seat, so LegalPlays is filled for move
	/// checking.
	/// </summary>
	private FarkleView CurrentView()=>Observe(Guid.Empty,Guid.Empty,Enumerable.Range(0,PlayerCount).Select(i=>new FarklePlayerView(Guid.Empty,i,false,true,false,0,null,null,null)).ToArray(),CurrentPlayer);
	public FarkleResult Play(FarkleMove move, int? goldenDie = null)
	{
		int actor=CurrentPlayer;
		if(goldenDie is < 1 or > 6 || (goldenDie.HasValue && move.Kind!=Roll) || Completed || !Enum.IsDefined(move.Kind) || move.Mask is < 0 or >63 || !CurrentView().LegalPlays.Contains(move))return new FarkleResult(false,actor,null,null,0,false,false,false);
		_s=Copy(_s);
		if(move.Kind==Roll)
		{
			// All six dice held (mask 63) means the whole set is rolled again.
			bool fresh=_s.HeldMask==63;if(fresh)_s=_s with{HeldMask=0};
			int[] rolled=new int[6];bool cheated=false;
			// Random still runs for the forced die, so the counter advances just as it would
			// without it. Held dice stay 0 in rolled.
			for(int i=0;i<6;i++) if((_s.HeldMask&(1<<i))==0) { _s.Dice[i]=Random(6)+1; if(!cheated && goldenDie is { } x){ _s.Dice[i]=x; cheated=true; } rolled[i]=_s.Dice[i]; }
			_s=_s with{Phase="select",RollNumber=_s.RollNumber+1,RolledMask=Reveals?0x3F&~_s.HeldMask:0,RevealStage=0,RevealFrozen=false};
			// No scoring result: the turn points are discarded, reported in the result, and play
			// passes on.
			if(!(Reveals?RollGroups.Count>0:Legal(CurrentView()).Count>0)){int discarded=_s.TurnPoints;Advance();return new(true,actor,move,rolled,discarded,true,fresh,goldenDie.HasValue);}
			// A reveal stays pending only while some group has a stage above 0.
			_s=_s with{RevealPending=Reveals&&MaxStage(RollGroups)>0};
			return new(true,actor,move,rolled,0,false,fresh,goldenDie.HasValue);
		}
		if(move.Kind==Select)
		{
			int added=Score(_s.Dice,move.Mask);
			_s=_s with{HeldMask=_s.HeldMask|move.Mask,TurnPoints=checked(_s.TurnPoints+added),Phase="decision",RevealFrozen=Reveals,RevealPending=false};
			// The result's flag is true when this selection holds all six dice.
			return new(true,actor,move,null,added,false,_s.HeldMask==63,false);
		}
		int banked=_s.TurnPoints;_s.Seats[actor]=_s.Seats[actor] with{Points=checked(_s.Seats[actor].Points+banked)};
		// Reaching the target ends the game at once; otherwise the turn passes.
		if(_s.Seats[actor].Points>=OnlineFarkleRules.Target(_s.RulesVersion))_s=_s with{Winner=actor,Phase="completed",TurnPoints=0,RevealPending=false};
		else Advance();
		return new(true,actor,move,null,banked,false,false,false);
	}
	public bool AdvanceReveal()
	{
		if(!Reveals||_s.Phase!="select"||_s.RevealFrozen||!_s.RevealPending)return false;
		// With a top stage of 2, the first call reaches stage 1 and stays pending; the second
		// reaches 2 and clears pending.
		int next=_s.RevealStage+1;_s=_s with{RevealStage=next,RevealPending=next<MaxStage(RollGroups)};return true;
	}

	public void RevealAll(){while(AdvanceReveal()){}}
	private void Advance()
	{
		// Skips withdrawn seats, wrapping at PlayerCount.
		int seat=CurrentPlayer;do seat=(seat+1)%PlayerCount; while(_s.Seats[seat].Withdrawn);
		// Round rises once per turn, and all per-turn state is reset.
		_s=_s with{CurrentPlayer=seat,Round=_s.Round+1,Phase="roll",Dice=new int[6],HeldMask=0,TurnPoints=0,RollNumber=0,RolledMask=0,RevealStage=0,RevealFrozen=false,RevealPending=false};
	}
	public bool Resign(int seat)
	{
		if(Completed||seat<0||seat>=PlayerCount||_s.Seats[seat].Withdrawn)return false;
		_s=Copy(_s);_s.Seats[seat]=_s.Seats[seat] with{Withdrawn=true};
		var active=Enumerable.Range(0,PlayerCount).Where(i=>!_s.Seats[i].Withdrawn).ToArray();
		// The last seat not withdrawn wins; if the resigning seat was on turn, play passes to the
		// next seat.
		if(active.Length==1)_s=_s with{Winner=active[0],Phase="completed",TurnPoints=0,RevealPending=false};
		else if(seat==CurrentPlayer)Advance();
		return true;
	}
	private bool IsComplete(FarkleSeat p)=>p.Points>=OnlineFarkleRules.Target(_s.RulesVersion);
}
