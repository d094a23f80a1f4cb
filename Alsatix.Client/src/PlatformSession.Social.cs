using System.Collections.Concurrent;
using Alsatix.Contracts;

namespace Alsatix.Client;

/// <summary>The table communication checks and the private table session memory the table screens use.</summary>
public sealed partial class PlatformSession
{
    private readonly ConcurrentDictionary<Guid, Guid> _privateTables = new();
    private readonly ConcurrentDictionary<Guid, bool> _privateListening = new();

    public Task<bool> HasTableChatAsync(CancellationToken token = default) => ChatSupportedAsync(token);

    public Task<bool> HasTableCommunicationAsync(CancellationToken token = default) => IsCommunicationVersionSupportedAsync(token);

    public void RecordPrivateTable(Guid match, Guid table) => _privateTables[match] = table;

    /// <summary>The last pause state seen for the private table session.</summary>
    public PrivateTableRuntime? PrivateRuntime { get; private set; }

    public void RecordPrivateRuntime(PrivateTableRuntime runtime) => PrivateRuntime = runtime;

    /// <summary>Completes once the voice of the last private session screen has stopped.</summary>
    public Task PendingPrivateVoiceStop { get; private set; } = Task.CompletedTask;

    public void RegisterPrivateVoiceStop(Task stopping) => PendingPrivateVoiceStop = stopping;

    public bool PrivateListeningRequested(Guid table) => _privateListening.TryGetValue(table, out var listening) && listening;

    public void RememberPrivateListening(Guid table, bool listening) => _privateListening[table] = listening;
}
