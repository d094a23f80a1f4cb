using System.Text.Json.Serialization;

namespace Alsatix.Localization;

[JsonSerializable(typeof(LanguageManifest))]
[JsonSerializable(typeof(LanguagePackage))]
[JsonSerializable(typeof(Dictionary<string, MessageContract>))]
internal sealed partial class LanguageJsonContext : JsonSerializerContext;
