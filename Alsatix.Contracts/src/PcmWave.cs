/*
 * Checks that a byte array is a mono 16-bit PCM WAVE file at a given sample rate, with a fixed
 * 44-byte header directly followed by the data chunk. Each header field is read little-endian at
 * its fixed offset and compared with expected constants or with sizes derived from the array
 * length.
 */
using System;
using System.Buffers.Binary;

namespace Alsatix.Contracts;

public static class PcmWave
{
    /// <summary>
    /// The byte rate must equal rate * 2 because one channel of two-byte samples is required, so
    /// 16000 Hz needs 32000. The data size must equal Length - 44, so any extra chunk before "data"
    /// fails.
    /// </summary>
    public static bool Valid(byte[] wave, int rate, int maximum) => wave.Length >= 3244 && wave.Length <= maximum
        && wave.Length % 2 == 0
        && wave.AsSpan(0, 4).SequenceEqual("RIFF"u8) && wave.AsSpan(8, 8).SequenceEqual("WAVEfmt "u8)
        && BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(4)) == wave.Length - 8
        && BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(16)) == 16
        && BinaryPrimitives.ReadInt16LittleEndian(wave.AsSpan(20)) == 1
        && BinaryPrimitives.ReadInt16LittleEndian(wave.AsSpan(22)) == 1
        && BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(24)) == rate
        && BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(28)) == rate * 2
        && BinaryPrimitives.ReadInt16LittleEndian(wave.AsSpan(32)) == 2
        && BinaryPrimitives.ReadInt16LittleEndian(wave.AsSpan(34)) == 16
        && wave.AsSpan(36, 4).SequenceEqual("data"u8)
        && BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(40)) == wave.Length - 44;
}
