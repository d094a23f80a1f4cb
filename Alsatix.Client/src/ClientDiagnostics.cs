using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Alsatix.Contracts;

namespace Alsatix.Client;

/// <summary>A secret-free action trace correlated with a game, invitation, account, or server request.</summary>
public sealed record DiagnosticEvent(DateTimeOffset At, long Sequence, string Session, long ElapsedMs,
	string Area, string Action, string Level, string? Correlation,
	IReadOnlyDictionary<string, string> Data);

/// <summary>Purpose-built, bounded, secret-free action and current-error evidence.</summary>
public static class ClientDiagnostics
{
	private static long _sequence;
	private static readonly long Started = Stopwatch.GetTimestamp();

	public static event Action<DiagnosticEvent>? Recorded;

	public static void Record(string area, string action, string level = "info", string? correlation = null,
		params (string Name, object? Value)[] fields)
	{
		try
		{
			var safeFields = fields.Take(24).ToDictionary(x => DiagnosticText.Clean(x.Name, 60),
				x => DiagnosticText.SensitiveKey(x.Name)
				? "«redacted»"
				: DiagnosticText.Clean(Convert.ToString(x.Value, CultureInfo.InvariantCulture),
					x.Name == "error" ? 12000 : 1024));
			var evidence = new DiagnosticEvent(DateTimeOffset.UtcNow, Interlocked.Increment(ref _sequence),
				Session, (long)Stopwatch.GetElapsedTime(Started).TotalMilliseconds,
				DiagnosticText.Clean(area, 60), DiagnosticText.Clean(action, 160), level,
				DiagnosticText.Clean(correlation, 100), safeFields);
			foreach (var subscriber in Recorded?.GetInvocationList() ?? [])
			{
				try { ((Action<DiagnosticEvent>)subscriber)(evidence); } catch { }
			}
		}
		catch { } // evidence capture must never disturb the action being observed
	}

	public static void Fault(string area, string action, Exception error, string? correlation = null)
	{
		try
		{
			NetworkFailure diagnosis = NetworkFailure.Classify(error, false);
			Record(area, action, "error", correlation,
				("error", Describe(error)), ("kind", diagnosis.Kind), ("stage", diagnosis.Stage));
		}
		catch
		{
			// Never let reporting one failure create a second bug that obscures the first.
			Record(area, action, "error", correlation,
				("errorType", error.GetType().FullName), ("reportingFailed", true));
		}
	}

	public static string Describe(Exception error)
	{
		var text = new StringBuilder();
		var visited = new HashSet<Exception>(ReferenceEqualityComparer.Instance);
		Append(error, text, visited);
		return DiagnosticText.Clean(text.ToString(), 12000);
	}

	private static void Append(Exception error, StringBuilder text, HashSet<Exception> visited)
	{
		if (visited.Count >= 8 || !visited.Add(error))
		{
			return;
		}
		text.AppendLine($"{error.GetType().FullName} HResult {error.HResult}");
		if (error is HttpRequestException http)
		{
			text.AppendLine($"HTTP { (int?)http.StatusCode}; reason { http.HttpRequestError}");
		}
		if (error is SocialRequestException social)
		{
			text.AppendLine($"HTTP {(int?)social.StatusCode}; code {DiagnosticText.Clean(social.Code, 80)}; retryAfter {social.RetryAfter?.TotalSeconds}");
		}
		if (error is AccountSessionExpiredException)
		{
			text.AppendLine("Social session expired");
		}
		if (error is CouncilClientException council)
		{
			text.AppendLine($"Council code {DiagnosticText.Clean(council.Code, 80)}");
		}
		if (error is WebException web)
		{
			text.AppendLine($"WebException {web.Status}");
		}
		if (error is SocketException socket)
		{
			text.AppendLine($"SocketException {socket.SocketErrorCode}");
		}
		if (error.GetType() == typeof(InvalidOperationException) &&
			error.Message is "Server is invalid" or "No session" or "Server request failed" or "Server sent an invalid request" or "Could not prepare signed in accounting" or "Open an action to continue")
		{
			// These framework/product constants never contain user data; keeping the exact
			// text makes a stale-action scope failure identifiable without guessing stacks.
			text.AppendLine($"InvalidOperationException {error.Message}");
		}
		try
		{
			text.AppendLine(error.StackTrace);
		}
		catch
		{
			// Source-symbol capture is useful but must not disturb a best-effort exporter.
			text.AppendLine("  <no stack trace> Symbols were not available on this mobile runtime.");
		}
		if (error is AggregateException aggregate)
		{
			foreach (Exception child in aggregate.InnerExceptions)
			{
				Append(child, text, visited);
			}
		}
		else if (error.InnerException is not null)
		{
			Append(error.InnerException, text, visited);
		}
	}

	/// <summary>Recent non-sensitive actions that explain what preceded an Exception export.</summary>
	public static ActivityTimeline Activity { get; } = new();

	/// <summary>Locally random identity for the current app session. Never network or account identity.</summary>
	public static string Session { get; } = Guid.NewGuid().ToString("N");

	/// <summary>The native error domain and code an exception carries; none on this platform.</summary>
	public static (string Domain, int Code)? Native(Exception error) => null;
}

/// <summary>Shared hostile-content limits and text cleaning for export and URL evidence.</summary>
public static class DiagnosticText
{
	private static readonly TimeSpan Limit = TimeSpan.FromMilliseconds(50);

	private static string Replace(string input, string pattern, string replacement) => Regex.Replace(input, pattern, replacement, RegexOptions.IgnoreCase, Limit);

	public static bool SensitiveKey(string key) => Regex.IsMatch(key,
		@"token|secret|password|owner|fulfill|payment|purchase|verification|signature|micro[_-]?game|membership|marker|identity|device|subscription|family|recipient|order|request|room|invitation|slug|friend|publisher|email|code|receipt",
		RegexOptions.IgnoreCase, Limit);

	public static string Clean(string? value, int maximum = 2048)
	{
		if (value is null)
		{
			return "«none»";
		}
		try
		{
			string text = value.Length > maximum * 2 ? value[..(maximum * 2)] : value;
			// Replace URLs first, then independently redact secrets in any environment that
			// prints proxy credentials, cookies, JWTs, or private host paths.
			text = Replace(text, @"https?://[^\s,;)\]>]+", "<url>");
			text = Replace(text, @"(?:bearer|basic)\s+[A-Za-z0-9._~+/=-]+|(?:password|passwd|pwd|token|secret|cookie|api[_-]?key|authorization)\s*[=:]\s*[^\s,;&]+", "<redacted>");
			text = Replace(text, @"eyJ[A-Za-z0-9_-]+\.[A-Za-z0-9_-]+\.[A-Za-z0-9_-]*", "<jwt>");
			text = Replace(text, @"(?:[A-Za-z]:\\|/(?:home|Users|data/user|storage|var/mobile)/)[^\s,;)\]>]+", "<path>");
			text = Replace(text, @"(^|[^A-Za-z0-9._%+-])[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}",
					"${1}<email>");
			text = new string([.. text.Where(ch => !char.IsControl(ch) || ch is '\t' or '\n')]);
			return text.Length <= maximum ? text : text[..maximum] + "…";
		}
		catch (RegexMatchTimeoutException)
		{
			// Malicious tokens (for example nested URL userinfo) must degrade locally to
			// omitted evidence rather than blocking the diagnostic path on catastrophic backtracking.
			return "«unsafe diagnostic text omitted»";
		}
	}

	public static string Route(Uri? uri) => DiagnosticTrace.Route(uri?.AbsolutePath);

	/// <summary>Raw Android stack lines are evidence rather than themselves an unbounded grammar.</summary>
	public static string AndroidFrames(string trace) =>
		Clean(string.Join('\n', trace.Split('\n').Select(line => line.Trim()).Where(line =>
			line.StartsWith("at ", StringComparison.Ordinal) || line.StartsWith("Caused by:", StringComparison.Ordinal)).Take(100)), 12000);
}
