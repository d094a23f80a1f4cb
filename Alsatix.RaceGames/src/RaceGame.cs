/*
 * Holds the turn order, dice and player-withdrawal state shared by the race games, and Restore
 * rebuilds either a Ludo or a Snakes game from a save. Subclasses supply the tokens, the legal
 * moves, the rule flags and the Roll and Move logic, and move play on through Advance, NextDie and
 * RandomBelow. Save writes the common fields together with every overridable rule flag into a
 * RaceSavedState. RestoreCommon lets a subclass check a save against its token layout before
 * copying the shared fields back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Alsatix.RaceGames;

/// <summary>Shared turn, random-number and withdrawal handling.</summary>
public abstract class RaceGame
{
    /// <summary>
    /// Every roll comes from this die, through both NextDie and RandomBelow; a RandomRaceDie is
    /// used when none is passed.
    /// </summary>
    private readonly IRaceDie _die;
    /// <summary>
    /// Resign adds players to this set and RestoreCommon loads it. Both stop it from ever holding
    /// every player, so at least one seat always stays in play.
    /// </summary>
    private readonly HashSet<int> _withdrawn = new();

    protected RaceGame(int playerCount, IRaceDie? die)
    {
        // Only games of two to four players can be built.
        if (playerCount is < 2 or > 4) throw new ArgumentOutOfRangeException(nameof(playerCount));
        PlayerCount = playerCount;
        _die = die ?? new RandomRaceDie();
    }

    public abstract RaceGameKind Kind { get; }
    public int PlayerCount { get; }
    public int CurrentPlayer { get; protected set; }
    public int? Winner { get; protected set; }
    public int DieValue { get; protected set; }
    public bool AwaitingMove { get; protected set; }
    public int RollCount { get; protected set; }
    /// <summary>
    /// Builds a new array on each read, so callers cannot change the set. The order is unspecified;
    /// Save sorts it.
    /// </summary>
    public IReadOnlyCollection<int> Withdrawn => _withdrawn.ToArray();

    public abstract IReadOnlyList<RaceToken> Tokens { get; }
    public abstract IReadOnlyList<int> LegalTokens { get; }
    public virtual bool BoardRockets => false;
    public virtual bool ProtectedStacks => false;
    public virtual bool ColourSixPlays => false;
    public virtual bool SeatedColours => false;
    public virtual bool TeamPlay => false;
    public virtual bool RollFirst => false;
    public virtual bool CaptureBonus => false;
    public virtual bool HomeBonus => false;
    public virtual bool ColourChoice => false;
    public virtual IReadOnlyList<int>? Colours => null;
    public virtual int? ColourChooser => null;
    public virtual int SnakesBoard => 1;
    protected virtual int BonusRolls => 0;
    public virtual IReadOnlyList<int> PendingDice => Array.Empty<int>();

    /// <summary>Player whose token moves while <see cref="AwaitingMove"/> is true.</summary>
    public virtual int MovingPlayer => CurrentPlayer;
    public bool IsWithdrawn(int player) => _withdrawn.Contains(player);
    protected virtual int ConsecutiveSixes => 0;

    public abstract RaceAction Roll();
    public abstract RaceAction Move(int token);

    /// <summary>Captures the complete game state.</summary>
    public RaceSavedState Save()
    {
        // The withdrawn players are sorted so that the same position always gives the same save,
        // whatever order the players resigned in.
        return new(
            Kind,
            PlayerCount,
            CurrentPlayer,
            Winner,
            DieValue,
            AwaitingMove,
            RollCount,
            Tokens.ToArray(),
            _withdrawn.Order().ToArray(),
            ConsecutiveSixes,
            TeamPlay,
            RollFirst,
            PendingDice,
            CaptureBonus,
            BonusRolls,
            HomeBonus,
            ColourChoice,
            Colours?.ToArray(),
            ColourChooser,
            SnakesBoard,
            BoardRockets,
            ProtectedStacks,
            ColourSixPlays,
            SeatedColours);
    }

    /// <summary>Restores exactly from a non-null, schema-compatible saved state.</summary>
    /// <exception cref="ArgumentException"><paramref name="state"/> has an unsupported Kind or is malformed.</exception>
    public static RaceGame Restore(RaceSavedState state, IRaceDie? die = null) => state.Kind switch
    {
        RaceGameKind.Ludo => new LudoGame(state, die),
        RaceGameKind.Snakes => new SnakesGame(state, die),
        _ => throw new ArgumentException("Unsupported saved race game.", nameof(state))
    };

    /// <summary>Validates a save's position and restores the common mutable fields.</summary>
    protected void RestoreCommon(RaceSavedState state, int tokensPerPlayer, int minProgress, int maxProgress)
    {
        // Rejects the save if any shared field is out of range. With 4 players and 4 tokens each,
        // there must be exactly 16 tokens and every (player, number) pair must differ. At least
        // one player must still be in play, and neither the current player nor the winner may be
        // withdrawn.
        if (state.PlayerCount != PlayerCount || state.CurrentPlayer is < 0 || state.CurrentPlayer >= PlayerCount
            || state.Winner is int invalidWinner && (invalidWinner < 0 || invalidWinner >= PlayerCount)
            || state.DieValue is < 0 or > 6 || state.RollCount < 0
            || state.AwaitingMove && state.DieValue == 0 || state.Tokens.Count != PlayerCount * tokensPerPlayer
            || state.Tokens.Any(t => t.Player < 0 || t.Player >= PlayerCount || t.Number < 0 || t.Number >= tokensPerPlayer
                || t.Progress < minProgress || t.Progress > maxProgress)
            || state.Tokens.Select(t => (t.Player, t.Number)).Distinct().Count() != state.Tokens.Count
            || state.Withdrawn.Any(p => p < 0 || p >= PlayerCount)
            || state.Withdrawn.Distinct().Count() != state.Withdrawn.Count
            || state.Withdrawn.Count >= PlayerCount
            || state.Withdrawn.Contains(state.CurrentPlayer)
            || state.Winner is int winner && state.Withdrawn.Contains(winner))
            throw new ArgumentException("Invalid saved race position.", nameof(state));
        // Fields are assigned only after every check has passed, so a rejected save changes none
        // of them.
        CurrentPlayer = state.CurrentPlayer; Winner = state.Winner; DieValue = state.DieValue;
        AwaitingMove = state.AwaitingMove; RollCount = state.RollCount;
        _withdrawn.UnionWith(state.Withdrawn);
    }

    public virtual bool Resign(int player)
    {
        // Gives false for an out-of-range player, a finished game or a player who has already
        // withdrawn. Add both tests for the player and records them in one step.
        if (player < 0 || player >= PlayerCount || Winner != null || !_withdrawn.Add(player)) return false;
        int[] remaining = Enumerable.Range(0, PlayerCount).Where(p => !_withdrawn.Contains(p)).ToArray();
        // When only one player is left, that player wins. For example, with 3 players where player
        // 0 has already withdrawn and player 1 resigns, player 2 wins. Otherwise, if the current
        // player resigned, the turn passes on.
        if (remaining.Length == 1) { Winner = remaining[0]; CurrentPlayer = remaining[0]; AwaitingMove = false; }
        else if (CurrentPlayer == player) Advance();
        return true;
    }

    protected virtual void Advance()
    {
        AwaitingMove = false;
        // Skips withdrawn seats in a cycle. With 4 players, current player 3 and player 0
        // withdrawn, the turn goes 3→0→1. The loop ends because at least one seat is always
        // active.
        do { CurrentPlayer = (CurrentPlayer + 1) % PlayerCount; } while (_withdrawn.Contains(CurrentPlayer));
    }

    protected int NextDie()
    {
        int value = _die.Roll();
        // A die value outside 1–6 throws here, before any state changes.
        if (value is < 1 or > 6) throw new InvalidOperationException("Die must return a value between 1 and 6.");
        DieValue = value; RollCount++; return value;
    }

    protected int RandomBelow(int bound)
    {
        if (bound is < 1 or > 3) throw new ArgumentOutOfRangeException(nameof(bound));
        int value = _die.Roll();
        if (value is < 1 or > 6) throw new InvalidOperationException("Die must return a value between 1 and 6.");
        RollCount++;
        // Each bound from 1 to 3 divides 6 evenly, so a fair die gives each result equally. With
        // bound 3, faces 1–6 map to 0,1,2,0,1,2. DieValue is left unchanged.
        return (value - 1) % bound;
    }

    /// <summary>
    /// Returns a failed action for the current player with its numeric fields zeroed; only the
    /// error text tells why it failed.
    /// </summary>
    protected RaceAction Reject(string error) => new(false, CurrentPlayer, 0, null, 0, 0, 0, 0, false, false, error);
}
