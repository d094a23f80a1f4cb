/*
 * A Ludo rules engine built on RaceGame. Each seat owns four tokens whose progress runs from -1
 * (base) up to Home. Under the classic rules a roll leads straight to a token choice. Under
 * roll-first rules the dice pile up in a queue until a non-six arrives, and the queue is then
 * played from the front by PreparePendingMove. Move and Rocket both go through MoveTo, which
 * places the token, handles captures and decides the winner; FinishTurn then consumes the die or
 * passes the turn. An optional colour phase runs before play, and once colours are fixed they set
 * the turn order used by Advance.
 */
namespace Alsatix.RaceGames;

/// <summary>A complete Ludo or team-Ludo state machine: rolls, exact home, captures and four-player turns.</summary>
public sealed partial class LudoGame : RaceGame
{
    /// <summary>
    /// Final progress value; Destination only lets a token reach it with an exact roll, never past
    /// it.
    /// </summary>
    public const int Home = 56;
    /// <summary>
    /// Indexed as [seat][token] and holds progress values: -1 means in base, 0 to Home means on the
    /// board.
    /// </summary>
    readonly int[][] _positions;
    /// <summary>
    /// _sixes counts consecutive sixes in the current turn, and a third one forfeits the turn.
    /// _bonusRolls counts extra rolls earned by captures or by reaching home, spent in
    /// PreparePendingMove.
    /// </summary>
    int _sixes, _bonusRolls;
    /// <summary>
    /// Maps each seat to a colour 0..3; null until colours are settled, and always null when colour
    /// choice is off.
    /// </summary>
    int[]? _colours;
    /// <summary>
    /// The seat that rolled a six during the colour phase and must call ChooseColour before anyone
    /// rolls again.
    /// </summary>
    int? _colourChooser;
    /// <summary>
    /// Roll-first dice that are rolled but not yet played; the front entry is the die that DieValue
    /// shows while a move is awaited.
    /// </summary>
    readonly List<int> _pendingDice = new();

    public LudoGame(int playerCount = 2, IRaceDie? die = null, bool teamPlay = false,
        bool rollFirst = false, bool captureBonus = false, bool homeBonus = false, bool colourChoice = false,
        bool boardRockets = false, bool protectedStacks = false, bool colourSixPlays = false,
        bool seatedColours = false)
        : base(playerCount, die)
    {
        // The rule flags depend on each other: bonuses need roll-first, the colour six needs
        // colour choice, seated colours need the colour six, and team play excludes colour choice.
        // Any bad combination throws before positions are built.
        if (teamPlay && playerCount != 4) throw new ArgumentException("Team Ludo requires four seats.", nameof(playerCount));
        TeamPlay = teamPlay;
        RollFirst = rollFirst;
        if ((captureBonus | homeBonus) && !rollFirst)
            throw new ArgumentException("Bonus rolls require the roll-first rules.", nameof(captureBonus));
        if (colourChoice && teamPlay)
            throw new ArgumentException("Team seats keep their partner colours.", nameof(colourChoice));
        CaptureBonus = captureBonus;
        HomeBonus = homeBonus;
        ColourChoice = colourChoice;
        BoardRockets = boardRockets;
        ProtectedStacks = protectedStacks;
        if (colourSixPlays && !colourChoice)
            throw new ArgumentException("The colour six needs the colour choice.", nameof(colourSixPlays));
        ColourSixPlays = colourSixPlays;
        if (seatedColours && !colourSixPlays)
            throw new ArgumentException("Seated colours open with the playing six.", nameof(seatedColours));
        SeatedColours = seatedColours;
        // Every seat starts with all four tokens in base.
        _positions = Enumerable.Range(0, playerCount).Select(_ => new[] { -1, -1, -1, -1 }).ToArray();
    }

    internal LudoGame(RaceSavedState state, IRaceDie die)
        : this(state.PlayerCount, die, state.TeamPlay, state.RollFirst, state.CaptureBonus, state.HomeBonus, state.ColourChoice, state.BoardRockets, state.ProtectedStacks, state.ColourSixPlays, state.SeatedColours)
    {
        RestoreCommon(state, 4, -1, Home);
        // A saved streak can only be 0 to 2, because a third six ends the turn at once and the
        // streak resets.
        if (state.ConsecutiveSixes is < 0 or > 2) throw new ArgumentException("Invalid saved six streak.", nameof(state));
        _sixes = state.ConsecutiveSixes;
        // A bonus count is only valid when a bonus rule is on and the game has no winner.
        if (state.BonusRolls < 0 || ((!CaptureBonus && !HomeBonus) && state.BonusRolls != 0) ||
            (state.Winner.HasValue && state.BonusRolls != 0))
            throw new ArgumentException("Invalid saved capture bonuses.", nameof(state));
        _bonusRolls = state.BonusRolls;
        foreach (var piece in state.Tokens) _positions[piece.Player][piece.Number] = piece.Progress;
        var pending = state.PendingDice ?? Array.Empty<int>();
        // Only roll-first games may have queued dice, at most three of them, each from 1 to 6.
        // While rolling, the queue holds only sixes and matches the streak, as in [6,6] with a
        // streak of 2. While moving, every die but the last is a six, the last is not, and the
        // front equals DieValue, as in [6,6,3] with DieValue 6.
        if ((!RollFirst && pending.Count != 0) || pending.Count > 3 ||
            pending.Any(d => d is < 1 or > 6) ||
            (RollFirst && ((state.AwaitingMove && (pending.Count == 0 || pending[0] != state.DieValue)) ||
            (!state.AwaitingMove && (pending.Any(d => d != 6) || pending.Count != _sixes)) ||
             pending.Take(Math.Max(0, pending.Count - 1)).Any(d => d != 6) ||
             (state.AwaitingMove && pending[^1] == 6))))
            throw new ArgumentException("Invalid saved pending dice.", nameof(state));
        _pendingDice.AddRange(pending);
        RestoreColours(state);
    }

    void RestoreColours(RaceSavedState state)
    {
        if (!ColourChoice)
        {
            if (state.Colours is not null || state.ColourChooser is not null)
                throw new ArgumentException("Colours are fixed in this Ludo version.", nameof(state));
            return;
        }
        var saved = state.Colours;
        if (saved is not null)
        {
            // Saved colours need one distinct colour per seat, in range 0..3. Two players must
            // hold opposite colours, so 1 pairs with 3. No chooser may still be pending, and
            // seated colours must match FixedColours.
            if (saved.Count != PlayerCount || saved.Any(c => c is < 0 or > 3) ||
                saved.Distinct().Count() != saved.Count ||
                (PlayerCount == 2 && (saved[0] + 2) % 4 != saved[1]) ||
                state.ColourChooser is not null ||
                (SeatedColours && !saved.SequenceEqual(FixedColours(PlayerCount))))
                throw new ArgumentException("Invalid saved colours.", nameof(state));
            _colours = saved.ToArray();
        }
        else if (state.AwaitingMove || _pendingDice.Count != 0 || _sixes != 0 || _bonusRolls != 0 ||
                 _positions.Any(p => p.Any(progress => progress != -1)) ||
                 (state.Winner.HasValue && state.ColourChooser is not null) ||
                 (state.ColourChooser is int previous && (previous != CurrentPlayer || IsWithdrawn(previous) || SeatedColours)))
            throw new ArgumentException("Invalid saved colour phase.", nameof(state));
        // Without saved colours the game must still be in the colour phase: no move, dice, streak,
        // bonus or token off base. Any chooser must be the current, active seat, and there can be
        // no chooser under seated colours.
        _colourChooser = state.ColourChooser;
    }

    protected override int ConsecutiveSixes => _sixes;

    public override RaceGameKind Kind => RaceGameKind.Ludo;
    public override bool BoardRockets { get; }
    public override bool ProtectedStacks { get; }
    public override bool ColourSixPlays { get; }
    public override bool SeatedColours { get; }

    /// <summary>The colour each seat holds when colours are not chosen.</summary>
    public static int[] FixedColours(int playerCount) => Enumerable.Range(0, playerCount)
        .Select(p => LudoBoard.ColourIndex(p, playerCount, null)).ToArray();

    /// <summary>
    /// Track indices that count as rocket squares; they are only checked when BoardRockets is on.
    /// </summary>
    public static bool IsRocketSquare(int trackIndex) => trackIndex is 5 or 18 or 31 or 44;
    public override bool TeamPlay { get; }
    public override bool RollFirst { get; }
    public override bool CaptureBonus { get; }
    public override bool HomeBonus { get; }
    public override bool ColourChoice { get; }
    public override IReadOnlyList<int>? Colours => _colours;
    public override int? ColourChooser => _colourChooser;
    /// <summary>
    /// While this is true, RollCore sends rolls to ColourRollCore instead of normal play.
    /// </summary>
    public bool ChoosingColours => ColourChoice && _colours is null && Winner is null;
    protected override int BonusRolls => _bonusRolls;
    /// <summary>
    /// Returns an array copy, so callers cannot change the queue.
    /// </summary>
    public override IReadOnlyList<int> PendingDice => _pendingDice.ToArray();

    /// <summary>
    /// In team play, a seat whose four tokens are all home moves its partner's tokens instead; for
    /// example, seat 1 moves seat 3's tokens.
    /// </summary>
    public override int MovingPlayer =>
        TeamPlay && _positions[CurrentPlayer].All(p => p == Home) ? (CurrentPlayer + 2) % 4 : CurrentPlayer;
    public override IReadOnlyList<RaceToken> Tokens =>
        _positions.SelectMany((pieces, player) => pieces.Select((progress, number) => new RaceToken(player, number, progress))).ToArray();
    /// <summary>
    /// Outside a pending move, or after a win, no token is legal; otherwise each token index 0..3
    /// is filtered through CanMove.
    /// </summary>
    public override IReadOnlyList<int> LegalTokens => AwaitingMove && Winner is null
        ? Enumerable.Range(0, 4).Where(CanMove).ToArray()
        : Array.Empty<int>();
    public int ColourIndex(int player) => LudoBoard.ColourIndex(player, PlayerCount, _colours);
    public int TrackIndex(int player, int progress) => LudoBoard.TrackIndex(player, progress, PlayerCount, _colours);

    public static bool IsSafe(int trackIndex) => trackIndex is 0 or 8 or 13 or 21 or 26 or 34 or 39 or 47;

    /// <summary>
    /// A board token advances exactly, and an overshoot gives null: progress 53 with a 3 reaches
    /// 56, while a 4 gives null. A base token enters at 0 only on a six, and a token at Home cannot
    /// move.
    /// </summary>
    public static int? Destination(int progress, int die)
    {
        if (progress is >= 0 and < Home)
            return progress + die <= Home ? progress + die : null;
        return progress == -1 && die == 6 ? 0 : null;
    }

    /// <summary>A token's target under the current seat, team partner and dice.</summary>
    public int? DestinationFor(int token) => AwaitingMove && token is >= 0 and < 4
        ? Destination(_positions[MovingPlayer][token], DieValue) : null;

    public IReadOnlyList<int> AvailableColours => AwaitingColourChoice
        ? LudoBoard.ChoosableColours : Array.Empty<int>();

    public override RaceAction Roll() => RollCore(null);

    /// <summary>Rolls, then counts the die as a six.</summary>
    public RaceAction GoldenRoll() => RollCore(6);

    /// <summary>
    /// Under classic rules this plays the single legal token automatically; under roll-first it
    /// hands the roll to ResolveOnlyChoices, which can chain several forced moves.
    /// </summary>
    public RaceAction RollAndMoveOnlyChoice(bool golden = false, int goldenDie = 6)
    {
        var roll = RollCore(golden ? goldenDie : null);
        if (RollFirst) return ResolveOnlyChoices(roll);
        return roll.Accepted && AwaitingMove && LegalTokens.Count == 1
            ? Move(LegalTokens[0]) with { AutomaticMove = true }
            : roll;
    }

    public RaceAction MoveAndMoveOnlyChoices(int token) => ResolveOnlyChoices(Move(token));

    RaceAction ResolveOnlyChoices(RaceAction action)
    {
        // Keeps playing while exactly one token is legal. Each forced move is flattened into the
        // list, followed by its own follow-ups such as rocket moves.
        if (!action.Accepted || !RollFirst) return action;
        var following = new List<RaceAction>(action.FollowingActions ?? Array.Empty<RaceAction>());
        while (AwaitingMove && Winner is null && LegalTokens.Count == 1)
        {
            var moved = Move(LegalTokens[0]) with { AutomaticMove = true };
            following.Add(moved with { FollowingActions = null });
            following.AddRange(moved.FollowingActions ?? Array.Empty<RaceAction>());
        }
        return following.Count == 0 ? action : action with { FollowingActions = following };
    }

    RaceAction RollCore(int? goldenDie)
    {
        // Checks run in a fixed order: bad golden value, finished game, colour phase (where golden
        // rolls are refused), then a move still pending.
        if (goldenDie is < 1 or > 6) return Reject("رقم النرد غير صالح.");
        if (Winner is not null) return Reject("انتهت المباراة.");
        if (ChoosingColours)
            return goldenDie is null ? ColourRollCore() : Reject("النرد الذهبي غير متاح أثناء اختيار الألوان.");
        if (AwaitingMove) return Reject("حرّك إحدى القطع المتاحة أولاً.");
        // A die is drawn even for a golden roll, and its value is then replaced by the golden one.
        int actor = CurrentPlayer, value = NextDie();
        if (goldenDie is int golden)
        {
            value = golden;
            DieValue = golden;
        }
        _sixes = value == 6 ? _sixes + 1 : 0;
        // On a third consecutive six no token moves; Advance passes the turn and clears the
        // streak, queue and bonuses.
        if (_sixes == 3)
        {
            Advance();
            return new(true, actor, value, null, 0, 0, 0, 0, true, true);
        }
        // Under roll-first a six keeps the seat rolling with the die queued, while a non-six
        // starts playing the queue from its front. The turn ends in the result only if the queue
        // left no move pending.
        if (RollFirst)
        {
            _pendingDice.Add(value);
            if (value == 6) return new(true, actor, value, null, 0, 0, 0, 0, false, false, null, null, false, true);
            PreparePendingMove();
            return new(true, actor, value, null, 0, 0, 0, 0, false, !AwaitingMove, null, null, false, false);
        }
        // Under classic rules, a roll with no legal token goes through FinishTurn, which keeps the
        // seat only on a six.
        AwaitingMove = true;
        if (LegalTokens.Count == 0)
        {
            FinishTurn();
            return new(true, actor, value, null, 0, 0, 0, 0, false, true);
        }
        return new(true, actor, value);
    }

    /// <summary>
    /// In the colour phase a six either settles the fixed colours, when seats keep their colours,
    /// or makes the roller the chooser. Any other value passes the roll on through the base seat
    /// order, since no colours exist yet.
    /// </summary>
    RaceAction ColourRollCore()
    {
        if (_colourChooser is not null) return Reject("اختر لونك أولاً.");
        int actor = CurrentPlayer, value = NextDie();
        if (value == 6 && SeatedColours)
        {
            Settle(actor, FixedColours(PlayerCount));
            return new(true, actor, value, null, 0, 0, 0, 0, false, false, null, null, false, RollFirst, null, true);
        }
        if (value == 6)
        {
            _colourChooser = actor;
            return new(true, actor, value, null, 0, 0, 0, 0, false, false, null, null, false, false, null, true);
        }
        base.Advance();
        return new(true, actor, value, null, 0, 0, 0, 0, false, true, null, null, false, false, null, true);
    }

    /// <summary>
    /// With two seats, the other seat gets the opposite colour, so choosing 0 gives it 2. With more
    /// seats, the remaining colours are dealt out at random to the other seats.
    /// </summary>
    public RaceAction ChooseColour(int colour)
    {
        if (!AwaitingColourChoice || _colourChooser is not int chooser) return Reject("لا يوجد اختيار لون الآن.");
        if (!AvailableColours.Contains(colour)) return Reject("هذا اللون غير متاح.");
        var colours = new int[PlayerCount];
        colours[chooser] = colour;
        var others = Enumerable.Range(0, PlayerCount).Where(p => p != chooser).ToArray();
        if (PlayerCount == 2)
            colours[others[0]] = (colour + 2) % 4;
        else
        {
            var remaining = Enumerable.Range(0, 4).Where(c => c != colour).ToList();
            foreach (var player in others)
            {
                int index = RandomBelow(remaining.Count);
                colours[player] = remaining[index];
                remaining.RemoveAt(index);
            }
        }
        Settle(chooser, colours);
        return new(true, chooser, 0, null, 0, 0, 0, 0, false, false, null, null, false, false, null, false, colour);
    }

    /// <summary>
    /// The chooser or six-roller starts. With ColourSixPlays, the winning six counts as that seat's
    /// first roll: the streak is 1, and the six is queued under roll-first or awaits a move under
    /// classic rules.
    /// </summary>
    void Settle(int starter, int[] colours)
    {
        _colours = colours;
        _colourChooser = null;
        CurrentPlayer = starter;
        DieValue = 0;
        AwaitingMove = false;
        if (!ColourSixPlays) return;
        DieValue = 6;
        _sixes = 1;
        if (RollFirst) _pendingDice.Add(6);
        else AwaitingMove = true;
    }

    public override RaceAction Move(int token)
    {
        if (!AwaitingMove || Winner is not null) return Reject("ارمِ النرد قبل تحريك القطعة.");
        if (token is < 0 or > 3 || !LegalTokens.Contains(token))
            return Reject("هذه القطعة لا يمكن تحريكها بهذه الرمية.");
        // actor is the seat whose turn it is; player owns the tokens, and in team play that may be
        // the partner.
        int actor = CurrentPlayer, player = MovingPlayer;
        int from = _positions[player][token];
        int to = Destination(from, DieValue)!.Value;
        var first = MoveTo(actor, player, token, from, to);
        // Bonuses are only earned while the game is still open.
        if (CaptureBonus && first.Captured > 0 && Winner is null) _bonusRolls++;
        if (HomeBonus && to == Home && Winner is null) _bonusRolls++;
        // Landing on a rocket square within progress 50 pushes every token of that seat now on
        // that square forward by 1 plus three random bits weighted 1, 2 and 4. That gives 1 to 8
        // squares, capped at Home: bits 1,0,1 give 1+1+0+4 = 6.
        if (BoardRockets && to <= 50 && IsRocketSquare(TrackIndex(player, to)))
        {
            int distance = 1 + RandomBelow(2) + 2 * RandomBelow(2) + 4 * RandomBelow(2);
            var rockets = new List<RaceAction>();
            // The token list is snapshotted before any rocket move changes positions.
            foreach (int rocket in Enumerable.Range(0, 4).Where(i => _positions[player][i] == to).ToArray())
            {
                var boosted = MoveTo(actor, player, rocket, to, Math.Min(Home, to + distance)) with { BoardRocket = true };
                rockets.Add(boosted);
                if (CaptureBonus && boosted.Captured > 0 && Winner is null) _bonusRolls++;
                if (HomeBonus && boosted.To == Home && Winner is null) _bonusRolls++;
            }
            first = first with { FollowingActions = rockets };
        }
        // The turn or die is settled only after every rocket move, so bonuses earned by rockets
        // count.
        FinishTurn();
        return first;
    }

    /// <summary>Moves a piece already on the track forward by one to eight squares.</summary>
    public RaceAction Rocket(int token, int distance)
    {
        if (Winner is not null || ChoosingColours || AwaitingMove || _pendingDice.Count != 0 || _bonusRolls != 0 ||
            token is < 0 or > 3 || distance is < 1 or > 8)
            return Reject("لا تتوفر حركة الصاروخ الآن.");
        int actor = CurrentPlayer, player = MovingPlayer, from = _positions[player][token];
        if (from is < 0 or >= Home) return Reject("اختر قطعة خارج القاعدة ولم تصل للنهاية.");
        return MoveTo(actor, player, token, from, Math.Min(Home, from + distance));
    }

    RaceAction MoveTo(int actor, int player, int token, int from, int to)
    {
        _positions[player][token] = to;
        int captured = 0;
        // Captures only happen on progress 0..50 and away from safe squares. They skip the mover,
        // the team partner, and withdrawn opponents outside team play. ProtectedStacks shields an
        // opponent with two or more tokens on the square, and otherwise all of that opponent's
        // tokens there return to base.
        if (to <= 50 && !IsSafe(TrackIndex(player, to)))
            for (int opponent = 0; opponent < PlayerCount; opponent++)
                if (opponent != player && !(TeamPlay && opponent == (player + 2) % 4) && (TeamPlay || !IsWithdrawn(opponent)) &&
                    (!ProtectedStacks || _positions[opponent].Count(progress => progress is >= 0 and <= 50 &&
                    TrackIndex(opponent, progress) == TrackIndex(player, to)) < 2))
                    for (int piece = 0; piece < 4; piece++)
                    {
                        int progress = _positions[opponent][piece];
                        if (progress is >= 0 and <= 50 && TrackIndex(opponent, progress) == TrackIndex(player, to))
                        {
                            _positions[opponent][piece] = -1;
                            captured++;
                        }
                    }
        // A seat wins when all its tokens are home, and in team play only when its partner's are
        // too. The team result names the lowest active seat sharing the mover's parity.
        if (_positions[player].All(p => p == Home) && (!TeamPlay || _positions[(player + 2) % 4].All(p => p == Home)))
            Winner = TeamPlay ? Enumerable.Range(0, 4).First(p => p % 2 == player % 2 && !IsWithdrawn(p)) : player;
        // The result reports the current DieValue, and names the moved seat only in team play.
        return new(true, actor, DieValue, token, from, to, to, captured, false, false,
            null,
            TeamPlay ? player : null);
    }

    public override bool Resign(int player)
    {
        // Whether this seat was choosing a colour is recorded before base.Resign runs.
        bool choosingColour = _colourChooser == player;
        if (!base.Resign(player)) return false;
        if (choosingColour || Winner is not null) _colourChooser = null;
        if (Winner is not null)
        {
            _pendingDice.Clear();
            _sixes = 0;
            _bonusRolls = 0;
        }
        // In team play, once all remaining seats belong to one parity, that team wins and all turn
        // state is cleared.
        if (TeamPlay && Winner is null)
        {
            var active = Enumerable.Range(0, 4).Where(p => !IsWithdrawn(p)).ToArray();
            if (active.Select(p => p % 2).Distinct().Count() == 1)
            {
                Winner = active[0];
                CurrentPlayer = active[0];
                AwaitingMove = false;
                _pendingDice.Clear();
                _sixes = 0;
                _bonusRolls = 0;
            }
        }
        return true;
    }

    void FinishTurn()
    {
        // Under roll-first the die just played is dropped. A win clears all pending state;
        // otherwise the next queued die is prepared.
        if (RollFirst)
        {
            _pendingDice.RemoveAt(0);
            if (Winner is not null)
            {
                _pendingDice.Clear();
                _sixes = 0;
                _bonusRolls = 0;
                AwaitingMove = false;
                return;
            }
            PreparePendingMove();
            return;
        }
        AwaitingMove = false;
        // Under classic rules a six keeps the same seat rolling.
        if (Winner is null && DieValue != 6) Advance();
    }

    void PreparePendingMove()
    {
        // Dice that no token can use are discarded in order; for example, a queue of [3] with
        // every token in base is emptied.
        while (_pendingDice.Count > 0)
        {
            DieValue = _pendingDice[0];
            AwaitingMove = true;
            if (LegalTokens.Count > 0)
                return;
            _pendingDice.RemoveAt(0);
        }
        // With the queue empty, a stored bonus gives the same seat a fresh roll with the streak
        // reset; otherwise the turn passes.
        if (_bonusRolls > 0)
        {
            _bonusRolls--;
            _sixes = 0;
            AwaitingMove = false;
            return;
        }
        Advance();
    }

    protected override void Advance()
    {
        // With settled colours and no teams, turns follow colour order: the next colour from
        // (current+1) up to (current+4) mod 4 that some active seat holds. With colours [0,2],
        // seat 0 skips colour 1 and passes to seat 1.
        if (_colours is null || TeamPlay) base.Advance();
        else
        {
            AwaitingMove = false;
            int current = _colours[CurrentPlayer];
            for (int step = 1; step <= 4; step++)
            {
                int seat = Array.IndexOf(_colours, (current + step) % 4);
                if (seat >= 0 && !IsWithdrawn(seat)) { CurrentPlayer = seat; break; }
            }
        }
        // Every change of turn clears the six streak, bonus rolls and queued dice.
        _sixes = 0;
        _bonusRolls = 0;
        _pendingDice.Clear();
    }
}
