using Alsatix.Contracts;

namespace Alsatix.Client;

public interface IBotVoiceClient
{
    // Probe the server for voice availability. Never throws for a configured
    // backend - a transport failure surfaces in the returned capabilities'
    // Reason so the bot degrades to replying in text.
    Task<BotVoiceCapabilities> Capabilities(CancellationToken ct);

    // Transcribe inbound user speech. Only called when the server reports STT
    // available.
    Task<BotTranscribeResult> Transcribe(BotTranscribeRequest request, CancellationToken ct);

    // Ask the server to continue a channel conversation and synthesise the
    // assistant's reply. Speech is null when only a text reply could be produced
    // (TTS unavailable, or the assistant returned a reasoning/diagnostic turn
    // whose spoken form isn't guaranteed) - the bot then sends the text.
    Task<BotVoiceReply> Reply(BotVoiceRequest request, CancellationToken ct);
}
