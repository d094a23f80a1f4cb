using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Stores a request already accepted by the server but not yet confirmed by refresh.</summary>
public interface IGrowthCommandStore
{
    Task<GrowthCommand?> ReadAsync(Uri server, Guid actor);
    Task WriteAsync(Uri server, Guid actor, GrowthCommand command);
}
