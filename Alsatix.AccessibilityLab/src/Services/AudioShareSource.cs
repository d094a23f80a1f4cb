/*
 * Base for sources that push blocks of 16-bit stereo PCM. Each block is measured for diagnostics,
 * scaled by the share level and device volume, then raised to Block subscribers. Derived sources
 * call Emit from their capture loop and OnEnded when capture stops; with forwards false, a block
 * is only measured. Report writes running totals plus one window of peak and RMS loudness, then
 * resets that window. AudioShareSources hands out the process loopback capture as the only source.
 */
using System.Collections.Generic;
using Alsatix.AccessibilityLab.Platforms.Windows;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Continuous shared audio, delivered as blocks of 16-bit PCM.</summary>
internal abstract class AudioShareSource : IAsyncDisposable
{
    /// <summary>48 kHz stereo 16-bit.</summary>
    internal const int SampleRate = 48_000;

    internal const int Channels = 2;
    internal const int BytesPerFrame = 4;
    /// <summary>
    /// 48000 × 2 channels × 2 bytes / 10 = 19200 bytes, one tenth of a second.
    /// </summary>
    internal const int BlockBytes = 48_000 * 2 * 2 / 10; // 100 ms = 4800 frames

    long _blocks, _silentBlocks;
    int _peak, _windowPeak;
    /// <summary>
    /// A _gain below zero means no block has been scaled yet.
    /// </summary>
    double _gain = -1, _deviceVolume = 1, _windowSquares;
    long _windowSamples, _volumeReadAt = long.MinValue;
    bool _volumeFailed;

    internal event Action<byte[], int>? Block;
    internal event Action? Ended;

    internal abstract Task StartAsync();

    public abstract ValueTask DisposeAsync();

    protected void Emit(byte[] buffer, int length, bool forwards = true)
    {
        // Measuring first records the signal before the share level and volume reduce it.
        Measure(buffer, length);
        if (!forwards) return;
        Gain(buffer, length);
        Block?.Invoke(buffer, length);
    }

    /// <summary>Applies the share level and the device volume to a block,
    /// ramping from the previous gain. The device volume is re-read at most
    /// every 100 ms.</summary>
    protected void Gain(byte[] buffer, int length)
    {
        var time = Environment.TickCount64;
        if (_volumeReadAt == long.MinValue || time - _volumeReadAt >= 100)
        {
            _volumeReadAt = time;
            // A null reading counts as full volume, so only the share level scales the block.
            try { _deviceVolume = AudioShareLevel.DeviceVolume() ?? 1; }
            catch (Exception ex)
            {
                _deviceVolume = 1;
                // The warning is written once per source, and later failures silently use full
                // volume.
                if (!_volumeFailed) { _volumeFailed = true; AppFaultLog.Warn(afa.dav.BE(), ex); }
            }
        }
        var gain = AudioShareLevel.Gain(_deviceVolume, AudioShareLevel.Percent);
        // The first block starts at its own gain and is not ramped up from zero.
        var before = _gain < 0 ? gain : _gain;
        _gain = gain;
        AudioShareGain.Adjust(buffer, length, before, gain);
    }

    /// <summary>Tracks the peak and loudness of every block before any gain,
    /// counts near-silent blocks, and reports halfway through the first
    /// interval and then every ReportEvery blocks.</summary>
    void Measure(byte[] buffer, int length)
    {
        var peak = 0;
        double squares = 0;
        for (var i = 0; i + 1 < length; i += 2)
        {
            // Reads every 16-bit sample of both channels; an odd trailing byte is skipped.
            int sample = (short)(buffer[i] | buffer[i + 1] << 8);
            var magnitude = Math.Abs(sample);
            peak = Math.Max(peak, magnitude);
            squares += sample * (double)sample;
        }
        _peak = Math.Max(_peak, peak);
        _windowPeak = Math.Max(_windowPeak, peak);
        _blocks++;
        _windowSquares += squares;
        _windowSamples += length / 2;

        // A peak below 33 is about -60 dBFS, since 20 × log10(33 / 32768) ≈ -59.9.
        if (peak < 33) _silentBlocks++;
        // With the default ReportEvery of 100 and 100 ms blocks, reports come at block 50 (five
        // seconds) and then every 100 blocks (ten seconds).
        if (_blocks == ReportEvery / 2 || _blocks % ReportEvery == 0)
            Report(afa.dav.Be());
    }

    /// <summary>Writes the totals and the current window unconditionally,
    /// then starts a new window.</summary>
    internal void Report(string operation)
    {
        // RMS of the window as a fraction of full scale; for example, a constant sample of 3277
        // gives about 0.1, reported as -20 dB.
        var loudness = _windowSamples > 0
            ? Math.Sqrt(_windowSquares / _windowSamples) / 32768d
            : 0;
        // A silent or empty window reports -120 dB instead of negative infinity, and Max(_gain, 0)
        // shows 0 before any block has been scaled.
        List<(string, object?)> fields = [
            (afa.dav.BF(), _blocks),
            (afa.dav.Bf(), _silentBlocks),
            (afa.dav.BG(), Math.Round(_peak / 32768d, 3)),
            (afa.dav.Bg(), Math.Round(_windowPeak / 32768d, 3)),
            (afa.dav.BH(), loudness > 0 ? Math.Round(20 * Math.Log10(loudness), 1) : -120.0),
            (afa.dav.Bh(), $"{AudioShareLevel.Percent}{afa.dav.BI()}{Math.Round(_deviceVolume, 2)}{afa.dav.BI()}{Math.Round(Math.Max(_gain, 0), 3)}"),
        ];
        fields.AddRange(Extra());
        DeviceDiagnostics.Write(afa.dav.Bi(), operation, null, [.. fields]);
        // Block count, silent count and overall peak carry on, and only the window values restart.
        _windowPeak = 0;
        _windowSquares = _windowSamples = 0;
    }

    protected virtual int ReportEvery => 100;

    /// <summary>Fields a derived source adds to its own report, inside the same
    /// record.</summary>
    protected virtual IEnumerable<(string Name, object? Value)> Extra() => [];

    protected void OnEnded()
        => Ended?.Invoke();

    protected long Blocks => _blocks;
}

/// <summary>The result of opening a source.</summary>
internal sealed record AudioSharePreparation(AudioShareSource? Source, bool Denied);

internal static class AudioShareSources
{
    internal static bool Supported => ProcessLoopbackCapture.Supported;

    /// <summary>
    /// The capture is returned unstarted and is never marked denied, so StartAsync must still be
    /// called on it.
    /// </summary>
    internal static Task<AudioSharePreparation> PrepareAsync()
        => Task.FromResult(new AudioSharePreparation(new ProcessLoopbackCapture(), false));
}
