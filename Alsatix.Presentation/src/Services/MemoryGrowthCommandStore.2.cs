/*
 * Keeps at most one growth command per server and actor in memory, keyed on the server's
 * AbsoluteUri string, so Uri instances with the same absolute form share an entry. Each read and
 * write holds a lock on the dictionary. Writing null removes the entry, and both methods return
 * already-completed tasks.
 */
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

public sealed class MemoryGrowthCommandStore : IGrowthCommandStore
{
    private readonly Dictionary<(string Server, Guid Actor), GrowthCommand> _commands = [];

    public Task<GrowthCommand?> ReadAsync(Uri server, Guid actor)
    {
        lock (_commands)
        {
            return Task.FromResult(_commands.GetValueOrDefault((server.AbsoluteUri, actor)));
        }
    }

    public Task WriteAsync(Uri server, Guid actor, GrowthCommand? command)
    {
        lock (_commands)
        {
            if (command is null)
            {
                _commands.Remove((server.AbsoluteUri, actor));
            }
            else
            {
                _commands[(server.AbsoluteUri, actor)] = command;
            }
            return Task.CompletedTask;
        }
    }
}
