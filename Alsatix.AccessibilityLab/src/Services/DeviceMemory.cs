/*
 * Reads process and system memory figures in whole megabytes and turns them into key-value fields
 * for diagnostic entries. System memory comes from the Windows GlobalMemoryStatusEx call through
 * Read. Capture builds the fields, and both Sample and the diagnostics service use it. Sample is
 * throttled by tick counts kept in two static fields, and it also asks a low-memory watch whether
 * a warning entry is due.
 */
namespace Alsatix.AccessibilityLab.Services;

using System.Runtime.InteropServices;
using Alsatix.Client;

internal static class DeviceMemory
{
	/// <summary>
	/// Divisor for byte counts; for example, 3,221,225,472 bytes / 1,048,576 gives 3072.
	/// </summary>
	private const long Megabyte = 1024 * 1024;
	private const long CheckMilliseconds = 15000;
	private const long SampleMilliseconds = 60000;
	private static readonly LowMemoryWatch Watch = new(400, 92, 300000);
	/// <summary>
	/// Tick counts before which Sample skips its check or its periodic sample.
	/// </summary>
	private static long _nextCheck;
	private static long _nextSample;

	[DllImport("kernel32.dll")]
	private static extern bool GlobalMemoryStatusEx(ref MemoryStatus buffer);

	internal static (string Key, object? Value)[] Capture()
	{
		List<(string Key, object? Value)> fields =
			[(AppResources.DiagnosticManagedReservedField, GC.GetTotalMemory(false) / Megabyte)];
		// Process figures are optional: if reading them fails, the entry still carries the managed
		// memory field.
		try
		{
			using System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
			fields.Add((AppResources.DiagnosticProcessPrivateField, process.PrivateMemorySize64 / Megabyte));
			fields.Add((AppResources.DiagnosticProcessWorkingField, process.WorkingSet64 / Megabyte));
			fields.Add((AppResources.DiagnosticProcessHandlesField, process.HandleCount));
		}
		catch
		{
		}

		DeviceReading? reading = Read();
		if (reading is DeviceReading value)
		{
			fields.Add((AppResources.DiagnosticDeviceAvailableField, value.Free));
			fields.Add((AppResources.DiagnosticDeviceTotalField, value.Total));
			fields.Add((AppResources.DiagnosticDeviceLoadField, value.Load));
			if (value.CommitFree is long commit)
			{
				fields.Add((AppResources.DiagnosticCommitAvailableField, commit));
			}
		}

		return fields.ToArray();
	}

	internal static void Sample()
	{
		long now = Environment.TickCount64;
		// With now at 100,000 and _nextCheck at 0, the check runs and moves _nextCheck to 115,000,
		// so calls before then return at once.
		if (now < _nextCheck)
		{
			return;
		}

		_nextCheck = now + CheckMilliseconds;
		try
		{
			if (Read() is DeviceReading reading && Watch.ShouldRecord(reading.Free, reading.Load, now))
			{
				ClientDiagnostics.Record(
					AppResources.DiagnosticCriticalResourcesScope,
					AppResources.DiagnosticLowMemoryWarning,
					AppResources.DiagnosticWarning,
					null,
					Capture());
			}

			// The full sample is written at most once per minute, whether or not a warning was
			// recorded above.
			if (now < _nextSample)
			{
				return;
			}

			_nextSample = now + SampleMilliseconds;
			ClientDiagnostics.Record(
				AppResources.DiagnosticCriticalResourcesScope,
				AppResources.DiagnosticResourceSample,
				AppResources.DiagnosticInformation,
				null,
				Capture());
		}
		catch
		{
		}
	}

	internal static (string Key, object? Value)[] Volume()
	{
		try
		{
			string? root = Path.GetPathRoot(Environment.SystemDirectory);
			return [(AppResources.DiagnosticApplicationDataAvailableField, new DriveInfo(root!).AvailableFreeSpace / Megabyte)];
		}
		catch
		{
			// Any failure yields no fields, so callers can add the result without checking it.
			return [];
		}
	}

	private static DeviceReading? Read()
	{
		// Length must hold the structure's size before the native call reads the buffer.
		MemoryStatus status = new MemoryStatus { Length = (uint)Marshal.SizeOf<MemoryStatus>() };
		// A false return from the native call yields null, and Capture then leaves out the device
		// fields.
		return GlobalMemoryStatusEx(ref status)
			? new DeviceReading(
				(long)(status.FreePhysical / 1048576),
				(long)(status.TotalPhysical / 1048576),
				(int)status.Load,
				(long)(status.FreeCommit / 1048576))
			: null;
	}

	private readonly record struct DeviceReading(long Free, long Total, int Load, long? CommitFree);

	/// <summary>
	/// Field order and types follow the native structure that GlobalMemoryStatusEx fills, so they
	/// must not be reordered.
	/// </summary>
	private struct MemoryStatus
	{
		public uint Length;
		public uint Load;
		public ulong TotalPhysical;
		public ulong FreePhysical;
		public ulong TotalCommit;
		public ulong FreeCommit;
		public ulong TotalVirtual;
		public ulong FreeVirtual;
		public ulong FreeExtended;
	}
}
