/*
 * Records for a voice room: the caller's connection id, the peers present, the ICE servers used to
 * connect, and signals addressed by connection id.
 */
namespace Alsatix.Contracts;

/// <summary>
/// Leaving out the optional flags gives a peer that can publish and is not a spectator.
/// </summary>
public sealed record VoicePeer(
    string ConnectionId,
    Guid PlayerId,
    string Name,
    bool MicrophoneEnabled,
    bool CanPublish = true,
    bool IsSpectator = false);

public sealed record VoiceIceServer(
    string[] Urls,
    string? Username = null,
    string? Credential = null);

public sealed record VoiceRoom(
    string ConnectionId,
    VoicePeer[] Peers,
    VoiceIceServer[] IceServers);

public sealed record VoiceSignal(
    string ConnectionId,
    string Kind,
    string Payload);
