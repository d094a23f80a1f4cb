/*
 * Loads and checks translation packs and the manifest that lists them, all stored as JSON.
 * `Decode` enforces a size limit, parses once to reject duplicate field names, then deserializes
 * with strict options. `ReadManifest` checks every listed descriptor. `Read` rebuilds a descriptor
 * from the pack's own fields, its SHA-256 and its length, and can compare it with a manifest
 * entry. It then checks the plural rules and requires exactly the string keys and placeholders
 * that the embedded contract defines, so `Get` and `Category` work on data that passed these
 * checks.
 */
using System.Collections.Frozen;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Alsatix.Localization;

public sealed partial class LanguagePack
{
    public const int MaxBytes = 8 * 1024 * 1024;
    public const int MaxManifestBytes = 64 * 1024;
    public const int MaxLanguages = 40;
    /// <summary>
    /// Web defaults match property names without regard to case, so `CheckUnique` compares names
    /// the same way. Unmapped members are rejected, which makes unknown fields an error.
    /// </summary>
    public static JsonSerializerOptions Json { get; } =
        new(JsonSerializerDefaults.Web)
        {
            MaxDepth = 24,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
            TypeInfoResolver = LanguageJsonContext.Default
        };
    /// <summary>
    /// Maps each message key to its contract. `Read` uses it to build the exact set of keys a pack
    /// must hold.
    /// </summary>
    public static IReadOnlyDictionary<string, MessageContract> Contract { get; } = ReadContract();

    readonly FrozenDictionary<string, string> _strings;
    readonly PluralRule[] _rules;

    public LanguageDescriptor Descriptor { get; }
    public CultureInfo Culture { get; }

    private LanguagePack(LanguagePackage package, LanguageDescriptor descriptor)
    {
        Descriptor = descriptor;
        Culture = CultureInfo.GetCultureInfo(package.Tag);
        _strings = package.Strings.ToFrozenDictionary(StringComparer.Ordinal);
        // The array is kept as deserialized. Its order decides which rule `Category` tries first.
        _rules = package.Plurals;
    }
    /// <summary>
    /// An unknown key throws `KeyNotFoundException` from the frozen dictionary.
    /// </summary>
    public string Get(string key) => _strings[key];
    /// <summary>
    /// Rules form an OR of AND groups. A count takes the category of the first rule with any group
    /// whose tests all match, and gets "other" if none does.
    /// </summary>
    public string Category(long count) => _rules.FirstOrDefault(rule =>
        rule.Any.Any(all => all.All(test => test.Matches(count))))?.Category ?? "other";
    public static string Hash(ReadOnlySpan<byte> bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));
    /// <summary>
    /// Accepts only the lowercase 64-character hex form that `Hash` produces.
    /// </summary>
    public static bool IsHash(string value) => value is { Length: 64 } && value.All(
        c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'));
    public static bool IsTag(string tag) => tag is { Length: >= 2 and <= 35 } && TagPattern().IsMatch(tag);
    /// <summary>
    /// For example, "en_US" becomes "en-us". `ValidateDescriptor` requires tags already in this
    /// form.
    /// </summary>
    public static string Normalize(string tag) => CultureInfo.GetCultureInfo(tag.Replace('_', '-')).Name.ToLowerInvariant();
    public static void ValidateDescriptor(LanguageDescriptor value)
    {
        // `NativeName` may not contain format characters, such as bidirectional override marks, or
        // control characters.
        if (!IsTag(value.Tag) || Normalize(value.Tag) != value.Tag ||
            string.IsNullOrWhiteSpace(value.NativeName) || value.NativeName.Length > 80 ||
            value.NativeName.Any(c => char.IsControl(c) || char.GetUnicodeCategory(c) == UnicodeCategory.Format) ||
            value.Direction is not "ltr" and not "rtl" || value.Revision < 1 || !IsHash(value.Sha256) ||
            value.Bytes is < 1 or > MaxBytes)
            throw new InvalidDataException("Invalid language descriptor.");
    }
    public static LanguageManifest ReadManifest(byte[] bytes, string schema)
    {
        var manifest = Decode<LanguageManifest>(bytes, MaxManifestBytes);
        // The caller supplies the schema that the manifest must match, and a missing languages
        // array is rejected.
        if (manifest.Version != 1 || manifest.Schema != schema ||
            manifest.Languages is not { Length: <= MaxLanguages })
            throw new InvalidDataException("Incompatible language manifest.");
        var tags = new HashSet<string>(StringComparer.Ordinal);
        foreach (var language in manifest.Languages)
        {
            if (language is null)
                throw new InvalidDataException("Null language.");
            ValidateDescriptor(language);
            // Tags are already normalized, so an ordinal check catches every repeated tag.
            if (!tags.Add(language.Tag))
                throw new InvalidDataException("Duplicate language.");
        }
        return manifest;
    }
    public static LanguagePack Read(byte[] bytes, LanguageDescriptor? expected = null)
    {
        var package = Decode<LanguagePackage>(bytes, MaxBytes);
        // The hash and length come from the raw bytes, so a manifest entry pins the exact file
        // content.
        var descriptor = new LanguageDescriptor(package.Tag, package.NativeName, package.Direction,
            package.Revision, Hash(bytes), bytes.Length);
        // The descriptor is checked, and compared with the manifest entry, before version, schema
        // and nulls are checked.
        ValidateDescriptor(descriptor);
        if (expected is not null && descriptor != expected)
            throw new InvalidDataException("Language package does not match its manifest.");
        if (package.Version != 1 || package.Schema != "78a8697ffa52539bae90e20da2f5829746ed9ed1005d1da4ac24ab0ab3581b65" ||
            package.Strings is null || package.Plurals is null)
            throw new InvalidDataException("Incompatible language package.");
        // "other" is preset, so a rule may not claim it, and every plural message needs an "other"
        // form.
        var categories = new HashSet<string>(StringComparer.Ordinal) { "other" };
        if (package.Plurals.Length > 5)
            throw new InvalidDataException("Too many plural rules.");
        foreach (var rule in package.Plurals)
        {
            if (rule is null || rule.Category is not (
                    "zero" or "one" or "two" or "few" or "many") ||
                !categories.Add(rule.Category) || rule.Any is not { Length: > 0 and <= 8 })
                throw new InvalidDataException("Invalid plural rule.");
            foreach (var all in rule.Any)
            {
                if (all is not { Length: > 0 and <= 8 })
                    throw new InvalidDataException("Invalid plural conjunction.");
                // Each range needs Min >= 0 and Max >= Min. With a modulo, that value must be
                // positive and greater than Max. For example, Modulo 10 with Min 2 and Max 4
                // passes, but Max 10 fails.
                if (all.Any(x => x is null || x.Min < 0 || x.Max < x.Min ||
                        (x.Modulo is not null and <= 0) || (x.Modulo is { } v && x.Max >= v)))
                    throw new InvalidDataException("Invalid plural range.");
            }
        }
        var expectedKeys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var (key, definition) in Contract)
        {
            // A plural message needs one string for each allowed category, such as "items.one" and
            // "items.other". Other messages use an empty category, which stands for the bare key.
            foreach (var category in definition.Plural ? categories : new HashSet<string> { "" })
            {
                var storageKey = key + (category.Length == 0 ? "" : "." + category);
                expectedKeys.Add(storageKey);
                if (!package.Strings.TryGetValue(storageKey, out var value) || string.IsNullOrWhiteSpace(value) ||
                    value.Length > 32 * 1024)
                    throw new InvalidDataException("Missing or invalid translation: " + storageKey);
                var matches = Placeholder().Matches(value);
                var names = matches.Select(x => x.Groups[1].Value).ToHashSet(StringComparer.Ordinal);
                var expectedNames = definition.Args.Keys.ToHashSet(StringComparer.Ordinal);
                // A plural form may leave out `{count}`, for example "one item", but it may not
                // add names the contract lacks.
                if (definition.Plural && !names.Contains("count"))
                    expectedNames.Remove("count");
                // Once matched placeholders are removed, no stray brace may remain. A format such
                // as `{count:N0}` must appear in `Formats` as "count:N0".
                if (!names.SetEquals(expectedNames) || Placeholder().Replace(value, "").IndexOfAny(['{', '}']) >= 0 ||
                    matches.Any(x => x.Groups[2].Success &&
                        !definition.Formats.Contains($"{x.Groups[1].Value}:{x.Groups[2].Value}", StringComparer.Ordinal)))
                    throw new InvalidDataException("Invalid translation placeholders: " + storageKey);
                // Tab, newline and carriage return are the only control characters allowed.
                if (value.Any(c => char.IsControl(c) && c is not '\t' and not '\n' and not '\r'))
                    throw new InvalidDataException("Invalid translation control character.");
            }
        }
        // Keys the contract doesn't expect make the whole pack fail.
        if (!expectedKeys.SetEquals(package.Strings.Keys))
            throw new InvalidDataException("Unexpected translation keys.");
        return new LanguagePack(package, descriptor);
    }
    public static T Decode<T>(byte[] bytes, int limit)
    {
        // Empty input is rejected along with input over the limit.
        if (bytes.Length == 0 || bytes.Length > limit)
            throw new InvalidDataException("Language data exceeds its size limit.");
        using var document = JsonDocument.Parse(bytes,
            new JsonDocumentOptions { MaxDepth = 24 });
        // Parsing happens twice. The first pass, as a `JsonDocument`, exists only to find
        // duplicate names at any depth before deserialization would let one value silently
        // override another.
        CheckUnique(document.RootElement);
        return JsonSerializer.Deserialize<T>(bytes, Json) ??
            throw new InvalidDataException("Empty language data.");
    }
    private static void CheckUnique(JsonElement value)
    {
        if (value.ValueKind == JsonValueKind.Object)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in value.EnumerateObject())
            {
                if (!names.Add(item.Name))
                    throw new InvalidDataException("Duplicate language field.");
                CheckUnique(item.Value);
            }
        }
        else if (value.ValueKind == JsonValueKind.Array)
            foreach (var item in value.EnumerateArray())
                CheckUnique(item);
    }
    static IReadOnlyDictionary<string, MessageContract> ReadContract()
    {
        // The contract is an embedded resource. If it is missing, the type initializer fails.
        using var stream = typeof(LanguagePack).Assembly.GetManifestResourceStream(
            "Alsatix.Localization.CatalogContract.json")!;
        return JsonSerializer.Deserialize<Dictionary<string, MessageContract>>(stream, Json)!
            .ToFrozenDictionary(StringComparer.Ordinal);
    }
    /// <summary>
    /// Accepts a lowercase two- or three-letter first subtag followed by hyphenated subtags of 2 to
    /// 8 lowercase letters or digits.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^[a-z]{2,3}(?:-[a-z0-9]{2,8})*$",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex TagPattern();
    /// <summary>
    /// Group 1 holds the argument name and optional group 2 holds its format, as in `{count:N0}`.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\{([A-Za-z][A-Za-z0-9]*)(?::([^{}]+))?\}",
        System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex Placeholder();
}
