using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Stores a community request already accepted by the server but not yet confirmed by refresh.</summary>
public interface ICommunityCommandStore
{
    Task<CommunityCommand?> ReadAsync(Uri server, Guid actor);
    Task WriteAsync(Uri server, Guid actor, CommunityCommand command);
}
