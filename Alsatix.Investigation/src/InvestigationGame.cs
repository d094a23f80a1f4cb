/*
 * Runs one whole game from a single saved-state object, `_s`, so a snapshot of that object is
 * enough to save a game and resume it exactly. Every random choice comes from `NextRandom`: a
 * counter run through HMAC-SHA256 and keyed by the seed. A restored game therefore goes on with
 * the same sequence. `Play` checks the seat and phase and sends each move to a handler that
 * returns null or an error code. Phases move Draw → Keep/KeepTool → Act → Discard → the next
 * seat's Draw, until the turns run out; then come Accusing and Done, which `Finish` scores.
 * Actions announced during a call build up in `_actions`, and the cached `InvestigationLogic` is
 * dropped after every accepted move.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text.Json;
using Alsatix.Contracts;

namespace Alsatix.Investigation;

public sealed partial class InvestigationGame {
	/// <summary>
	/// Phase names stored in `_s.Phase`; `Validate` accepts no others, and `Accusing` also serves
	/// as the kind of the announcement that opens the accusation phase.
	/// </summary>
	public const string Draw = "draw", Keep = "keep", KeepTool = "keepTool", Act = "act", Discard = "discard", Accusing = "accusing", Done = "done";
	/// <summary>
	/// Web defaults are used only for the JSON round trip in `Clone`.
	/// </summary>
	private static readonly JsonSerializerOptions Json = new(JsonSerializerOptions.Web);
	/// <summary>
	/// The whole game state; `Save` and `Restore` copy it, so no outside object ever shares it with
	/// the game.
	/// </summary>
	private InvestigationSavedState _s;
	/// <summary>
	/// Lazily built from the public facts and the revealed extra statements; cleared whenever
	/// either may have changed, so it is rebuilt on next use.
	/// </summary>
	private InvestigationLogic? _logic;
	/// <summary>
	/// Announcements from the current call only; `Play`, `Resign`, `CloseAccusations` and `EndNow`
	/// clear it first, and it is not part of the saved state.
	/// </summary>
	private readonly List<InvestigationLastActionView> _actions = new();
	public string RulesVersion => _s.RulesVersion;
	public InvestigationDifficulty Difficulty => OnlineInvestigationRules.Difficulty(_s.RulesVersion);
	public int PlayerCount => _s.Players;
	public int Scenario => _s.Scenario;
	public InvestigationScenario ScenarioInfo => InvestigationScenarios.All[_s.Scenario];
	public int CurrentPlayer => _s.CurrentPlayer;
	public string Phase => _s.Phase;
	public int Turn => _s.Turn;
	/// <summary>
	/// `Turn` counts each seat's turn separately, so the game has `TurnsEach` turns per seat times
	/// the number of seats.
	/// </summary>
	public int TurnsTotal => OnlineInvestigationRules.TurnsEach(_s.Players) * _s.Players;
	/// <summary>
	/// Rounds are 1-based: with four players, turns 0–3 are round 1 and turns 4–7 are round 2. The
	/// cap keeps `Round` at the last round once `OpenAccusations` sets `Turn` to `TurnsTotal`.
	/// </summary>
	public int Round => Math.Min(_s.Turn / _s.Players + 1, OnlineInvestigationRules.TurnsEach(_s.Players));
	public bool IsAccusing => _s.Phase == Accusing;
	public bool Finished => _s.Phase == Done;
	public IReadOnlyList<int> Winners => _s.Winners;
	public IReadOnlyList<InvestigationScoreLine> Scores => _s.Scores;
	public bool IsOut(int seat) => _s.Out[seat];
	public bool HasAccused(int seat) => _s.Accusations[seat] is not null;
	public InvestigationCaseData Case => _s.Case;
	public bool Eased => _s.Eased;
	public InvestigationPublic Public => new(_s.Case.Claims, _s.Case.Statements, _s.Case.Capability);
	/// <summary>
	/// The spare testimony is public only after a `SecondTestimony` event has set `SpareRevealed`.
	/// </summary>
	public IReadOnlyList<InvestigationTestimony> ExtraStatements => _s.SpareRevealed ? [_s.Case.SpareTestimony] : [];
	public IReadOnlyList<int> Hand(int seat) => _s.Hands[seat];
	public IReadOnlyList<int> File(int seat) => _s.Files[seat];
	public IReadOnlyList<int> Drawn => _s.Drawn;
	public IReadOnlyList<int> DrawnTools => _s.DrawnTools;
	public bool UsedTool => _s.UsedTool;
	public bool UsedConfrontation => _s.UsedConfrontation;
	/// <summary>
	/// Counts event cards too, since they sit in deck 0 beside the facts; `HasFacts` ignores them.
	/// </summary>
	public int DeckCount(InvestigationDeck deck) => _s.Decks[(int)deck].Count;
	public bool HasFacts(InvestigationDeck deck) => _s.Decks[(int)deck].Any(IsFact);
	/// <summary>
	/// Applies only in the round the Blackout event was drawn; `BlackoutRound` starts at 0, and
	/// `Round` is never below 1.
	/// </summary>
	public bool Blackout => _s.BlackoutRound == Round && !IsAccusing && !Finished;
	/// <summary>
	/// -1 means not obstructed; any other value is the deck the seat must investigate next.
	/// </summary>
	public InvestigationDeck? ObstructedTo(int seat) => _s.Obstructed[seat] >= 0 ? (InvestigationDeck)_s.Obstructed[seat] : null;
	public bool Attacked(int seat) => _s.Attacked[seat];
	/// <summary>
	/// -1 means no bait is set; otherwise this is the fact card id that the next surveillance of
	/// this seat will hand over.
	/// </summary>
	public int BaitCard(int seat) => _s.Bait[seat];
	public IReadOnlyList<int> Proved(int seat) => _s.Proved[seat];
	public bool Sealed(int seat) => _s.Seals[seat] is not null;
	public InvestigationAccusationView? Seal(int seat) => _s.Seals[seat];
	public int ConfrontPoints(int seat) => _s.ConfrontPoints[seat];
	public int Refused(int seat) => _s.Refused[seat];
	public IReadOnlyList<InvestigationFact> Announcements => _s.Announcements;
	public IReadOnlyList<int> PublicFacts => _s.PublicFacts;
	public IReadOnlyList<InvestigationNote> Notes(int seat) => _s.Notes[seat];
	public InvestigationFact Fact(int card) => _s.Case.Pool[card];
	/// <summary>
	/// Card ids below the pool length are facts; ids from the pool length upward are event cards,
	/// numbered pool length plus event index.
	/// </summary>
	public bool IsFact(int card) => card >= 0 && card < _s.Case.Pool.Length;

	/// <summary>
	/// Tool ids run in order through `ToolDeck`'s kinds, so an id is mapped by subtracting each
	/// kind's count. With counts 3 and 2, ids 0–2 are the first kind, 3–4 the second, and 5 throws.
	/// </summary>
	public static InvestigationToolKind ToolKind(int tool) {
		foreach (var (kind, count) in OnlineInvestigationRules.ToolDeck) {
			if (tool < count) return kind;
			tool -= count;
		}
		throw new ArgumentOutOfRangeException(nameof(tool));
	}
	/// <summary>
	/// Tool ids are 0 to `ToolCount` − 1; `Validate` requires each one to appear exactly once.
	/// </summary>
	public static int ToolCount => OnlineInvestigationRules.ToolDeck.Sum(t => t.Count);

	/// <summary>Turns this seat still gets before the accusation.</summary>
	public int TurnsLeft(int seat) => IsAccusing || Finished
		? 0
		: OnlineInvestigationRules.TurnsEach(_s.Players) - Round + (seat > _s.CurrentPlayer ? 1 : 0);

	/// <summary>
	/// Rebuilt after each accepted move because `Accepted` sets `_logic` to null.
	/// </summary>
	public InvestigationLogic Logic => _logic ??= new(Public, Difficulty, ExtraStatements);

	/// <summary>
	/// The same seed, player count, rules, scenario and eased flag give the same deal. The order of
	/// `NextRandom` calls below (scenario, case, fact decks, tool stack, event places) fixes which
	/// values each step gets, so reordering them changes every seeded game.
	/// </summary>
	public InvestigationGame(int players, byte[]? seed = null, string rulesVersion = "investigation-v1", int scenario = -1, bool eased = false) {
		if (!OnlineInvestigationRules.Supports(rulesVersion)) throw new ArgumentException("Unsupported Investigation rules.", nameof(rulesVersion));
		if (!OnlineInvestigationRules.SupportsPlayers(players)) throw new ArgumentException("Two or four players.", nameof(players));
		// A negative scenario means pick one at random below.
		if (scenario >= InvestigationScenarios.All.Length) throw new ArgumentOutOfRangeException(nameof(scenario));
		seed ??= RandomNumberGenerator.GetBytes(32);
		if (seed.Length != 32) throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
		// The seed has to be stored before the first `NextRandom` call, which reads it from
		// `RandomSecret`.
		_s = new() { RulesVersion = rulesVersion, Players = players, RandomSecret = Convert.ToBase64String(seed) };
		_s.Scenario = scenario >= 0 ? scenario : NextRandom(InvestigationScenarios.All.Length);
		// The eased flag is kept only for Standard difficulty; for any other difficulty it is
		// ignored.
		_s.Eased = eased && OnlineInvestigationRules.Difficulty(rulesVersion) == InvestigationDifficulty.Standard;
		_s.Case = InvestigationGenerator.Generate(NextRandom, OnlineInvestigationRules.Difficulty(rulesVersion), players, _s.Eased);
		_s.Events = [.. ScenarioInfo.Events.Take(OnlineInvestigationRules.EventCount(players))];
		_s.Files = Array.ConvertAll(new int[players], _ => new List<int>());
		_s.Seen = Array.ConvertAll(new int[players], _ => new List<int>());
		_s.Watched = Array.ConvertAll(new int[players], _ => new List<int>());
		_s.Hands = Array.ConvertAll(new int[players], _ => new List<int>());
		_s.Notes = Array.ConvertAll(new int[players], _ => new List<InvestigationNote>());
		_s.Proved = Array.ConvertAll(new int[players], _ => new List<int>());
		// Every seat starts unobstructed (-1).
		_s.Obstructed = Array.ConvertAll(new int[players], _ => -1);
		_s.Attacked = new bool[players];
		_s.Bait = Array.ConvertAll(new int[players], _ => -1);
		// One entry per suspect, not per seat; 0 means that suspect has not yet been exposed by
		// anyone.
		_s.ExposedRound = new int[4];
		_s.ConfrontPoints = new int[players];
		_s.Refused = new int[players];
		_s.Seals = new InvestigationAccusationView?[players];
		_s.SealRound = new int[players];
		_s.Accusations = new InvestigationAccusationView?[players];
		_s.Out = new bool[players];
		_s.Private = new InvestigationPrivateResult?[players];
		var pool = _s.Case.Pool;
		// Each of the three decks holds the pool indices whose `Deck` value matches its index,
		// shuffled separately.
		_s.Decks = Enumerable.Range(0, 3).Select(d => InvestigationGenerator.Shuffle(NextRandom, Enumerable.Range(0, pool.Length).Where(i => (int)pool[i].Deck == d).ToArray()).ToList()).ToArray();
		_s.ToolDraw = InvestigationGenerator.Shuffle(NextRandom, Enumerable.Range(0, ToolCount).ToArray()).ToList();
		// Each seat starts with the top Where and top Motive fact in its file and four tools; in a
		// two-player game, seat 1 gets a fifth tool.
		for (var seat = 0; seat < players; ++seat) {
			foreach (var deck in new[] { InvestigationDeck.Where, InvestigationDeck.Motive }) {
				var list = _s.Decks[(int)deck];
				_s.Files[seat].Add(list[0]);
				list.RemoveAt(0);
			}
			for (var i = 0; i < 4 + (players == 2 && seat == 1 ? 1 : 0); ++i) DrawTool(seat);
		}
		// Events go into the first deck at random places below its top two cards.
		var deal = _s.Decks[0];
		// The place is 2 + r, with r from 0 to Count − 2. With 10 cards, events land at positions
		// 2 to 10, where 10 appends at the bottom. Each event card's id is pool length + i.
		for (var i = 0; i < _s.Events.Length; ++i) deal.Insert(2 + NextRandom(Math.Max(1, deal.Count - 1)), pool.Length + i);
		_s.CurrentPlayer = 0;
		_s.Phase = Draw;
		// Setup draws and event inserts announce nothing.
		_actions.Clear();
	}

	/// <summary>
	/// The clone happens before `Validate`, so the game never keeps the caller's object even when
	/// that state is valid.
	/// </summary>
	private InvestigationGame(InvestigationSavedState state) { _s = Clone(state); Validate(); }
	public static InvestigationGame Restore(InvestigationSavedState state) => new(state);
	/// <summary>
	/// A deep copy by JSON round trip, so later moves do not change a saved snapshot; `_logic` and
	/// `_actions` are not included.
	/// </summary>
	public InvestigationSavedState Save() => Clone(_s);
	private static InvestigationSavedState Clone(InvestigationSavedState s) =>
		JsonSerializer.Deserialize<InvestigationSavedState>(JsonSerializer.Serialize(s, Json), Json)!;

	/// <summary>Facts this seat can prove: its file, its own notes and the public facts.</summary>
	public IReadOnlyList<InvestigationFact> Provable(int seat) => [.. _s.Files[seat].Select(Fact)
		.Concat(_s.Notes[seat].Where(n => n.Source != "watchedBy").Select(n => n.Fact))
		.Concat(Shared())];
	/// <summary>Provable + what they have glimpsed.</summary>
	public IReadOnlyList<InvestigationFact> Known(int seat) => [.. Provable(seat).Concat(_s.Seen[seat].Concat(_s.Watched[seat]).Select(Fact)).Distinct()];
	/// <summary>
	/// Public facts plus confrontation contradictions; every seat can prove these.
	/// </summary>
	private IEnumerable<InvestigationFact> Shared() => _s.PublicFacts.Select(Fact).Concat(_s.Announcements);
	/// <summary>
	/// Card ids the seat has seen in any way. `Surveil` uses it so it never hands over a card the
	/// watcher already knows; notes and announcements are not card ids and are left out.
	/// </summary>
	private HashSet<int> CardsKnown(int seat) {
		var known = new HashSet<int>();
		foreach (var c in _s.Files[seat]) known.Add(c);
		foreach (var c in _s.Seen[seat]) known.Add(c);
		foreach (var c in _s.Watched[seat]) known.Add(c);
		foreach (var c in _s.PublicFacts) known.Add(c);
		return known;
	}

	/// <summary>
	/// On any call `_actions` is cleared first, so a rejected move returns no actions. During
	/// Accusing any active seat may accuse, in any order; otherwise only the current player may
	/// move.
	/// </summary>
	public InvestigationResult Play(int seat, InvestigationMove move) {
		_actions.Clear();
		if (move is null || seat < 0 || seat >= _s.Players) return InvestigationResult.Rejected(seat, "InvalidAction");
		if (Finished) return InvestigationResult.Rejected(seat, "GameFinished");
		if (_s.Out[seat]) return InvestigationResult.Rejected(seat, "PlayerWithdrew");
		if (IsAccusing) {
			if (move.Kind != InvestigationMoveKind.Accuse) return InvestigationResult.Rejected(seat, "AccusationOnly");
			if (HasAccused(seat)) return InvestigationResult.Rejected(seat, "AlreadyAccused");
			// For each part, -1 leaves it blank; 0 to 3 name a choice.
			if (move.Suspect is < -1 or >= 4 || move.Value is < -1 or >= 4 || move.Place is < -1 or >= 4) return InvestigationResult.Rejected(seat, "IllegalPlay");
			_s.Accusations[seat] = new(move.Suspect, move.Value, move.Place);
			Announce(new(0, "accuse", seat));
			// Withdrawn seats already got a blank accusation, so this waits only for active seats.
			if (Enumerable.Range(0, _s.Players).All(HasAccused)) Finish();
			return Accepted(seat);
		}
		if (seat != _s.CurrentPlayer) return InvestigationResult.Rejected(seat, "NotYourTurn");
		// Each handler checks the phase itself and returns null on success or an error code; it
		// must not change state before it returns an error.
		var error = move.Kind switch {
			InvestigationMoveKind.Investigate => Investigate(seat, move.Deck),
			InvestigationMoveKind.Equip => Equip(seat),
			InvestigationMoveKind.Keep => KeepCard(seat, move.Card),
			InvestigationMoveKind.PlayTool => PlayTool(seat, move),
			InvestigationMoveKind.Confront => Confront(seat, move.Suspect, move.Suspect2),
			InvestigationMoveKind.Seal => SealAccusation(seat, move),
			InvestigationMoveKind.EndTurn => EndTurn(seat),
			InvestigationMoveKind.Discard => DiscardTool(seat, move.Card),
			_ => "IllegalPlay",
		};
		return error is null ? Accepted(seat) : InvestigationResult.Rejected(seat, error);
	}
	/// <summary>
	/// Any accepted move may change public facts or the extra statements, so the logic cache is
	/// dropped here.
	/// </summary>
	private InvestigationResult Accepted(int seat) { _logic = null; return new(true, seat, _actions.ToArray()); }

	/// <summary>
	/// An obstruction forces the obstructed deck unless that deck is empty. Investigating clears
	/// the obstruction either way and cuts the draw to one card, as does a blackout.
	/// </summary>
	private string? Investigate(int seat, InvestigationDeck deck) {
		if (_s.Phase != Draw) return "IllegalPlay";
		if (!Enum.IsDefined(deck) || _s.Decks[(int)deck].Count == 0) return "EmptyDeck";
		var ob = _s.Obstructed[seat];
		if (ob >= 0 && ob != (int)deck && _s.Decks[ob].Count > 0) return "Obstructed";
		_s.Obstructed[seat] = -1;
		Announce(new(0, "investigate", seat, Deck: deck));
		StartDraw(seat, deck, ob >= 0 || Blackout ? 1 : 2);
		return null;
	}
	/// <summary>
	/// Event cards drawn here are resolved at once and do not count toward `count`, so drawing goes
	/// on until `count` facts are found or the pile runs out. Zero facts go straight to Act, one
	/// fact is kept automatically, and two open the Keep choice.
	/// </summary>
	private void StartDraw(int seat, InvestigationDeck deck, int count) {
		var pile = _s.Decks[(int)deck];
		_s.Drawn.Clear();
		_s.DrawnDeck = deck;
		while (_s.Drawn.Count < count && pile.Count > 0) {
			var card = pile[0];
			pile.RemoveAt(0);
			if (IsFact(card)) _s.Drawn.Add(card); else ResolveEvent(card - _s.Case.Pool.Length);
		}
		if (_s.Drawn.Count == 0) _s.Phase = Act;
		else if (_s.Drawn.Count == 1) KeepFact(seat, _s.Drawn[0]);
		else _s.Phase = Keep;
	}
	/// <summary>
	/// In the KeepTool phase the card id names a tool; tools not chosen go to the tool discard.
	/// </summary>
	private string? KeepCard(int seat, int card) {
		if (_s.Phase == KeepTool) {
			if (!_s.DrawnTools.Contains(card)) return "IllegalPlay";
			_s.Hands[seat].Add(card);
			_s.ToolDiscard.AddRange(_s.DrawnTools.Where(t => t != card));
			_s.DrawnTools.Clear();
			_s.Phase = Act;
			Private(seat, "keptTool", card: card);
			return null;
		}
		if (_s.Phase != Keep || !_s.Drawn.Contains(card)) return "IllegalPlay";
		KeepFact(seat, card);
		return null;
	}
	/// <summary>
	/// Facts not kept go back to the bottom of the deck they were drawn from, and the seat
	/// remembers them as seen, without duplicates.
	/// </summary>
	private void KeepFact(int seat, int card) {
		_s.Files[seat].Add(card);
		foreach (var c in _s.Drawn.Where(c => c != card)) { _s.Decks[(int)_s.DrawnDeck].Add(c); if (!_s.Seen[seat].Contains(c)) _s.Seen[seat].Add(c); }
		_s.Drawn.Clear();
		_s.Phase = Act;
		Private(seat, "kept", Fact(card), card);
	}
	/// <summary>
	/// Draws tools instead of facts. An obstruction still cuts the draw to one and is cleared, even
	/// though no deck is chosen.
	/// </summary>
	private string? Equip(int seat) {
		if (_s.Phase != Draw) return "IllegalPlay";
		var obstructed = _s.Obstructed[seat] >= 0;
		_s.Obstructed[seat] = -1;
		Announce(new(0, "equip", seat));
		_s.DrawnTools.Clear();
		// `TakeTool` returns null when both the stack and the discard are empty, so fewer tools
		// than asked for may come.
		for (var i = 0; i < (obstructed ? 1 : 2); ++i) if (TakeTool() is { } card) _s.DrawnTools.Add(card);
		if (_s.DrawnTools.Count == 0) _s.Phase = Act;
		else if (_s.DrawnTools.Count == 1) { _s.Hands[seat].Add(_s.DrawnTools[0]); Private(seat, "keptTool", card: _s.DrawnTools[0]); _s.DrawnTools.Clear(); _s.Phase = Act; }
		else _s.Phase = KeepTool;
		return null;
	}
	/// <summary>Draws the next tool token, reshuffling the discard when the stack runs dry.</summary>
	private int? TakeTool() {
		// The discard is reshuffled only once the stack is empty, and it becomes the new stack.
		if (_s.ToolDraw.Count == 0 && _s.ToolDiscard.Count > 0) {
			_s.ToolDraw = InvestigationGenerator.Shuffle(NextRandom, _s.ToolDiscard.ToArray()).ToList();
			_s.ToolDiscard.Clear();
		}
		if (_s.ToolDraw.Count == 0) return null;
		var tool = _s.ToolDraw[0];
		_s.ToolDraw.RemoveAt(0);
		return tool;
	}

	private void DrawTool(int seat) { if (TakeTool() is { } card) _s.Hands[seat].Add(card); }
	/// <summary>
	/// `index` counts from the first event: card id minus pool length.
	/// </summary>
	private void ResolveEvent(int index) {
		var kind = _s.Events[index];
		switch (kind) {
			// Blackout lasts for the rest of the round in which it is drawn.
			case InvestigationEventKind.Blackout: _s.BlackoutRound = Round; break;
			case InvestigationEventKind.NewWitness: {
				// Picks at random among the decks that still hold a fact, takes that deck's first
				// fact (skipping event cards) and makes it public.
				var decks = Enumerable.Range(0, 3).Where(d => _s.Decks[d].Any(IsFact)).ToArray();
				if (decks.Length > 0) {
					var pile = _s.Decks[decks[NextRandom(decks.Length)]];
					var card = pile.First(IsFact);
					pile.Remove(card);
					_s.PublicFacts.Add(card);
				}
				break;
			}
			case InvestigationEventKind.SecondTestimony:
				// `ExtraStatements` feeds `Logic`, so the cache is dropped here as well as after
				// the move.
				_s.SpareRevealed = true;
				_logic = null;
				break;
			case InvestigationEventKind.Supplies:
				// Every active seat draws one tool; withdrawn seats are skipped.
				for (var seat = 0; seat < _s.Players; ++seat) if (!_s.Out[seat]) DrawTool(seat);
				break;
		}
		Announce(new(0, "event", _s.CurrentPlayer, Event: kind));
	}

	/// <summary>
	/// At most one tool per turn, and only in the Act phase; `Advance` clears `UsedTool`.
	/// </summary>
	private string? PlayTool(int seat, InvestigationMove move) {
		if (_s.Phase != Act || _s.UsedTool) return "IllegalPlay";
		if (!_s.Hands[seat].Contains(move.Card)) return "IllegalPlay";
		var kind = ToolKind(move.Card);
		// Suspects are 0–3 and places 1–4. A target must be another seat that is still active.
		bool Deck(InvestigationDeck f) => Enum.IsDefined(f);
		bool Suspect(int x) => x is >= 0 and < 4;
		bool Place(int t) => t is > 0 and < 5;
		bool Target(int target) => target >= 0 && target < _s.Players && target != seat && !_s.Out[target];
		// Validate everything before paying the cost or the once-per-turn limit.
		switch (kind) {
			// Search needs a valid deck that is not empty.
			case InvestigationToolKind.Search: if (!Deck(move.Deck) || _s.Decks[(int)move.Deck].Count == 0) return "EmptyDeck"; break;
			case InvestigationToolKind.Interrogation:
				// Needs two different suspects and a place from 1 to 4.
				if (!Suspect(move.Suspect) || !Suspect(move.Suspect2) || move.Suspect == move.Suspect2 || !Place(move.Place)) return "IllegalPlay";
				break;
			case InvestigationToolKind.QuestionA:
			case InvestigationToolKind.QuestionB:
				// `Question` returning null means the move does not form an acceptable question.
				if (Question(kind, move) is null) return "IllegalPlay";
				break;
			case InvestigationToolKind.Surveillance:
				if (!Target(move.Target) || !Deck(move.Deck)) return "IllegalPlay";
				// Surveillance cannot be played during a blackout round.
				if (Blackout) return "Blackout";
				if (_s.Attacked[move.Target]) return "AlreadyAttacked";
				break;
			case InvestigationToolKind.Obstruction:
				if (Target(move.Target) && _s.Attacked[move.Target]) return "AlreadyAttacked";
				if (!Target(move.Target) || !Deck(move.Deck)) return "IllegalPlay";
				break;
			// Seal works only passively through `Shield` when its holder is attacked; it
			// cannot be played.
			case InvestigationToolKind.Seal: return "PassiveTool";
			// Only one bait at a time, and it must be a card in the seat's own file.
			case InvestigationToolKind.Bait: if (_s.Bait[seat] >= 0 || !_s.Files[seat].Contains(move.Card2)) return "IllegalPlay"; break;
			// The released card must be in the seat's own file and not public yet.
			case InvestigationToolKind.TipOff: if (!_s.Files[seat].Contains(move.Card2) || _s.PublicFacts.Contains(move.Card2)) return "IllegalPlay"; break;
		}
		// Only after every check passes is the token paid into the discard and the once-per-turn
		// flag set.
		_s.Hands[seat].Remove(move.Card);
		_s.ToolDiscard.Add(move.Card);
		_s.UsedTool = true;
		switch (kind) {
			case InvestigationToolKind.Search:
				Announce(new(0, "tool", seat, Deck: move.Deck, Tool: kind));
				// Works like a second investigation but ignores obstruction; with two facts the
				// phase becomes Keep.
				StartDraw(seat, move.Deck, Blackout ? 1 : 2);
				break;
			case InvestigationToolKind.Interrogation: {
				var world = World;
				// `truthful` holds when "suspect2 is at the place" matches "suspect is the
				// culprit". If the culprit is asked about a suspect who really is there, the
				// report is stored plain; if a non-culprit is asked, it is stored with `Negated`
				// set.
				var truthful = (world.Location[move.Suspect2] == move.Place) == (move.Suspect == world.Culprit);
				var b = new InvestigationFact(InvestigationFactKind.Answer, move.Suspect, move.Suspect2, move.Place, !truthful);
				Note(seat, "interrogation", b);
				Announce(new(0, "tool", seat, Tool: kind, Suspect: move.Suspect));
				Private(seat, "answer", b);
				break;
			}
			// Announces one wrong method. It prefers a method that some world in `Logic.In` is
			// still consistent with the seat's provable facts; if there is none, it picks any
			// wrong method.
			case InvestigationToolKind.LabReport: {
				var known = Logic.Knowledge(Provable(seat));
				var candidates = Enumerable.Range(0, 4).Where(m => m != _s.Case.Method).ToArray();
				var possible = candidates.Where(m => Logic.In(known).Any(w => w.Method == m)).ToArray();
				var announced = possible.Length > 0 ? possible[NextRandom(possible.Length)] : candidates[NextRandom(candidates.Length)];
				var b = new InvestigationFact(InvestigationFactKind.NotMethod, announced, 0, 0, true);
				Note(seat, "lab", b);
				Announce(new(0, "tool", seat, Tool: kind));
				Private(seat, "lab", b);
				break;
			}
			case InvestigationToolKind.QuestionA:
			case InvestigationToolKind.QuestionB: {
				var asked = Question(kind, move);
				// The answer repeats the question, with `Negated` set when it does not hold in the
				// true world. For a `Count` question, `B` is instead replaced by the number of
				// suspects whose location equals `A`.
				var answer = asked with { Negated = !InvestigationLogic.Holds(asked, World, Public) };
				if (asked.Kind == InvestigationFactKind.Count) answer = asked with { B = World.Location.Count(l => l == asked.A) };
				Note(seat, "official", answer);
				Announce(new(0, "tool", seat, Tool: kind));
				Private(seat, "official", answer);
				break;
			}
			case InvestigationToolKind.Surveillance: Surveil(seat, move.Target, move.Deck); break;
			case InvestigationToolKind.Obstruction:
				// The target is marked attacked even when the attack is blocked, so no one can
				// attack them again until their own next turn.
				_s.Attacked[move.Target] = true;
				if (Shield(move.Target)) Announce(new(0, "tool", seat, Target: move.Target, Deck: move.Deck, Tool: kind, Blocked: true));
				else { _s.Obstructed[move.Target] = (int)move.Deck; Announce(new(0, "tool", seat, Target: move.Target, Deck: move.Deck, Tool: kind)); }
				break;
			case InvestigationToolKind.Bait:
				// Surveillance aimed at this seat will take this card instead of a random one.
				_s.Bait[seat] = move.Card2;
				Announce(new(0, "tool", seat));
				Private(seat, "bait", Fact(move.Card2), move.Card2);
				break;
			case InvestigationToolKind.TipOff:
				_s.PublicFacts.Add(move.Card2);
				Announce(new(0, "tool", seat, Tool: kind));
				// Releasing a fact gives its player a replacement tool.
				DrawTool(seat);
				break;
		}
		return null;
	}
	/// <summary>
	/// Takes the first Seal token in the holder's hand into the discard. Tool ids are never
	/// negative, so -1 means there is none; `index` holds a tool id, not a position.
	/// </summary>
	private bool Shield(int target) {
		// One protection token blocks one attack.
		var index = _s.Hands[target].FirstOrDefault(t => ToolKind(t) == InvestigationToolKind.Seal, -1);
		if (index < 0) return false;
		_s.Hands[target].Remove(index);
		_s.ToolDiscard.Add(index);
		return true;
	}
	/// <summary>
	/// Bait comes first and is handed over whatever deck was named; it is used up, and the target
	/// draws a tool. Otherwise a random card is taken from the target's file in that deck, chosen
	/// from those the watcher does not know; if there is none, the watcher hears "nothing" and no
	/// note is made.
	/// </summary>
	private void Surveil(int seat, int target, InvestigationDeck deck) {
		_s.Attacked[target] = true;
		if (Shield(target)) { Announce(new(0, "tool", seat, Target: target, Deck: deck, Tool: InvestigationToolKind.Surveillance, Blocked: true)); Private(seat, "blocked"); return; }
		Announce(new(0, "tool", seat, Target: target, Deck: deck, Tool: InvestigationToolKind.Surveillance));
		int card;
		if (_s.Bait[target] >= 0) {
			card = _s.Bait[target];
			_s.Bait[target] = -1;
			DrawTool(target);
			Private(target, "baitTaken", Fact(card), card);
		} else {
			var known = CardsKnown(seat);
			var options = _s.Files[target].Where(c => Fact(c).Deck == deck && !known.Contains(c)).ToArray();
			if (options.Length == 0) { Private(seat, "nothing"); return; }
			card = options[NextRandom(options.Length)];
			Private(target, "watchedBy", Fact(card), card);
		}
		// Recorded unless the watcher already has it recorded or filed.
		if (!_s.Watched[seat].Contains(card) && !_s.Files[seat].Contains(card)) _s.Watched[seat].Add(card);
		// The target's note names the watcher; `Provable` skips "watchedBy" notes, so this note
		// can never be used as proof.
		Note(target, "watchedBy", Fact(card), seat);
		Private(seat, "watched", Fact(card), card);
	}
	/// <summary>
	/// Allowed once per turn, with two different suspects and a suspect this seat has not already
	/// proved. A hit needs the seat's provable facts to prove the suspect a liar; a miss counts one
	/// refusal, which costs a point in scoring.
	/// </summary>
	private string? Confront(int seat, int suspect, int cover) {
		if (_s.Phase != Act || _s.UsedConfrontation) return "IllegalPlay";
		if (suspect is < 0 or >= 4 || cover is < 0 or >= 4 || cover == suspect || _s.Proved[seat].Contains(suspect)) return "IllegalPlay";
		_s.UsedConfrontation = true;
		var knows = Logic.ProvesLiar(Logic.Knowledge(Provable(seat)), suspect);
		// The public announcement gives the pair in ascending order, so it does not show which one
		// was the suspect.
		Announce(new InvestigationLastActionView(0, "confront", seat) with { Suspect = Math.Min(suspect, cover), Suspect2 = Math.Max(suspect, cover), Accepted = knows });
		if (!knows) { _s.Refused[seat]++; Private(seat, "confront", points: -1); return null; }
		if (_s.ExposedRound[suspect] == 0) _s.ExposedRound[suspect] = Round;
		// Worth 2 in the round a suspect is first exposed by anyone and 1 afterwards, with each
		// seat capped at 4. A seat already at 3 points gets min(2, 1) = 1.
		var points = Math.Min(_s.ExposedRound[suspect] == Round ? 2 : 1, 4 - _s.ConfrontPoints[seat]);
		_s.ConfrontPoints[seat] += points;
		_s.Proved[seat].Add(suspect);
		// Record equality keeps a contradiction that was announced before from being added again.
		var c = new InvestigationFact(InvestigationFactKind.Liars, Math.Min(suspect, cover), Math.Max(suspect, cover), 0, true);
		if (!_s.Announcements.Contains(c)) _s.Announcements.Add(c);
		Private(seat, "confront", card: suspect, points: points);
		return null;
	}
	/// <summary>
	/// Allowed once per seat, in the Act phase and before the last round. It needs all three parts,
	/// with no blanks; `SealRound` feeds the seal bonus in `Finish`.
	/// </summary>
	private string? SealAccusation(int seat, InvestigationMove m) {
		if (_s.Phase != Act || _s.Seals[seat] is not null) return "IllegalPlay";
		if (OnlineInvestigationRules.TurnsEach(_s.Players) - Round < 1) return "TooLate";
		if (m.Suspect is < 0 or >= 4 || m.Value is < 0 or >= 4 || m.Place is < 0 or >= 4) return "IllegalPlay";
		_s.Seals[seat] = new(m.Suspect, m.Value, m.Place);
		_s.SealRound[seat] = Round;
		Announce(new(0, "seal", seat));
		return null;
	}
	private string? EndTurn(int seat) {
		if (_s.Phase != Act) return "IllegalPlay";
		// More than five tools sends the seat to the Discard phase; `DiscardTool` ends the turn
		// once the hand is down to five.
		if (_s.Hands[seat].Count > 5) { _s.Phase = Discard; return null; }
		Advance();
		return null;
	}
	private string? DiscardTool(int seat, int card) {
		if (_s.Phase != Discard || !_s.Hands[seat].Contains(card)) return "IllegalPlay";
		_s.Hands[seat].Remove(card);
		_s.ToolDiscard.Add(card);
		if (_s.Hands[seat].Count <= 5) Advance();
		return null;
	}
	/// <summary>
	/// Resets the per-turn flags and leftover draws, then moves to the next active seat, or opens
	/// accusations once the turns run out.
	/// </summary>
	private void Advance() {
		_s.UsedTool = false;
		_s.UsedConfrontation = false;
		_s.Drawn.Clear();
		_s.DrawnTools.Clear();
		// Always steps at least once, then skips withdrawn seats. With four players and seat 2
		// out, turn 5 goes to 6 (seat 2) and on to 7.
		do { _s.Turn++; } while (_s.Turn < TurnsTotal && _s.Out[_s.Turn % _s.Players]);
		if (_s.Turn >= TurnsTotal) {
			OpenAccusations();
			return;
		}
		_s.CurrentPlayer = _s.Turn % _s.Players;
		_s.Phase = Draw;
		// An attack mark lasts only until its target's own turn starts.
		_s.Attacked[_s.CurrentPlayer] = false;
	}

	private void OpenAccusations() {
		// `Turn` is set to exactly `TurnsTotal`, which `Validate` requires during Accusing.
		_s.Turn = TurnsTotal;
		_s.Phase = Accusing;
		// A sealed accusation becomes final; withdrawn seats without a seal get a blank one.
		for (var seat = 0; seat < _s.Players; seat++) if (_s.Seals[seat] is { } seal) _s.Accusations[seat] = seal; else if (_s.Out[seat]) _s.Accusations[seat] = new(-1, -1, -1);
		Announce(new(0, Accusing, _s.CurrentPlayer));
		if (Enumerable.Range(0, _s.Players).All(HasAccused)) Finish();
	}

	/// <summary>
	/// The default move for the current phase. An obstructed seat investigates its forced deck;
	/// otherwise it takes the non-empty deck where it has the fewest filed facts, with ties going
	/// to the lower deck, or equips if every deck is empty. Choices take the first drawn card, and
	/// a discard drops the last tool in hand.
	/// </summary>
	public InvestigationMove TimeoutMove() {
		var seat = _s.CurrentPlayer;
		return _s.Phase switch {
			Draw when _s.Obstructed[seat] >= 0 && _s.Decks[_s.Obstructed[seat]].Count > 0 => new(InvestigationMoveKind.Investigate, (InvestigationDeck)_s.Obstructed[seat]),
			Draw => Enum.GetValues<InvestigationDeck>().Where(d => _s.Decks[(int)d].Count > 0).OrderBy(d => _s.Files[seat].Count(c => Fact(c).Deck == d)).ThenBy(d => d).Select(d => new InvestigationMove(InvestigationMoveKind.Investigate, d)).FirstOrDefault() ?? new(InvestigationMoveKind.Equip, 0),
			Keep => new(InvestigationMoveKind.Keep, 0, _s.Drawn[0]),
			KeepTool => new(InvestigationMoveKind.Keep, 0, _s.DrawnTools[0]),
			Discard => new(InvestigationMoveKind.Discard, 0, _s.Hands[seat][^1]),
			_ => new(InvestigationMoveKind.EndTurn, 0),
		};
	}

	/// <summary>Timeout: draw the blind investigation, then end the expired turn.</summary>
	public InvestigationResult PlayTimeout() {
		if (IsAccusing || Finished) return InvestigationResult.Rejected(_s.CurrentPlayer, "NoTurn");
		var seat = _s.CurrentPlayer;
		var turn = _s.Turn;
		var actions = new List<InvestigationLastActionView> { new InvestigationLastActionView(0, "timeout", seat, Round: Round, Turn: turn) };
		// Keeps playing default moves until the turn changes, for example Investigate, KeepCard,
		// EndTurn, and then discards while the hand holds more than five tools.
		while (_s.Turn == turn && !IsAccusing && !Finished) {
			var result = Play(seat, TimeoutMove());
			// A refused default move would leave the loop stuck on the same state, so it throws
			// instead.
			if (!result.Accepted) throw new InvalidOperationException("Timeout move refused: " + result.Reason);
			actions.AddRange(result.Actions);
		}
		return new(true, seat, actions);
	}
	/// <summary>Ends the accusation phase; seats that have not accused get an empty accusation.</summary>
	public InvestigationResult CloseAccusations() {
		_actions.Clear();
		if (!IsAccusing) return InvestigationResult.Rejected(-1, "NotAccusing");
		// Seats that have not accused, active or not, get an empty accusation before scoring.
		for (var seat = 0; seat < _s.Players; seat++) _s.Accusations[seat] ??= new(-1, -1, -1);
		Finish();
		return Accepted(-1);
	}
	/// <summary>
	/// Returns false without changing anything for a finished game, an invalid seat or a seat that
	/// has already withdrawn.
	/// </summary>
	public bool Resign(int seat) {
		_actions.Clear();
		if (Finished || seat < 0 || seat >= _s.Players || _s.Out[seat]) return false;
		_s.Out[seat] = true;
		// The seat's tools go to the discard so that every tool stays in exactly one place.
		_s.ToolDiscard.AddRange(_s.Hands[seat]);
		_s.Hands[seat].Clear();
		_s.Accusations[seat] ??= new(-1, -1, -1);
		Announce(new(0, "resign", seat));
		var active = Enumerable.Range(0, _s.Players).Where(s => !_s.Out[s]).ToArray();
		// One or no active seat left ends the game at once.
		if (active.Length <= 1) { Finish(); return true; }
		if (IsAccusing) {
			if (active.All(HasAccused)) Finish();
			return true;
		}
		if (_s.CurrentPlayer == seat) {
			// Before moving on, a resigning current player's undecided draws go back: facts to the
			// bottom of their deck, tools to the discard.
			_s.Drawn.ForEach(c => _s.Decks[(int)_s.DrawnDeck].Add(c));
			_s.ToolDiscard.AddRange(_s.DrawnTools);
			Advance();
		}
		return true;
	}
	/// <summary>Ends the game at once; seats that have not accused get an empty accusation.</summary>
	public void EndNow() {
		_actions.Clear();
		if (Finished) return;
		for (var seat = 0; seat < _s.Players; seat++) _s.Accusations[seat] ??= new(-1, -1, -1);
		Finish();
	}
	/// <summary>
	/// Hands the buffered announcements to the caller and empties the buffer.
	/// </summary>
	public IReadOnlyList<InvestigationLastActionView> TakeActions() { var a = _actions.ToArray(); _actions.Clear(); return a; }

	/// <summary>
	/// Culprit scores 4 if right, -2 if wrong, 0 if blank. Motive (matched against the true
	/// culprit's motive) and method score 3 each. A seal adds min(TurnsEach − SealRound, 3) when
	/// all three parts are right and -1 otherwise. Right culprit and method, 2 points with 1
	/// refusal, and no seal total 4 + 3 + 1 = 8.
	/// </summary>
	private void Finish() {
		var c = _s.Case;
		var lines = new List<InvestigationScoreLine>();
		for (var seat = 0; seat < _s.Players; ++seat) {
			var accusation = _s.Accusations[seat] ?? new(-1, -1, -1);
			var culprit = accusation.Culprit < 0 ? 0 : accusation.Culprit == c.Culprit ? 4 : -2;
			var motive = accusation.Motive == c.Motive[c.Culprit] ? 3 : 0;
			var method = accusation.Method == c.Method ? 3 : 0;
			var parts = (accusation.Culprit == c.Culprit ? 1 : 0) + (motive > 0 ? 1 : 0) + (method > 0 ? 1 : 0);
			var signed = _s.Seals[seat] is not null;
			var sealBonus = !signed ? 0 : parts != 3 ? -1 : Math.Min(OnlineInvestigationRules.TurnsEach(_s.Players) - _s.SealRound[seat], 3);
			var expose = _s.ConfrontPoints[seat] + _s.Refused[seat] * -1;
			lines.Add(new(seat, culprit, motive, method, expose, sealBonus, culprit + motive + method + expose + sealBonus, parts, _s.Accusations[seat], signed, _s.SealRound[seat]));
		}
		_s.Scores = lines.ToArray();
		// Winners come only from active seats, or from every seat if all have withdrawn.
		var active = lines.Where(l => !_s.Out[l.Seat]).ToArray();
		if (active.Length == 0) active = [.. lines];
		// Ranked by total, then parts right, then earlier seal round (99 places unsealed seats
		// below any seal), then fewer refusals; all seats tied at the top win.
		var best = active.Max(l => (l.Total, l.PartsRight, -(l.Sealed ? l.SealTurn : 99), -_s.Refused[l.Seat]));
		_s.Winners = active.Where(l => (l.Total, l.PartsRight, -(l.Sealed ? l.SealTurn : 99), -_s.Refused[l.Seat]) == best).Select(l => l.Seat).ToArray();
		_s.Phase = Done;
		// The announcement names only the first winner.
		Announce(new(0, "finish", _s.Winners[0]));
	}

	/// <summary>Projection for one viewer: private cards only for the viewer's own seat, the truth only after Done.</summary>
	public InvestigationView View(Guid matchId, string status, Guid viewerId, int viewerSeat,
		IReadOnlyList<InvestigationPlayerView> players, Guid? turnPlayerId, long? accusationDueAtUnixMs,
		InvestigationLastActionView? lastAction, IReadOnlyList<InvestigationLastActionView> recentActions, GameClock? clock = null) {
		// An invalid or withdrawn viewer gets the view with no private data (-1).
		var me = viewerSeat >= 0 && viewerSeat < _s.Players && !_s.Out[viewerSeat] ? viewerSeat : -1;
		var mine = me >= 0;
		// Drawn cards are shown only to the seat that is choosing them, during play.
		var drawing = mine && me == _s.CurrentPlayer && !IsAccusing && !Finished;
		InvestigationFactCardView Card(int id, string source) => new(id, Fact(id), source);
		// Filed facts come first, then seen facts not in the file, then watched facts.
		var facts = !mine ? [] : _s.Files[me].Select(id => Card(id, "drawn"))
			.Concat(_s.Seen[me].Where(id => !_s.Files[me].Contains(id)).Select(id => Card(id, "seen")))
			.Concat(_s.Watched[me].Select(id => Card(id, "watched"))).ToArray();
		// The solution is given out only once the game is Done.
		var truth = Finished ? new InvestigationTruthView(_s.Case.Culprit, _s.Case.Keeper, _s.Case.KeeperPlace,
			[.. _s.Case.Motive], _s.Case.Method, [.. _s.Case.Decisive]) : null;
		// `players` needs exactly one entry for each winning seat, since `Single` throws
		// otherwise.
		return new(matchId, _s.RulesVersion, status, viewerId, _s.Players, _s.Scenario, _s.CurrentPlayer, turnPlayerId, _s.Turn,
			TurnsTotal, Round, _s.Phase, [.. _s.Case.Claims], _s.Case.Statements, _s.Case.Capability.Select(c => c.ToArray()).ToArray(), ExtraStatements,
			[.. _s.PublicFacts.Select(id => Card(id, "public"))], [.. _s.Announcements],
			[.. Enumerable.Range(0, 3).Select(d => _s.Decks[d].Count)],
			[.. players.Select(Project)],
			!mine ? [] : [.. _s.Hands[me].Select(t => new InvestigationToolCardView(t, ToolKind(t)))],
			facts, !mine ? [] : [.. _s.Notes[me].Select(n => new InvestigationNoteView(n.Turn, n.Source, n.Fact))],
			drawing ? _s.Drawn.Select(id => Card(id, "drawn")).ToArray() : [],
			drawing ? _s.DrawnTools.Select(t => new InvestigationToolCardView(t, ToolKind(t))).ToArray() : [],
			!mine ? [] : [.. _s.Proved[me]],
			BaitCard: mine ? _s.Bait[me] : -1, ObstructedTo: mine ? ObstructedTo(me) : null,
			BlackoutNow: Blackout, UsedTool: drawing && _s.UsedTool, UsedConfrontation: drawing && _s.UsedConfrontation,
			MySeal: mine ? _s.Seals[me] : null, MyAccusation: mine ? _s.Accusations[me] : null,
			Scores: Finished ? _s.Scores : [],
			Winners: Finished ? _s.Winners : [],
			WinnerIds: Finished ? _s.Winners.Select(seat => players.Single(p => p.SeatIndex == seat).ParticipantId).ToArray() : [],
			Truth: truth,
			AccusationDueAtUnixMs: IsAccusing ? accusationDueAtUnixMs : null,
			LastAction: lastAction, RecentActions: recentActions, PrivateResult: mine ? _s.Private[me] : null,
			Clock: clock);
	}

	/// <summary>
	/// Gives only public counts: filed facts per deck, tools held, net confrontation points and
	/// suspects proved. `Score` stays 0 until there are scores.
	/// </summary>
	public InvestigationPlayerView Project(InvestigationPlayerView p) {
		var seat = p.SeatIndex;
		var filed = _s.Files[seat].Select(Fact).ToArray();
		var d = p with { WhereCount = filed.Count(f => f.Deck == InvestigationDeck.Where), SceneCount = filed.Count(f => f.Deck == InvestigationDeck.Scene),
			MotiveCount = filed.Count(f => f.Deck == InvestigationDeck.Motive), ToolCount = _s.Hands[seat].Count,
			ConfrontationPoints = _s.ConfrontPoints[seat] + _s.Refused[seat] * -1,
			Exposed = _s.Proved[seat].Count, Sealed = _s.Seals[seat] is not null, Accused = HasAccused(seat) };
		return d with { Score = Scores?.FirstOrDefault(l => l.Seat == seat)?.Total ?? 0 };
	}

	/// <summary>
	/// The true solution, which `InvestigationLogic.Holds` and the interrogation answer are checked
	/// against.
	/// </summary>
	private InvestigationWorld World => new(_s.Case.Culprit, _s.Case.Keeper, _s.Case.KeeperPlace, _s.Case.Motive, _s.Case.Method, _s.Case.Claims);
	/// <summary>
	/// Stamps each announcement with the round and turn at the moment it is made.
	/// </summary>
	private void Announce(InvestigationLastActionView action) => _actions.Add(action with { Round = Round, Turn = _s.Turn });
	private void Note(int seat, string source, InvestigationFact fact, int from = -1) => _s.Notes[seat].Add(new(_s.Turn, source, fact, from));
	/// <summary>
	/// Keeps only each seat's latest private result; `ActionCount` gives it a rising sequence
	/// number.
	/// </summary>
	private void Private(int seat, string kind, InvestigationFact? fact = null, int card = -1, int points = 0) => _s.Private[seat] = new(++_s.ActionCount, kind, fact, card, points);

	/// <summary>
	/// `bound` must be positive, since zero would divide by zero. The counter is stored in the
	/// state, so a restored game goes on with the same sequence, and `checked` throws rather than
	/// wrap.
	/// </summary>
	private int NextRandom(int bound) {
		var key = Convert.FromBase64String(_s.RandomSecret);
		var bytes = new byte[8];
		// Rejection sampling: for bound 10, uint.MaxValue % 10 = 5, so limit = 4294967290 and the
		// six values from there upward are redrawn, leaving each result 0–9 equally likely.
		var limit = uint.MaxValue - uint.MaxValue % (uint)bound;
		while (true) {
			BinaryPrimitives.WriteInt64LittleEndian(bytes, _s.RandomCounter);
			_s.RandomCounter = checked(_s.RandomCounter + 1);
			var value = BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(key, bytes));
			if (value < limit) return (int)(value % (uint)bound);
		}
	}

	/// <summary>
	/// Checks a restored state before use: array shapes, card and tool partitions, and turn
	/// consistency.
	/// </summary>
	private void Validate() {
		var n = _s.Players;
		// A per-seat array must exist and have one entry per seat.
		bool All<T>(T[] values) => values is not null && values.Length == n;
		if (!OnlineInvestigationRules.Supports(_s.RulesVersion) || !OnlineInvestigationRules.SupportsPlayers(n) ||
			_s.Scenario < 0 || _s.Scenario >= InvestigationScenarios.All.Length || _s.Case is null ||
			!All(_s.Files) || !All(_s.Seen) || !All(_s.Watched) || !All(_s.Hands) || !All(_s.Notes) ||
			!All(_s.Obstructed) || !All(_s.Attacked) || !All(_s.Bait) || !All(_s.Proved) || !All(_s.ConfrontPoints) || !All(_s.Refused) ||
			!All(_s.Seals) || !All(_s.SealRound) || !All(_s.Accusations) || !All(_s.Out) || !All(_s.Private) || _s.Decks is not { Length: 3 } ||
			_s.ExposedRound is not { Length: 4 } || _s.Turn < 0 || _s.Turn > TurnsTotal || _s.CurrentPlayer < 0 ||
			_s.CurrentPlayer >= n || _s.RandomCounter < 0 || Convert.FromBase64String(_s.RandomSecret).Length != 32 || _s.Phase is not (Draw or Keep or KeepTool or Act or Discard or Accusing or Done))
			throw new ArgumentException("Invalid Investigation state.");
		if (_s.Case.Claims is not { Length: 4 } || _s.Case.Statements is not { Length: 4 } || _s.Case.Motive is not { Length: 4 } || _s.Case.Capability is not { Length: 4 } || _s.Case.Pool is null || _s.Events.Length > 2)
			throw new ArgumentException("Invalid Investigation state.");
		// Fact and event cards are counted in decks, files and draws, plus public facts not also
		// filed, so a released card is counted once. Resolved events and facts no longer in play
		// leave this set, so it may be smaller than expected but must hold no duplicate.
		var placed = _s.Decks.SelectMany(d => d).Concat(_s.Files.SelectMany(f => f)).Concat(_s.Drawn).Concat(_s.PublicFacts.Where(c => !_s.Files.Any(f => f.Contains(c)))).ToArray();
		var expected = _s.Case.Pool.Length + _s.Events.Length;
		if (placed.Distinct().Count() != placed.Length || placed.Any(c => c < 0 || c >= expected) || placed.Length > expected) throw new ArgumentException("Invalid card partition.");
		// Unlike facts, every tool id must be in exactly one place: hands, stack, discard or
		// current draw.
		var tools = _s.Hands.SelectMany(h => h).Concat(_s.ToolDraw).Concat(_s.ToolDiscard).Concat(_s.DrawnTools).ToArray();
		if (tools.Distinct().Count() != tools.Length || tools.Any(t => t < 0 || t >= ToolCount) || tools.Length != ToolCount)
			throw new ArgumentException("Invalid tool partition.");
		// Done needs scores and winners, and Accusing needs `Turn` equal to `TurnsTotal`. Any
		// other phase needs an active current seat that matches `Turn`, with Keep only when facts
		// are drawn and KeepTool only when tools are drawn.
		if (_s.Phase == Done ? _s.Scores is null || _s.Winners is null :
			_s.Phase == Accusing ? _s.Turn != TurnsTotal :
			_s.Out[_s.CurrentPlayer] || _s.CurrentPlayer != _s.Turn % n || (_s.Phase == Keep) != _s.Drawn.Count > 0 || (_s.Phase == KeepTool) != _s.DrawnTools.Count > 0)
			throw new ArgumentException("Invalid Investigation turn.");
	}
}
