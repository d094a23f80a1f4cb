/*
 * Turns a linear level into a squared gain. Applies that gain in place to interleaved 16-bit
 * little-endian stereo PCM, ramping linearly from the previous gain to the new one so a change
 * does not jump.
 */
namespace Alsatix.AccessibilityLab.Services;

/// <summary>Scales 16-bit stereo PCM by a perceptual gain.</summary>
internal static class AudioShareGain
{
    internal const int Channels = 2;
    internal const int BytesPerFrame = 4;

    /// <summary>Squares a linear level; at or below zero, or NaN, is silence,
    /// and at or above one is unity.</summary>
    internal static double Gain(double level)
    {
        if (level <= 0 || double.IsNaN(level)) return 0;
        return level >= 1 ? 1 : level * level;
    }

    /// <summary>
    /// For example, a device level of 0.5 and 50 percent give 0.25 × 0.25 = 0.0625.
    /// </summary>
    internal static double Gain(double device, int percent)
        => Gain(device) * Gain(percent / 100d);

    /// <summary>Ramps from one gain to the other across the block's frames.
    /// Nothing is touched while both are at unity.</summary>
    internal static void Adjust(byte[] buffer, int length, double from, double to)
    {
        if (from >= 0.9999 && to >= 0.9999) return;
        // A trailing partial frame is left unchanged.
        var frames = Math.Min(length, buffer.Length) / BytesPerFrame;
        if (frames <= 0) return;
        // The gain steps before each frame, so the last frame gets exactly the target; going from
        // 1 to 0.5 over 4 frames gives 0.875, 0.75, 0.625, 0.5.
        var step = (to - from) / frames;
        var gain = from;
        for (var frame = 0; frame < frames; frame++)
        {
            gain += step;
            for (var channel = 0; channel < Channels; channel++)
            {
                var offset = frame * BytesPerFrame + channel * 2;
                var sample = (int)Math.Round((short)(buffer[offset] | buffer[offset + 1] << 8) * gain);
                // Gain never returns more than one, so the clamp only acts when Adjust is given a
                // larger gain directly.
                sample = Math.Clamp(sample, short.MinValue, short.MaxValue);
                buffer[offset] = (byte)sample;
                buffer[offset + 1] = (byte)(sample >> 8);
            }
        }
    }
}
