/*
 * Plays the sound for a playback step's cue, then waits the step's length in milliseconds before
 * returning, so awaiting steps one after another paces them. The sound set is created once with
 * the domino sounds, and disposing the player disposes it.
 */
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public sealed class DominoSoundPlayer : IDisposable
{
    public async Task PlayAsync(DominoPlaybackStep step, CancellationToken cancellation)
    {
        cancellation.ThrowIfCancellationRequested();
        // Any unmapped cue falls back to the finish sound. The predicate passed along turns false
        // once the token is cancelled.
        Sounds.Play(step.Cue switch
        {
            DominoCue.Deal => GameSound.DominoDeal,
            DominoCue.Play => GameSound.DominoPlay,
            DominoCue.Draw => GameSound.DominoDraw,
            DominoCue.Turn => GameSound.Turn,
            DominoCue.OwnTurn => GameSound.OwnTurn,
            DominoCue.Win => GameSound.Win,
            DominoCue.Lose => GameSound.DominoLose,
            DominoCue.Tie => GameSound.DominoTie,
            DominoCue.LastTile => GameSound.DominoLastTile,
            DominoCue.Pass => GameSound.DominoPass,
            _ => GameSound.CueFinish,
        }, () => !cancellation.IsCancellationRequested);
        // Cancelling during the wait throws instead of letting the step finish its pause.
        await Task.Delay(step.Milliseconds, cancellation);
    }

    public GameSoundEffects Sounds { get; } = new(
        [GameSound.DominoDeal, GameSound.DominoPlay, GameSound.DominoDraw, GameSound.Turn,
        GameSound.OwnTurn, GameSound.Win, GameSound.DominoLose, GameSound.DominoTie,
        GameSound.DominoLastTile, GameSound.DominoPass, GameSound.DominoSelect, GameSound.CueFinish],
        "domino");

    public void Dispose() => Sounds.Dispose();
}
