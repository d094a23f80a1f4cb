/*
 * Turns a stream of session connection states into cue sounds by remembering the last state seen,
 * whether a connection was ever made, and whether it is currently lost. For example, Connected,
 * Reconnecting, Offline, Connected yields no sound, then Disconnected plus Reconnecting, then
 * Reconnecting, then Reconnected.
 */
using Alsatix.Client;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Converts observed session changes into transient social cues.
/// </summary>
public sealed class SocialConnectionCues
{
    private SessionConnectionState? _previous;
    private bool _connected;
    private bool _lost;

    public void Reset()
    {
        _previous = null;
        _connected = _lost = false;
    }

    public GameSound[] Observe(SessionConnectionState state)
    {
        if (_previous == state) return [];
        _previous = state;
        if (state == SessionConnectionState.Connected) {
            var reconnected = _lost;
            _lost = false;
            _connected = true;
            return reconnected ? [GameSound.SocialReconnected] : [];
        }
        // Losses before the first connection produce no cue.
        if (!_connected) return [];
        var firstLoss = !_lost;
        _lost = true;
        var reconnecting = state is SessionConnectionState.Reconnecting or SessionConnectionState.Offline;
        if (!reconnecting) return firstLoss ? [GameSound.SocialDisconnected] : [];
        return firstLoss ? [GameSound.SocialDisconnected, GameSound.SocialReconnecting] : [GameSound.SocialReconnecting];
    }
}
