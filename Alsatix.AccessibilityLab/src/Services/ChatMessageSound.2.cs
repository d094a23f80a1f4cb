/*
 * Plays a chat-message sound through a lazily created GameSoundEffects and ignores Play while an
 * earlier one is pending. A generation counter, bumped by Deactivate, lets an in-flight Play see
 * that it was cancelled after preparation.
 */
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public sealed class ChatMessageSound
{
    private GameSoundEffects _sounds;
    private int _generation;
    private bool _pending;

    public void Activate()
    {
        if (_sounds != null) return;

        _sounds = new GameSoundEffects(GameSound.ChatMessage, Text.cT);
        _sounds.PrepareAsync();
    }

    public void Deactivate()
    {
        _generation++;
        _pending = false;
        _sounds?.Dispose();
        _sounds = null;
    }

    public async void Play()
    {
        var sounds = _sounds;
        if (sounds == null || _pending) return;

        var generation = _generation;
        _pending = true;
        try
        {
            await sounds.PrepareAsync();
            // A Deactivate during the await changes the generation, so this stale call stops
            // without playing.
            if (generation != _generation) return;

            sounds.Enabled = Microsoft.Maui.Storage.Preferences.Default.Get(Text.cT, true);
            sounds.Play(GameSound.ChatMessage);
        }
        catch (System.Exception exception)
        {
            AppFaultLog.a(Text.cb, exception);
        }
        finally
        {
            // Only the current generation clears the flag, since Deactivate has already reset it.
            if (generation == _generation) _pending = false;
        }
    }
}
