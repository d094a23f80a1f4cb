namespace Alsatix.AccessibilityLab.Services;

/// <summary>The voice channel of a private call.</summary>
public interface IPrivateCallVoice : IAsyncDisposable
{
    bool Joined { get; }
    bool Connecting { get; }
    bool Reconnecting { get; }
    bool MicrophoneEnabled { get; }
    event Action? Changed;
    void AttachToWindow(Window window);
    Task JoinAsync(Guid call);
    Task SetMicrophoneAsync(bool enabled);
    Task SetAudioInterruptedAsync(bool interrupted);
}
