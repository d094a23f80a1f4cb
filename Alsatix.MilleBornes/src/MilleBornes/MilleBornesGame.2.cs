/*
 * Runs a deterministic Mille Bornes engine over one state record. The constructor shuffles and
 * deals from a 32-byte seed, Apply checks each action through Rejection before changing hands,
 * piles and boards, and Save and Restore round-trip the state, with Validate checking restored
 * input. Randomness is HMAC-SHA256 over a counter kept in the state, so a restored game continues
 * the same sequence. Boards are indexed by team, so partners share distance, hazards and safeties.
 * A hazard first opens a Reaction phase in which the target team may answer with the matching
 * safety or concede, and ExpireReaction resolves it as if all conceded.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using Alsatix.Contracts;

namespace Alsatix.MilleBornes;

public sealed class MilleBornesGame
{
    /// <summary>
    /// Counts follow enum order and sum to 106 (46 distance, 18 hazard, 38 remedy, 4 safety cards),
    /// matching the 0..105 id range that Card and Validate enforce.
    /// </summary>
    private static readonly (MilleBornesCardKind Kind, int Count)[] Distribution =
    [
        (MilleBornesCardKind.Kilometer25,10), (MilleBornesCardKind.Kilometer50,10), (MilleBornesCardKind.Kilometer75,10), (MilleBornesCardKind.Kilometer100,12), (MilleBornesCardKind.Kilometer200,4),
        (MilleBornesCardKind.Stop,5), (MilleBornesCardKind.SpeedLimit,4), (MilleBornesCardKind.OutOfGas,3), (MilleBornesCardKind.FlatTire,3), (MilleBornesCardKind.Accident,3),
        (MilleBornesCardKind.Roll,14), (MilleBornesCardKind.EndOfLimit,6), (MilleBornesCardKind.Gasoline,6), (MilleBornesCardKind.SpareTire,6), (MilleBornesCardKind.Repair,6),
        (MilleBornesCardKind.RightOfWay,1), (MilleBornesCardKind.ExtraTank,1), (MilleBornesCardKind.PunctureProof,1), (MilleBornesCardKind.DrivingAce,1)
    ];
    /// <summary>
    /// A card id is its index here: ids 0-9 are Kilometer25, 42-45 Kilometer200, 46-50 Stop and
    /// 102-105 the four safeties, so piles store only ints.
    /// </summary>
    private static readonly MilleBornesCardKind[] CardKinds = Distribution.SelectMany(x => Enumerable.Repeat(x.Kind, x.Count)).ToArray();
    /// <summary>
    /// Holds all game data, including the random secret and counter, so Save captures the whole
    /// game; methods replace it with `with` copies or write into its arrays in place.
    /// </summary>
    private MilleBornesSavedState _state;

    public int PlayerCount => _state.Hands.Length;
    public int CurrentPlayer => _state.CurrentPlayer;
    public string RulesVersion => _state.RulesVersion;
    public bool TeamPlay => _state.TeamPlay;
    public string Phase => _state.Phase;
    public bool Completed => _state.Completed;
    public int? Winner => _state.Winner;
    public IReadOnlyList<int> Winners => _state.Winners;
    public int DeckCount => _state.Deck.Length;
    /// <summary>
    /// Copies Passed so a caller cannot alter the engine's list of conceded responders.
    /// </summary>
    public MilleBornesPendingAttack? Reaction => _state.Reaction is null ? null : _state.Reaction with { Passed = _state.Reaction.Passed.ToArray() };
    /// <summary>
    /// Team play pairs seats by parity (0 and 2 are team 0, 1 and 3 team 1); otherwise each seat is
    /// its own team and board index.
    /// </summary>
    public int Team(int seat) => TeamPlay ? seat % 2 : seat;
    public MilleBornesBoard Board(int seat) => CloneBoard(_state.Boards[Team(seat)]);
    public bool Withdrawn(int seat) => _state.Withdrawn[seat];
    public IReadOnlyList<MilleBornesCardView> Hand(int seat) => _state.Hands[seat].Select(Card).ToArray();

    public static MilleBornesCardView Card(int id) => id is < 0 or >= 106 ? throw new ArgumentOutOfRangeException(nameof(id)) : new(id, CardKinds[id], Distance(CardKinds[id]));
    public static int Distance(MilleBornesCardKind kind) => kind switch { MilleBornesCardKind.Kilometer25 => 25, MilleBornesCardKind.Kilometer50 => 50, MilleBornesCardKind.Kilometer75 => 75, MilleBornesCardKind.Kilometer100 => 100, MilleBornesCardKind.Kilometer200 => 200, _ => 0 };
    public static bool IsHazard(MilleBornesCardKind kind) => kind is >= MilleBornesCardKind.Stop and <= MilleBornesCardKind.Accident;
    public static bool IsSafety(MilleBornesCardKind kind) => kind is >= MilleBornesCardKind.RightOfWay and <= MilleBornesCardKind.DrivingAce;
    /// <summary>
    /// Stop and SpeedLimit share RightOfWay; any non-hazard throws, so callers test IsHazard first.
    /// </summary>
    public static MilleBornesCardKind SafetyFor(MilleBornesCardKind hazard) => hazard switch { MilleBornesCardKind.Stop or MilleBornesCardKind.SpeedLimit => MilleBornesCardKind.RightOfWay, MilleBornesCardKind.OutOfGas => MilleBornesCardKind.ExtraTank, MilleBornesCardKind.FlatTire => MilleBornesCardKind.PunctureProof, MilleBornesCardKind.Accident => MilleBornesCardKind.DrivingAce, _ => throw new ArgumentOutOfRangeException(nameof(hazard)) };

    public MilleBornesGame(int players, byte[]? seed = null, string rulesVersion = "mille-bornes-v1")
    {
        if (!OnlineMilleBornesRules.Supports(rulesVersion)) throw new ArgumentException("Unsupported Mille Bornes rules.", nameof(rulesVersion));
        // Team rules need exactly four seats; plain rules allow two to four.
        if (players is < 2 or > 4 || (OnlineMilleBornesRules.IsTeams(rulesVersion) && players != 4)) throw new ArgumentOutOfRangeException(nameof(players));
        // A missing seed comes from the system RNG; a supplied one must be 32 bytes because it
        // becomes the stored HMAC key.
        seed ??= RandomNumberGenerator.GetBytes(32); if (seed.Length != 32) throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
        _state = new(rulesVersion, 0, "Draw", Enumerable.Range(0,players).Select(_=>Array.Empty<int>()).ToArray(), Enumerable.Range(0,106).ToArray(), [], [], Enumerable.Range(0,OnlineMilleBornesRules.IsTeams(rulesVersion)?2:players).Select(_=>new MilleBornesBoard(0,false,null,false,0,[],0)).ToArray(), new bool[players], null, false, [], Convert.ToBase64String(seed), 0, 0);
        // The shuffle draws its samples before the starting seat is picked, so a given seed yields
        // the same deck and first player.
        Shuffle(_state.Deck); _state = _state with { CurrentPlayer = NextRandom(players) };
        // Deals six cards round-robin from the top: four players take 24 and leave 82, and the
        // first player then draws a seventh.
        for (var hand = 0; hand < 6; hand++) for (var p = 0; p < players; p++) DrawCard(p);
    }
    /// <summary>
    /// The caller's state is deep-copied before Validate, so no arrays are shared and malformed
    /// input throws immediately.
    /// </summary>
    private MilleBornesGame(MilleBornesSavedState state) { _state = Clone(state); Validate(); }

    public static MilleBornesGame Restore(MilleBornesSavedState state) => new(state);
    public MilleBornesSavedState Save() => Clone(_state);
    private static MilleBornesBoard CloneBoard(MilleBornesBoard b) => b with { Safeties = (b.Safeties ?? []).ToArray() };
    /// <summary>
    /// Copies each array, including every hand, board safeties and Passed; `with` alone would leave
    /// them shared.
    /// </summary>
    private static MilleBornesSavedState Clone(MilleBornesSavedState s) => s with { Hands = s.Hands.Select(h=>h.ToArray()).ToArray(), Deck = s.Deck.ToArray(), Discard = s.Discard.ToArray(), Played=s.Played.ToArray(), Boards=s.Boards.Select(CloneBoard).ToArray(), Withdrawn=s.Withdrawn.ToArray(), Reaction = s.Reaction is null ? null : s.Reaction with { Passed = s.Reaction.Passed.ToArray() }, Winners=s.Winners.ToArray() };

    /// <summary>
    /// Every active seat on the target's team may answer, so in team play the target's partner can
    /// also counter; with no attack the list is empty.
    /// </summary>
    public int[] Responders() => _state.Reaction is not { } r ? [] : Enumerable.Range(0,PlayerCount).Where(p=>!Withdrawn(p)&&Team(p)==Team(r.TargetPlayer)).ToArray();
    /// <summary>
    /// Returns null when allowed, else a reason code; checks run in a fixed order, so the first
    /// failing rule decides the code and later checks rely on earlier ones, such as Play being
    /// non-null.
    /// </summary>
    public string? Rejection(int seat, MilleBornesAction action)
    {
        if (seat < 0 || seat >= PlayerCount) return "HumanSeatRequired"; if (Completed) return "GameFinished"; if (Withdrawn(seat)) return "PlayerWithdrew";
        // Resigning is allowed in any phase and out of turn, even during an attack, as long as no
        // play is attached.
        if (action.Kind==MilleBornesActionKind.Resign) return action.Play is null ? null:"InvalidAction";
        // Card-bearing kinds must carry a Play and the others must not; undefined kinds such as 0
        // fail here.
        var playKind = action.Kind is MilleBornesActionKind.Play or MilleBornesActionKind.Reaction or MilleBornesActionKind.Discard; if (!Enum.IsDefined(action.Kind) || playKind != (action.Play is not null)) return "InvalidAction";
        if (playKind && !_state.Hands[seat].Contains(action.Play!.CardId)) return "CardNotInHand";
        // During an attack only listed, not yet passed responders act, and a reaction must be the
        // untargeted safety for the pending hazard, e.g. RightOfWay against Stop or SpeedLimit.
        if (Phase=="Reaction") { if (action.Kind is not(MilleBornesActionKind.Reaction or MilleBornesActionKind.Concede)) return "ReactionPending"; if (!Responders().Contains(seat) || _state.Reaction!.Passed.Contains(seat)) return "NotReactionPlayer"; if (action.Kind==MilleBornesActionKind.Concede) return null; if (action.Play!.TargetPlayer is not null || Card(action.Play.CardId).Kind != SafetyFor(Card(_state.Reaction.CardId).Kind)) return "WrongSafety"; return null; }
        if (seat!=CurrentPlayer) return "NotYourTurn";
        if (action.Kind==MilleBornesActionKind.Draw) return Phase=="Draw"?null:"AlreadyDrawn";
        // In the Draw phase every non-draw action waits; discards take no target.
        if (Phase=="Draw") return "DrawFirst"; if (action.Kind==MilleBornesActionKind.Discard) return action.Play!.TargetPlayer is null ? null:"InvalidTarget";
        // Expire, and Concede or Reaction outside the Reaction phase, end here.
        if (action.Kind!=MilleBornesActionKind.Play) return "InvalidAction";
        var c = Card(action.Play!.CardId); var b=Board(seat);
        // Hazards need an active opponent whose board lacks the matching safety; SpeedLimit only
        // needs the target unlimited, other hazards a started car with no hazard.
        if (IsHazard(c.Kind)) { if (action.Play.TargetPlayer is not {} t || t<0||t>=PlayerCount||Withdrawn(t)||Team(t)==Team(seat)) return "InvalidTarget"; var target=Board(t); if ((target.Safeties??[]).Contains(SafetyFor(c.Kind))) return "ProtectedTarget"; if (c.Kind==MilleBornesCardKind.SpeedLimit) return target.SpeedLimited ? "AlreadyLimited":null; return target.Started && target.Hazard is null ? null:"TargetNotMoving"; }
        if (action.Play.TargetPlayer is not null) return "InvalidTarget";
        // Distance needs a started, unblocked car; under a limit only 25 and 50 fit; the team
        // total may not pass 1000 (at 950 only 25 or 50), and a board counts at most two 200s.
        if (c.Distance>0) { if (!b.Started) return "NeedsRoll"; if (b.Hazard is {} blocked) return blocked switch { MilleBornesCardKind.Stop=>"Stopped", MilleBornesCardKind.OutOfGas=>"NeedsFuel", MilleBornesCardKind.FlatTire=>"NeedsSpareTire", _=>"NeedsRepairs"}; if (b.SpeedLimited && c.Distance>50) return "SpeedLimit"; if (b.Distance+c.Distance>1000) return "DistanceExceeded"; if (c.Distance==200&&b.TwoHundreds>=2) return "TwoHundredsLimit"; return null; }
        if (IsSafety(c.Kind)) return (b.Safeties??[]).Contains(c.Kind)?"AlreadyProtected":null;
        // Roll is allowed on an unstarted car with no hazard or to clear a Stop; remedies must
        // match the current hazard, and EndOfLimit needs an active limit.
        return c.Kind switch { MilleBornesCardKind.Roll=>(b.Hazard is not null||b.Started)&&b.Hazard!=MilleBornesCardKind.Stop ?"RollNotNeeded":null, MilleBornesCardKind.EndOfLimit=>b.SpeedLimited?null:"NoSpeedLimit", MilleBornesCardKind.Gasoline=>b.Hazard==MilleBornesCardKind.OutOfGas?null:"NoFuelHazard", MilleBornesCardKind.SpareTire=>b.Hazard==MilleBornesCardKind.FlatTire?null:"NoFlatTire", MilleBornesCardKind.Repair=>b.Hazard==MilleBornesCardKind.Accident?null:"NoAccident", _=>"IllegalPlay"};
    }
    /// <summary>
    /// Lists card plays only, hazards tried against every seat and filtered through Rejection;
    /// nothing is listed in the Draw phase, and Draw, Discard, Concede and Resign never appear.
    /// </summary>
    public IReadOnlyList<MilleBornesPlay> LegalPlays(int seat)
    {
        if (seat < 0 || seat >= PlayerCount || Completed || Withdrawn(seat)) return [];
        var kind = Phase=="Reaction" ? MilleBornesActionKind.Reaction : MilleBornesActionKind.Play;
        return Hand(seat).SelectMany(card => IsHazard(card.Kind)&&Phase!="Reaction" ? Enumerable.Range(0,PlayerCount).Select(target=>new MilleBornesPlay(card.Id,target)) : [new MilleBornesPlay(card.Id,null)])
            .Where(play=>Rejection(seat,new(kind,play))is null).ToArray();
    }

    public MilleBornesResult Apply(int seat, MilleBornesAction action)
    {
        // A rejected action changes nothing and returns its reason.
        var rejection = Rejection(seat, action); if (rejection is not null) return new(false,seat,action,rejection,null,0);
        // ActionCount rises before any other change; checked makes overflow throw.
        var card = action.Play is null ? null : Card(action.Play.CardId); _state=_state with{ActionCount=checked(_state.ActionCount+1)};
        switch (action.Kind)
        {
            case MilleBornesActionKind.Resign: Resign(seat); break;
            // The phase moves to Play even on an empty deck, where DrawCard does nothing.
            case MilleBornesActionKind.Draw: DrawCard(seat); _state=_state with{Phase="Play"}; break;
            case MilleBornesActionKind.Concede:
                _state=_state with{Reaction=_state.Reaction!with{Passed=[.._state.Reaction.Passed,seat]}};
                // Once every responder has passed the hazard lands; otherwise the turn goes to the
                // lowest-numbered responder still to answer.
                if (Responders().All(p=>_state.Reaction.Passed.Contains(p))) CompleteReaction();
                else _state=_state with{CurrentPlayer=Responders().First(p=>!_state.Reaction.Passed.Contains(p))}; break;
            case MilleBornesActionKind.Reaction:
                // The safety goes to Played and the countered hazard moves from Played to Discard,
                // clearing the attack before the board changes.
                var pending=_state.Reaction!; RemoveCard(seat,card!.Id,false); _state=_state with{Played=_state.Played.Where(id=>id!=pending.CardId).ToArray(),Reaction=null,Discard=[.._state.Discard,pending.CardId]};
                // The responder records the safety as a coup, draws a replacement, then takes the
                // turn starting with its normal draw if cards remain.
                Safety(seat,card.Kind,true); DrawCard(seat); BeginTurn(seat); break;
            case MilleBornesActionKind.Discard: RemoveCard(seat,card!.Id,true); NextTurn(seat); break;
            case MilleBornesActionKind.Play:
                RemoveCard(seat,card!.Id,false);
                // The target's board is untouched for now; the attack is stored and the turn
                // passes to the target to answer.
                if (IsHazard(card.Kind)) _state=_state with{Reaction=new MilleBornesPendingAttack(seat,action.Play!.TargetPlayer!.Value,card.Id,[]),Phase="Reaction",CurrentPlayer=action.Play.TargetPlayer.Value};
                else { var b=Board(seat);
                    // Reaching exactly 1000 ends the game with the mover's team winning; Rejection
                    // already stops totals above it.
                    if (card.Distance>0) { SetBoard(seat,b with{Distance=b.Distance+card.Distance,TwoHundreds=b.TwoHundreds+(card.Distance==200?1:0)}); if (Board(seat).Distance==1000) Finish([Team(seat)]); else NextTurn(seat); }
                    else if (IsSafety(card.Kind)) { Safety(seat,card.Kind,false); BeginTurn(seat); }
                    else { SetBoard(seat,card.Kind==MilleBornesCardKind.EndOfLimit ? b with{SpeedLimited=false}:b with{Started=true,Hazard=null}); NextTurn(seat); } }
                break;
        }
        CheckExhaustion(); return new(true,seat,action,null,card?.Kind,card?.Distance??0);
    }
    public void ExpireReaction()
    {
        // Throws outside the Reaction phase rather than returning a reason, then lands the hazard
        // as if all conceded.
        if (Phase!="Reaction") throw new InvalidOperationException("No pending attack."); _state=_state with{ActionCount=checked(_state.ActionCount+1)}; CompleteReaction(); CheckExhaustion();
    }
    private void CompleteReaction()
    {
        var r=_state.Reaction!; var b=Board(r.TargetPlayer); var hazard=Card(r.CardId).Kind;
        // SpeedLimit only sets its flag and keeps any hazard; another hazard replaces the current
        // one. Play resumes after the attacker.
        SetBoard(r.TargetPlayer,hazard==MilleBornesCardKind.SpeedLimit ? b with{SpeedLimited=true}:b with{Hazard=hazard});
        _state=_state with{Reaction=null}; NextTurn(r.Attacker);
    }
    private void Safety(int seat,MilleBornesCardKind kind,bool coup)
    {
        var b=Board(seat); var neutralised=b.Hazard is {} h&&SafetyFor(h)==kind;
        // The safety is recorded even if it clears nothing; it lifts the hazard it protects
        // against, and RightOfWay also starts the car and removes a limit.
        SetBoard(seat,b with{Safeties=[.. b.Safeties??[],kind],Hazard=neutralised?null:b.Hazard,Started=b.Started||kind==MilleBornesCardKind.RightOfWay,SpeedLimited=b.SpeedLimited&&kind!=MilleBornesCardKind.RightOfWay,CoupFourres=b.CoupFourres+(coup?1:0)});
    }
    /// <summary>
    /// Writes the team slot, so a partner sees the change too.
    /// </summary>
    private void SetBoard(int seat,MilleBornesBoard board)=>_state.Boards[Team(seat)]=board;
    /// <summary>
    /// Played holds board cards and pending hazards, Discard everything thrown away; Validate
    /// checks each id sits in exactly one of hands, deck, Discard or Played.
    /// </summary>
    private void RemoveCard(int seat, int id, bool discard) { _state.Hands[seat]=_state.Hands[seat].Where(c=>c!=id).ToArray(); _state=discard ? _state with{Discard=[.._state.Discard,id]} : _state with{Played=[.._state.Played,id]}; }
    /// <summary>
    /// The deck's top is index 0; an empty deck leaves the hand as is.
    /// </summary>
    private void DrawCard(int seat) { if (_state.Deck.Length==0) return; _state.Hands[seat]=[.._state.Hands[seat],_state.Deck[0]]; _state=_state with{Deck=_state.Deck[1..]}; }
    /// <summary>
    /// With the deck empty the seat plays without drawing, and a seat with no cards is skipped.
    /// </summary>
    private void BeginTurn(int seat) { _state=_state with{CurrentPlayer=seat,Phase=DeckCount>0?"Draw":"Play"}; if (DeckCount==0&&_state.Hands[seat].Length==0) NextTurn(seat); }
    /// <summary>
    /// Scans the seats after from, wrapping, so from is tried last (from 3 of four checks 0, 1, 2,
    /// 3); a seat qualifies if active and able to draw or play.
    /// </summary>
    private void NextTurn(int from) { for(var i=1;i<=PlayerCount;i++){var s=(from+i)%PlayerCount;if(!Withdrawn(s)&&(DeckCount>0||_state.Hands[s].Length>0)){_state=_state with{CurrentPlayer=s,Phase=DeckCount>0?"Draw":"Play"};return;}} CheckExhaustion(); }
    /// <summary>
    /// Ends only with no attack pending, an empty deck and empty active hands; every active team
    /// tied at the top distance wins, so 700, 700 and 450 give two winning teams.
    /// </summary>
    private void CheckExhaustion() { if (Completed||_state.Reaction!=null||DeckCount>0||Enumerable.Range(0,PlayerCount).Any(p=>!Withdrawn(p)&&_state.Hands[p].Length>0)) return; var teams=Enumerable.Range(0,PlayerCount).Where(p=>!Withdrawn(p)).Select(Team).Distinct().ToArray(); var distance=teams.Max(t=>_state.Boards[t].Distance); Finish(teams.Where(t=>_state.Boards[t].Distance==distance).ToArray()); }
    /// <summary>
    /// Winners holds seats: each active seat on a winning team.
    /// </summary>
    private void Finish(int[] teams){_state=_state with{Completed=true,Phase="Completed",Reaction=null,Winners=Enumerable.Range(0,PlayerCount).Where(p=>!Withdrawn(p)&&teams.Contains(Team(p))).ToArray()};}
    /// <summary>
    /// The whole team withdraws and its hands go to Discard. A lone remaining team wins; an attack
    /// on a withdrawn target is dropped and play resumes after the attacker, other attacks stay
    /// pending, and otherwise a withdrawn current seat passes the turn.
    /// </summary>
    private void Resign(int seat) { foreach(var p in Enumerable.Range(0,PlayerCount).Where(p=>Team(p)==Team(seat))){_state.Withdrawn[p]=true;_state=_state with{Discard=[.._state.Discard,.._state.Hands[p]]};_state.Hands[p]=[];} var teams=Enumerable.Range(0,PlayerCount).Where(p=>!Withdrawn(p)).Select(Team).Distinct().ToArray(); if(teams.Length==1){Finish(teams);return;} if(_state.Reaction is {} r){if(Withdrawn(r.TargetPlayer)){_state=_state with{Reaction=null};NextTurn(r.Attacker);return;} return;} if(Withdrawn(CurrentPlayer)) NextTurn(seat); }

    public MilleBornesView Observe(Guid matchId, Guid viewerId, IReadOnlyList<MilleBornesPlayerView> players, int? viewerSeat)
    {
        var pending=_state.Reaction;
        // Board figures come from the seat's team board, so partners show identical distance and
        // safeties.
        var projected=players.Select(p=>{var b=Board(p.SeatIndex);return p with{Team=Team(p.SeatIndex),Distance=b.Distance,Started=b.Started,Hazard=b.Hazard,SpeedLimited=b.SpeedLimited,TwoHundreds=b.TwoHundreds,Safeties=b.Safeties,CoupFourres=b.CoupFourres,HandCount=Hand(p.SeatIndex).Count,Withdrawn=p.Withdrawn||Withdrawn(p.SeatIndex)};}).ToArray();
        // Single throws unless players holds exactly one entry for the current seat; hand, legal
        // plays and rejections appear only for viewerSeat, and LastAction, LastActions and Clock
        // stay empty here.
        return new(matchId,RulesVersion,Completed?"completed":"playing",viewerId,PlayerCount,CurrentPlayer,Completed?null:players.Single(p=>p.SeatIndex==CurrentPlayer).ParticipantId,TeamPlay,Phase,1000,DeckCount,_state.Discard.Length==0?null:Card(_state.Discard[^1]),Winner,players.Where(p=>Winners.Contains(p.SeatIndex)).Select(p=>p.ParticipantId).ToArray(),projected,viewerSeat is int v?Hand(v):[],viewerSeat is int s?LegalPlays(s):[],pending is null?null:new(pending.Attacker,pending.TargetPlayer,pending.CardId,Card(pending.CardId).Kind,Responders(),[..pending.Passed]),null,[],null,viewerSeat is int r?RejectedPlays(r):[]);
    }

    private IReadOnlyList<MilleBornesRejectedPlay> RejectedPlays(int seat)
    {
        var kind=Phase=="Reaction" ? MilleBornesActionKind.Reaction : MilleBornesActionKind.Play;
        // Unlike LegalPlays, hazards are tried only against active opponents, so own-team targets
        // never appear; in the Draw phase every card reports DrawFirst.
        return Hand(seat).SelectMany(card=>IsHazard(card.Kind)&&Phase!="Reaction"
                ? Enumerable.Range(0,PlayerCount).Where(p=>Team(p)!=Team(seat)&&!Withdrawn(p)).Select(target=>new MilleBornesPlay(card.Id,target))
                : [new MilleBornesPlay(card.Id,null)])
            .Select(play=>(Play:play,Reason:Rejection(seat,new(kind,play))))
            .Where(item=>item.Reason is not null)
            .Select(item=>new MilleBornesRejectedPlay(item.Play,item.Reason!)).ToArray();
    }

    /// <summary>
    /// Fisher–Yates: each position i, from the end, swaps with a uniform index in 0..i.
    /// </summary>
    private void Shuffle(int[] cards) { for(var i=cards.Length-1;i>0;i--){var j=NextRandom(i+1);(cards[i],cards[j])=(cards[j],cards[i]);} }
    /// <summary>
    /// Each sample is the first four little-endian bytes of HMAC-SHA256, keyed by the secret, over
    /// the 8-byte counter, which advances per sample. Samples at or above the largest multiple of
    /// bound are redrawn: for bound 2 that limit is 4294967294, so 4294967294 and 4294967295 retry.
    /// </summary>
    private int NextRandom(int bound) { var secret=Convert.FromBase64String(_state.RandomSecret); Span<byte> counter=stackalloc byte[8]; var unbiased=uint.MaxValue-uint.MaxValue%(uint)bound; uint sample; do{BinaryPrimitives.WriteInt64LittleEndian(counter,_state.RandomCounter);_state=_state with{RandomCounter=checked(_state.RandomCounter+1)};sample=BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(secret,counter));}while(sample>=unbiased);return (int)(sample%(uint)bound); }
    private void Validate()
    {
        // Covers seat and board counts, a phase consistent with Completed and Reaction, a 32-byte
        // secret, hands of at most seven, distances in 25 steps up to 1000, at most two 200s and
        // four coups, and no SpeedLimit as Hazard.
        if(!OnlineMilleBornesRules.Supports(RulesVersion)||PlayerCount is <2 or >4||(TeamPlay&&PlayerCount!=4)||_state.Withdrawn.Length!=PlayerCount||_state.Boards.Length!=(TeamPlay?2:PlayerCount)||CurrentPlayer<0||CurrentPlayer>=PlayerCount||Phase is not("Draw" or "Play" or "Reaction" or "Completed")||Completed!=(Phase=="Completed")||(_state.Reaction is not null)!=(Phase=="Reaction")||_state.RandomCounter<0||_state.ActionCount<0||Convert.FromBase64String(_state.RandomSecret).Length!=32||_state.Hands.Any(h=>h.Length>7)||_state.Boards.Any(b=>b.Distance<0||b.Distance>1000||b.Distance%25!=0||b.TwoHundreds<0||b.TwoHundreds>2||b.CoupFourres<0||b.CoupFourres>4||b.Hazard is { } h&&(!IsHazard(h)||h==MilleBornesCardKind.SpeedLimit)||(b.Safeties??[]).Any(s=>!IsSafety(s))||(b.Safeties??[]).Distinct().Count()!=(b.Safeties??[]).Length)) throw new ArgumentException("Invalid Mille Bornes state.");
        // All 106 ids must appear exactly once across hands, deck, Discard and Played.
        var cards=_state.Hands.SelectMany(h=>h).Concat(_state.Deck).Concat(_state.Discard).Concat(_state.Played).ToArray(); if(cards.Length!=106||cards.Distinct().Count()!=106||cards.Any(c=>c<0||c>=106)) throw new ArgumentException("Invalid card partition.");
        // Winners are distinct active seats, present exactly when completed; some seat stays
        // active, withdrawn seats hold no cards, and an unfinished game never waits on one.
        if(_state.Winners.Any(p=>p<0||p>=PlayerCount||Withdrawn(p))||_state.Winners.Distinct().Count()!=_state.Winners.Length||Completed&&_state.Winners.Length==0||!Completed&&_state.Winners.Length!=0||_state.Withdrawn.All(w=>w)||Enumerable.Range(0,PlayerCount).Any(p=>Withdrawn(p)&&_state.Hands[p].Length>0)||!Completed&&Withdrawn(CurrentPlayer)) throw new ArgumentException("Invalid active seats.");
        // An attack needs seats on different teams, a hazard card in Played, and a Passed list of
        // distinct current responders.
        if(_state.Reaction is { } r&&(r.Attacker<0||r.Attacker>=PlayerCount||r.TargetPlayer<0||r.TargetPlayer>=PlayerCount||Team(r.Attacker)==Team(r.TargetPlayer)||!_state.Played.Contains(r.CardId)||!IsHazard(Card(r.CardId).Kind)||r.Passed.Any(p=>!Responders().Contains(p))||r.Passed.Distinct().Count()!=r.Passed.Length)) throw new ArgumentException("Invalid pending attack.");
    }
}
