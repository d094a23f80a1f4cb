namespace Alsatix.Presentation.Services;

/// <summary>Native voice recording and playback for voice exchanges.</summary>
public interface IBotVoiceAudio
{
    /// <summary>Indicates whether the platform or its permission allow recording.</summary>
    bool CanRecord { get; }
    /// <summary>Asks for the microphone and records a complete WAV until told to stop.</summary>
    Task<byte[]> RecordAsync(CancellationToken ct);
    /// <summary>Stops the current recording and makes the audio available to the caller.</summary>
    void FinishRecording();
    /// <summary>Plays a PCM 16-bit mono WAV up to its natural end, or cancels playback.</summary>
    Task PlayAsync(byte[] wave, CancellationToken ct);
    /// <summary>Stops either the recording or playback.</summary>
    void Stop();
}
