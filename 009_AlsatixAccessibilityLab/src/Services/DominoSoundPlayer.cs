using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public sealed class DominoSoundPlayer : IDisposable
{
    public async Task PlayAsync(DominoPlaybackStep step, CancellationToken cancellation)
    {
        cancellation.ThrowIfCancellationRequested();
        Sounds.Play(step.Cue switch
        {
            DominoCue.Choose => GameSound.Cursor,
            DominoCue.Place => GameSound.PieceTurnUp,
            DominoCue.Draw => GameSound.CardTurnUp,
            DominoCue.Turn => GameSound.TurnChange,
            DominoCue.Double => GameSound.DominoDouble,
            DominoCue.Win => GameSound.Victory,
            DominoCue.Lose => GameSound.TeamLost,
            DominoCue.BlockedWin => GameSound.NextSuggested,
            DominoCue.Block => GameSound.Blocked,
            DominoCue.Pass => GameSound.PieceSlide,
            _ => GameSound.PieceUnplace,
        }, () => !cancellation.IsCancellationRequested);
        await Task.Delay(step.Milliseconds, cancellation);
    }

    public GameSoundEffects Sounds { get; } = new(
        [GameSound.PieceTurnUp, GameSound.CardTurnUp, GameSound.Cursor, GameSound.TurnChange,
        GameSound.PieceSlide, GameSound.PieceUnplace, GameSound.VoteFlip, GameSound.DominoDouble,
        GameSound.NextSuggested, GameSound.Victory, GameSound.TeamLost, GameSound.Blocked],
        "domino");

    public void Dispose() => Sounds.Dispose();
}
