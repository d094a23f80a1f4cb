namespace Alsatix.Presentation.Services;

/// <summary>
/// Keeps one background cue decoded and prepared while it is enabled, so it starts at once.
/// A suppression lease pauses it until the lease is disposed.
/// </summary>
public sealed class BackgroundMusicPlayback : System.IDisposable {
	private readonly IBackgroundMusicTrack _track;
	private bool _requested, _ready, _playing, _disposed;
	private int _suppressions;
	private System.Threading.Tasks.Task? _preparation;

	public BackgroundMusicPlayback(IBackgroundMusicTrack track) => _track = track;

	public const double Volume = 0.20;
	public const string Asset = "GameMedia/background-music.mp3";
	public const string ContentFileName = "background-music.mp3";
	public const string TempExtension = ".partial";
	public event System.Action<System.Exception>? Failed;
	public System.Threading.Tasks.Task Preparation => _preparation ?? System.Threading.Tasks.Task.CompletedTask;

	/// <summary>
	/// Starts or pauses the prepared cue. It plays only while enabled, in the foreground,
	/// on an allowed page and while the user is not writing.
	/// </summary>
	public void Update(bool enabled, bool foreground, bool allowedPage, bool writing) {
		if (_disposed) return;
		_requested = enabled && foreground && allowedPage && !writing;
		Apply();
	}

	/// <summary>Suppresses playback until the returned lease is disposed.</summary>
	public System.IDisposable Suppress() {
		_suppressions++;
		Apply();
		return new PauseLease(Release);
	}

	private void Apply() {
		if (_disposed) return;
		try {
			if (_requested && _suppressions == 0) {
				if (!_ready) {
					_preparation ??= PrepareAsync();
					return;
				}
				if (!_playing) {
					_track.Play();
					_playing = true;
				}
			} else if (_playing) {
				_playing = false;
				_track.Pause();
			}
		} catch (System.Exception ex) {
			_playing = false;
			Failed?.Invoke(ex);
		}
	}

	private async System.Threading.Tasks.Task PrepareAsync() {
		try {
			await _track.PrepareAsync();
			_ready = true;
			Apply();
		} catch (System.Exception ex) {
			if (!_disposed) Failed?.Invoke(ex);
		}
	}

	public void Dispose() {
		if (_disposed) return;
		_disposed = true;
		_requested = _playing = false;
		_track.Dispose();
	}

	private void Release() {
		_suppressions--;
		Apply();
	}

	private sealed class PauseLease : System.IDisposable {
		private System.Action? _release;
		public PauseLease(System.Action release) => _release = release;
		public void Dispose() => System.Threading.Interlocked.Exchange(ref _release, null)?.Invoke();
	}
}
