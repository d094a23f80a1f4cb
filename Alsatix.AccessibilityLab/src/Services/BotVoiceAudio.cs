/*
 * Records short spoken clips from the microphone and plays voice clips back. It coordinates with a
 * shared microphone route, an injected callback that suppresses table audio, and an optional
 * active voice call. RecordAsync acquires the route, which starts CaptureAsync through a callback,
 * and returns normalized 16 kHz mono 16-bit wave bytes. PlayAsync checks a wave, writes it to a
 * cache file and plays it for its computed length. The static _active field lets Interrupt stop
 * whichever instance is busy, and YieldMicrophoneAsync lets the route take the microphone back;
 * both operations undo suppression and release the route in finally blocks.
 */
using System.Diagnostics;
using Microsoft.Maui.ApplicationModel;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

public sealed class BotVoiceAudio (Func<bool, Task> suppressTable, int maxSeconds = 12) : IBotVoiceAudio
{
    /// <summary>
    /// Last instance to start recording or playback. Each instance clears it only if it still
    /// points at itself, so a newer instance's entry survives.
    /// </summary>
    static BotVoiceAudio _active;
    readonly Func<bool, Task> _suppressTable = suppressTable;
    readonly int _maxSeconds = maxSeconds;
    CancellationTokenSource _capture, _playback;
    Task<byte[]> _captureTask;
    TaskCompletionSource _playbackStopped;
    /// <summary>
    /// Set by FinishRecording, possibly from another thread; volatile so the polling loop in
    /// CaptureAsync sees the change.
    /// </summary>
    volatile bool _finish;
    public bool CanRecord => OperatingSystem.IsAndroidVersionAtLeast(23) || OperatingSystem.IsWindows() || OperatingSystem.IsIOS();
    public void FinishRecording() => _finish = true;
    /// <summary>
    /// Cancels the linked sources; RecordAsync and PlayAsync see this through their tokens and
    /// unwind through their finally blocks.
    /// </summary>
    public void Stop() { _capture?.Cancel(); _playback?.Cancel(); }
    public static void Interrupt() => _active?.Stop();
    public async Task<byte[]> RecordAsync(CancellationToken ct)
    {
        if (!CanRecord) throw new NotSupportedException();
        _finish = false;
        // When permission is denied, the error cue plays only if the caller has not already
        // cancelled.
        if (await MicrophoneAccess.CheckOrRequestAsync() != PermissionStatus.Granted) { if (!ct.IsCancellationRequested) SocialSoundSession.Play(GameSound.SocialMicError); throw new InvalidOperationException(ada.ctq.pl()); }
        ct.ThrowIfCancellationRequested();
        // A linked source, so the caller's token, Stop and YieldMicrophoneAsync can each end
        // capture.
        using var capture = _capture = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _active = this;
        var call = CouncilCarrySession.Current?.Voice;
        try
        {
            try
            {
                await _suppressTable(true);
                if (call != null) await call.SetAudioInterruptedAsync(true);
                // Once the route grants the microphone it runs the start delegate, which only
                // launches CaptureAsync and stores the task awaited below. The last delegate
                // reports false once capture is cancelled.
                await VoiceMicrophoneRoute.Shared.EnableAsync(this, YieldMicrophoneAsync, () =>
                {
                    capture.Token.ThrowIfCancellationRequested();
                    _captureTask = CaptureAsync(capture.Token);
                    return Task.CompletedTask;
                }, () => !capture.IsCancellationRequested);
                // If the route returned without running the start delegate, _captureTask is null
                // and the call ends as cancelled.
                return await (_captureTask ?? throw new OperationCanceledException(capture.Token));
            }
            catch (Exception) when (!capture.IsCancellationRequested)
            {
                // The rejected cue plays only for failures not caused by cancellation.
                SocialSoundSession.Play(GameSound.Rejected);
                throw;
            }
        }
        finally
        {
            capture.Cancel();
            _capture = null; _captureTask = null; VoiceMicrophoneRoute.Shared.Release(this);
            if (_active == this) _active = null;
            // The nested finally resets the call's interrupted flag even if lifting suppression
            // throws.
            try { await _suppressTable(false); }
            finally { if (call != null) await call.SetAudioInterruptedAsync(false); }
        }
    }
    async Task<byte[]> CaptureAsync(CancellationToken ct)
    {
        // Declared before the local handler so the handler can capture it. The Failed event
        // completes it, and the loop polls that.
        TaskCompletionSource<string> captureFailed = null;
        void OnFailed(Windows.Media.Capture.MediaCapture sender, Windows.Media.Capture.MediaCaptureFailedEventArgs e) => captureFailed.TrySetResult(e.Message);
        using var capture = new Windows.Media.Capture.MediaCapture();
        using var wave = new Windows.Storage.Streams.InMemoryRandomAccessStream();
        captureFailed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        capture.Failed += OnFailed;
        var isRecording = false;
        try
        {
            await capture.InitializeAsync(new Windows.Media.Capture.MediaCaptureInitializationSettings
            {
                StreamingCaptureMode = Windows.Media.Capture.StreamingCaptureMode.Audio,
                MediaCategory = Windows.Media.Capture.MediaCategory.Speech
            }).AsTask(ct);
            ct.ThrowIfCancellationRequested();
            var profile = Windows.Media.MediaProperties.MediaEncodingProfile.CreateWav(Windows.Media.MediaProperties.AudioEncodingQuality.Low);
            // 16,000 samples of 2 bytes each is 32,000 bytes per second, so with the default 12
            // seconds the size limit below is 12*32,000+65,536 = 449,536 bytes.
            profile.Audio = Windows.Media.MediaProperties.AudioEncodingProperties.CreatePcm(16_000, 1, 16);
            await capture.StartRecordToStreamAsync(profile, wave).AsTask(ct);
            isRecording = true;
            SocialSoundSession.Play(GameSound.CueRecordStart, () => !ct.IsCancellationRequested);
            var start = Stopwatch.GetTimestamp();
            // Checks every 25 ms until FinishRecording, the time limit, cancellation or a capture
            // failure.
            while (!_finish && Stopwatch.GetElapsedTime(start).TotalSeconds < _maxSeconds)
            {
                ct.ThrowIfCancellationRequested();
                if (captureFailed.Task.IsCompleted) throw new IOException(ada.ctq.pI());
                await Task.Delay(25, ct);
            }
            await capture.StopRecordAsync();
            isRecording = false; ct.ThrowIfCancellationRequested();
            if (captureFailed.Task.IsCompleted || wave.Size > (ulong)(_maxSeconds * 16_000 * 2 + 65_536)) throw new IOException(ada.ctq.pi());
            wave.Seek(0);
            using var reader = new Windows.Storage.Streams.DataReader(wave);
            // The checked conversion throws instead of truncating a size above uint range.
            var size = checked((uint)wave.Size);
            var loaded = await reader.LoadAsync(size).AsTask(ct);
            if (loaded != size) throw new IOException(ada.ctq.pJ());
            var pcm = new byte[size];
            reader.ReadBytes(pcm);
            // The raw bytes are zeroed after normalization, whether it succeeds or fails.
            try
            {
                var buffer = Alsatix.Presentation.Services.RecordedVoiceWave.Normalize(pcm, _maxSeconds);
                ct.ThrowIfCancellationRequested();
                SocialSoundSession.Play(GameSound.CueRecordStop);
                return buffer;
            }
            finally { Array.Clear(pcm); }
        }
        finally
        {
            // Reached with recording still on only after an exception; a failure to stop is logged
            // so it does not replace the original exception.
            if (isRecording)
                try { await capture.StopRecordAsync(); }
                catch (Exception ex) { AppFaultLog.Report(ada.ctq.pj(), ex); }
            capture.Failed -= OnFailed;
        }
    }
    public async Task PlayAsync(byte[] wave, CancellationToken ct)
    {
        // While a private call is busy, playback returns at once and plays nothing.
        if (PrivateCallSession.Current?.Busy == true) return;
        // Reads the sample rate at offset 24 of the 44-byte header; shorter input gives 0 and is
        // rejected. The limit works out to 24,000*2*30+44 = 1,440,044 bytes.
        var rate = wave.Length < 44 ? 0 : System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(wave.AsSpan(24));
        if (rate is not (16_000 or 24_000) || !PcmWave.Valid(wave, rate, Math.Max(24_000 * 2 * 30 + 44, 16_000 * 2 * 30 + 44)))
            throw new InvalidDataException(ada.ctq.pK());
        using var playback = _playback = CancellationTokenSource.CreateLinkedTokenSource(ct);
        _active = this;
        var stopped = _playbackStopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var path = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, ada.ctq.pk() + Guid.NewGuid().ToString(ada.ctq.Bj()) + ada.ctq.pL());
        // Adds 0.25 s to the data length. Example: 96,044 bytes at 24 kHz gives 96,000/48,000 = 2
        // s, so the wait is 2.25 s.
        var length = TimeSpan.FromSeconds((wave.Length - 44) / (rate * 2.0) + .25);
        try
        {
            await VoiceMicrophoneRoute.Shared.EnableAsync(this, YieldMicrophoneAsync, () => Task.CompletedTask, () => !playback.IsCancellationRequested);
            await _suppressTable(true);
            playback.Token.ThrowIfCancellationRequested();
            await File.WriteAllBytesAsync(path, wave, playback.Token);
            var call = CouncilCarrySession.Current;
            // Ducking is started and not awaited.
            if (call != null) _ = call.DuckAsync(length);
            var player = new Windows.Media.Playback.MediaPlayer { Volume = 1, };
            try
            {
                var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
                using var source = Windows.Media.Core.MediaSource.CreateFromStorageFile(file);
                player.Source = source; player.Play();
                // Playback ends when this wait runs out, not on a player event. Cancellation cuts
                // the wait short, and the player is paused and detached either way.
                try { await Task.Delay(length, playback.Token); } finally { player.Pause(); player.Source = null; }
            }
            finally { player.Dispose(); }
        }
        finally
        {
            _playback = null;
            // Completing this unblocks YieldMicrophoneAsync if it is waiting on this playback.
            stopped.TrySetResult(); _playbackStopped = null;
            VoiceMicrophoneRoute.Shared.Release(this);
            if (_active == this) _active = null;
            try { File.Delete(path); } catch (IOException) { }
            await _suppressTable(false);
        }
    }
    /// <summary>
    /// Cancels capture and waits for it, ignoring its exceptions. Then it cancels playback and
    /// waits up to 2 s for the finally block to signal; on timeout it returns false without
    /// releasing the route.
    /// </summary>
    async Task<bool> YieldMicrophoneAsync()
    {
        _capture?.Cancel();
        if (_captureTask is { } active) try { await active; } catch (OperationCanceledException) { } catch { }
        _playback?.Cancel();
        if (_playbackStopped is { } stopped)
            try { await stopped.Task.WaitAsync(TimeSpan.FromSeconds(2)); }
            catch (TimeoutException) { return false; }
        VoiceMicrophoneRoute.Shared.Release(this);
        return true;
    }
}
