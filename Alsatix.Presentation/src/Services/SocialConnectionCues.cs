/*
 * Remembers the last state seen, whether a connection ever succeeded, and whether one has been
 * lost since, and maps each state change to zero, one or two sounds. For example, the sequence
 * Connected, Reconnecting, Connecting, Connected yields nothing, then disconnect plus
 * reconnecting, then reconnecting, then reconnected.
 */
namespace Alsatix.Presentation.Services;

using Alsatix.Client;

/// <summary>
/// Turns a social session's connection stream into sound cues: a cue accompanies a change of
/// state, never the state itself, and no cue fires before the first successful connection.
/// </summary>
/// <remarks>
/// Counts a connection that follows a drop as the recovery.
/// </remarks>
public sealed class SocialConnectionCues
{
    private SessionConnectionState? _previous;
    private bool _connected;
    private bool _lost;

    /// <summary>Discards the cue state so the next connection is a first connection and is silent.</summary>
    public void Reset()
    {
        _previous = null;
        _connected = _lost = false;
    }

    /// <summary>The cue for a state, or none when the state did not change.</summary>
    public GameSound[] Observe(SessionConnectionState state)
    {
        // Repeated states are silent; after Reset, _previous is null, so any first state passes
        // this check.
        if (_previous == state) return [];
        _previous = state;

        if (state == SessionConnectionState.Connected)
        {
            var recovered = _lost;
            _lost = false;
            _connected = true;
            return recovered ? [GameSound.SocialReconnected] : [];
        }

        // Never connected means there is nothing to have lost: being away is silence, not trouble.
        if (!_connected) return [];

        // True only for the first non-connected state since the last connection.
        var firstDrop = !_lost;
        _lost = true;

        if (state is not (SessionConnectionState.Reconnecting or SessionConnectionState.Connecting))
        {
            // Any other non-connected state cues the disconnect once and stays silent on later
            // ones.
            return firstDrop ? [GameSound.SocialDisconnected] : [];
        }

        // The first drop also cues the disconnect; later ones cue only the reconnecting.
        return firstDrop
            ? [GameSound.SocialDisconnected, GameSound.SocialReconnecting]
            : [GameSound.SocialReconnecting];
    }
}
