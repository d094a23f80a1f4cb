/*
 * Keeps at most one community command per server and actor pair in memory. Writing null removes
 * the pair's entry, and reading a missing pair yields null. Both calls complete synchronously.
 */
using Alsatix.Contracts;
namespace Alsatix.Presentation.Services;
public sealed class MemoryCommunityCommandStore : ICommunityCommandStore
{
    private readonly Dictionary<(Uri Server, Guid Actor), CommunityCommand> _commands = new();
    public Task<CommunityCommand?> ReadAsync(Uri server, Guid actor) => Task.FromResult(_commands.GetValueOrDefault((server, actor)));
    public Task WriteAsync(Uri server, Guid actor, CommunityCommand? command) { if (command is null) _commands.Remove((server, actor)); else _commands[(server, actor)] = command; return Task.CompletedTask; }
}
