/*
 * Checks a RIFF/WAVE byte array chunk by chunk and requires exactly one fmt chunk describing 16
 * kHz, mono, 16-bit PCM and exactly one data chunk. It then rewraps the samples through
 * BotVoiceProtocol.Wave, cut to maxSeconds. Any failure throws InvalidDataException with a
 * localized message.
 */
using System.Buffers.Binary;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Validates a completed local recording and returns it as a bounded 16 kHz mono PCM wave.</summary>
public static class RecordedVoiceWave
{
    public static byte[] Normalize(byte[] wave, int maxSeconds)
    {
        if (maxSeconds is < 1 or > 30) throw new ArgumentOutOfRangeException(nameof(maxSeconds));
        // At 16000 samples per second and 2 bytes each, audio takes 32000 bytes per second, so 10
        // seconds allows 320000 data bytes. The whole file may exceed that by up to 64 KiB of
        // headers and other chunks.
        var maxDataLength = 32000 * maxSeconds;
        // Platform saves can add LIST/JUNK/metadata chunks around the mandatory fmt/data chunks.
        if (wave.Length < 44 || wave.Length > maxDataLength + 64 * 1024
            || !wave.AsSpan(0, 4).SequenceEqual("RIFF"u8) || !wave.AsSpan(8, 4).SequenceEqual("WAVE"u8)
            || BinaryPrimitives.ReadUInt32LittleEndian(wave.AsSpan(4)) != wave.Length - 8)
            throw new InvalidDataException(AppText.RecordedVoiceFormat);
        var format = false;
        var data = ReadOnlySpan<byte>.Empty;
        // Validate chunk boundaries even after finding data, so no trailing chunk escapes inspection.
        for (var offset = 12; offset < wave.Length;)
        {
            if (wave.Length - offset < 8) throw new InvalidDataException(AppText.RecordedVoiceIncomplete);
            var length = BinaryPrimitives.ReadUInt32LittleEndian(wave.AsSpan(offset + 4));
            // The size is compared as unsigned against the bytes left after the 8-byte chunk
            // header, so a huge declared length is rejected before the int cast below.
            if (length > wave.Length - offset - 8u) throw new InvalidDataException(AppText.RecordedVoiceCorrupt);
            var payload = wave.AsSpan(offset + 8, (int)length);
            if (wave.AsSpan(offset, 4).SequenceEqual("fmt "u8))
            {
                if (format || payload.Length < 16)
                    throw new InvalidDataException(AppText.RecordedVoiceFormat);
                var audio = BinaryPrimitives.ReadUInt16LittleEndian(payload);
                // WAVE_FORMAT_EXTENSIBLE (0xFFFE) counts as PCM only when cbSize is at least 22,
                // valid bits are 16 and the subformat GUID is PCM.
                var extensible = audio == 0xFFFE && payload.Length >= 40
                    && BinaryPrimitives.ReadUInt16LittleEndian(payload[16..]) >= 22
                    && BinaryPrimitives.ReadUInt16LittleEndian(payload[18..]) == 16
                    && new Guid(payload.Slice(24, 16)) == new Guid(BotSpeechFrames.KsDataFormatSubtypePcm);
                if ((audio != 1 && !extensible)
                    || BinaryPrimitives.ReadUInt16LittleEndian(payload[2..]) != 1
                    || BinaryPrimitives.ReadUInt32LittleEndian(payload[4..]) != 16000
                    || BinaryPrimitives.ReadUInt32LittleEndian(payload[8..]) != 32000
                    || BinaryPrimitives.ReadUInt16LittleEndian(payload[12..]) != 2
                    || BinaryPrimitives.ReadUInt16LittleEndian(payload[14..]) != 16)
                    throw new InvalidDataException(AppText.RecordedVoiceFormat);
                format = true;
            }
            else if (wave.AsSpan(offset, 4).SequenceEqual("data"u8))
            {
                // Data must be at least 3200 bytes, a tenth of a second, and a whole number of
                // 2-byte samples.
                if (!data.IsEmpty || payload.Length < 3200 || payload.Length % 2 != 0)
                    throw new InvalidDataException(AppText.RecordedVoiceIncomplete);
                data = payload;
            }
            // RIFF pads odd-length chunks with one byte, so a 5-byte chunk advances offset by 14.
            // A missing final pad byte pushes offset past the end and fails.
            offset += 8 + (int)length + ((int)length & 1);
            if (offset > wave.Length) throw new InvalidDataException(AppText.RecordedVoiceIncomplete);
        }
        if (!format || data.IsEmpty) throw new InvalidDataException(AppText.RecordedVoiceIncomplete);
        // Both the data length and the limit are even, so trimming never splits a sample.
        return BotVoiceProtocol.Wave(data[..Math.Min(data.Length, maxDataLength)].ToArray(), 16000);
    }
}
