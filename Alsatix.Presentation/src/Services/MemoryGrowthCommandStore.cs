/*
 * Keeps each player's pending command per server in a dictionary held only in memory, so nothing
 * outlives the process. Both methods finish synchronously under one lock on that dictionary.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Alsatix.Client;
using Alsatix.Contracts;

namespace Alsatix.Presentation.Services;

/// <summary>Transient command store for tests and disposable shells.</summary>
public sealed class MemoryGrowthCommandStore : IGrowthCommandStore
{
    private readonly Dictionary<(string Server, Guid Actor), GrowthCommand> _commands = [];

    public Task<GrowthCommand> ReadAsync(Uri server, Guid actor)
    {
        lock (_commands) return Task.FromResult(_commands.GetValueOrDefault((server.AbsoluteUri, actor)));
    }

    public Task WriteAsync(Uri server, Guid actor, GrowthCommand command)
    {
        // Writing null removes the entry, so a later read returns the default again. Keys use
        // AbsoluteUri, so Uri objects with the same absolute form share one entry.
        lock (_commands)
            if (command is null) _commands.Remove((server.AbsoluteUri, actor));
            else _commands[(server.AbsoluteUri, actor)] = command;
        return Task.CompletedTask;
    }
}
