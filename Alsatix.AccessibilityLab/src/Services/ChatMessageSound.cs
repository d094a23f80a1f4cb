/*
 * Activate creates the cue and starts preparing it only once, Play waits for preparation and then
 * plays, and Deactivate disposes it. _generation rises on every Deactivate, so a Play that resumes
 * afterwards returns without playing and leaves _pending alone. _pending drops sends that arrive
 * while a play is still in flight.
 */
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// Plays the short confirmation for a sent chat message. Loaded lazily; a failed or disabled cue plays
/// nothing, and it follows the chat-sound preference.
/// </summary>
public sealed class ChatMessageSound
{
    private GameSoundEffects? _sounds;
    private int _generation;
    private bool _pending;

    public void Activate()
    {
        if (_sounds is not null) return;
        _sounds = new GameSoundEffects([GameSound.ChatMessage], afa.dav.BS());
        // Preparation is started without waiting here; Play awaits PrepareAsync itself before
        // playing.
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
        if (sounds is null || _pending) return;
        var generation = _generation;
        _pending = true;
        try
        {
            await sounds.PrepareAsync();
            // Deactivate ran during the wait, so this cue belongs to a disposed set and must not
            // play.
            if (generation != _generation) return;
            // The preference is read at each play, so a change applies to the next send without
            // reactivating.
            sounds.Enabled = global::Microsoft.Maui.Storage.Preferences.Default.Get(afa.dav.BS(), true);
            sounds.Play(GameSound.ChatMessage);
        }
        catch (Exception e) { AppFaultLog.Record(afa.dav.Qh(), e); }
        finally { if (generation == _generation) _pending = false; }
    }
}
