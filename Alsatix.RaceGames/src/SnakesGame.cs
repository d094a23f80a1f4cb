/*
 * Runs a snakes-and-ladders race on a 100-square board, with one token per player stored as a
 * square number in an array indexed by player. Each roll moves the current player's token without
 * any token choice. A roll that would pass 100 leaves the token in place; otherwise the landing
 * square is looked up in the jump table for the chosen board, which moves the token up or down.
 * Landing exactly on 100 wins, and any other result passes the turn.
 */
namespace Alsatix.RaceGames;

using System.Collections.ObjectModel;

public sealed class SnakesGame : RaceGame
{
    readonly int[] _positions;
    readonly int _board;

    static readonly IReadOnlyDictionary<int, int> OriginalJumps =
        new ReadOnlyDictionary<int, int>(new Dictionary<int, int>
        {
            [3] = 22, [8] = 30, [20] = 41, [28] = 55, [50] = 67, [71] = 92,
            [17] = 7, [36] = 16, [48] = 26, [62] = 43, [88] = 66, [97] = 78
        });

    static readonly IReadOnlyDictionary<int, int> BusyJumps =
        new ReadOnlyDictionary<int, int>(new Dictionary<int, int>
        {
            [3] = 22, [8] = 30, [20] = 41, [28] = 55, [50] = 67, [71] = 92,
            [17] = 7, [36] = 16, [48] = 26, [62] = 43, [88] = 66, [97] = 78,
            [64] = 45, [73] = 53, [79] = 58, [84] = 61, [94] = 74
        });

    /// <summary>
    /// Identical to BusyJumps except that 81→60 replaces 84→61.
    /// </summary>
    static readonly IReadOnlyDictionary<int, int> ClearJumps =
        new ReadOnlyDictionary<int, int>(new Dictionary<int, int>
        {
            [3] = 22, [8] = 30, [20] = 41, [28] = 55, [50] = 67, [71] = 92,
            [17] = 7, [36] = 16, [48] = 26, [62] = 43, [88] = 66, [97] = 78,
            [64] = 45, [73] = 53, [79] = 58, [81] = 60, [94] = 74
        });

    /// <summary>
    /// ClearJumps minus the 81 entry, leaving 16 jumps.
    /// </summary>
    static readonly IReadOnlyDictionary<int, int> GentlerJumps =
        new ReadOnlyDictionary<int, int>(ClearJumps.Where(jump => jump.Key != 81)
            .ToDictionary(jump => jump.Key, jump => jump.Value));

    /// <summary>
    /// Always the board 1 table, whatever board a game uses; BoardJumps gives the per-game table.
    /// </summary>
    public static IReadOnlyDictionary<int, int> Jumps { get; } = OriginalJumps;

    public static IReadOnlyDictionary<int, int> JumpsFor(int board) => board switch
    {
        1 => OriginalJumps,
        2 => BusyJumps,
        3 => ClearJumps,
        4 => GentlerJumps,
        _ => throw new ArgumentOutOfRangeException(nameof(board))
    };

    /// <summary>
    /// JumpsFor is called only to throw for boards outside 1–4. Positions start at 0, off the
    /// board, so a first roll of 3 lands on 3 and jumps to 22.
    /// </summary>
    public SnakesGame(int playerCount = 2, IRaceDie? die = null, int board = 1) : base(playerCount, die) { JumpsFor(board); _board = board; _positions = new int[playerCount]; }

    internal SnakesGame(RaceSavedState state, IRaceDie die) : this(state.PlayerCount, die, state.SnakesBoard) {
        RestoreCommon(state, 1, 0, 100);
        // A snakes position must carry none of the turn, bonus or colour state used by other race
        // games.
        if (state.AwaitingMove || state.ConsecutiveSixes != 0 || state.CaptureBonus || state.BonusRolls != 0 ||
            state.HomeBonus || state.ColourChoice || state.Colours is not null || state.ColourChooser is not null)
            throw new ArgumentException("Invalid saved snakes position.", nameof(state));
        // Each token's Player is used directly as the array index, so a later duplicate overwrites
        // an earlier one.
        foreach (var token in state.Tokens) _positions[token.Player] = token.Progress;
    }

    public override RaceGameKind Kind => RaceGameKind.Snakes;
    public override int SnakesBoard => _board;
    public IReadOnlyDictionary<int, int> BoardJumps => JumpsFor(_board);

    public override IReadOnlyList<RaceToken> Tokens => _positions
        .Select((position, player) => new RaceToken(player, 0, position))
        .ToArray();

    public override IReadOnlyList<int> LegalTokens => Array.Empty<int>();

    public override RaceAction Roll()
    {
        return RollCore(null);
    }

    public RaceAction GoldenRoll(int value)
    {
        return RollCore(value);
    }

    private RaceAction RollCore(int? goldenDie)
    {
        if (goldenDie is < 1 or > 6) return Reject("رقم النرد غير صالح.");
        if (Winner is not null) return Reject("انتهت المباراة.");
        // The die is drawn even for a golden roll, which then overrides both the roll and
        // DieValue.
        int player = CurrentPlayer, roll = NextDie();
        if (goldenDie is int golden) { roll = golden; DieValue = golden; }
        int before = _positions[player], landed = before + roll;
        // From 97, a roll of 5 gives 102, so the token stays on 97 and the snake on 97 is not
        // applied.
        bool blocked = landed > 100; if (blocked) landed = before;
        int after = !blocked && BoardJumps.TryGetValue(landed, out var jumped) ? jumped : landed;
        _positions[player] = after;
        // The winner keeps the turn because Advance is skipped.
        if (after == 100) Winner = player; else Advance();
        return new RaceAction(true, player, roll, 0, before, landed, after, 0, false, blocked);
    }

    public override RaceAction Move(int token) => Reject("تتحرك القطعة تلقائياً عند رمي النرد.");

    public static (int Row, int Column) Cell(int square)
    {
        if (square is < 1 or > 100) throw new ArgumentOutOfRangeException(nameof(square));
        int zeroBased = square - 1, fromBottom = zeroBased / 10, column = zeroBased % 10;
        // Rows alternate direction. Square 11 gives zeroBased 10, fromBottom 1, column 0, reversed
        // to column 9, so the result is (8, 9).
        return (9 - fromBottom, fromBottom % 2 == 0 ? column : 9 - column);
    }
}
