namespace Alsatix.Presentation.Services;

public sealed record TableVoicePeer(
    Guid PlayerId,
    string Name,
    bool MicrophoneEnabled,
    bool Speaking,
    bool Muted,
    bool IsSpectator = false);

public sealed record TableVoiceState(
    bool Joined,
    bool Connecting,
    bool MicrophoneEnabled,
    string Status,
    IReadOnlyList<TableVoicePeer> Peers,
    bool HasError = false);

/// <summary>
/// Optional in-match audio. JoinAsync must be called only after the player
/// has validated consent on the actual live table. Implementations keep the
/// microphone muted until the player separately enables it.
/// </summary>
public interface ITableVoiceService : IAsyncDisposable
{
    event Action? Changed;
    TableVoiceState State { get; }
    Task JoinAsync(Guid matchId);
    Task SetMicrophoneAsync(bool enabled);
    Task SetPeerMutedAsync(Guid playerId, bool muted);
    Task LeaveAsync();

    /// <summary>
    /// Stops media because a watcher is hidden behind a higher overlay. The
    /// default simply leaves; platform services may override it.
    /// </summary>
    Task SuspendAsync() => LeaveAsync();

    /// <summary>
    /// Switches this same session between the selected table and the player's
    /// private voice/video room. False leaves normal resume behaviour.
    /// </summary>
    Task<bool> UsePrivateSessionAsync(Guid tableId) => Task.FromResult(false);

    /// <summary>
    /// Suppresses remote game audio without revoking voice/video consent. Platform
    /// media services override this; the default does nothing.
    /// </summary>
    Task SetOutputSuppressedAsync(bool suppressed) => Task.CompletedTask;
}
