/*
 * Keeps a single diagnostic journal for the app and feeds it from the client library's Recorded
 * event, from connectivity changes and from unhandled or unobserved exceptions. Record, Fault and
 * ExportAsync call Initialize first, so the journal exists whenever they are used, and setup runs
 * only once under Gate. Resource snapshots are taken on the thread pool, one at a time, and a
 * request that overlaps a running one is dropped. RecordFatal and FlushQueued push queued entries
 * to disk but wait only a short, bounded time. ExportAsync combines a header, a journal snapshot
 * and the diagnostics directory into one file in the cache directory.
 */
namespace Alsatix.AccessibilityLab.Services;

using Alsatix.Client;

internal static class DeviceDiagnostics
{
	/// <summary>
	/// Guards journal creation in Initialize and the fatal-exception table in RecordFatal.
	/// </summary>
	private static readonly object Gate = new();

	private static readonly SemaphoreSlim ExportGate = new(1, 1);

	/// <summary>
	/// Holds each exception object already reported as fatal, so a failure seen by several handlers
	/// is written only once. The keys are weak, so the exceptions can still be collected.
	/// </summary>
	private static readonly System.Runtime
		.CompilerServices.ConditionalWeakTable<Exception, object> FatalErrors = [];

	private static DiagnosticJournal? _journal;

	/// <summary>
	/// Last page passed to Note, used to skip repeated reports of the same page.
	/// </summary>
	private static string? _page;

	/// <summary>
	/// Lets only one resource capture run at a time; see RecordDeviceMemoryAsync.
	/// </summary>
	private static readonly SemaphoreSlim CaptureGate = new(1, 1);

	internal static string DirectoryPath => Path.Combine(FileSystem.AppDataDirectory, AppResources.DiagnosticsDirectory);

	internal static void Initialize()
	{
		lock (Gate)
		{
			// A non-null journal means setup already ran, so repeated calls return at once and the
			// handlers are not subscribed twice.
			if (_journal is not null)
			{
				return;
			}

			// Setup failures are swallowed so diagnostics cannot stop the app from starting. If
			// the journal constructor throws, _journal stays null and the next call tries again.
			try
			{
				_journal = new DiagnosticJournal(DirectoryPath, 2097152, 2048);
				// From here on, each entry recorded through ClientDiagnostics is appended to the
				// journal, including the start entry below.
				ClientDiagnostics.Recorded += _journal.Append;
				Connectivity.Current.ConnectivityChanged += (_, _) => RecordDeviceResources(AppResources.DiagnosticConnectivityChanged);
				AppDomain.CurrentDomain.UnhandledException += (_, arguments) =>
				{
					if (arguments.ExceptionObject is Exception failure)
					{
						RecordFatal($"{AppResources.DiagnosticUnhandledFailure}", failure);
					}
				};
				System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, arguments) =>
					Fault($"{AppResources.DiagnosticUnobservedTaskFailure}", arguments.Exception);
				ClientDiagnostics.Record(
					AppResources.DiagnosticApplicationScope,
					AppResources.DiagnosticStarted,
					AppResources.DiagnosticInformation,
					null,
					(AppResources.DiagnosticVersionField, 49),
					(AppResources.DiagnosticApplicationVersionField, AppInfo.VersionString),
					(AppResources.DiagnosticPlatformField, DeviceInfo.Platform.ToString()),
					(AppResources.DiagnosticSystemVersionField, DeviceInfo.VersionString),
					(AppResources.DiagnosticModelField, DeviceInfo.Model),
					(AppResources.DiagnosticManufacturerField, DeviceInfo.Manufacturer));
				RecordDeviceResources(AppResources.DiagnosticStarted);
			}
			catch
			{
			}
		}
	}

	internal static void Record(
		string subsystem,
		string message,
		string? correlation = null,
		params (string Key, object? Value)[] fields)
	{
		Initialize();
		ClientDiagnostics.Record(
			subsystem,
			message,
			AppResources.DiagnosticInformation,
			correlation,
			fields);
	}

	internal static void Fault(string message, Exception failure, string? correlation = null)
	{
		Initialize();
		ClientDiagnostics.Fault(AppResources.DiagnosticUserInterface, message, failure, correlation);
	}

	internal static void RecordFatal(string message, Exception failure)
	{
		lock (Gate)
		{
			if (FatalErrors.TryGetValue(failure, out _))
			{
				return;
			}

			FatalErrors.Add(failure, new object());
		}

		// Reports the failure through the normal path, then writes a plain text copy that replaces
		// any earlier one.
		Fault(message, failure);
		try
		{
			Directory.CreateDirectory(DirectoryPath);
			File.WriteAllText(Path.Combine(DirectoryPath, "fatal-error.txt"), $"{DateTimeOffset.UtcNow:O}\n{failure}");
		}
		catch
		{
		}

		try
		{
			// Blocks for at most 250 ms and gives up on a slower flush rather than waiting for it.
			_journal?.FlushAsync().Wait(TimeSpan.FromMilliseconds(250));
		}
		catch
		{
		}
	}

	internal static void FlushQueued()
	{
		try
		{
			DiagnosticJournal? journal = _journal;
			if (journal is not null)
			{
				// The flush runs on the thread pool and the caller waits at most 150 ms, so it may
				// still be running after this returns.
				Task.Run(() => journal.FlushAsync()).Wait(TimeSpan.FromMilliseconds(150));
			}
		}
		catch
		{
		}
	}

	internal static void Note(string? page)
	{
		// Null, empty or unchanged page names record nothing, so opening the same page twice in a
		// row logs one entry.
		if (string.IsNullOrEmpty(page) || _page == page)
		{
			return;
		}

		_page = page;
		// The page name is also used as the correlation value, and the current memory fields
		// follow it.
		Record(AppResources.DiagnosticNavigationScope, AppResources.DiagnosticPageOpened, page, [
			(AppResources.DiagnosticPageField, page), .. DeviceMemory.Capture()]);
	}

	internal static void RecordDeviceResources(string? reason)
	{
		// Fire and forget: the capture runs on the thread pool, and callers never wait for it or
		// see its errors.
		_ = Task.Run(() => RecordDeviceMemoryAsync(reason));
	}

	private static async Task RecordDeviceMemoryAsync(string? reason)
	{
		// A zero timeout tries the gate without waiting, so while another capture is in progress
		// this request is dropped, not queued.
		if (!await CaptureGate.WaitAsync(0).ConfigureAwait(false))
		{
			return;
		}

		try
		{
			string network = AppResources.DiagnosticNetworkUnknown;
			string profiles = AppResources.DiagnosticNetworkUnknown;
			// A connectivity failure leaves the two network fields at the unknown value, and the
			// rest of the entry is still recorded.
			try
			{
				network = Connectivity.Current.NetworkAccess.ToString();
				profiles = string.Join(',', Connectivity.Current.ConnectionProfiles.Distinct().Order());
			}
			catch (Exception failure)
			{
				ClientDiagnostics.Record(
					AppResources.DiagnosticsDirectory,
					AppResources.DiagnosticNetworkUnavailable,
					AppResources.DiagnosticWarning,
					null,
					(AppResources.DiagnosticExceptionField, failure.GetType().Name));
			}

			List<(string Key, object? Value)> fields = [
				(AppResources.DiagnosticNetworkField, network),
				(AppResources.DiagnosticConnectionField, profiles),
				(AppResources.DiagnosticManagedMemoryField, GC.GetTotalMemory(false)),
				(AppResources.DiagnosticSessionActiveField, !string.IsNullOrEmpty(Preferences.Default.Get<string?>(
					SessionStorage.SessionToken,
					SessionStorage.EmptyToken,
					null))),
			];
			fields.AddRange(DeviceMemory.Capture());
			fields.AddRange(DeviceMemory.Volume());
			ClientDiagnostics.Record(
				AppResources.DiagnosticResourcesScope,
				reason,
				AppResources.DiagnosticInformation,
				null,
				[.. fields]);
		}
		catch (Exception failure)
		{
			ClientDiagnostics.Record(
				AppResources.DiagnosticsDirectory,
				AppResources.DiagnosticResourceRecordFailed,
				AppResources.DiagnosticWarning,
				null,
				(AppResources.DiagnosticExceptionField, failure.GetType().Name));
		}
		finally
		{
			CaptureGate.Release();
		}
	}

	internal static async Task<string?> ExportAsync()
	{
		Initialize();
		// Awaited so the export includes a fresh resource entry, unless another capture was
		// already running and this one was skipped.
		await Task.Run(() => RecordDeviceMemoryAsync(AppResources.DiagnosticExportRequested)).ConfigureAwait(false);
		DiagnosticJournal? journal = _journal;
		if (journal is null)
		{
			return null;
		}

		// Serializes exports, so concurrent callers write the same cache file one after another.
		await ExportGate.WaitAsync().ConfigureAwait(false);
		try
		{
			ScreenReaderAnnouncementDiagnostics.Flush();
			using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
			DiagnosticSnapshot snapshot;
			try
			{
				// If the snapshot fails or takes longer than 15 seconds, a one-line placeholder
				// naming the exception type replaces it, and the export still produces a file.
				snapshot = await journal.SnapshotAsync(timeout.Token).ConfigureAwait(false);
			}
			catch (Exception failure)
			{
				snapshot = new DiagnosticSnapshot(
					[AppResources.DiagnosticSnapshotFailed + failure.GetType().Name + AppResources.DiagnosticSnapshotFailedSuffix],
					0,
					1);
			}

			string header =
				$"{AppResources.DiagnosticLabAppVersion}{AppInfo.VersionString}{AppResources.DiagnosticBuildField}{AppInfo.BuildString}{AppResources.DiagnosticLabVersionField}49{AppResources.DiagnosticLabPlatform}{DeviceInfo.Platform}{AppResources.DiagnosticLabSystem}{DeviceInfo.VersionString}{AppResources.DiagnosticLabPlatform}{DeviceInfo.Manufacturer}{AppResources.DiagnosticLabSystem}{DeviceInfo.Model}{AppResources.DiagnosticLabAppServer}{ClientDiagnostics.Session}";
			return await Task.Run(() =>
			{
				// The file write runs on the thread pool. The same cache file is overwritten on
				// each export, and its path is returned to the caller.
				string path = Path.Combine(FileSystem.CacheDirectory, AppResources.DiagnosticExportFileName);
				File.WriteAllText(path, DiagnosticExport.Build(DirectoryPath, header, snapshot));
				return path;
			}).ConfigureAwait(false);
		}
		catch (Exception failure)
		{
			// Export failures are logged and returned as null instead of thrown.
			Fault(AppResources.DiagnosticExportFailed, failure);
			return null;
		}
		finally
		{
			ExportGate.Release();
		}
	}
}
