/*
 * Resolves UI strings by key for the current language, then formats them with named placeholders
 * or picks a plural form. A language pack is tried first, with embedded resources as the fallback.
 * The active language and pack travel together as one immutable snapshot. An async-flowing scoped
 * snapshot overrides the process-wide one. When tracking is on, every non-empty result is a
 * distinct string instance tied to its key and arguments, so Relocalize can rebuild it after the
 * language changes.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Alsatix.Localization;

public static partial class UiText
{
    private static readonly ResourceManager Resources =
        new("Alsatix.Localization.Resources.Strings", typeof(UiText).Assembly);
    /// <summary>
    /// Flows with the async context, so a scope set in one logical call chain does not affect
    /// others.
    /// </summary>
    private static readonly AsyncLocal<Snapshot> ScopedLanguage = new();
    /// <summary>
    /// Process-wide default, read whenever no scope is set. It starts as "ar" with no pack.
    /// </summary>
    private static Snapshot _active = new("ar", null);
    private static readonly ConditionalWeakTable<string, ResourceText> LiveResources = new();
    private sealed record Snapshot(string Language, LanguagePack? Pack);
    private sealed class Scope : IDisposable
    {
        private readonly Snapshot _previous;
        private bool _disposed;
        public Scope(Snapshot previous) => _previous = previous;
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            ScopedLanguage.Value = _previous;
        }
    }
    /// <summary>
    /// The scoped snapshot wins. When it is null, the global one is read with a volatile read to
    /// see the latest Initialize.
    /// </summary>
    private static Snapshot Active => ScopedLanguage.Value ?? Volatile.Read(ref _active);
    public static string Language => Active.Language;
    public static long Revision => Active.Pack?.Descriptor.Revision ?? 0;
    /// <summary>
    /// Without a pack, only Arabic counts as right-to-left.
    /// </summary>
    public static bool IsRightToLeft => Active.Pack is { } p ? p.Descriptor.Direction == "rtl" : Language == "ar";
    public static CultureInfo Culture => CultureInfo.GetCultureInfo(Language);
    public static string Empty => "";
    public static string Space => " ";
    public static string RightToLeftMark => "\u200F";
    public static string ListSeparator => Get("Common.ListSeparator");
    public static string SentenceSeparator => Get("Common.SentenceSeparator");
    public static string ListSuffix => Get("Common.ListSuffix");
    public static string LabelSeparator => Get("Common.LabelSeparator");
    public static string Dash => Get("Common.Dash");
    public static string Bullet => Get("Common.Bullet");

    /// <summary>
    /// Replaces language and pack in one write, so readers never see a mismatched pair.
    /// </summary>
    public static void Initialize(LanguageChoice choice) =>
        Volatile.Write(ref _active, new(choice.Language, LanguageCatalog.Installed.Find(choice.Language)));

    public static IDisposable UseLanguage(string language)
    {
        var previous = ScopedLanguage.Value;
        var languageChoice = LanguageChoice.Supported(language);
        ScopedLanguage.Value = new(languageChoice, LanguageCatalog.Installed.Find(languageChoice));
        // When no scope was active, previous is null. Disposing then clears the scope and reverts
        // to the global snapshot.
        return new Scope(previous!);
    }
    public static string Get(string key)
    {
        // Looks up the pack first, then resources for Culture, and throws only if both return
        // null.
        var text = Active.Pack?.Get(key) ?? Resources.GetString(key, Culture) ??
            throw new MissingManifestResourceException("Unknown localization key: " + key);
        return Track(text, key);
    }

    public static string Format(string key, params (string Name, object? Value)[] arguments)
    {
        var text = Get(key);
        // Duplicate argument names make ToDictionary throw.
        var values = arguments.ToDictionary(a => a.Name, a => a.Value, StringComparer.Ordinal);
        var required = Placeholder().Matches(text).Select(m => m.Groups[1].Value).ToHashSet(StringComparer.Ordinal);
        // Placeholder names and argument names must match exactly, with no extras or omissions.
        if (!required.SetEquals(values.Keys)) throw new FormatException("Arguments do not match localization key: " + key);
        return Track(Placeholder().Replace(text, match =>
        {
            var value = values[match.Groups[1].Value];
            return value switch
            {
                null => "",
                IFormattable formattable => formattable.ToString(match.Groups[2].Success ? match.Groups[2].Value : null, Culture),
                _ => value.ToString() ?? ""
            };
        }), key, arguments);
    }

    public static string Plural(string key, long count, params (string Name, object? Value)[] arguments)
    {
        if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
        // For example, key "Files" with count 3 in Arabic without a pack looks up "Files.few".
        var exact = key + "." + PluralCategory(Language, count);
        // Count is passed only when the text has {count}, because Format rejects extra arguments.
        var text = Placeholder().Matches(Get(exact)).Any(m => m.Groups[1].Value == "count")
            ? Format(exact, [("count", count), .. arguments])
            : Format(exact, arguments);
        // Re-tracked under the base key with the count, so Relocalize picks the category again.
        return Track(text, key, arguments, count);
    }

    public static string PluralCategory(string language, long count)
    {
        if (count < 0) throw new ArgumentOutOfRangeException(nameof(count));
        var pack = language == Language ? Active.Pack : LanguageCatalog.Installed.Find(language);
        if (pack is not null) return pack.Category(count);
        // Only exact 0, 1 and 2 get their own forms. 103 gives "few", 111 gives "many", and 102
        // and 100 fall to "other".
        if (language == "ar") return count switch
        {
            0 => "zero",
            1 => "one",
            2 => "two",
            _ when count % 100 is >= 3 and <= 10 => "few",
            _ when count % 100 is >= 11 and <= 99 => "many",
            _ => "other"
        };
        return count == 1 ? "one" : "other";
    }

    /// <summary>
    /// Matches {name} or {name:format}. The name starts with a letter, and the format part has no
    /// braces.
    /// </summary>
    [GeneratedRegex(@"\{([A-Za-z][A-Za-z0-9]*)(?::([^{}]+))?\}", RegexOptions.CultureInvariant)]
    private static partial Regex Placeholder();
    public static bool TrackLiveResources { get; set; }

    private static string Track(string value, string key,
        IReadOnlyList<(string Name, object? Value)>? arguments = null, long? count = null)
    {
        if (!TrackLiveResources || value.Length == 0) return value;
        // The copy gives each result its own reference, so the identity-keyed table never shares
        // metadata between equal strings.
        var instance = new string(value.AsSpan());
        LiveResources.Add(instance, new(key, count, arguments?.ToArray()));
        return instance;
    }

    public static string Relocalize(string value)
    {
        if (!LiveResources.TryGetValue(value, out var metadata)) return value;
        var arguments = metadata.Arguments?
            .Select(x => (x.Name, x.Value is string id ? Relocalize(id) : x.Value)).ToArray();
        var updated = metadata.Count is { } count
            ? Plural(metadata.Key, count, arguments ?? [])
            : arguments is null ? Get(metadata.Key) : Format(metadata.Key, arguments);
        // Returns the original reference when the text is unchanged.
        return updated == value ? value : updated;
    }
    private sealed record ResourceText(string Key, long? Count, (string Name, object? Value)[]? Arguments);
}
