using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Stores a council request already accepted by the server but not yet confirmed by refresh.</summary>
public interface ICouncilCommandStore
{
    Task<CouncilCommand?> ReadAsync(Uri server, Guid actor);
    Task WriteAsync(Uri server, Guid actor, CouncilCommand command);
}
