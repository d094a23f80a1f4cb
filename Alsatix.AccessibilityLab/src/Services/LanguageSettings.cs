/*
 * Keeps the app's interface language in step with the user's stored choice, the device culture and
 * language packs on disk or from the pack service. Load must run first: it reads the preference
 * and installed packs, resolves Selected and applies it to UiText and the thread cultures.
 * RefreshAsync and SelectAsync later discover and download packs, and Gate serializes the paths
 * that touch the network or disk. New text is applied immediately only on Windows; other platforms
 * rely on a relaunch, and any change raises Changed.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

public static class LanguageSettings
{
	private const string Key = "ui.language.v1";
	/// <summary>
	/// Set once a first pack has been fetched, after which WaitsForFirstPack stays false on later
	/// launches.
	/// </summary>
	private const string FirstPackKey = "ui.language.first-pack.v1";
	private const string DefaultLanguageTag = "ar";
	private const string FallbackLanguageTag = "en";
	private const string PacksDirectory = "language-packs";
	/// <summary>
	/// Held by RefreshAsync and by the slow path of SelectAsync, so only one of them downloads or
	/// registers packs at a time.
	/// </summary>
	private static readonly SemaphoreSlim Gate = new(1, 1);
	/// <summary>
	/// Descriptors of every pack read from disk or downloaded, keyed by tag; a later registration
	/// of the same tag overwrites the earlier one.
	/// </summary>
	private static readonly Dictionary<string, LanguageDescriptor> Cached = new(StringComparer.Ordinal);
	/// <summary>
	/// Empty manifest until a discovery call succeeds.
	/// </summary>
	private static LanguageManifest _available = new(1, "1", []);
	private static string _deviceLanguage = FallbackLanguageTag;
	private static string _preference = LanguageChoice.Automatic;
	/// <summary>
	/// Earliest time an unforced refresh contacts the server; the default value lets the first
	/// refresh through.
	/// </summary>
	private static DateTimeOffset _next;
	/// <summary>
	/// Builds a fresh store on each access, rooted under the app data directory.
	/// </summary>
	private static LanguagePackStore Store => new(Path.Combine(FileSystem.AppDataDirectory, PacksDirectory), ServiceEndpoint.Current);

	public static LanguageChoice Selected { get; private set; } = LanguageChoice.Resolve(null, null);
	/// <summary>
	/// Follows the text currently loaded in UiText, not Selected, so it only changes once that text
	/// is re-initialized.
	/// </summary>
	public static FlowDirection Direction => UiText.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
	public static event Action? Changed;

	public sealed record Option(string Tag, string Name);
	public static IReadOnlyList<Option> Options
	{
		get
		{
			var list = new List<Option>
			{
				new(LanguageChoice.Automatic, L.Settings_Language_Automatic),
				new(DefaultLanguageTag, L.Default_Native_Name), new(FallbackLanguageTag, L.Default_Spanish_Native_Name)
			};
			// Merges cached and discovered descriptors and drops the two built-in tags. It keeps
			// the highest Revision per tag and sorts by native name; cached fr at revision 2 plus
			// discovered fr at revision 3 yields one option from revision 3.
			list.AddRange(Cached.Values.Concat(_available.Languages).Where(x => x.Tag is not (DefaultLanguageTag or FallbackLanguageTag)).GroupBy(x => x.Tag).Select(x => x.OrderByDescending(d => d.Revision).First())
				.OrderBy(x => x.NativeName, StringComparer.Ordinal).Select(x => new Option(x.Tag, x.NativeName)));
			return list;
		}
	}
	/// <summary>
	/// FindIndex gives -1 when the preference is not listed, and Math.Max turns that into 0, the
	/// automatic entry.
	/// </summary>
	public static int SelectedIndex => Math.Max(0, Options.ToList().FindIndex(x => x.Tag == _preference));
	/// <summary>
	/// A language with no installed pack counts as revision 0, so a revision mismatch alone also
	/// demands a restart.
	/// </summary>
	public static bool RequiresRestart => Selected.Language != UiText.Language || (LanguageCatalog.Installed.Find(Selected.Language)?.Descriptor.Revision ?? 0) != UiText.Revision;
	/// <summary>
	/// Normalizes a device name such as "pt_BR" to "pt-br".
	/// </summary>
	private static string Requested => (_preference == LanguageChoice.Automatic ? _deviceLanguage : _preference).Replace('_', '-').ToLowerInvariant();
	public static bool LatinFont
	{
		get
		{
			var primary = Requested.Split('-')[0];
			return primary is "en" or "es" or "pt" or "pt-pt";
		}
	}
	public static bool WaitsForFirstPack
	{
		get
		{
			// Waits only off Windows, in automatic mode, when resolution fell back to "en" while
			// the device asks for something else; a failing preference read counts as not waiting.
			if (OperatingSystem.IsWindows()
				|| _preference != LanguageChoice.Automatic
				|| Selected.Language != FallbackLanguageTag
				|| Requested.StartsWith(FallbackLanguageTag, StringComparison.Ordinal)) return false;
			try { return !Preferences.Default.Get(FirstPackKey, false); }
			catch { return false; }
		}
	}
	public static async Task FetchFirstPackAsync()
	{
		if (!WaitsForFirstPack) return;
		try
		{
			// Four-second budget; the cancellation is swallowed below, so startup continues in the
			// fallback language.
			using var patience = new CancellationTokenSource(TimeSpan.FromSeconds(4));
			// On a false result the flag stays unset, so the next launch tries again.
			if (!await RefreshAsync(false, patience.Token)) return;
			Preferences.Default.Set(FirstPackKey, true);
			// Re-initializes text directly, because SyncUi does nothing outside Windows.
			UiText.Initialize(Selected);
			System.Globalization.CultureInfo.CurrentUICulture = Selected.Culture;
			System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = Selected.Culture;
		}
		catch (OperationCanceledException) { }
		catch (Exception error) { AppFaultLog.Record("first language pack", error); }
	}

	private static string SystemCulture() => System.Globalization.CultureInfo.CurrentUICulture.Name;
	public static void Load()
	{
		UiText.TrackLiveResources = OperatingSystem.IsWindows();
		_deviceLanguage = SystemCulture();
		try
		{
			_preference = Preferences.Default.Get(Key, LanguageChoice.Automatic);
			// Only the built-in tags and candidates for the requested language are registered;
			// other packs are cached only so they show up in Options.
			var candidates = LanguageCatalog.Candidates(Requested).ToHashSet(StringComparer.Ordinal);
			foreach (var pack in Store.ReadInstalled())
			{
				Cached[pack.Descriptor.Tag] = pack.Descriptor;
				if (pack.Descriptor.Tag is DefaultLanguageTag or FallbackLanguageTag || candidates.Contains(pack.Descriptor.Tag)) LanguageCatalog.Installed.Register(pack);
			}
		}
		catch (Exception error) { AppFaultLog.Record("language cache", error); }
		// Runs even if reading the cache failed, so a selection always exists.
		Selected = LanguageChoice.Resolve(_preference, _deviceLanguage);
		UiText.Initialize(Selected);
		System.Globalization.CultureInfo.CurrentUICulture = Selected.Culture;
		System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = Selected.Culture;
	}

	private static void Register(LanguagePack pack)
	{
		Cached[pack.Descriptor.Tag] = pack.Descriptor;
		LanguageCatalog.Installed.Register(pack);
	}

	private static string PersistedEffective()
	{
		try
		{
			// Returns the first candidate known to the manifest, the cache or the installed
			// catalog, and "en" otherwise.
			foreach (var candidate in LanguageCatalog.Candidates(LanguagePack.Normalize(_deviceLanguage)))
			{
				if (_available.Languages.Any(x => x.Tag == candidate) || Cached.ContainsKey(candidate) || LanguageCatalog.Installed.Supports(candidate)) return candidate;
			}
		}
		catch (System.Globalization.CultureNotFoundException) { }
		return FallbackLanguageTag;
	}

	// Refreshes are throttled unless forced.
	public static async Task<bool> RefreshAsync(bool force = false, CancellationToken ct = default)
	{
		await Gate.WaitAsync(ct);
		try
		{
			// A throttled call reports success without contacting the server.
			if (!force && _next > DateTimeOffset.UtcNow) return true;
			using var client = new LanguagePackClient(ServiceEndpoint.Current);
			_available = await client.Discover(ct);
			// Downloads at most two packs, one for the displayed language and one for the
			// preference's effective tag; Distinct avoids fetching the same one twice.
			foreach (var tag in new[] { UiText.Language, _preference == LanguageChoice.Automatic ? PersistedEffective() : _preference }.Distinct())
			{
				var descriptor = _available.Languages.FirstOrDefault(x => x.Tag == tag);
				if (descriptor is not null) Register(await client.Download(descriptor, Store, ct));
			}
			Selected = LanguageChoice.Resolve(_preference, _deviceLanguage);
			// Success delays the next unforced refresh by six hours, while the failure path sets
			// five minutes, still raises Changed and returns false.
			_next = DateTimeOffset.UtcNow.AddHours(6);
			await SyncUiAsync();
			Changed?.Invoke();
			return true;
		}
		catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
		catch (Exception error) { _next = DateTimeOffset.UtcNow.AddMinutes(5); AppFaultLog.Report("language discovery", error); Changed?.Invoke(); return false; }
		finally { Gate.Release(); }
	}

	// Selection downloads before changing state so a failed or cancelled request leaves the app untouched.
	public static async Task<bool> SelectAsync(string tag, CancellationToken ct)
	{
		// Tracks ownership so finally releases Gate only after a successful wait.
		var acquired = false;
		try
		{
			var effective = tag == LanguageChoice.Automatic ? PersistedEffective() : tag;
			// Fast path without Gate when the pack is already installed.
			if (Options.Any(x => x.Tag == tag) && LanguageCatalog.Installed.Supports(effective)) return await ApplyAsync(tag, ct);

			await Gate.WaitAsync(ct);
			acquired = true;
			// Checked again after waiting, since a concurrent refresh may have changed Options.
			if (!Options.Any(x => x.Tag == tag)) return false;
			var resolved = tag == LanguageChoice.Automatic ? PersistedEffective() : tag;
			if (!LanguageCatalog.Installed.Supports(resolved))
			{
				// Disk is tried before the network.
				var cached = Store.Read(resolved);
				if (cached is not null) Register(cached);
			}
			if (!LanguageCatalog.Installed.Supports(resolved))
			{
				var descriptor = _available.Languages.FirstOrDefault(x => x.Tag == resolved);
				if (descriptor is not null)
				{
					// Only a failure outside automatic mode, with the pack still missing, reaches
					// the outer catch and returns false.
					try { using var client = new LanguagePackClient(ServiceEndpoint.Current); Register(await client.Download(descriptor, Store, ct)); }
					// Automatic mode and an already applied resource must remain usable without the server.
					catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
					catch when (tag == LanguageChoice.Automatic || LanguageCatalog.Installed.Supports(resolved)) { }
				}
			}
			// Automatic mode is validated against the supported match for the device culture
			// rather than the discovery candidate.
			if (tag == LanguageChoice.Automatic) resolved = LanguageChoice.Supported(_deviceLanguage);
			if (!LanguageCatalog.Installed.Supports(resolved)) return false;
			return await ApplyAsync(tag, ct);
		}
		catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
		catch (Exception error) { AppFaultLog.Record("language selection", error); return false; }
		finally { if (acquired) Gate.Release(); }
	}

	private static Task<bool> ApplyAsync(string tag, CancellationToken ct) => MainThread.InvokeOnMainThreadAsync(() =>
	{
		// Cancellation is checked once, on the main thread, before any state changes.
		ct.ThrowIfCancellationRequested();
		var previous = Selected;
		try
		{
			Selected = LanguageChoice.Resolve(tag, _deviceLanguage);
			SyncUi();
			// The tag is stored only after SyncUi succeeds, and _preference is updated last, so a
			// failed sync persists nothing.
			Preferences.Default.Set(Key, tag);
			_preference = tag;
		}
		catch
		{
			// Restores and re-syncs the previous selection, then rethrows so SelectAsync logs the
			// error and returns false.
			Selected = previous;
			try { SyncUi(); }
			catch (Exception rollback) { AppFaultLog.Record("language rollback", rollback); }
			throw;
		}
		Changed?.Invoke();
		return true;
	});

	// Windows resources are replaced eagerly on the UI thread; other platforms wait for a relaunch.
	private static Task SyncUiAsync() => OperatingSystem.IsWindows() && RequiresRestart
		? MainThread.InvokeOnMainThreadAsync(SyncUi)
		: Task.CompletedTask;

	private static void SyncUi()
	{
		// Does nothing off Windows or when the loaded text already matches; there the next Load
		// applies the choice.
		if (!OperatingSystem.IsWindows() || !RequiresRestart) return;
		UiText.Initialize(Selected);
		System.Globalization.CultureInfo.CurrentUICulture = Selected.Culture;
		System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = Selected.Culture;
		LiveLanguage.Refresh();
	}

	public static void Attach(Window window)
	{
		// One token per window, cancelled on Destroying to stop a pending refresh.
		var lifetime = new CancellationTokenSource();
		// An async void handler must not throw, so cancellation is caught here.
		async void OnActive(object? sender, EventArgs e) { try { await RefreshAsync(false, lifetime.Token); } catch (OperationCanceledException) { } }
		window.Activated += OnActive;
		window.Resumed += OnActive;
		window.Destroying += (_, _) => { lifetime.Cancel(); window.Activated -= OnActive; window.Resumed -= OnActive; };
	}
}
