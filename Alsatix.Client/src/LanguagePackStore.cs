/*
 * Caches downloaded language packs on disk under a folder named by the hash of the server origin's
 * scheme and authority, which keeps packs from different servers apart. Read and ReadInstalled
 * treat a missing, oversized, unparsable or mislabelled file as absent. Save checks the bytes
 * against the descriptor hash. It then works under both an in-process lock and a lock file,
 * replaces a pack only when the new revision is higher, and writes through a temporary file that
 * is moved into place.
 */
using System.Text.Json;
using Alsatix.Localization;

namespace Alsatix.Client;

/// <summary>Atomic origin-scoped local cache; SHA and monotonic revision are independently validated.</summary>
public sealed class LanguagePackStore {
    private readonly string _directory;
    private readonly object _gate = new();
    public LanguagePackStore(string root, Uri origin) {
        _directory = Path.Combine(root, LanguagePack.Hash(System.Text.Encoding.UTF8.GetBytes(origin.GetLeftPart(UriPartial.Authority))), "languages");
    }
    public LanguagePack? Read(string tag) {
        if (!LanguagePack.IsTag(tag)) return null;
        string path = Path.Combine(_directory, tag + ".langpack.zip");
        if (!File.Exists(path)) return null;
        try {
            var info = new FileInfo(path);
            // 8L << 20 is 8,388,608 bytes (8 MiB), so larger files are refused before being loaded
            // into memory.
            if (info.Length > 8L << 20) return null;
            var pack = LanguagePack.Read(File.ReadAllBytes(path));
            return pack.Descriptor.Tag == tag ? pack : null;
        } catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or JsonException or ArgumentException) {
            return null;
        }
    }
    public IEnumerable<LanguagePack> ReadInstalled() {
        if (!Directory.Exists(_directory)) yield break;
        foreach (string file in Directory.EnumerateFiles(_directory, "*.langpack.zip").Take(40)) {
            // Stripping two extensions turns "fr.langpack.zip" into "fr", which Read then
            // revalidates as a tag.
            var pack = Read(Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(file)));
            if (pack is not null) yield return pack;
        }
    }
    public void Save(byte[] bytes, LanguagePack pack) {
        if (LanguagePack.Hash(bytes) != pack.Descriptor.Sha256) throw new InvalidDataException("Language pack hash does not match.");
        lock (_gate) {
            Directory.CreateDirectory(_directory);
            // The lock file is held open with FileShare.None for the whole check-and-replace, so
            // other processes using this store are shut out too.
            using var guard = new FileStream(Path.Combine(_directory, ".store.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            var current = Read(pack.Descriptor.Tag);
            // Equal revisions are skipped as well: a stored 3 and an incoming 3 leave the file
            // untouched.
            if (current is not null && current.Descriptor.Revision >= pack.Descriptor.Revision) return;
            string path = Path.Combine(_directory, pack.Descriptor.Tag + ".langpack.zip");
            string temp = path + ".new." + Guid.NewGuid().ToString("N") + ".tmp";
            try {
                using (var output = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
                    output.Write(bytes);
                    output.Flush(true);
                }
                File.Move(temp, path, true);
            } finally { if (File.Exists(temp)) File.Delete(temp); }
        }
    }
}
