using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace Alsatix.LabHost;

/// <summary>
/// The device services that plain net10.0 MAUI leaves unimplemented and the app calls, installed through the
/// Essentials classes' own (internal) SetDefault/SetCurrent hooks: settings and secure settings kept in files
/// under the data folder, package files read from the app's Resources/Raw, the clipboard's text kept in memory (and
/// printed when set), and the rest printed.
/// </summary>
internal static class HostEssentials
{
    public static void Install(HostLoop loop, string data, Action<string> print, Action<string> announce)
    {
        Use(typeof(MainThread), "SetCustomImplementation", (Func<bool>)(() => !loop.IsDispatchRequired), (Action<Action>)(action => loop.Dispatch(action)));
        Use(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(data, "preferences.json")));
        Use(typeof(SecureStorage), "SetDefault", new FileSecureStorage(Path.Combine(data, "secure-storage.json")));
        Use(typeof(FileSystem), "SetCurrent", new HostFileSystem(data));
        Use(typeof(SemanticScreenReader), "SetDefault", new HostScreenReader(announce));
        Use(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        Use(typeof(AppInfo), "SetCurrent", new HostAppInfo(print));
        Use(typeof(Connectivity), "SetCurrent", new HostConnectivity());
        Use(typeof(Browser), "SetDefault", new HostBrowser(print));
        Use(typeof(Launcher), "SetDefault", new HostLauncher(print));
        Use(typeof(Share), "SetDefault", new HostShare(print));
        Use(typeof(Clipboard), "SetDefault", new HostClipboard(print));
    }

    private static void Use(Type essentials, string hook, params object[] implementation) =>
        essentials.GetMethod(hook, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(null, implementation);

    /// <summary>A JSON file of named tables; each call reads from memory and writes the whole file.</summary>
    private class JsonFile(string path)
    {
        protected readonly Dictionary<string, Dictionary<string, string>> Tables = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path)) ?? []
            : [];

        protected Dictionary<string, string> Table(string? name)
        {
            if (!Tables.TryGetValue(name ?? "", out var table)) Tables[name ?? ""] = table = [];
            return table;
        }

        protected void Save() => File.WriteAllText(path, JsonSerializer.Serialize(Tables));
    }

    private sealed class FilePreferences(string path) : JsonFile(path), IPreferences
    {
        public bool ContainsKey(string key, string? sharedName = null)
        {
            lock (Tables) return Table(sharedName).ContainsKey(key);
        }

        public void Remove(string key, string? sharedName = null)
        {
            lock (Tables) { Table(sharedName).Remove(key); Save(); }
        }

        public void Clear(string? sharedName = null)
        {
            lock (Tables) { Table(sharedName).Clear(); Save(); }
        }

        public void Set<T>(string key, T value, string? sharedName = null)
        {
            lock (Tables)
            {
                if (value is null) Table(sharedName).Remove(key);
                else Table(sharedName)[key] = JsonSerializer.Serialize(value);
                Save();
            }
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            lock (Tables)
                return Table(sharedName).TryGetValue(key, out var json) ? JsonSerializer.Deserialize<T>(json) ?? defaultValue : defaultValue;
        }
    }

    private sealed class FileSecureStorage(string path) : JsonFile(path), ISecureStorage
    {
        public Task<string?> GetAsync(string key)
        {
            lock (Tables) return Task.FromResult(Table(null).GetValueOrDefault(key));
        }

        public Task SetAsync(string key, string value)
        {
            lock (Tables) { Table(null)[key] = value; Save(); }
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            lock (Tables) { var removed = Table(null).Remove(key); Save(); return removed; }
        }

        public void RemoveAll()
        {
            lock (Tables) { Table(null).Clear(); Save(); }
        }
    }

    private sealed class HostFileSystem(string data) : IFileSystem
    {
        private static readonly string Package = Path.Combine(AppContext.BaseDirectory, "Resources", "Raw");

        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(data, "Cache")).FullName;
        public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(data, "AppData")).FullName;

        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(Package, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(Package, filename)));
    }

    private sealed class HostScreenReader(Action<string> announce) : ISemanticScreenReader
    {
        public void Announce(string text) => announce(text);
    }

    private sealed class HostDeviceInfo : IDeviceInfo
    {
        public string Model => "console";
        public string Manufacturer => "";
        public string Name => Environment.MachineName;
        public string VersionString => Environment.OSVersion.VersionString;
        public Version Version => Environment.OSVersion.Version;
        public DevicePlatform Platform => DevicePlatform.Unknown;
        public DeviceIdiom Idiom => DeviceIdiom.Desktop;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    private sealed class HostAppInfo(Action<string> print) : IAppInfo
    {
        private static readonly AssemblyName App = typeof(Alsatix.AccessibilityLab.App).Assembly.GetName();

        public string PackageName => App.Name!;
        public string Name => App.Name!;
        public string VersionString => Version.ToString(3);
        public Version Version => App.Version ?? new Version(1, 0, 0);
        public string BuildString => Version.Revision > 0 ? Version.Revision.ToString() : "1";
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        public void ShowSettingsUI() => print("(settings) the app asked to open its system settings");
    }

    private sealed class HostConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
    }

    private sealed class HostBrowser(Action<string> print) : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            print($"(browser) open {uri}");
            return Task.FromResult(true);
        }
    }

    private sealed class HostLauncher(Action<string> print) : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            print($"(launcher) open {uri}");
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            print($"(launcher) open file {request.File?.FullPath}");
            return Task.FromResult(true);
        }

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    private sealed class HostShare(Action<string> print) : IShare
    {
        public Task RequestAsync(ShareTextRequest request)
        {
            print($"(share) {string.Join(" ", new[] { request.Title, request.Subject, request.Text, request.Uri }.Where(part => !string.IsNullOrEmpty(part)))}");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareFileRequest request)
        {
            print($"(share) {request.Title} {request.File?.FullPath}");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            print($"(share) {request.Title} {string.Join(", ", request.Files?.Select(file => file.FullPath) ?? [])}");
            return Task.CompletedTask;
        }
    }

    private sealed class HostClipboard(Action<string> print) : IClipboard
    {
        private string? _text;

        public bool HasText => !string.IsNullOrEmpty(_text);
        public event EventHandler<EventArgs>? ClipboardContentChanged;

        public Task SetTextAsync(string? text)
        {
            _text = text;
            print($"(clipboard) {text}");
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task<string?> GetTextAsync() => Task.FromResult(_text);
    }
}
