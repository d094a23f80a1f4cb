using Alsatix.AccessibilityLab.Platforms.Windows;

namespace Alsatix.AccessibilityLab.Services;

// A source of captured audio that is streamed block by block to whoever listens.
internal abstract class AudioShareSource : IAsyncDisposable
{
    // WAV contract: 48 kHz stereo S16LE, 4 bytes per sample frame.
    internal const int SampleRate = 48_000;
    internal const int Channels = 2;
    internal const int BytesPerFrame = 4;
    internal const int BlockBytes = 19_200; // the 100 ms of one loopback callback

    internal event Action<byte[], int>? Block;
    internal event Action? Ended;

    // Implementations raise Block through here, so the counting lives in one place and a future
    // source cannot ship without it.
    protected void Emit(byte[] pcm, int n)
    {
        Measure(pcm, n);
        Block?.Invoke(pcm, n);
    }

    protected void EndOfStream()
    {
        Ended?.Invoke();
    }

    private long _blocks, _silentBlocks;
    private int _peak; // highest absolute sample so far

    private void Measure(byte[] pcm, int n)
    {
        int peak = 0;
        for (int k = 0; k + 1 < n; k += 2)
        {
            peak = Math.Max(peak, Math.Abs((int)(short)(pcm[k] | (pcm[k + 1] << 8))));
        }

        _peak = Math.Max(_peak, peak);
        _blocks++;
        if (peak < 33) // about 0.1 percent of full scale: a pause, not an app's audio
        {
            _silentBlocks++;
        }

        if (_blocks == 50 || _blocks % 300 == 0) // first log arrives five seconds in, then every thirty seconds
        {
            Log("flow");
        }
    }

    internal void Log(string what)
    {
        DeviceDiagnostics.Record(AppText.AudioShareDiagnosticsSource, what, null, new (string, object?)[]
        {
            (AppText.AudioShareDiagnosticsBlocks, _blocks),
            (AppText.AudioShareDiagnosticsSilentBlocks, _silentBlocks),
            (AppText.AudioShareDiagnosticsPeak, Math.Round(_peak / 32768d, 3)),
        });
    }

    // Completes once the source is ready; a failure propagates as an exception.
    internal abstract Task ReadyAsync();

    public abstract ValueTask DisposeAsync();
}

// What the picker turns the choice into before reading may begin: an opened source, or a denial.
internal sealed record AudioSharePreparation(AudioShareSource? Source, bool Denied);

internal static class AudioShareSources
{
    // What this build can stream: whatever the loopback capture supports on this Windows build.
    internal static bool Supported => ProcessLoopbackCapture.Supported;

    // Opens the loopback capture as the source behind the user's choice.
    internal static Task<AudioSharePreparation> PrepareAsync() =>
        Task.FromResult(new AudioSharePreparation(new ProcessLoopbackCapture(), false));
}
