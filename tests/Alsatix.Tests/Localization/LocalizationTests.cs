using System.Reflection;
using System.Resources;
using System.Text.Json;
using Alsatix.Localization;

namespace Alsatix.Tests.Localization;

public class LocalizationTests
{
    [Fact]
    public void EveryAccessorOfLReadsItsText()
    {
        using var _ = UiText.UseLanguage("ar");
        foreach (var property in typeof(L).GetProperties(BindingFlags.Public | BindingFlags.Static))
            Call(property.Name, () => property.GetValue(null));
        foreach (var method in typeof(L).GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => !m.IsSpecialName))
        {
            var parameters = method.GetParameters();
            foreach (var count in parameters.Any(p => p.Name == "count") ? new long[] { 0, 1, 2, 5, 11, 100 } : [1])
                Call(method.Name, () => method.Invoke(null, parameters.Select(p => Sample(p.ParameterType, count)).ToArray()));
        }
    }

    static void Call(string name, Func<object?> call)
    {
        try { call(); }
        catch (TargetInvocationException error) { Assert.Fail($"L.{name}: {error.InnerException?.Message}"); }
    }

    static object Sample(Type type, long count) => type switch
    {
        _ when type == typeof(string) => "x",
        _ when type == typeof(int) => (int)count,
        _ when type == typeof(long) => count,
        _ when type == typeof(decimal) => (decimal)count,
        _ when type == typeof(double) => (double)count,
        _ when type == typeof(DateTimeOffset) => new DateTimeOffset(2025, 1, 2, 3, 4, 5, TimeSpan.Zero),
        _ when type == typeof(DateOnly) => new DateOnly(2025, 1, 2),
        _ when Nullable.GetUnderlyingType(type) is { } inner => Sample(inner, count),
        _ => throw new NotSupportedException(type.Name)
    };

    [Theory]
    [InlineData("ar", 0, "zero")]
    [InlineData("ar", 1, "one")]
    [InlineData("ar", 2, "two")]
    [InlineData("ar", 103, "few")]
    [InlineData("ar", 11, "many")]
    [InlineData("ar", 100, "other")]
    [InlineData("en", 0, "other")]
    [InlineData("en", 1, "one")]
    [InlineData("en", 2, "other")]
    public void PluralCategoryFollowsTheLanguage(string language, long count, string category) =>
        Assert.Equal(category, UiText.PluralCategory(language, count));

    [Fact]
    public void UnknownKeyOrMismatchedArgumentsThrow()
    {
        Assert.Throws<MissingManifestResourceException>(() => UiText.Get("No.Such.Key"));
        Assert.Throws<FormatException>(() => UiText.Format("Jackaroo.Player", ("player", 1)));
    }

    [Fact]
    public void PackChoosesPluralCategoryByItsOwnRules()
    {
        var pack = LanguagePack.Read(Package());
        Assert.Equal(["one", "few", "other", "few"], new long[] { 1, 3, 5, 22 }.Select(pack.Category));
    }

    [Theory]
    [InlineData("missing key")]
    [InlineData("extra key")]
    [InlineData("wrong placeholder")]
    [InlineData("wrong schema")]
    [InlineData("other as rule")]
    public void BadPackIsRejected(string fault) =>
        Assert.Throws<InvalidDataException>(() => LanguagePack.Read(Package(fault)));

    [Fact]
    public void CatalogFallsBackToShorterTagsThenEnglish()
    {
        var catalog = new LanguageCatalog();
        Assert.Equal("ar", catalog.Resolve("ar-EG"));
        Assert.Equal("en", catalog.Resolve("fr-CA"));
        Assert.Equal("en", catalog.Resolve("not a tag"));
        catalog.Register(LanguagePack.Read(Package(tag: "pt-br", revision: 2)));
        catalog.Register(LanguagePack.Read(Package(tag: "pt-br", revision: 1)));
        Assert.Equal("pt-br", catalog.Resolve("pt-AO"));
        Assert.Equal(2, catalog.Find("pt-br")!.Descriptor.Revision);
    }

    static byte[] Package(string fault = "", string tag = "pl", long revision = 1)
    {
        var strings = new Dictionary<string, string>();
        foreach (var (key, contract) in LanguagePack.Contract)
        {
            var text = "t" + string.Concat(contract.Args.Keys.Select(name => $" {{{name}}}"));
            foreach (var category in contract.Plural ? new[] { ".one", ".few", ".other" } : [""])
                strings[key + category] = text;
        }
        if (fault == "missing key") strings.Remove("Common.Ok");
        if (fault == "extra key") strings["No.Such.Key"] = "t";
        if (fault == "wrong placeholder") strings["Jackaroo.Player"] = "{player}";
        PluralRule[] rules =
        [
            new(fault == "other as rule" ? "other" : "one", [[new(null, 1, 1)]]),
            new("few", [[new(10, 2, 4), new(100, 12, 14, true)]])
        ];
        var schema = fault == "wrong schema" ? "1" : CatalogVersion.Schema;
        return JsonSerializer.SerializeToUtf8Bytes(
            new LanguagePackage(1, schema, tag, "Test", "ltr", revision, rules, strings), LanguagePack.Json);
    }
}
