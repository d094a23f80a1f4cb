using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace Alsatix.Presentation.Services;

/// <summary>
/// Delivers complete gameplay-event announcements one after another. Priority
/// announcements are read before ordinary ones; within each group event order
/// is preserved. This class owns the non-blocking handoff between gameplay
/// events and successive live-region updates.
/// </summary>
public sealed class LiveAnnouncementQueue(
	Action<string> speak,
	Func<TimeSpan, CancellationToken, Task>? delay = null,
	TimeSpan? settleTime = null) : IDisposable
{
	private readonly Queue<string> _pending = new();
	private readonly Queue<string> _priority = new();
	private readonly object _gate = new();
	private CancellationTokenSource _lifetime = new();
	private bool _running;
	private bool _disposed;

	public void Enqueue(string text) => Enqueue(text, false);

	public void Enqueue(string text, bool priority)
	{
		if (_disposed || string.IsNullOrWhiteSpace(text))
			return;

		lock (_gate)
		{
			(priority ? _priority : _pending).Enqueue(text);
			if (_running)
				return;

			_running = true;
			_ = DeliverAsync(_lifetime.Token);
		}
	}

	private bool TryTake(CancellationToken token, [MaybeNullWhen(false)] out string text)
	{
		lock (_gate)
		{
			text = null;
			return !token.IsCancellationRequested &&
				(_priority.TryDequeue(out text) || _pending.TryDequeue(out text));
		}
	}

	private async Task DeliverAsync(CancellationToken token)
	{
		try
		{
			// Wait briefly so a burst of events can settle before the first
			// announcement. This delay is only idle latency; no screen-reader
			// API blocks on it.
			if (settleTime is { } settle && settle > TimeSpan.Zero)
				await (delay ?? Task.Delay)(settle, token).ConfigureAwait(false);

			while (!token.IsCancellationRequested &&
				TryTake(token, out var text))
			{
				speak.Invoke(text);
				// Wait roughly as long as the text takes to read, at about eleven
				// characters a second, between two and sixty seconds.
				await (delay ?? Task.Delay)(
					TimeSpan.FromSeconds(Math.Clamp(text.Length / 11.0, 2, 60)),
					token).ConfigureAwait(false);
			}
		}
		catch (OperationCanceledException) when (token.IsCancellationRequested)
		{
		}
		finally
		{
			lock (_gate)
			{
				if (!token.IsCancellationRequested)
				{
					_running = _priority.Count > 0 || _pending.Count > 0;
					if (_running)
						_ = DeliverAsync(token);
				}
			}
		}
	}

	public void Clear()
	{
		lock (_gate)
		{
			_lifetime.Cancel();
			_lifetime.Dispose();
			_pending.Clear();
			_priority.Clear();
			_running = false;
			_lifetime = new();
		}
	}

	public void Dispose()
	{
		if (_disposed)
			return;

		_disposed = true;
		Clear();
		_lifetime.Dispose();
	}
}
