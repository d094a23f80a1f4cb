/*
 * Runs a Jackaroo card-and-board game kept in one saved-state record, which is replaced through
 * `with` copies as play changes it. Play asks TryPlan to simulate a card on copied positions
 * (through Step, Occupant and Protected), commits the result and checks for a winning team. It
 * then either gives a duel player a bonus draw or calls Advance, which deals a new round once no
 * hand has cards left. Cards come from Draw, which reshuffles unheld cards with NextRandom, an
 * HMAC-SHA256 stream keyed by a 32-byte secret and a counter kept in the record, so a restored
 * state continues the same card sequence.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using Alsatix.Contracts;

namespace Alsatix.Jackaroo;

public sealed class JackarooGame
{
    /// <summary>
    /// Positions hold each token's progress relative to its owner's start: -1 in base, 0 to
    /// TrackLength-1 on the shared track, and TrackLength to TrackLength+3 in the home lane.
    /// </summary>
    JackarooSavedState _state;

    public string RulesVersion => _state.RulesVersion;
    public bool IsDuel => RulesVersion == OnlineJackarooRules.DuelVersion;
    /// <summary>
    /// The duel rules count as complex, so every complex-only card rule also applies in a duel.
    /// </summary>
    public bool IsComplex => RulesVersion is OnlineJackarooRules.ComplexVersion or OnlineJackarooRules.ComplexQuickVersion or OnlineJackarooRules.DuelVersion;
    public int PlayerCount => IsDuel ? 2 : 4;
    public int TrackLength => IsDuel ? 32 : 64;
    /// <summary>
    /// Number of finished tokens each player needs: 1 in basic quick, 2 in complex quick, otherwise
    /// all 4.
    /// </summary>
    public int Goal => RulesVersion == OnlineJackarooRules.BasicQuickVersion ? 1 : RulesVersion == OnlineJackarooRules.ComplexQuickVersion ? 2 : 4;
    public int CurrentPlayer => _state.CurrentPlayer;
    public int DealNumber => _state.DealNumber;
    public int? WinnerTeam => _state.WinnerTeam;
    public int ActionCount => _state.ActionCount;
    /// <summary>
    /// A token id encodes its owner as id / 4 and its index within that player's four tokens as id
    /// % 4.
    /// </summary>
    public IReadOnlyList<JackarooTokenView> Tokens => _state.Positions.Select((p, id) => new JackarooTokenView(id, id / 4, id % 4, p)).ToArray();
    /// <summary>
    /// Shortcuts exist only in a duel, and they are given as absolute squares, from 12 to 20 and
    /// from 28 to 4.
    /// </summary>
    public IReadOnlyList<JackarooShortcutView> Shortcuts => IsDuel ? [new(12, 20), new(28, 4)] : [];

    public JackarooGame(string rulesVersion = OnlineJackarooRules.BasicVersion, byte[]? seed = null)
    {
        if (!OnlineJackarooRules.Supports(rulesVersion))
            throw new ArgumentException("Unsupported jackaroo rules.", nameof(rulesVersion));
        seed ??= RandomNumberGenerator.GetBytes(32);
        if (seed.Length != 32)
            throw new ArgumentException("A 32-byte seed is required.", nameof(seed));
        int players = rulesVersion == OnlineJackarooRules.DuelVersion ? 2 : 4;
        // Every token starts in base (-1), with four tokens per player.
        int[] positions = Enumerable.Repeat(-1, players * 4).ToArray();
        if (players == 2)
        {
            // In a duel each player's first token (ids 0 and 4) starts on its own start square,
            // where Protected keeps it from being captured.
            positions[0] = 0;
            positions[4] = 0;
        }
        _state = new JackarooSavedState(rulesVersion, 0, 0, 0, positions, new bool[players * 4],
            Enumerable.Range(0, players).Select(_ => Array.Empty<int>()).ToArray(), [], 0,
            Convert.ToBase64String(seed), 0, null, 0);
        // The dealer is drawn before Deal because NextRandom advances the counter stored in the
        // record.
        var dealer = NextRandom(players);
        _state = _state with { Dealer = dealer };
        // Deal raises DealNumber from 0 to 1, which Validate requires, and keeps this dealer,
        // since rotation starts at deal 4; each player gets 4 cards.
        Deal();
    }

    JackarooGame(JackarooSavedState state)
    {
        // Cloning first means later changes to the caller's arrays cannot reach this game;
        // Validate then throws on an inconsistent record.
        _state = Clone(state);
        Validate();
    }

    public static JackarooGame Restore(JackarooSavedState state) => new(state);
    public JackarooSavedState Save() => Clone(_state);
    public IReadOnlyList<JackarooCardView> Hand(int player)
    {
        if (player < 0 || player >= PlayerCount)
            throw new ArgumentOutOfRangeException(nameof(player));
        return _state.Hands[player].Select(Card).ToArray();
    }
    public static JackarooCardView Card(int id)
    {
        if (id < 0 || id >= 52)
            throw new ArgumentOutOfRangeException(nameof(id));
        // Ids 0 to 51 map to rank id % 13 + 1 and suit id / 13; for example, 25 gives rank 13 of
        // Diamonds.
        return new(id, id % 13 + 1, new[] { "Hearts", "Diamonds", "Clubs", "Spades" }[id / 13]);
    }
    /// <summary>
    /// In four-player games players 0 and 2 form team 0 and players 1 and 3 form team 1; in a duel
    /// each player is their own team.
    /// </summary>
    public int Team(int player) => IsDuel ? player : player % 2;
    public int Finished(int player) => Finished(_state.Positions, player);
    /// <summary>
    /// A token counts as finished once its progress reaches the home lane (TrackLength or more).
    /// </summary>
    int Finished(int[] positions, int player) => positions.Skip(player * 4).Take(4).Count(p => p >= TrackLength);
    public int AbsolutePosition(int token) => Absolute(token, _state.Positions[token]);
    /// <summary>
    /// Each player's start is 16 squares after the previous one; for example, player 1's token at
    /// progress 5 on a 64-square track sits on absolute square 21.
    /// </summary>
    int Absolute(int token, int progress) => (token / 4 * 16 + progress) % TrackLength;
    /// <summary>
    /// In a team game, once the current player has Goal tokens finished, they move their partner's
    /// tokens instead.
    /// </summary>
    int Controller(int[] positions) => IsDuel || Finished(positions, CurrentPlayer) < Goal ? CurrentPlayer : (CurrentPlayer + 2) % 4;
    bool Owns(int token, int[] positions) => token >= 0 && token < positions.Length && token / 4 == Controller(positions);

    public IReadOnlyList<JackarooPlay> LegalPlays()
    {
        if (WinnerTeam is not null)
            return [];
        List<JackarooPlay> plays = [];
        // TryPlan works only on copies, so testing every candidate leaves the game state
        // untouched.
        foreach (int card in _state.Hands[CurrentPlayer])
        foreach (JackarooPlay play in Candidates(card))
            if (TryPlan(play, out _, out _, out _, out _))
                plays.Add(play);
        // Discarding is allowed only when no card in hand has any playable option, and then any
        // card may be discarded.
        if (plays.Count == 0)
            plays.AddRange(_state.Hands[CurrentPlayer].Select(c => new JackarooPlay(c, JackarooPlayKind.Discard)));
        return plays;
    }

    /// <summary>
    /// Yields a broad superset of plays for one card; TryPlan decides which are actually legal.
    /// </summary>
    IEnumerable<JackarooPlay> Candidates(int card)
    {
        int rank = card % 13 + 1;
        bool red = card / 13 < 2;
        IEnumerable<int> tokens = Enumerable.Range(0, PlayerCount * 4);
        // Ace and King enter a token, and in a duel a 2 does too.
        if (rank is 1 or 13 || (IsDuel && rank == 2))
            foreach (int token in tokens)
                yield return new JackarooPlay(card, JackarooPlayKind.Enter, token);
        // A Jack offers only swaps, except a red Jack under complex rules, which falls through and
        // is checked as an 11-step move.
        if (rank == 11 && !(IsComplex && red))
        {
            foreach (int token in tokens)
            foreach (int other in tokens)
                yield return new JackarooPlay(card, JackarooPlayKind.Swap, token, 0, other);
            yield break;
        }
        // A 10, or a red Queen under complex rules, can burn.
        if (rank == 10 || (IsComplex && rank == 12 && red))
            yield return new JackarooPlay(card, JackarooPlayKind.Burn);
        // Outside complex rules a King only enters; a complex red Queen only burns.
        if (rank == 13 && !IsComplex) yield break;
        if (IsComplex && rank == 12 && red) yield break;
        // A 4 moves backwards four squares.
        int steps = rank == 4 ? -4 : rank;
        foreach (int token in tokens)
        {
            foreach (bool shortcut in IsDuel ? new[] { false, true } : new[] { false })
                yield return new JackarooPlay(card, JackarooPlayKind.Move, token, steps, -1, 0, shortcut);
            if (rank == 1 && !IsComplex)
                yield return new JackarooPlay(card, JackarooPlayKind.Move, token, 11);
        }
        // A 7 can also be split between two different tokens as a and 7 - a steps, each part with
        // its own shortcut choice in a duel.
        if (rank != 7) yield break;
        foreach (int first in tokens)
        foreach (int second in tokens)
            if (first != second)
                for (int a = 1; a < 7; a++)
                    foreach (bool firstShortcut in IsDuel ? new[] { false, true } : new[] { false })
                    foreach (bool secondShortcut in IsDuel ? new[] { false, true } : new[] { false })
                        yield return new JackarooPlay(card, JackarooPlayKind.Split, first, a, second, 7 - a, firstShortcut, secondShortcut);
    }

    /// <summary>
    /// Simulates the play on fresh copies of positions and home flags, returning the resulting
    /// layout, the number of tokens captured and whether the play earns a duel bonus draw.
    /// </summary>
    bool TryPlan(JackarooPlay play, out int[] positions, out bool[] enteredHome, out int captured, out bool reward)
    {
        positions = _state.Positions.ToArray();
        enteredHome = _state.EnteredHome.ToArray();
        captured = 0;
        reward = false;
        // The card must be in the current player's hand.
        if (play.CardId < 0 || play.CardId >= 52 || !_state.Hands[CurrentPlayer].Contains(play.CardId))
            return false;
        int rank = play.CardId % 13 + 1;
        bool red = play.CardId / 13 < 2;
        if (play.Kind == JackarooPlayKind.Burn)
        {
            // A burn carries no token or step data and needs the next player to hold at least one
            // card, because Play removes that player's first card.
            return (rank == 10 || (IsComplex && rank == 12 && red))
                && play.Token == -1 && play.Steps == 0 && play.OtherToken == -1 && play.OtherSteps == 0
                && !play.UseShortcut && !play.OtherUseShortcut
                && _state.Hands[(CurrentPlayer + 1) % PlayerCount].Length > 0;
        }
        if (play.Kind == JackarooPlayKind.Enter)
        {
            if (rank is not (1 or 13) && !(IsDuel && rank == 2))
                return false;
            // Only a token of the controlled colour that is still in base can enter.
            if (!Owns(play.Token, positions) || positions[play.Token] != -1 || play.Steps != 0 || play.OtherToken != -1
                || play.OtherSteps != 0 || play.UseShortcut || play.OtherUseShortcut)
                return false;
            int absolute = Absolute(play.Token, 0);
            // An opponent on the start square is sent back to base unless it is protected; the
            // player's own tokens there block entry.
            int old = Occupant(positions, absolute, play.Token);
            if (old >= 0)
            {
                if (old / 4 == play.Token / 4 || Protected(positions, old)) return false;
                positions[old] = -1;
                captured++;
            }
            positions[play.Token] = 0;
            reward = true;
            return true;
        }
        if (play.Kind == JackarooPlayKind.Swap)
        {
            // A swap pairs a controlled token with another player's token, and neither may sit in
            // base, on its own start square or in its home lane.
            if (rank != 11 || (IsComplex && red) || !Owns(play.Token, positions) || play.OtherToken < 0 || play.OtherToken >= positions.Length
                || play.OtherToken / 4 == play.Token / 4 || play.Steps != 0 || play.OtherSteps != 0 || play.UseShortcut
                || play.OtherUseShortcut || Protected(positions, play.Token) || Protected(positions, play.OtherToken))
                return false;
            int a = Absolute(play.Token, positions[play.Token]);
            int b = Absolute(play.OtherToken, positions[play.OtherToken]);
            // Absolute squares are turned back into each owner's progress; for example, on 64
            // squares token 5 landing on absolute 10 gets (10 - 16 + 64) % 64 = 58.
            positions[play.Token] = (b - (play.Token / 4 * 16) + TrackLength) % TrackLength;
            positions[play.OtherToken] = (a - (play.OtherToken / 4 * 16) + TrackLength) % TrackLength;
            return true;
        }
        if (play.Kind == JackarooPlayKind.Split)
        {
            // The second part of a split runs on the positions left by the first, so the first
            // part can clear or block the second.
            if (rank != 7 || play.Token == play.OtherToken || play.Steps is < 1 or > 6 || play.OtherSteps != 7 - play.Steps)
                return false;
            if (!Step(play.Token, play.Steps, false, false, play.UseShortcut, positions, enteredHome, ref captured, ref reward))
                return false;
            return Step(play.OtherToken, play.OtherSteps, false, false, play.OtherUseShortcut, positions, enteredHome, ref captured, ref reward);
        }
        if (play.Kind != JackarooPlayKind.Move || play.OtherToken != -1 || play.OtherSteps != 0 || play.OtherUseShortcut)
            return false;
        // Allowed step counts per rank: Ace 1, or 11 outside complex; 4 gives -4; Jack 11 only as
        // a complex red Jack; Queen 12 unless complex red; King 13 only under complex rules;
        // others move their rank.
        bool valid = rank switch { 1 => play.Steps == 1 || (!IsComplex && play.Steps == 11), 4 => play.Steps == -4, 11 => IsComplex && red && play.Steps == 11, 12 => !(IsComplex && red) && play.Steps == 12, 13 => IsComplex && play.Steps == 13, _ => play.Steps == rank };
        // A 5 may move an unprotected token of any colour, and a King captures along its whole
        // path.
        return valid && Step(play.Token, play.Steps, rank == 5, rank == 13, play.UseShortcut, positions, enteredHome, ref captured, ref reward);
    }

    bool Step(int token, int steps, bool anyStone, bool king, bool shortcut, int[] positions, bool[] enteredHome, ref int captured, ref bool reward)
    {
        // The token must be on the board and the step count non-zero, and the token must be
        // controlled unless this is a 5 moving an unprotected token.
        if (token < 0 || token >= positions.Length || positions[token] < 0 || steps == 0 || (!Owns(token, positions) && (!anyStone || Protected(positions, token))))
            return false;
        int owner = token / 4;
        int progress = positions[token];
        // Backward moves are not allowed inside the home lane.
        if (steps < 0 && progress >= TrackLength)
            return false;
        // Backward moves wrap around the track and cannot enter home; forward moves may reach at
        // most TrackLength+3, so on 64 squares progress 62 plus 5 gives 67 and is allowed, while
        // plus 6 is refused.
        int target = steps < 0 ? (progress + steps + TrackLength) % TrackLength : progress + steps;
        if (target > TrackLength + 3)
            return false;
        // To enter the home lane, the last track square before it must not hold another player's
        // token.
        if (progress < TrackLength && target >= TrackLength)
        {
            int blocker = Occupant(positions, Absolute(token, TrackLength - 1), token);
            if (blocker >= 0 && blocker / 4 != owner)
                return false;
        }
        int current = progress;
        int magnitude = Math.Abs(steps);
        // Walks square by square so every token passed can be checked, not only the landing
        // square.
        for (int i = 0; i < magnitude; i++)
        {
            current = steps < 0 ? (current - 1 + TrackLength) % TrackLength : current + 1;
            if (current >= TrackLength)
            {
                // In the home lane the player's own tokens cannot be passed or landed on.
                if (positions.Where((_, id) => id != token && id / 4 == owner).Contains(current))
                    return false;
                continue;
            }
            int blocker = Occupant(positions, Absolute(token, current), token);
            if (blocker < 0) continue;
            // A protected token, such as one on its own start square, blocks any move through it.
            if (Protected(positions, blocker)) return false;
            // A King sends every unprotected token it passes back to base, the mover's own
            // included; other cards are blocked by own tokens, pass over opponents and capture
            // only on the landing square.
            if (king)
            {
                positions[blocker] = -1;
                captured++;
            }
            else if (blocker / 4 == owner)
                return false;
            else if (i == magnitude - 1)
            {
                positions[blocker] = -1;
                captured++;
            }
        }
        if (shortcut)
        {
            // A shortcut is taken only in a duel, from a track landing square that is a shortcut
            // start, and only if it leads forward in the owner's progress.
            if (!IsDuel || target >= TrackLength) return false;
            int absolute = Absolute(token, target);
            int shortcutTo = Shortcuts.FirstOrDefault(s => s.From == absolute)?.To ?? -1;
            if (shortcutTo < 0) return false;
            // For example, player 1 landing at progress 12 is on absolute 28, which leads to 4;
            // that is progress (4 - 16 + 32) % 32 = 20, which is more than 12, so the shortcut is
            // accepted.
            int shortcutProgress = (shortcutTo - owner * 16 + TrackLength) % TrackLength;
            if (shortcutProgress <= target) return false;
            int blocker = Occupant(positions, shortcutTo, token);
            if (blocker >= 0)
            {
                if (Protected(positions, blocker) || blocker / 4 == owner) return false;
                positions[blocker] = -1;
                captured++;
            }
            target = shortcutProgress;
        }
        positions[token] = target;
        // Only the first entry of each token into the home lane earns a reward.
        if (target >= TrackLength && !enteredHome[token])
        {
            enteredHome[token] = true;
            reward = true;
        }
        // Captures also earn a reward; during a split the count carries over from the first part.
        reward |= captured > 0;
        return true;
    }

    /// <summary>
    /// Protected means in base (-1), on the own start square (0), or in the home lane.
    /// </summary>
    bool Protected(int[] positions, int token) => positions[token] <= 0 || positions[token] >= TrackLength;
    int Occupant(int[] positions, int absolute, int except) => FindOccupant(positions, absolute, except);
    /// <summary>
    /// Returns the first token other than except that sits on this absolute track square; tokens in
    /// base or in a home lane are never found.
    /// </summary>
    int FindOccupant(int[] positions, int absolute, int except)
    {
        for (int id = 0; id < positions.Length; id++)
            if (id != except && positions[id] >= 0 && positions[id] < TrackLength && Absolute(id, positions[id]) == absolute)
                return id;
        return -1;
    }

    public JackarooResult Play(JackarooPlay play)
    {
        int actor = CurrentPlayer;
        // A rejected play returns a failed result and leaves the state unchanged.
        if (WinnerTeam is not null)
            return new JackarooResult(false, actor, null, 0, false, null);
        int[] positions;
        bool[] enteredHome;
        int captured;
        bool reward;
        if (play.Kind == JackarooPlayKind.Discard)
        {
            // A discard must match one of LegalPlays, so it succeeds only when no card has a
            // playable option.
            if (!LegalPlays().Contains(play)) return new JackarooResult(false, actor, null, 0, false, null);
            positions = _state.Positions.ToArray();
            enteredHome = _state.EnteredHome.ToArray();
            captured = 0;
            reward = false;
        }
        else if (!TryPlan(play, out positions, out enteredHome, out captured, out reward))
            return new JackarooResult(false, actor, null, 0, false, null);
        // Hands are deep-copied so that the committed record owns its arrays.
        var hands = _state.Hands.Select(h => h.ToArray()).ToArray();
        hands[actor] = hands[actor].Where(c => c != play.CardId).ToArray();
        int skipped = -1;
        if (play.Kind == JackarooPlayKind.Burn)
        {
            int receiver = (actor + 1) % PlayerCount;
            // A burn takes the next player's first card; a 10 also makes that player lose the
            // turn, while a complex red Queen does not.
            hands[receiver] = hands[receiver].Skip(1).ToArray();
            if (play.CardId % 13 + 1 == 10) skipped = receiver;
        }
        _state = _state with { Positions = positions, EnteredHome = enteredHome, Hands = hands, ActionCount = _state.ActionCount + 1 };
        // A team wins once each of its players has at least Goal tokens finished.
        for (int team = 0; team < 2; team++)
            if (Enumerable.Range(0, PlayerCount).Where(p => Team(p) == team).All(p => Finished(p) >= Goal))
                _state = _state with { WinnerTeam = team };
        bool drew = false;
        if (WinnerTeam is null)
        {
            // In a duel a capture or a first entry into home lets the same player draw and play
            // again; if no card can be drawn, the turn passes.
            if (IsDuel && reward)
            {
                int drawn = Draw();
                if (drawn >= 0)
                {
                    _state.Hands[actor] = _state.Hands[actor].Append(drawn).ToArray();
                    drew = true;
                }
            }
            if (!drew) Advance(skipped);
        }
        return new JackarooResult(true, actor, play, captured, drew, WinnerTeam);
    }

    public bool Resign(int player)
    {
        if (player < 0 || player >= PlayerCount || WinnerTeam is not null) return false;
        // Teams are numbered 0 and 1, so the other team wins.
        _state = _state with { WinnerTeam = 1 - Team(player), ActionCount = ActionCount + 1 };
        return true;
    }
    void Advance(int skipped)
    {
        // Tries the players after the current one in order and ends on the current player,
        // skipping the burned player; for example, with current player 1 and skipped player 2 it
        // checks 3, then 0, then 1.
        for (int offset = 1; offset <= PlayerCount; offset++)
        {
            int p = (CurrentPlayer + offset) % PlayerCount;
            if (p != skipped && _state.Hands[p].Length > 0) { _state = _state with { CurrentPlayer = p }; return; }
        }
        // The skipped player gets the turn only when nobody else holds cards, and a new deal
        // follows only when nobody holds any.
        if (skipped >= 0 && _state.Hands[skipped].Length > 0)
        {
            _state = _state with { CurrentPlayer = skipped };
            return;
        }
        Deal();
    }
    void Deal()
    {
        int dealNumber = DealNumber + 1;
        // The dealer moves on at deals 4, 7, 10 and so on, and the player after the dealer starts.
        int dealer = dealNumber > 1 && (dealNumber - 1) % 3 == 0 ? (_state.Dealer + 1) % PlayerCount : _state.Dealer;
        _state = _state with { DealNumber = dealNumber, Dealer = dealer, CurrentPlayer = (dealer + 1) % PlayerCount };
        // Every third deal gives 5 cards and the others 4, so with four players three deals use 16
        // + 16 + 20 = 52 cards.
        int cards = dealNumber % 3 == 0 ? 5 : 4;
        for (int round = 0; round < cards; round++)
            for (int offset = 1; offset <= PlayerCount; offset++)
            {
                int p = (dealer + offset) % PlayerCount;
                int drawn = Draw();
                if (drawn < 0) throw new InvalidOperationException("No card available for a deal.");
                _state.Hands[p] = _state.Hands[p].Append(drawn).ToArray();
            }
    }
    int Draw()
    {
        // When the deck runs out, every card not in a hand is reshuffled with a Fisher–Yates pass,
        // so played cards return to the deck.
        if (_state.DeckCursor >= _state.Deck.Length)
        {
            HashSet<int> held = _state.Hands.SelectMany(h => h).ToHashSet();
            int[] remaining = Enumerable.Range(0, 52).Where(c => !held.Contains(c)).ToArray();
            for (int i = remaining.Length - 1; i > 0; i--)
            {
                int j = NextRandom(i + 1);
                (remaining[i], remaining[j]) = (remaining[j], remaining[i]);
            }
            _state = _state with { Deck = remaining, DeckCursor = 0 };
        }
        if (_state.Deck.Length == 0) return -1;
        int card = _state.Deck[_state.DeckCursor];
        _state = _state with { DeckCursor = _state.DeckCursor + 1 };
        return card;
    }
    int NextRandom(int bound)
    {
        byte[] key = Convert.FromBase64String(_state.RandomSecret);
        // Rejection sampling avoids bias: limit is the largest multiple of bound not above 2^32;
        // for bound 3 it is 2^32 - 1, so only the value 4294967295 is rejected.
        ulong limit = (1UL << 32) - (1UL << 32) % (uint)bound;
        Span<byte> message = stackalloc byte[8];
        while (true)
        {
            // Each attempt hashes the current counter and then advances it, and an overflowing
            // counter throws.
            BinaryPrimitives.WriteInt64LittleEndian(message, _state.RandomCounter);
            _state = _state with { RandomCounter = checked(_state.RandomCounter + 1) };
            uint value = BinaryPrimitives.ReadUInt32LittleEndian(HMACSHA256.HashData(key, message));
            if (value < limit) return (int)(value % (uint)bound);
        }
    }
    /// <summary>
    /// Copies every array so that the two records share no mutable data.
    /// </summary>
    static JackarooSavedState Clone(JackarooSavedState state) => state with
    {
        Positions = state.Positions.ToArray(),
        EnteredHome = state.EnteredHome.ToArray(),
        Hands = state.Hands.Select(h => h.ToArray()).ToArray(),
        Deck = state.Deck.ToArray()
    };
    void Validate()
    {
        if (!OnlineJackarooRules.Supports(RulesVersion) || _state.Positions.Length != PlayerCount * 4
            || _state.EnteredHome.Length != PlayerCount * 4 || _state.Hands.Length != PlayerCount
            || CurrentPlayer < 0 || CurrentPlayer >= PlayerCount || _state.Dealer < 0 || _state.Dealer >= PlayerCount
            || DealNumber < 1 || _state.RandomCounter < 0 || _state.ActionCount < 0
            || Convert.FromBase64String(_state.RandomSecret).Length != 32
            || _state.Positions.Any(p => p < -1 || p > TrackLength + 3)
            || _state.WinnerTeam is < 0 or > 1 || _state.DeckCursor < 0 || _state.DeckCursor > _state.Deck.Length)
            throw new ArgumentException("Invalid saved jackaroo state.");
        // Cards held in hands plus the undealt part of the deck must be valid ids with no
        // duplicates.
        int[] cards = _state.Hands.SelectMany(h => h).Concat(_state.Deck.Skip(_state.DeckCursor)).ToArray();
        if (cards.Any(c => c < 0 || c >= 52) || cards.Distinct().Count() != cards.Length)
            throw new ArgumentException("Duplicate or invalid private cards.");
        for (int token = 0; token < _state.Positions.Length; token++)
        {
            int progress = _state.Positions[token];
            // No two tokens may share a track square, and no two tokens of the same player may
            // share a home-lane square.
            if ((progress >= 0 && progress < TrackLength && FindOccupant(_state.Positions, Absolute(token, progress), token) >= 0)
                || (progress >= TrackLength && _state.Positions
                    .Where((_, id) => id != token && id / 4 == token / 4)
                    .Contains(progress)))
                throw new ArgumentException("Overlapping jackaroo tokens.");
        }
    }
}
