using System.Text.Json;
using Alsatix.Contracts;

namespace Alsatix.Client;

/// <summary>The shareable game definition paired with *its* server.</summary>
public sealed record SavedGameCatalog(string Server, DateTimeOffset FetchedAt, GameCatalog Catalog);

/// <summary>
/// The last-known-good game catalog, so a restart (or a server outage) with the server
/// unreachable plays with the cached definitions instead of blocking. Strictly read-only
/// data: a fresh fetch still always validates and replaces it. Pure logic; persistence is the shell's.
/// </summary>
public static class CachedGameCatalog
{
	/// <summary>
	/// The cached catalog, or null when unusable (corrupt, oversize, or cached off a
	/// different server than the configured one).
	/// </summary>
	public static SavedGameCatalog? Restore(string? json, Uri server)
	{
		if (string.IsNullOrEmpty(json) || json.Length > 64 * 1024)
		{
			return null;
		}
		try
		{
			SavedGameCatalog? saved = JsonSerializer.Deserialize<SavedGameCatalog>(json);
			if (saved is null || saved.Server != server.AbsoluteUri)
			{
				return null;
			}
			GameCatalogClient.Validate(saved.Catalog);
			return saved;
		}
		catch (JsonException)
		{
			return null;
		}
	}

	public static string Save(GameCatalog catalog, Uri server, DateTimeOffset now)
	{
		GameCatalogClient.Validate(catalog);
		return JsonSerializer.Serialize(new SavedGameCatalog(server.AbsoluteUri, now, catalog));
	}
}
