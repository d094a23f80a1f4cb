using System.Runtime.CompilerServices;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Canonical public identities observed on one client's online services. Older names cannot replace newer ones.</summary>
public sealed class PublicIdentityState
{
    private static readonly ConditionalWeakTable<IOnlineServices, PublicIdentityState> States = new();
    private readonly Dictionary<(Uri Server, Guid Player), (long Version, string Name)> _names = [];
    private readonly object _gate = new();

    /// <summary>Current canonical name, or null when this client has not seen the identity yet.</summary>
    public string? Name(Uri? server, Guid? player)
    {
        lock (_gate)
            return server is not null && player is { } id && _names.TryGetValue((server, id), out var value)
                ? value.Name : null;
    }

    public event Action<Guid>? Changed;

    public static PublicIdentityState For(IOnlineServices services) => States.GetValue(services, _ => new());

    public void Observe(Uri server, PlayerProfileView profile) => Observe(server, profile.PlayerId, profile.Version, profile.DisplayName);

    public void Observe(Uri server, Guid player, long version, string name)
    {
        lock (_gate)
        {
            var key = (server, player);
            if (_names.TryGetValue(key, out var current))
            {
                if (current.Version >= version) return;
                _names[key] = (version, name);
                if (current.Name == name) return;  // still record the newer version
            }
            else _names[key] = (version, name);
        }
        Changed?.Invoke(player);
    }
}
