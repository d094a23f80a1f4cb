using System.Diagnostics;
using Alsatix.Contracts;

namespace Alsatix.Client;

/// <summary>The state every piece of the session reads and writes.</summary>
public sealed partial class PlatformSession : IAsyncDisposable
{
    public const string DestinationChanged = "destination_changed";
    public const string OperationTimedOut = "operation_timed_out";
    public const string ConnectionInterrupted = "connection_interrupted";
    public const string CheckpointSyncRequired = "checkpoint_sync_required";
    public const string ConnectionLost = "connection_lost";
    public const string SpectatorSnapshotUnavailable = "spectator_snapshot_unavailable";

    private readonly IPlatformTransport _transport;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly SemaphoreSlim _refreshSignal = new(0, 1);
    private readonly CancellationTokenSource _lifetime = new();
    private readonly ConnectionOutage _outage = new();
    private readonly TimeSpan _reconnectGrace = TimeSpan.FromSeconds(2);
    private readonly TimeSpan _reconnectWait = TimeSpan.FromSeconds(5);
    private readonly TimeSpan _reconnectResetAfter = TimeSpan.FromSeconds(15);
    private readonly TimeSpan _operationTimeout = TimeSpan.FromSeconds(30);
    private readonly TimeSpan _pollInterval = TimeSpan.FromSeconds(5);
    private bool _disposed;
    private Task? _polling;
    private Task? _probing;
    private Guid? _ticketId;
    private Guid? _matchId;
    private JoinQueueRequest? _pendingJoin;
    private Guid? _spectatorMatchId;
    private SpectatingRequest? _pendingSpectating;
    private TableMatchBinding? _spectatorBinding;
    private Guid? _eliminatedObservation;
    private string? _eliminatedRules;
    private bool _eliminatedFinished;
    private bool _protocolValidated;
    private int? _communicationVersion;
    private int? _chatVersion;
    private int _snapshotRequested;
    private int _refreshRequested;
    private int _socialRequested;
    private int _connectionCheckRequested;
    private long _interruption;
    private long _reconnectGeneration;
    private long? _reconnectingSince;
    private DateTimeOffset _lastReconciliation;
    private DateTimeOffset _lastSocialReconciliation;
    private DateTimeOffset _lastHeartbeat;
    private bool _checkpointFailed;
    private ClientSessionCheckpoint? _lastSavedCheckpoint;

    public PlatformSession(Uri server, Func<Task<string?>> accessToken, ClientSessionCheckpoint? checkpoint = null)
    {
        _transport = new SignalRPlatformTransport(server, accessToken);
        if (checkpoint is not null)
        {
            _ticketId = checkpoint.TicketId;
            _matchId = checkpoint.MatchId;
            _pendingJoin = checkpoint.PendingJoin;
            PendingCommand = checkpoint.PendingCommand;
            PendingReaction = checkpoint.PendingReaction;
            PendingTeam = checkpoint.PendingTeam;
            _spectatorMatchId = checkpoint.SpectatorMatchId;
            _pendingSpectating = checkpoint.PendingSpectating;
            PendingTableGift = checkpoint.PendingTableGift;
            PendingChat = checkpoint.PendingChat;
            _eliminatedObservation = checkpoint.EliminatedObservationMatchId;
            _eliminatedRules = checkpoint.EliminatedObservationRules;
            _lastSavedCheckpoint = checkpoint;
        }
        _transport.StateChanged += OnTransportStateChanged;
        if (_transport is IPlatformChangeSource source) source.ServerChanged += OnServerChanged;
    }

    /// <summary>Saves the checkpoint whenever it changes, so a restarted app resumes the same work.</summary>
    public Func<ClientSessionCheckpoint, Task>? PersistCheckpointAsync { get; init; }

    public event Action? Changed;
    public event Action? SocialChanged;
    public event Action? CommunicationChanged;
    public event Action? OfficialChanged;
    public event Action? CouncilChanged;
    public event Action<Guid>? PublicIdentityChanged;
    public event Action<Exception>? OperationFailed;
    public static event Action<CommandTiming>? CommandTimed;

    public SessionConnectionState ConnectionState { get; private set; }
    public QueueTicketSnapshot? Queue { get; private set; }
    public DominoSnapshot? Snapshot { get; private set; }
    public ChessSnapshot? ChessSnapshot { get; private set; }
    public RaceSnapshot? RaceSnapshot { get; private set; }
    public JackarooSnapshot? JackarooSnapshot { get; private set; }
    public NinetyNineSnapshot? NinetyNineSnapshot { get; private set; }
    public ScopaSnapshot? ScopaSnapshot { get; private set; }
    public EstimationSnapshot? EstimationSnapshot { get; private set; }
    public MilleBornesSnapshot? MilleBornesSnapshot { get; private set; }
    public SplendorSnapshot? SplendorSnapshot { get; private set; }
    public FarkleSnapshot? FarkleSnapshot { get; private set; }
    public BackgammonSnapshot? BackgammonSnapshot { get; private set; }
    public CommandRequest? PendingCommand { get; private set; }
    public TableChatRequest? PendingChat { get; private set; }
    public TableReactionRequest? PendingReaction { get; private set; }
    public CommandResult? LastSettlement { get; private set; }
    public string? LastError { get; private set; }
    public bool IsSending { get; private set; }
    public bool IsSpectating => _spectatorMatchId is not null;

    /// <summary>The table the player sits at or watches, read from the current snapshot.</summary>
    public TableMatchBinding? TableBinding => IsSpectating ? _spectatorBinding
        : Snapshot is { } domino ? TableMatchBindings.From(domino)
        : ChessSnapshot is { } chess ? TableMatchBindings.From(chess)
        : RaceSnapshot is { } race ? TableMatchBindings.From(race)
        : JackarooSnapshot is { } jackaroo ? TableMatchBindings.From(jackaroo)
        : NinetyNineSnapshot is { } ninetyNine ? TableMatchBindings.From(ninetyNine)
        : ScopaSnapshot is { } scopa ? TableMatchBindings.From(scopa)
        : EstimationSnapshot is { } estimation ? TableMatchBindings.From(estimation)
        : MilleBornesSnapshot is { } milleBornes ? TableMatchBindings.From(milleBornes)
        : SplendorSnapshot is { } splendor ? TableMatchBindings.From(splendor)
        : FarkleSnapshot is { } farkle ? TableMatchBindings.From(farkle)
        : BackgammonSnapshot is { } backgammon ? TableMatchBindings.From(backgammon)
        : InvestigationSnapshot is { } investigation ? InvestigationBinding(investigation)
        : null;

    public ClientSessionCheckpoint CaptureCheckpoint() => new(_ticketId, _matchId, _pendingJoin, PendingCommand,
        PendingReaction, PendingTeam, _spectatorMatchId, _pendingSpectating, PendingTableGift, PendingChat,
        _eliminatedObservation, _eliminatedRules);

    private async Task<bool> LeaveSpectatingCoreAsync(CancellationToken token)
    {
        await EndSpectatingAsync(null).ConfigureAwait(false);
        return true;
    }

    /// <summary>Whether the table has moved past the version the pending command for this match expected.</summary>
    private bool PendingCommandApplied(Guid match) =>
        TableBinding is { } binding && binding.MatchId == match && PendingCommand is { } pending && binding.Version > pending.ExpectedVersion;

    /// <summary>Whether a settled result is the next version of the given match.</summary>
    private static bool Follows(CommandResult result, long current, Guid match, out long applied)
    {
        applied = result.Version ?? 0;
        return result.AggregateId == match && applied > current;
    }

    /// <summary>The consent policy a command for this match carries; no policy is known to the client.</summary>
    private string? ConsentPolicyVersionFor(Guid match) => null;

    private static bool IsRecoverableSpectatingError(string? code) => code is not null;

    private readonly record struct PendingTeamPublication(long version, CommandRequest pending);

    /// <summary>Measures one episode of lost connection from its start to its end.</summary>
    private sealed class ConnectionOutage
    {
        private long? _since;
        private ActivitySnapshot _activity;

        public ConnectionOutageMeasurement? Observe(bool unavailable, bool restored)
        {
            if (unavailable)
            {
                if (_since is null) { _since = Stopwatch.GetTimestamp(); _activity = ClientDiagnostics.Activity.Snapshot(); }
                return null;
            }
            if (_since is not { } since) return null;
            _since = null;
            var now = ClientDiagnostics.Activity.Snapshot();
            return new(Guid.NewGuid().ToString("N"), Stopwatch.GetElapsedTime(since), now.Foreground - _activity.Foreground,
                now.Background - _activity.Background, now.SinceResume, now.ResumeCount - _activity.ResumeCount, restored, now.IsForeground);
        }
    }
}

/// <summary>One episode of lost connection: how long it lasted, in the foreground and in the background, and whether it ended restored.</summary>
public sealed record ConnectionOutageMeasurement(string Id, TimeSpan Total, TimeSpan Foreground, TimeSpan Background,
    TimeSpan? SinceLastResume, long Resumes, bool Restored, bool ForegroundAtEnd);
