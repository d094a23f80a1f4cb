/*
 * Loaded and Unloaded drive Attach and Detach, which subscribe and unsubscribe the window's
 * lifecycle events and the server-change event. Three flags gate measurement: loaded, window in
 * the foreground, and activated by the host. Restart starts one measurement loop when all three
 * hold, and any handler that clears a flag cancels it. _work holds the running loop's token source
 * and is shared by every path that starts or stops measurement.
 */
using Alsatix.Client;
using Alsatix.Localization;
using Alsatix.AccessibilityLab.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// Live latency measurement against the configured game server. Each round takes three samples
/// and shows their median, then waits 15 seconds. Measurement runs only while the panel is loaded,
/// its window is in the foreground and the host has activated the panel. It restarts when the
/// configured server changes.
/// </summary>
public sealed class ServerLatencyPanel : ContentView
{
	private readonly Label _value = GameStyle.Label(L.Latency_Measuring, 20, bold: true);
	private readonly Label _updated = GameStyle.Label(string.Empty, 14, GameStyle.Muted);
	private CancellationTokenSource? _work;
	private Window? _window;
	private bool _loaded;
	private bool _foreground;
	private bool _visible;
	private Uri? _server;

	/// <summary>Aktivuje měření samplerem služby, až hub skutečně ukazuje kartu.</summary>
	public void Activate()
	{
		_visible = true;
		Restart();
	}

	/// <summary>Zastaví měření samplerem služby při skrytí karty v hostiteli.</summary>
	public void Deactivate()
	{
		_visible = false;
		_work?.Cancel();
	}

	public ServerLatencyPanel()
	{
		var content = new VerticalStackLayout { Spacing = 10 };
		content.Add(GameStyle.SectionTitle(L.Latency_Title));
		content.Add(_value);
		content.Add(_updated);
		content.Add(GameStyle.Label(L.Latency_Description, 14, GameStyle.Muted));
		Content = GameStyle.Surface(content, null, 24);
		AutomationId = ada.ctq.OQ();

		Loaded += Attach;
		Unloaded += Detach;
	}

	private void OnServerChanged()
	{
		MainThread.BeginInvokeOnMainThread(Reattach);
	}

	private void Deactivate(object? sender, EventArgs e)
	{
		_foreground = false;
		_work?.Cancel();
	}

	private void Activate(object? sender, EventArgs e)
	{
		_foreground = true;
		Restart();
	}

	private async void Restart()
	{
		// A live, uncancelled _work means a loop is already running, so repeated activations never
		// start a second one. A cancelled source still left in _work does not block a new start.
		if (!_loaded || !_foreground || !_visible || _work is { IsCancellationRequested: false }) return;
		using var work = new CancellationTokenSource();
		CancellationToken cancellation = work.Token;
		_work = work;
		// The server is stored so that Reattach can later tell whether the configuration really
		// changed.
		Uri? server = _server = OnlineServices.Current.Server;
		if (server is null)
		{
			_value.Text = L.Latency_NoServer;
			// No loop runs in this case. The using declaration disposes the source on return.
			_work = null;
			return;
		}
		using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
		{
			Timeout = global::System.TimeSpan.FromSeconds(5)
		};

		try
		{
			_value.Text = L.Latency_Measuring;
			_updated.Text = string.Empty;
			while (!cancellation.IsCancellationRequested)
			{
				try
				{
					var samples = new List<double>();
					for (int i = 0; i < 3; i++)
					{
						samples.Add(await ServerLatency.MeasureAsync(http, server, cancellation));
					}
					// If cancellation arrives during the last sample, the check stops a stale
					// result from overwriting the label.
					if (cancellation.IsCancellationRequested) return;
					// Sorting makes index 1 the median. For example, samples of 42, 38 and 55 sort
					// to 38, 42, 55, and 42 is shown.
					samples.Sort();
					_value.Text = L.Latency_Value(Math.Round(samples[1]));
					_updated.Text = L.Latency_Updated(System.DateTime.Now.ToString(ada.ctq.wm(), Alsatix.Localization.UiText.Culture));
				}
				catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
				{
					return;
				}
				catch (Exception)
				{
					if (!cancellation.IsCancellationRequested)
					{
						_value.Text = L.Latency_Failed;
						_updated.Text = L.Latency_Retry;
					}
				}

				// When the loop is cancelled, the delay throws OperationCanceledException, which
				// the outer catch absorbs to end the loop.
				await Task.Delay(global::System.TimeSpan.FromSeconds(15), cancellation);
			}
		}
		catch (OperationCanceledException)
		{
		}
		finally
		{
			// _work is cleared only if it still refers to this loop, because a newer Restart may
			// already have replaced it.
			if (ReferenceEquals(_work, work)) _work = null;
		}
	}

	private void Attach(object? sender, EventArgs e)
	{
		if (_loaded) return;
		// The window is assumed to be in the foreground on load, since no Activated event may
		// follow.
		_loaded = _foreground = true;
		_window = Window;
		if (_window is { } window)
		{
			window.Activated += Activate;
			window.Resumed += Activate;
			window.Deactivated += Deactivate;
			window.Stopped += Deactivate;
		}
		OnlineServices.Current.Changed += OnServerChanged;
		Restart();
	}

	private void Detach(object? sender, EventArgs e)
	{
		_loaded = false;
		Deactivate(null, EventArgs.Empty);
		OnlineServices.Current.Changed -= OnServerChanged;
		if (_window is { } window)
		{
			window.Activated -= Activate;
			window.Resumed -= Activate;
			window.Deactivated -= Deactivate;
			window.Stopped -= Deactivate;
		}
		_window = null;
	}

	private void Reattach()
	{
		// A restart happens only when the server actually differs from the one being measured.
		if (_server != OnlineServices.Current.Server)
		{
			_work?.Cancel();
			Restart();
		}
	}
}
