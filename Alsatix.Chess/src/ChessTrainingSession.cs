/*
 * Runs one match around a ChessGame, a mode and a bot opponent. The session starts inactive, so
 * nothing can be played until Resume is called. Reset, Resign and Suspend bump a generation
 * counter and cancel any running bot search. PlayBotTurnAsync captures that counter and the
 * current game before awaiting the opponent, and discards the reply if either has changed. Dispose
 * only suspends.
 */
namespace Alsatix.Chess;

/// <summary>Tracks one training match against a bot opponent, or between two players.</summary>
public sealed class ChessTrainingSession : IDisposable
{
    private readonly IChessOpponent _opponent;
    private CancellationTokenSource? _search;
    /// <summary>
    /// Incremented by InvalidateSearch; a bot search compares it with the value it captured to tell
    /// whether it is stale.
    /// </summary>
    private long _generation;
    private bool _active;

    public ChessTrainingSession(byte[]? seed = null)
    {
        _opponent = new ChessBot(seed);
        Game = new();
    }

    public ChessGame Game { get; private set; }
    public ChessTrainingMode Mode { get; private set; }
    public bool IsThinking { get; private set; }
    public ChessSide HumanSide => Mode == ChessTrainingMode.HumanBlack ? ChessSide.Black : ChessSide.White;
    /// <summary>
    /// Two-player mode never has a bot turn.
    /// </summary>
    public bool IsBotTurn => Mode != ChessTrainingMode.TwoPlayers && Game.Turn != HumanSide && !Game.Outcome.IsFinished;
    public bool CanPlay => _active && !IsThinking && !IsBotTurn && !Game.Outcome.IsFinished;

    public void Reset(ChessTrainingMode mode)
    {
        if (!Enum.IsDefined(mode)) throw new ArgumentOutOfRangeException(nameof(mode));
        InvalidateSearch();
        Mode = mode;
        Game = new();
    }

    /// <summary>
    /// Refuses with "GameFinished" once the game is over; any other refusal, including an inactive
    /// session or a running search, reports "WaitForBot".
    /// </summary>
    public ChessMoveResult Play(ChessMove move) =>
        CanPlay ? Game.Play(Game.Turn, move) : new(false, Game.Outcome.IsFinished ? "GameFinished" : "WaitForBot");

    public bool ClaimDraw(ChessMove? intended = null) => CanPlay && Game.ClaimDraw(Game.Turn, intended);

    public bool Resign()
    {
        if (!_active || Game.Outcome.IsFinished) return false;
        InvalidateSearch();
        // In two-player mode the side to move resigns, otherwise always the human side.
        return Game.Resign(Mode == ChessTrainingMode.TwoPlayers ? Game.Turn : HumanSide);
    }

    public void Suspend()
    {
        _active = false;
        InvalidateSearch();
    }
    public void Resume() => _active = true;

    private void InvalidateSearch()
    {
        _generation++;
        _search?.Cancel();
        _search = null;
        IsThinking = false;
    }

    /// <summary>Asks the opponent for a move, then applies it only if this match is still current.</summary>
    public async Task<ChessMoveResult?> PlayBotTurnAsync()
    {
        if (!_active || !IsBotTurn || IsThinking) return null;
        // A successful draw claim for the bot ends the turn with an accepted result that carries
        // no ply.
        if (Game.ClaimDraw(Game.Turn)) return new(true);
        long generation = _generation;
        var game = Game;
        using var source = new CancellationTokenSource();
        _search = source;
        IsThinking = true;
        try
        {
            var move = await _opponent.ChooseAsync(game.SearchPosition(), source.Token);
            // After the await, the reply is dropped if the search was cancelled, the session was
            // reset or suspended, the game object was replaced, or the game has already ended.
            if (source.IsCancellationRequested || generation != _generation || !_active || !ReferenceEquals(game, Game) || Game.Outcome.IsFinished)
            {
                return null;
            }
            if (move is null)
            {
                throw new InvalidOperationException("The opponent returned no move in a playable position.");
            }
            var result = Game.Play(Game.Turn, move);
            if (!result.Accepted)
            {
                throw new InvalidOperationException("The opponent returned an illegal move.");
            }
            return result;
        }
        catch (OperationCanceledException) when (source.IsCancellationRequested)
        {
            return null;
        }
        finally
        {
            // Clears the state only while this search is still current, so it cannot clear the
            // flags of a newer search.
            if (generation == _generation)
            {
                IsThinking = false;
                _search = null;
            }
        }
    }

    public void Dispose() => Suspend();
}
