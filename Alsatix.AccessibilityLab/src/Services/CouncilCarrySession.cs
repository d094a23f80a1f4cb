using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>
/// One council room being carried on from behind another page: the lobby stepped
/// away from, the voice channel minimised with it. Only one room is current at a
/// time; a room that becomes current releases and stops the one before it.
/// </summary>
internal sealed class CouncilCarrySession
{
    internal static CouncilCarrySession Current { get; private set; }

    internal static event Action Changed;

    private readonly Guid roomId;
    private readonly Func<Task> returnToRoom;
    private readonly Func<Task> microphone;
    private readonly Func<Task> reconnect;
    private readonly Func<Task> stop;

    private CancellationTokenSource _duck;

    public CouncilCarrySession(Guid roomId, Func<Task> returnToRoom, Func<Task> microphone, Func<Task> reconnect,
        Func<Task> stop)
    {
        this.roomId = roomId;
        this.returnToRoom = returnToRoom;
        this.microphone = microphone;
        this.reconnect = reconnect;
        this.stop = stop;
        Name = L.LoungeDisplay_Title;
    }

    internal Guid RoomId => roomId;

    internal string Name { get; private set; }

    /// <summary>Still connected, so still worth coming back to.</summary>
    internal bool Present { get; private set; }

    /// <summary>True when the voice buttons can offer the player their own microphone,
    /// false when there is none to offer.</summary>
    internal bool CanSpeak { get; private set; }

    internal CouncilVoiceService Voice { get; private set; }

    /// <summary>Makes this room the current one, releasing and stopping whichever room
    /// was current before.</summary>
    internal async Task MakeCurrentAsync()
    {
        if (ReferenceEquals(Current, this))
            return;

        if (Current is { } previous)
        {
            previous.Release();
            await previous.StopAsync();
        }

        Current = this;
        Changed?.Invoke();
    }

    /// <summary>Records the room's state and lets the background music know whether the
    /// room can be heard.</summary>
    internal void Update(string name, bool present, bool canSpeak, CouncilVoiceService voice)
    {
        Name = name;
        Present = present;
        CanSpeak = canSpeak;
        Voice = voice;
        BackgroundMusicSession.SetCouncilMusicGuard(this, present && voice is { Joined: true, ListeningMuted: false });

        if (ReferenceEquals(Current, this))
            Changed?.Invoke();
    }

    private Task StopAsync() => stop();

    internal Task ReturnToRoomAsync()
    {
        return Present ? returnToRoom() : Task.CompletedTask;
    }

    internal Task MicrophoneAsync()
    {
        return Present && (CanSpeak || Voice?.MicrophoneEnabled == true) ? microphone() : Task.CompletedTask;
    }

    /// <summary>Toggles listening while the voice channel is joined or reconnecting, and
    /// reconnects otherwise.</summary>
    internal async Task ToggleListeningAsync()
    {
        if (!Present)
            return;

        if (Voice is { Joined: true } or { Reconnecting: true })
        {
            await Voice.SetListeningMutedAsync(!Voice.ListeningMuted);
            return;
        }

        await reconnect();
    }

    internal void Release()
    {
        _duck?.Cancel();
        _duck = null;

        Present = false;
        BackgroundMusicSession.SetCouncilMusicGuard(this, false);

        if (ReferenceEquals(Current, this))
        {
            Current = null;
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Melts the room's own playback away behind whatever cue is about to be heard,
    /// then brings it back once that cue is done with the speaker.
    /// </summary>
    internal async Task DuckAsync(TimeSpan duration)
    {
        if (!Present || Voice is not { Joined: true } voice)
            return;

        _duck?.Cancel();
        CancellationTokenSource duck = _duck = new();
        try
        {
            await voice.GainAsync(0.22);
            await Task.Delay(duration, duck.Token);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) { AppFaultLog.Record(AppFaultSource.CouncilBackground, ex); }
        finally
        {
            if (ReferenceEquals(_duck, duck))
            {
                _duck = null;
                try { await voice.GainAsync(1d); }
                catch (Exception ex) { AppFaultLog.Record(AppFaultSource.CouncilBackground, ex); }
            }
            duck.Dispose();
        }
    }
}
