/*
 * Implements the complete Mille Bornes rules over a single mutable saved-state record that holds
 * hands, deck, discard, played cards, per-team boards and a seeded random counter. Callers check
 * an action with Rejection, or list candidates with LegalPlays, and then send it to Apply, which
 * updates boards and passes the turn through NextTurn or BeginTurn. A hazard does not hit at once:
 * it opens a Reaction phase in which the target's side may counter it with the matching safety or
 * pass. The effect lands in CompleteReaction, or in ExpireReaction if it is forced. Drawing goes
 * through Drawable, which may reshuffle used cards into a new deck, so calls that draw can also
 * use up random numbers. Save and Restore copy the state deeply, and Restore checks every
 * invariant before the game is used.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using Alsatix.Contracts;

namespace Alsatix.MilleBornes;

/// <summary>The rules of Mille Bornes, without any client or networking concerns.</summary>
public sealed class MilleBornesGame
{
    /// <summary>
    /// The only mutable game data; every rule method reads it and replaces it with "with" copies,
    /// and arrays inside it (hands, boards, withdrawn flags) are also changed in place, so it must
    /// never be shared with callers without Clone.
    /// </summary>
    private MilleBornesSavedState _state;

    // Classic 106-card deck.
    private static readonly (MilleBornesCardKind Kind, int Count)[] Distribution =
    {
        (MilleBornesCardKind.Distance25, 10), (MilleBornesCardKind.Distance50, 10), (MilleBornesCardKind.Distance75, 10),
        (MilleBornesCardKind.Distance100, 12), (MilleBornesCardKind.Distance200, 4), (MilleBornesCardKind.Stop, 5),
        (MilleBornesCardKind.SpeedLimit, 4), (MilleBornesCardKind.OutOfFuel, 3), (MilleBornesCardKind.FlatTire, 3),
        (MilleBornesCardKind.Accident, 3), (MilleBornesCardKind.Roll, 14), (MilleBornesCardKind.EndOfLimit, 6),
        (MilleBornesCardKind.Fuel, 6), (MilleBornesCardKind.SpareTire, 6), (MilleBornesCardKind.Repairs, 6),
        (MilleBornesCardKind.RightOfWay, 1), (MilleBornesCardKind.ExtraTank, 1), (MilleBornesCardKind.PunctureProof, 1), (MilleBornesCardKind.DrivingAce, 1),
    };

    // Optional counter-flow cards: three counter-flows and six counter-flow ends.
    private static readonly (MilleBornesCardKind Kind, int Count)[] CounterFlowDistribution =
    {
        (MilleBornesCardKind.CounterFlow, 3), (MilleBornesCardKind.EndOfCounterFlow, 6),
    };

    /// <summary>
    /// Maps card id to kind, and the counter-flow cards come last, so ids 0 to 105 are always the
    /// classic deck and ids 106 to 114 exist only in counter-flow deals of 115 cards.
    /// </summary>
    private static readonly MilleBornesCardKind[] CardKinds = Distribution.Concat(CounterFlowDistribution).SelectMany(x => Enumerable.Repeat(x.Kind, x.Count)).ToArray();

    /// <summary>Total cards in a deal under the supplied published rules.</summary>
    public const int ClassicDeckSize = 106;
    /// <summary>
    /// A deal uses the first DeckSize ids of CardKinds, so a classic game simply never deals the
    /// appended counter-flow ids.
    /// </summary>
    public static int DeckSize(string rulesVersion) => OnlineMilleBornesRules.CounterFlow(rulesVersion) ? CardKinds.Length : ClassicDeckSize;

    public int PlayerCount => _state.Hands.Length;
    public int CurrentPlayer => _state.CurrentPlayer;
    public string RulesVersion => _state.RulesVersion;
    public bool TeamPlay => _state.TeamPlay;
    public string Phase => _state.Phase;
    public int TargetDistance => OnlineMilleBornesRules.Target(RulesVersion);
    private int TwoHundredLimit => OnlineMilleBornesRules.TwoHundredLimit(RulesVersion);
    public int Reshuffles => _state.Reshuffles;
    public bool Completed => _state.Completed;
    public int? Winner => _state.Winner;
    public IReadOnlyList<int> Winners => _state.Winners;
    public int DeckCount => _state.Deck.Length;
    /// <summary>
    /// Copies the Passed array so a caller cannot change who has passed inside the live state.
    /// </summary>
    public MilleBornesPendingAttack? Reaction => _state.Reaction is { } r ? r with { Passed = r.Passed.ToArray() } : null;

    /// <summary>
    /// In team play seats 0 and 2 share team 0 and seats 1 and 3 share team 1; otherwise each seat
    /// is its own team and indexes its own board.
    /// </summary>
    public int Team(int seat) => TeamPlay ? seat % 2 : seat;

    /// <summary>
    /// Returns a copy of the team's board, so changes must go through SetBoard to take effect.
    /// </summary>
    public MilleBornesBoard Board(int seat) => CloneBoard(_state.Boards[Team(seat)]);

    public bool Withdrawn(int seat) => _state.Withdrawn[seat];
    public IReadOnlyList<MilleBornesCardView> Hand(int seat) => _state.Hands[seat].Select(Card).ToArray();

    /// <summary>
    /// Card ids are the only card identity stored in state; the view is rebuilt from the id each
    /// time, and an id outside 0 to 114 throws.
    /// </summary>
    public static MilleBornesCardView Card(int id)
    {
        if (id < 0 || id >= CardKinds.Length) throw new ArgumentOutOfRangeException(nameof(id));
        return new MilleBornesCardView(id, CardKinds[id], Distance(CardKinds[id]));
    }

    public static int Distance(MilleBornesCardKind kind) => kind switch
    {
        MilleBornesCardKind.Distance25 => 25,
        MilleBornesCardKind.Distance50 => 50,
        MilleBornesCardKind.Distance75 => 75,
        MilleBornesCardKind.Distance100 => 100,
        MilleBornesCardKind.Distance200 => 200,
        _ => 0,
    };

    /// <summary>
    /// Relies on the enum order putting SpeedLimit, OutOfFuel, FlatTire and Accident in one
    /// contiguous range; reordering the enum changes which kinds count as hazards.
    /// </summary>
    public static bool IsHazard(MilleBornesCardKind kind) =>
        kind == MilleBornesCardKind.Stop
        || (kind >= MilleBornesCardKind.SpeedLimit && kind <= MilleBornesCardKind.Accident)
        || kind == MilleBornesCardKind.CounterFlow;
    /// <summary>
    /// Relies on the four safeties being contiguous in the enum, from RightOfWay to DrivingAce.
    /// </summary>
    public static bool IsSafety(MilleBornesCardKind kind) => kind is >= MilleBornesCardKind.RightOfWay and <= MilleBornesCardKind.DrivingAce;

    /// <summary>
    /// One safety can cover two hazards; for example, RightOfWay answers both Stop and SpeedLimit,
    /// and DrivingAce answers both Accident and CounterFlow. Any other kind throws, so
    /// callers pass only hazard kinds.
    /// </summary>
    public static MilleBornesCardKind SafetyFor(MilleBornesCardKind hazard) => hazard switch
    {
        MilleBornesCardKind.Stop or MilleBornesCardKind.SpeedLimit => MilleBornesCardKind.RightOfWay,
        MilleBornesCardKind.OutOfFuel => MilleBornesCardKind.ExtraTank,
        MilleBornesCardKind.FlatTire => MilleBornesCardKind.PunctureProof,
        MilleBornesCardKind.Accident or MilleBornesCardKind.CounterFlow => MilleBornesCardKind.DrivingAce,
        _ => throw new ArgumentOutOfRangeException(nameof(hazard)),
    };

    public MilleBornesGame(int players, byte[]? seed = null, string rulesVersion = "mille-bornes-v1")
    {
        if (!OnlineMilleBornesRules.Supports(rulesVersion))
        {
            throw new ArgumentException("Unsupported Mille Bornes rules.", nameof(rulesVersion));
        }

        // Team rules need exactly four seats; otherwise two to four players each get their own
        // board.
        if (players is < 2 or > 4 || (OnlineMilleBornesRules.IsTeams(rulesVersion) && players != 4)) throw new ArgumentOutOfRangeException(nameof(players));
        // With no seed, 32 random bytes are drawn; the seed is stored Base64-encoded and keys
        // every later random value, so the same seed gives the same deal.
        seed ??= RandomNumberGenerator.GetBytes(32);
        if (seed.Length != 32) throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
        // The game starts in the Draw phase with empty hands and an ordered deck of ids 0 to
        // DeckSize minus 1, with no discards, played cards, reaction or winners, and with zeroed
        // counters.
        _state = new MilleBornesSavedState(
            rulesVersion, 0, "Draw", Enumerable.Range(0, players).Select(_ => Array.Empty<int>()).ToArray(),
            Enumerable.Range(0, DeckSize(rulesVersion)).ToArray(), [], [],
            Enumerable.Range(0, OnlineMilleBornesRules.IsTeams(rulesVersion) ? 2 : players)
                .Select(_ => new MilleBornesBoard(0, false, null, false, 0, [], 0, false)).ToArray(), new bool[players], null, false, [],
            Convert.ToBase64String(seed), 0, 0, 0);
        // Shuffling happens before the starting player is drawn, so both come from one random
        // sequence in a fixed order.
        Shuffle(_state.Deck);
        _state = _state with { CurrentPlayer = NextRandom(players) };
        // Deals six rounds one card at a time, so each hand holds six cards and the first Draw
        // brings it to seven, the maximum Validate accepts.
        for (var i = 0; i < 6; i++) for (var p = 0; p < players; p++) DrawCard(p);
    }

    private MilleBornesGame(MilleBornesSavedState state)
    {
        // Copies the incoming state so the caller's arrays cannot later change this game, then
        // rejects any state that breaks the invariants.
        _state = Clone(state);
        Validate();
    }

    public static MilleBornesGame Restore(MilleBornesSavedState state) => new(state);
    /// <summary>
    /// Returns a deep copy, so later moves do not change a saved snapshot.
    /// </summary>
    public MilleBornesSavedState Save() => Clone(_state);

    /// <summary>
    /// A null Safeties list is normalised to an empty array in the copy.
    /// </summary>
    private static MilleBornesBoard CloneBoard(MilleBornesBoard b) => b with { Safeties = (b.Safeties ?? []).ToArray() };

    /// <summary>
    /// Copies every array field, including the reaction's Passed list, because "with" alone would
    /// share them between the copies.
    /// </summary>
    private static MilleBornesSavedState Clone(MilleBornesSavedState s) => s with
    {
        Hands = s.Hands.Select(h => h.ToArray()).ToArray(), Deck = s.Deck.ToArray(), Discard = s.Discard.ToArray(), Played = s.Played.ToArray(),
        Boards = s.Boards.Select(CloneBoard).ToArray(), Withdrawn = s.Withdrawn.ToArray(), Reaction = s.Reaction is { } r ? r with { Passed = r.Passed.ToArray() } : null, Winners = s.Winners.ToArray(),
    };

    /// <summary>
    /// Every active seat on the attacked player's team may answer a pending hazard, not only the
    /// target; the result is empty outside a reaction.
    /// </summary>
    public int[] Responders()
    {
        if (_state.Reaction is not { } r) return [];
        return Enumerable.Range(0, PlayerCount).Where(p => !Withdrawn(p) && Team(p) == Team(r.TargetPlayer)).ToArray();
    }

    /// <summary>
    /// Returns null when the action is allowed, or else a reason code; the checks run in a fixed
    /// order, so the first failing rule decides the code that clients see.
    /// </summary>
    public string? Rejection(int seat, MilleBornesAction action)
    {
        if (seat < 0 || seat >= PlayerCount) return "HumanSeatRequired";
        if (Completed) return "GameFinished";
        if (Withdrawn(seat)) return "PlayerWithdrew";
        // Resigning is allowed at any time, even out of turn or during a reaction, as long as it
        // carries no card.
        if (action.Kind == MilleBornesActionKind.Resign) return action.Play is null ? null : "InvalidAction";
        var playRequired = action.Kind is MilleBornesActionKind.Play or MilleBornesActionKind.Discard or MilleBornesActionKind.CoupFourre;
        // Play, Discard and CoupFourre must name a card, and Draw, PassReaction and Resign must not.
        if (!Enum.IsDefined(action.Kind) || playRequired != (action.Play is not null)) return "InvalidAction";
        if (playRequired && !_state.Hands[seat].Contains(action.Play!.CardId)) return "CardNotInHand";
        // During a reaction any responder who has not yet passed may act, whoever CurrentPlayer
        // is, and only PassReaction or CoupFourre is accepted.
        if (Phase == "Reaction")
        {
            if (action.Kind is not (MilleBornesActionKind.PassReaction or MilleBornesActionKind.CoupFourre)) return "ReactionPending";
            if (!Responders().Contains(seat) || _state.Reaction!.Passed.Contains(seat)) return "NotReactionPlayer";
            if (action.Kind == MilleBornesActionKind.PassReaction) return null;
            var requestedSafety = action.Play!.TargetPlayer;
            // A counter must have no target and be exactly the safety for the pending hazard; for
            // example, a pending FlatTire accepts only PunctureProof.
            return !requestedSafety.HasValue && Card(action.Play.CardId).Kind == SafetyFor(Card(_state.Reaction.CardId).Kind) ? null : "WrongSafety";
        }
        if (seat != CurrentPlayer) return "NotYourTurn";
        if (action.Kind == MilleBornesActionKind.Draw) return Phase == "Draw" ? null : "AlreadyDrawn";
        if (Phase == "Draw") return "DrawFirst";
        // A discard may be any card in hand, but it must not name a target.
        if (action.Kind == MilleBornesActionKind.Discard) return action.Play!.TargetPlayer is not null ? "InvalidTarget" : null;
        if (action.Kind != MilleBornesActionKind.Play) return "InvalidAction";
        var card = Card(action.Play!.CardId);
        var me = Board(seat);
        // The target must be an active seat on another team and must not hold the matching safety.
        if (IsHazard(card.Kind))
        {
            if (action.Play.TargetPlayer is not { } t || t < 0 || t >= PlayerCount || Withdrawn(t) || Team(t) == Team(seat)) return "InvalidTarget";
            var b = Board(t);
            if ((b.Safeties ?? []).Contains(SafetyFor(card.Kind))) return "ProtectedTarget";
            // SpeedLimit and CounterFlow only set flags, so they may land on a car that has
            // not started or is already stopped, as long as that flag is not already set.
            if (card.Kind == MilleBornesCardKind.SpeedLimit) return b.SpeedLimited ? "AlreadyLimited" : null;
            if (card.Kind == MilleBornesCardKind.CounterFlow) return b.CounterFlow ? "AlreadyCounterFlow" : null;
            // The other hazards need a car that has started and has no hazard yet, so they never
            // stack.
            return !b.Started || b.Hazard is not null ? "TargetNotMoving" : null;
        }
        if (action.Play.TargetPlayer is not null) return "InvalidTarget";
        // Distance cards are checked in this order: started, no hazard, speed limit (at most 50),
        // counter-flow, then target and 200 limits, so a 100 played under both a speed limit and
        // counter-flow fails with SpeedLimit.
        if (card.Distance > 0)
        {
            if (!me.Started) return "NeedsRoll";
            if (me.Hazard is { } h) return h == MilleBornesCardKind.Stop ? "Stopped" : h == MilleBornesCardKind.OutOfFuel ? "NeedsFuel" : h == MilleBornesCardKind.FlatTire ? "NeedsSpareTire" : "NeedsRepairs";
            if (me.SpeedLimited && card.Distance > 50) return "SpeedLimit";
            // Under counter-flow the card is taken off the distance, so the rule only keeps the
            // result at zero or above; for example, at 50 a 50 is allowed but a 75 fails, and the
            // target and 200 limits are skipped.
            if (me.CounterFlow) return me.Distance >= card.Distance ? null : "BehindStart";
            // Mileage must land on TargetDistance exactly; for example, with 50 left, a 75 is
            // rejected but a 50 ends the game.
            if (me.Distance + card.Distance > TargetDistance) return "DistanceExceeded";
            return card.Distance == 200 && me.TwoHundreds >= TwoHundredLimit ? "TwoHundredsLimit" : null;
        }
        // A safety can be laid at any point in the turn, unless the team already has it.
        if (IsSafety(card.Kind)) return (me.Safeties ?? []).Contains(card.Kind) ? "AlreadyProtected" : null;
        return card.Kind switch
        {
            MilleBornesCardKind.Roll => (me.Hazard is not null || me.Started) && me.Hazard != MilleBornesCardKind.Stop ? "RollNotNeeded" : null,
            MilleBornesCardKind.EndOfLimit => me.SpeedLimited ? null : "NoSpeedLimit",
            MilleBornesCardKind.EndOfCounterFlow => me.CounterFlow ? null : "NoCounterFlow",
            MilleBornesCardKind.Fuel => me.Hazard == MilleBornesCardKind.OutOfFuel ? null : "NoFuelHazard",
            MilleBornesCardKind.SpareTire => me.Hazard == MilleBornesCardKind.FlatTire ? null : "NoFlatTire",
            MilleBornesCardKind.Repairs => me.Hazard == MilleBornesCardKind.Accident ? null : "NoAccident",
            _ => "IllegalPlay",
        };
    }

    /// <summary>
    /// Lists only card plays, never Draw, Discard or PassReaction. Hazards are expanded to every seat as a
    /// target, and Rejection filters out the invalid ones.
    /// </summary>
    public IReadOnlyList<MilleBornesPlay> LegalPlays(int seat)
    {
        if (seat < 0 || seat >= PlayerCount || Completed || Withdrawn(seat)) return [];
        var kind = Phase == "Reaction" ? MilleBornesActionKind.CoupFourre : MilleBornesActionKind.Play;
        // During a reaction every card becomes a CoupFourre candidate with no target, and Rejection
        // keeps only the matching safety.
        return Hand(seat).SelectMany(card => !IsHazard(card.Kind) || Phase == "Reaction"
            ? new[] { new MilleBornesPlay(card.Id, null) }
            : Enumerable.Range(0, PlayerCount).Select(target => new MilleBornesPlay(card.Id, target)))
            .Where(play => Rejection(seat, new(kind, play)) is null).ToArray();
    }

    public MilleBornesResult Apply(int seat, MilleBornesAction action)
    {
        var reason = Rejection(seat, action);
        // A rejected action returns the reason and leaves the state untouched, including
        // ActionCount.
        if (reason is not null) return new(false, seat, action, reason, null, 0);
        var card = action.Play is null ? null : Card(action.Play.CardId);
        // The checked increment throws on overflow rather than wrapping the action count.
        _state = _state with { ActionCount = checked(_state.ActionCount + 1) };

        switch (action.Kind)
        {
            case MilleBornesActionKind.Resign: Resign(seat); break;
            case MilleBornesActionKind.Draw:
                DrawCard(seat);
                _state = _state with { Phase = "Play" };
                break;
            case MilleBornesActionKind.PassReaction:
                // Records the pass; once every responder has passed, the hazard takes effect;
                // otherwise the turn moves to the first responder who has not yet passed.
                _state = _state with { Reaction = _state.Reaction! with { Passed = [.._state.Reaction.Passed, seat] } };
                if (Responders().All(p => _state.Reaction.Passed.Contains(p))) CompleteReaction();
                else _state = _state with { CurrentPlayer = Responders().First(p => !_state.Reaction.Passed.Contains(p)) };
                break;
            case MilleBornesActionKind.CoupFourre:
                {
                    // The countered hazard moves to the discard pile.
                    var pending = _state.Reaction!;
                    // The safety goes to Played, and the countered hazard moves from Played to
                    // Discard, so the card partition still holds.
                    RemoveCard(seat, card!.Id, discard: false);
                    _state = _state with { Played = _state.Played.Where(id => id != pending.CardId).ToArray(), Discard = [.._state.Discard, pending.CardId], Reaction = null };
                    Safety(seat, card.Kind, true);
                    DrawCard(seat);
                    // After the counter the defender draws a replacement card and then takes the
                    // turn at once, with a normal Draw phase when cards remain.
                    BeginTurn(seat);
                    break;
                }
            case MilleBornesActionKind.Discard:
                RemoveCard(seat, card!.Id, true);
                NextTurn(seat);
                break;
            case MilleBornesActionKind.Play:
                RemoveCard(seat, card!.Id, discard: false);
                // Playing a hazard does not change the target's board yet; it stores the attack,
                // hands the turn to the target and waits for PassReaction or CoupFourre.
                if (IsHazard(card.Kind)) _state = _state with { Reaction = new(seat, action.Play!.TargetPlayer!.Value, card.Id, []), Phase = "Reaction", CurrentPlayer = action.Play.TargetPlayer.Value };
                else
                {
                    var b = Board(seat);
                    if (card.Distance > 0)
                    {
                        // Distance under counter-flow is subtracted and does not count toward the
                        // 200 limit, and it can never win the race.
                        var reversing = b.CounterFlow;
                        SetBoard(seat, b with { Distance = b.Distance + (reversing ? -card.Distance : card.Distance), TwoHundreds = b.TwoHundreds + (!reversing && card.Distance == 200 ? 1 : 0) });
                        // Because Rejection prevents overshooting, an exact match with the target
                        // ends the game at once for the mover's team.
                        if (!reversing && Board(seat).Distance == TargetDistance) Finish([Team(seat)]);
                        else NextTurn(seat);
                    }
                    else if (IsSafety(card.Kind))
                    {
                        // Playing a safety normally gives the same player another turn, through
                        // BeginTurn instead of NextTurn.
                        Safety(seat, card.Kind, false);
                        BeginTurn(seat);
                    }
                    else
                    {
                        // The remaining cards are remedies; Roll, Fuel, SpareTire and
                        // Repairs all clear the hazard and mark the car as started.
                        SetBoard(seat, card.Kind switch
                        {
                            MilleBornesCardKind.EndOfLimit => b with { SpeedLimited = false },
                            MilleBornesCardKind.EndOfCounterFlow => b with { CounterFlow = false },
                            _ => b with { Started = true, Hazard = null },
                        });
                        NextTurn(seat);
                    }
                }
                break;
        }

        // Runs after every successful action, so a move that leaves no card to draw or play can
        // end the game.
        CheckExhaustion();
        return new(true, seat, action, null, card?.Kind, card?.Distance ?? 0);
    }

    /// <summary>
    /// Applies the pending hazard as if every responder had passed; outside the Reaction phase it
    /// throws.
    /// </summary>
    public void ExpireReaction()
    {
        if (Phase != "Reaction") throw new InvalidOperationException("No pending attack.");
        _state = _state with { ActionCount = checked(_state.ActionCount + 1) };
        CompleteReaction();
        CheckExhaustion();
    }

    /// <summary>
    /// The hazard's effect is applied to the target's team board; SpeedLimit and CounterFlow
    /// become flags, and the rest go in the single Hazard slot. Play then moves on from the
    /// attacker.
    /// </summary>
    private void CompleteReaction()
    {
        var pending = _state.Reaction!;
        var board = Board(pending.TargetPlayer);
        var kind = Card(pending.CardId).Kind;
        SetBoard(pending.TargetPlayer, kind switch
        {
            MilleBornesCardKind.SpeedLimit => board with { SpeedLimited = true },
            MilleBornesCardKind.CounterFlow => board with { CounterFlow = true },
            _ => board with { Hazard = kind },
        });
        _state = _state with { Reaction = null };
        NextTurn(pending.Attacker);
    }

    /// <summary>
    /// Adds the safety and clears the hazard it answers; RightOfWay also starts the car and lifts
    /// any speed limit, and DrivingAce lifts counter-flow. A counter played during a reaction also
    /// raises CoupFourres by one.
    /// </summary>
    private void Safety(int seat, MilleBornesCardKind kind, bool coup)
    {
        var board = Board(seat);
        var matching = board.Hazard is { } h && SafetyFor(h) == kind;
        SetBoard(seat, board with { Safeties = [.. (board.Safeties ?? []), kind], Hazard = matching ? null : board.Hazard, Started = board.Started || kind == MilleBornesCardKind.RightOfWay, SpeedLimited = board.SpeedLimited && kind != MilleBornesCardKind.RightOfWay, CounterFlow = board.CounterFlow && kind != MilleBornesCardKind.DrivingAce, CoupFourres = board.CoupFourres + (coup ? 1 : 0) });
    }

    /// <summary>
    /// Writes go to the team's board, so in team play a partner's move changes both seats' view.
    /// </summary>
    private void SetBoard(int seat, MilleBornesBoard board) => _state.Boards[Team(seat)] = board;

    /// <summary>
    /// Used cards end up in Discard when discarded, or in Played when laid on a board or pending;
    /// Recycle later treats the two piles differently.
    /// </summary>
    private void RemoveCard(int seat, int id, bool discard)
    {
        _state.Hands[seat] = _state.Hands[seat].Where(c => c != id).ToArray();
        if (!discard) _state = _state with { Played = [.._state.Played, id] };
        else _state = _state with { Discard = [.._state.Discard, id] };
    }

    /// <summary>Whether a card can be drawn, recycling discards when the deck is empty.</summary>
    private bool Drawable()
    {
        // Checking whether a card can be drawn may itself reshuffle and use up random numbers, so
        // each call can change the state.
        if (_state.Deck.Length == 0) Recycle();
        return _state.Deck.Length > 0;
    }

    private void DrawCard(int seat)
    {
        if (!Drawable()) return;
        // Cards are dealt from the front of the deck; when nothing is drawable the hand is left
        // unchanged without an error.
        _state.Hands[seat] = [.._state.Hands[seat], _state.Deck[0]];
        _state = _state with { Deck = _state.Deck[1..] };
    }

    /// <summary>Rebuilds the exhausted deck from discards while keeping live protections face up.</summary>
    private void Recycle()
    {
        // Only rule versions that allow reshuffles rebuild the deck, and only once it is empty.
        if (!OnlineMilleBornesRules.Reshuffles(RulesVersion) || _state.Deck.Length > 0) return;
        var spent = _state.Played.ToList();
        var kept = new List<int>();
        // One played card is kept face up for each live protection or effect: the pending attack,
        // each safety on a board, each active hazard, speed limit and counter-flow.
        if (_state.Reaction is { } r) Keep(id => id == r.CardId);
        foreach (var b in _state.Boards)
        {
            // Cards are matched by kind, so the first played card of that kind is kept; for
            // example, with two SpeedLimit cards played and one board limited, one stays and the
            // other is recycled.
            foreach (var safety in b.Safeties ?? []) Keep(id => CardKinds[id] == safety);
            if (b.Hazard is { } hazard) Keep(id => CardKinds[id] == hazard);
            if (b.SpeedLimited) Keep(id => CardKinds[id] == MilleBornesCardKind.SpeedLimit);
            if (b.CounterFlow) Keep(id => CardKinds[id] == MilleBornesCardKind.CounterFlow);
        }
        var cards = _state.Discard.Concat(spent).ToArray();
        // With nothing to recycle, the deck stays empty and Reshuffles does not change, which lets
        // the exhaustion check end the game.
        if (cards.Length == 0) return;
        Shuffle(cards);
        // The shuffled discards and spent played cards become the new deck, and only the kept
        // cards stay in Played.
        _state = _state with { Deck = cards, Discard = [], Played = kept.ToArray(), Reshuffles = checked(_state.Reshuffles + 1) };

        // Moves the first matching id from spent to kept, so each live effect holds exactly one
        // card back.
        void Keep(Func<int, bool> match)
        {
            var index = spent.FindIndex(new Predicate<int>(id => match(id)));
            if (index < 0) return;
            kept.Add(spent[index]);
            spent.RemoveAt(index);
        }
    }

    /// <summary>
    /// Gives the same seat the turn again, skipping the Draw phase when the deck cannot be
    /// refilled.
    /// </summary>
    private void BeginTurn(int seat)
    {
        var draws = Drawable();
        _state = _state with { CurrentPlayer = seat, Phase = draws ? "Draw" : "Play" };
        // If that seat cannot draw and has no cards, the turn passes on instead of leaving the
        // game stuck.
        if (!draws && _state.Hands[seat].Length == 0) NextTurn(seat);
    }

    private void NextTurn(int from)
    {
        var draws = Drawable();
        // Offsets run from 1 to PlayerCount, so the seat that just moved is tried last and can
        // keep the turn when every other seat is skipped.
        for (var offset = 1; offset <= PlayerCount; offset++)
        {
            var next = (from + offset) % PlayerCount;
            // Withdrawn seats are always skipped, and empty-handed seats are skipped only when no
            // card can be drawn.
            if (Withdrawn(next) || !draws && _state.Hands[next].Length == 0) continue;
            _state = _state with { CurrentPlayer = next, Phase = draws ? "Draw" : "Play" };
            return;
        }
        // When no seat can move, the exhaustion check decides whether the game ends.
        CheckExhaustion();
    }

    private void CheckExhaustion()
    {
        // Never ends the game while a hazard is waiting for an answer.
        if (Completed || _state.Reaction is not null) return;
        // The game continues while a card can be drawn or any active player still holds a card.
        if (Drawable() || Enumerable.Range(0, PlayerCount).Any(p => !Withdrawn(p) && _state.Hands[p].Length > 0)) return;
        var teams = Enumerable.Range(0, PlayerCount).Where(p => !Withdrawn(p)).Select(Team).Distinct().ToArray();
        // The teams with the most distance among active teams share the win; for example, teams at
        // 700, 700 and 450 give two winning teams.
        var distance = teams.Max(t => _state.Boards[t].Distance);
        Finish(teams.Where(t => _state.Boards[t].Distance == distance).ToArray());
    }

    /// <summary>
    /// Winners holds seats, not teams, and includes every active seat of each winning team.
    /// </summary>
    private void Finish(int[] teams) => _state = _state with
    {
        Completed = true, Phase = "Completed", Reaction = null,
        Winners = Enumerable.Range(0, PlayerCount).Where(p => !Withdrawn(p) && teams.Contains(Team(p))).ToArray()
    };

    /// <summary>Withdraws the seat's whole team and discards their hands.</summary>
    private void Resign(int seat)
    {
        // In solo play Team(p) equals p, so only the resigning seat withdraws; in team play the
        // partner withdraws too.
        foreach (var player in Enumerable.Range(0, PlayerCount).Where(p => Team(p) == Team(seat)))
        {
            _state.Withdrawn[player] = true;
            // The withdrawn hand moves to Discard, keeping every card id accounted for.
            _state = _state with { Discard = [.._state.Discard, .._state.Hands[player]] };
            _state.Hands[player] = [];
        }

        var teams = Enumerable.Range(0, PlayerCount).Where(p => !Withdrawn(p)).Select(Team).Distinct().ToArray();
        // When only one team remains active, it wins at once.
        if (teams.Length == 1) { Finish(teams); return; }
        if (_state.Reaction is { } r)
        {
            // If the pending attack's target has withdrawn, the attack is dropped and play
            // continues from the attacker.
            if (Withdrawn(r.TargetPlayer)) { _state = _state with { Reaction = null }; NextTurn(r.Attacker); }
        }
        else if (Withdrawn(CurrentPlayer)) NextTurn(seat);
    }

    /// <summary>Creates a player-specific view: opponent hands are never visible here.</summary>
    public MilleBornesView Observe(Guid matchId, Guid viewerId, IReadOnlyList<MilleBornesPlayerView> players, int? viewerSeat)
    {
        var r = _state.Reaction;
        // Each supplied player entry gets its team's board, but only its hand count, so no
        // opponent's cards leak.
        var seats = players.Select(p =>
        {
            var b = Board(p.SeatIndex);
            // A seat counts as withdrawn if either the caller's entry or the game says so.
            return p with { Team = Team(p.SeatIndex), Distance = b.Distance, Started = b.Started, Hazard = b.Hazard, SpeedLimited = b.SpeedLimited, TwoHundreds = b.TwoHundreds, Safeties = b.Safeties, CoupFourres = b.CoupFourres, HandCount = Hand(p.SeatIndex).Count, Withdrawn = p.Withdrawn || Withdrawn(p.SeatIndex), CounterFlow = b.CounterFlow };
        }).ToArray();
        // While the game is running, the supplied players list must hold exactly one entry for the
        // current seat, or Single throws. Only the viewer's own hand, legal plays and rejected
        // plays are shown, and a spectator with no seat sees none.
        return new(
            matchId, RulesVersion, Completed ? "completed" : "playing", viewerId, PlayerCount, CurrentPlayer,
            Completed ? null : players.Single(p => p.SeatIndex == CurrentPlayer).ParticipantId,
            TeamPlay, Phase, TargetDistance, DeckCount,
            _state.Discard.Length == 0 ? null : Card(_state.Discard[^1]), Winner,
            players.Where(p => Winners.Contains(p.SeatIndex)).Select(p => p.ParticipantId).ToArray(),
            seats,
            viewerSeat is { } seat ? Hand(seat) : [],
            viewerSeat is { } legalSeat ? LegalPlays(legalSeat) : [],
            r is null ? null : new(r.Attacker, r.TargetPlayer, r.CardId, Card(r.CardId).Kind, Responders(), [.. r.Passed]),
            null, [], null, viewerSeat is { } rejectedSeat ? RejectedPlays(rejectedSeat) : [], Reshuffles);
    }

    /// <summary>
    /// Mirrors LegalPlays but offers hazards only against active opponents, and keeps each play
    /// with the reason it fails, so clients can explain why a card cannot be played.
    /// </summary>
    private IReadOnlyList<MilleBornesRejectedPlay> RejectedPlays(int seat) => Hand(seat).SelectMany(card => !IsHazard(card.Kind) || Phase == "Reaction"
            ? new[] { new MilleBornesPlay(card.Id, null) }
            : Enumerable.Range(0, PlayerCount).Where(p => Team(p) != Team(seat) && !Withdrawn(p)).Select(target => new MilleBornesPlay(card.Id, target)))
        .Select(play => (Play: play, Reason: Rejection(seat, new(Phase == "Reaction" ? MilleBornesActionKind.CoupFourre : MilleBornesActionKind.Play, play))))
        .Where(item => item.Reason is not null).Select(item => new MilleBornesRejectedPlay(item.Play, item.Reason!)).ToArray();

    /// <summary>
    /// Shuffles in place by swapping from the end, choosing each swap index uniformly in 0 to i
    /// with NextRandom.
    /// </summary>
    private void Shuffle(int[] cards)
    {
        for (var i = cards.Length - 1; i > 0; i--)
        {
            var j = NextRandom(i + 1);
            (cards[i], cards[j]) = (cards[j], cards[i]);
        }
    }

    /// <summary>Counter-based unbiased bounded random value.</summary>
    private int NextRandom(int bound)
    {
        // Each value is an HMAC-SHA256 of the current counter under the stored 32-byte key, so the
        // sequence depends only on the seed and the saved counter.
        byte[] key = Convert.FromBase64String(_state.RandomSecret);
        Span<byte> message = stackalloc byte[8];
        // Rejects the top range of 32-bit values so the modulo is unbiased; for bound 2,
        // 4294967295 mod 2 is 1, so the threshold is 4294967294 and only the value 4294967295 is
        // redrawn.
        var threshold = uint.MaxValue - uint.MaxValue % (uint)bound;
        uint value;
        do
        {
            // The counter is advanced for every attempt, including rejected ones, and saved, so a
            // restored game goes on with the same sequence.
            BinaryPrimitives.WriteInt64LittleEndian(message, _state.RandomCounter);
            _state = _state with { RandomCounter = checked(_state.RandomCounter + 1) };
            value = BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(key, message));
        } while (value >= threshold);
        // Accepted values lie below a multiple of bound, so each result from 0 to bound minus 1 is
        // equally likely.
        return (int)(value % (uint)bound);
    }

    /// <summary>
    /// Throws ArgumentException for any restored state that breaks the rules the engine relies on.
    /// </summary>
    private void Validate()
    {
        // Checks seats, the phase, the reaction and completion flags for consistency, the
        // counters, the key length, hand sizes of at most seven, and board limits. Hazard must
        // never hold SpeedLimit or CounterFlow, since those are kept as flags.
        if (!OnlineMilleBornesRules.Supports(RulesVersion) || PlayerCount is < 2 or > 4
            || TeamPlay && PlayerCount != 4 || _state.Withdrawn.Length != PlayerCount
            || _state.Boards.Length != (TeamPlay ? 2 : PlayerCount) || CurrentPlayer < 0 || CurrentPlayer >= PlayerCount
            || Phase is not ("Draw" or "Play" or "Reaction" or "Completed")
            || Completed != (Phase == "Completed") || (_state.Reaction is null) == (Phase == "Reaction")
            || _state.RandomCounter < 0 || _state.ActionCount < 0 || _state.Reshuffles < 0 || _state.Reshuffles > 0 && !OnlineMilleBornesRules.Reshuffles(RulesVersion) || Convert.FromBase64String(_state.RandomSecret).Length != 32 || _state.Hands.Any(h => h.Length > 7)
            || _state.Boards.Any(b => b.Distance < 0 || b.Distance > TargetDistance || b.Distance % 25 != 0
                || b.TwoHundreds < 0 || b.TwoHundreds > TwoHundredLimit || b.CoupFourres is < 0 or > 4
                || b.CounterFlow && !OnlineMilleBornesRules.CounterFlow(RulesVersion)
                || b.Hazard is { } h && (!IsHazard(h) || h is MilleBornesCardKind.SpeedLimit or MilleBornesCardKind.CounterFlow)
                || (b.Safeties ?? []).Any(s => !IsSafety(s)) || (b.Safeties ?? []).Distinct().Count() != (b.Safeties ?? []).Length))
        {
            throw new ArgumentException("Invalid Mille Bornes state.");
        }

        // Every card id from 0 to DeckSize minus 1 must appear exactly once across hands, deck,
        // discard and played cards; for example, a counter-flow deal needs 115 distinct ids.
        var cards = _state.Hands.SelectMany(h => h).Concat(_state.Deck).Concat(_state.Discard).Concat(_state.Played).ToArray();
        var deckSize = DeckSize(RulesVersion);
        if (cards.Length != deckSize || cards.Distinct().Count() != deckSize || cards.Any(c => c < 0 || c >= deckSize))
        {
            throw new ArgumentException("Invalid card partition.");
        }

        // Winners must be unique active seats and must exist exactly when the game is complete. At
        // least one seat must be active, withdrawn seats must hold no cards, and an unfinished
        // game must not give the turn to a withdrawn seat.
        if (_state.Winners.Any(p => p < 0 || p >= PlayerCount || Withdrawn(p)) || _state.Winners.Distinct().Count() != _state.Winners.Length
            || (Completed && _state.Winners.Length == 0) || (!Completed && _state.Winners.Length != 0)
            || (_state.Withdrawn.All(w => w) || Enumerable.Range(0, PlayerCount).Any(p => Withdrawn(p) && _state.Hands[p].Length > 0))
            || (!Completed && Withdrawn(CurrentPlayer)))
        {
            throw new ArgumentException("Invalid active seats.");
        }
        // A pending attack must come from an opponent, must be a hazard card in Played, and may
        // list each responder as passed at most once.
        if (_state.Reaction is { } r && (r.Attacker < 0 || r.Attacker >= PlayerCount || r.TargetPlayer < 0 || r.TargetPlayer >= PlayerCount
            || Team(r.Attacker) == Team(r.TargetPlayer) || !_state.Played.Contains(r.CardId) || !IsHazard(Card(r.CardId).Kind)
            || r.Passed.Any(p => !Responders().Contains(p)) || r.Passed.Distinct().Count() != r.Passed.Length))
        {
            throw new ArgumentException("Invalid pending attack.");
        }
    }
}
