// Stand-in (part of the server stand-in): the store's catalogue, read from the small data file data/store.json. A purchase
// is never paid for here (see Store.Command), so nothing in it is ever granted.
using System.Text.Json;
using Alsatix.Contracts;

namespace Alsatix.Server;

public sealed partial class Store
{
    /// <summary>The products and free avatars of data/store.json, at the stand-in's policy version.</summary>
    public static readonly GrowthCatalog Shop = JsonSerializer.Deserialize<GrowthCatalog>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "store.json")), JsonSerializerOptions.Web)! with { PolicyVersion = PolicyVersion };
}
