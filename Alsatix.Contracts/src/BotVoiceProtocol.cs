/*
 * Defines the request and reply shapes for bot transcription and spoken commentary, plus helpers
 * for the WAV audio they carry. Wave wraps raw 16-bit mono PCM in a fixed 44-byte header.
 * ValidInput accepts only input with exactly that header at InputRate, so audio that Wave builds
 * at 16000 Hz passes its header checks.
 */
using System.Buffers.Binary;
using System.Text;
namespace Alsatix.Contracts;
public sealed record BotVoiceCapabilities(bool Available,string ConsentVersion=BotVoiceProtocol.Consent);
public sealed record BotTranscribeRequest(Guid MatchId,string ConsentVersion,string AudioBase64);
public sealed record BotTranscribeResult(string Text,string? Error=null);
public sealed record BotCommentVoiceRequest(Guid MatchId,long Sequence,string ConsentVersion,bool GenerateText=false,bool Speak=true);
public sealed record BotCommentVoiceReply(string? AudioBase64=null,string? Text=null,bool Suppressed=false);
public static class BotVoiceProtocol
{
    public const string Consent="bot-voice-google-v2";
    public const string LegacyConsent="bot-voice-google-v1";
    public const string ConsentHeader="X-Lanromex-Bot-Consent";
    /// <summary>
    /// MaxInputBytes is the 44-byte header plus MaxSeconds of input audio: 12 × 16000 samples × 2
    /// bytes = 384000.
    /// </summary>
    public const int MaxSeconds=12,InputRate=16000,MaxInputBytes=384_044,MaxOutputBytes=1_440_044;
    /// <summary>
    /// Both the current and the legacy consent strings are accepted; any other value, including
    /// null, is rejected.
    /// </summary>
    public static bool AcceptsConsent(string? version)=>version is Consent or LegacyConsent;
    public static byte[] Wave(byte[] pcm,int rate)
    {
        // Odd lengths are rejected because each sample takes two bytes, and only 16000 and 24000
        // Hz are allowed.
        if(pcm.Length%2!=0||rate is not(InputRate or 24_000))throw new ArgumentException("Invalid PCM.");
        var wav=new byte[44+pcm.Length];
        Encoding.ASCII.GetBytes("RIFF").CopyTo(wav);
        // The RIFF size field counts everything after its own first 8 bytes, so it is the total
        // length minus 8.
        BinaryPrimitives.WriteInt32LittleEndian(wav.AsSpan(4),wav.Length-8);
        Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(wav,8);
        BinaryPrimitives.WriteInt32LittleEndian(wav.AsSpan(16),16);
        BinaryPrimitives.WriteInt16LittleEndian(wav.AsSpan(20),1);
        BinaryPrimitives.WriteInt16LittleEndian(wav.AsSpan(22),1);
        BinaryPrimitives.WriteInt32LittleEndian(wav.AsSpan(24),rate);
        BinaryPrimitives.WriteInt32LittleEndian(wav.AsSpan(28),rate*2);
        BinaryPrimitives.WriteInt16LittleEndian(wav.AsSpan(32),2);
        BinaryPrimitives.WriteInt16LittleEndian(wav.AsSpan(34),16);
        Encoding.ASCII.GetBytes("data").CopyTo(wav,36);
        BinaryPrimitives.WriteInt32LittleEndian(wav.AsSpan(40),pcm.Length);
        pcm.CopyTo(wav,44);
        return wav;
    }
    public static bool ValidInput(byte[] wave)
    {
        // The lower bound of 3244 is the header plus 3200 bytes, which is 0.1 s at 16000 Hz.
        // Because the data size must equal the length minus 44, no extra chunks are allowed.
        return wave.Length is >=3_244 and<=MaxInputBytes&&wave.Length%2==0
            &&wave[0..4].SequenceEqual(Encoding.ASCII.GetBytes("RIFF"))
            &&wave[8..16].SequenceEqual(Encoding.ASCII.GetBytes("WAVEfmt "))
            &&BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(4))==wave.Length-8
            &&BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(16))==16
            &&BinaryPrimitives.ReadInt16LittleEndian(wave.AsSpan(20))==1
            &&BinaryPrimitives.ReadInt16LittleEndian(wave.AsSpan(22))==1
            &&BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(24))==InputRate
            &&BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(28))==InputRate*2
            &&BinaryPrimitives.ReadInt16LittleEndian(wave.AsSpan(32))==2
            &&BinaryPrimitives.ReadInt16LittleEndian(wave.AsSpan(34))==16
            &&wave[36..40].SequenceEqual(Encoding.ASCII.GetBytes("data"))
            &&BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(40))==wave.Length-44;
    }
}
public sealed record BotVoiceRequest(Guid RequestId,Guid MatchId,string ConsentVersion,string Text,bool Speak);
