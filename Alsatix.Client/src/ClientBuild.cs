using Alsatix.Contracts;

namespace Alsatix.Client;

/// <summary>
/// Client-build compatibility: every request identifies its platform + build number, and a
/// server whose policy rejects it answers 426 with the minimum build — the shell then opens
/// its own (signed) platform installer. Shared by every backend (websocket, HTTP council,
/// diagnostics). Download URLs come from the shared <see cref="ClientReleasePolicy"/>.
/// </summary>
public static class ClientBuild
{
	public const string Header = "X-Lanromex-Build";

	public const int Number = 49;

	public static string Platform =>
		OperatingSystem.IsWindows() ? "windows" : "linux";

	/// <summary>This build's installer artifact on its stable channel, or empty.</summary>
	public static string DownloadUrl => ClientReleasePolicy.DownloadUrl(Platform);

	/// <summary>Raised when the server signals the running client is obsolete.</summary>
	public static event Action? UpdateRequired;

	public static void RequireUpdate() => UpdateRequired?.Invoke();
}
