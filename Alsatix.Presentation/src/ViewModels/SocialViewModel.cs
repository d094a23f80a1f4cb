/*
 * Base view model for social screens that keeps one social client per visit and mirrors the
 * server's latest SocialSnapshot. EnterAsync starts a visit: it checks the account, loads any
 * stored community command, reads once, then starts platform push listening and a periodic poll.
 * Leave ends the visit by cancelling and disposing the client. Every continuation checks
 * OwnsClient, so results from an old visit, client, player or server are dropped. Community
 * commands are saved to the store before sending and cleared after success, under a gate shared
 * per server and actor, so an unconfirmed command blocks others until it is retried or discarded.
 */
using System.Collections.Concurrent;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public abstract class SocialViewModel : ObservableViewModel
{
    /// <summary>
    /// Static, so all instances share it. Keys join the server URI and the actor id with a newline,
    /// giving one single-slot gate per account on each server. Entries are never removed.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> CommunityGates = new();
    /// <summary>
    /// Lets only one read, query or action use the client at a time, so a push-driven read never
    /// overlaps a user action.
    /// </summary>
    private readonly SemaphoreSlim _requests = new(1, 1);
    /// <summary>
    /// Runs callbacks from service and platform events. The default runs them inline on the raising
    /// thread.
    /// </summary>
    private readonly Action<Action> _dispatch;
    private readonly TimeSpan _pollInterval;
    private readonly ICommunityCommandStore _communityStore;
    /// <summary>
    /// Weak references let commands be collected; dead entries are pruned whenever CanAct is
    /// re-notified.
    /// </summary>
    private readonly List<WeakReference<AsyncCommand>> _commands = [];
    /// <summary>
    /// Request ids whose confirmation sound has already played. PerformCommunityAsync caps its
    /// size.
    /// </summary>
    private readonly HashSet<Guid> _soundedCommunity = [];
    /// <summary>
    /// Identifies the current visit. Visible is true only while it exists and is not cancelled.
    /// EnterAsync replaces it and Leave cancels it.
    /// </summary>
    private CancellationTokenSource? _lifetime;
    private SocialClient? _client;
    private PlatformSession? _platform;
    private Action? _socialChanged;
    /// <summary>
    /// Set while a PushAsync loop is reading. With _pushAgain, this merges overlapping pushes into
    /// one extra read.
    /// </summary>
    private bool _pushReading;
    private bool _pushAgain;
    private Uri? _server;
    private bool _busy;
    private string _connection = L.Social_Connecting;
    private string _feedback = "";
    private bool _showAccount;
    private SocialSnapshot? _snapshot;
    protected SocialViewModel(
        IOnlineServices services,
        IUserDialogs dialogs,
        Action<Action>? dispatch = null,
        TimeSpan? pollInterval = null,
        ICommunityCommandStore? communityStore = null)
    {
        Services = services;
        Dialogs = dialogs;
        _dispatch = dispatch ?? (action => action());
        _communityStore = communityStore ?? new MemoryCommunityCommandStore();
        _pollInterval = pollInterval ?? TimeSpan.FromSeconds(30);
        // A change with a null or empty name means all properties may have changed, so it is
        // treated like a CanAct change. The loop iterates a copy because dead references are
        // removed from the list inside it.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is null or "" or nameof(CanAct))
            {
                foreach (var weak in _commands.ToArray())
                {
                    if (weak.TryGetTarget(out var command))
                    {
                        command.NotifyCanExecuteChanged();
                    }
                    else
                    {
                        _commands.Remove(weak);
                    }
                }
            }
        };
        // Refresh runs through PerformAsync, so it is disabled while busy and reports
        // Social_Updated on success.
        RefreshCommand = Command(() => PerformAsync(
            (client, token) => client.ReadAsync(token),
            L.Social_Updated));
    }
    public CommunityCommand? PendingCommunity { get; private set; }
    protected IOnlineServices Services { get; }
    protected IUserDialogs Dialogs { get; }
    /// <summary>
    /// Incremented by each Leave. DiscardCommunityAsync compares a saved value across its awaits to
    /// detect that the visit ended.
    /// </summary>
    protected long LifecycleVersion { get; private set; }
    public Guid? ActorId { get; private set; }
    public bool Visible
    {
        get
        {
            var lifetime = _lifetime;
            return lifetime is not null && !lifetime.IsCancellationRequested;
        }
    }
    /// <summary>
    /// Commands can run only during a visit with a live client, no action in flight, and an
    /// unexpired login.
    /// </summary>
    public bool CanAct => Visible && _client is not null && !_busy && !Services.LoginExpired;
    public string Connection
    {
        get => _connection;
        private set => Set(ref _connection, value);
    }
    public string Feedback
    {
        get => _feedback;
        private set => Set(ref _feedback, value);
    }
    public bool ShowAccount
    {
        get => _showAccount;
        private set => Set(ref _showAccount, value);
    }
    public SocialSnapshot? Snapshot => _snapshot;
    public AsyncCommand RefreshCommand { get; }

    public event Action<string>? AnnouncementRequested;
    public event Action? ChatMessageReceived;
    public event Action<GameSound>? SocialSoundRequested;

    /// <summary>
    /// Plays surface-owned social feedback only for an active owner, preventing
    /// stale screens from reacting to account or versioned server refreshes.
    /// </summary>
    protected void SocialSound(GameSound sound)
    {
        if (Visible)
        {
            SocialSoundRequested?.Invoke(sound);
        }
    }

    /// <summary>Signals an incoming message while the view is active.</summary>
    protected void NotifyChatMessage()
    {
        if (Visible)
        {
            ChatMessageReceived?.Invoke();
        }
    }
    public AsyncCommand Command(Func<Task> action)
    {
        // Registered so the handler in the constructor can refresh this command's can-execute
        // state.
        var command = new AsyncCommand(action, () => CanAct, ReportError, true);
        _commands.Add(new(command));
        return command;
    }
    public void ReportError(Exception ex) => Say(OnlineText.Error(ex));
    /// <summary>
    /// Feedback and announcements are suppressed once the visit has ended, so a hidden screen stays
    /// silent.
    /// </summary>
    protected void Say(string text)
    {
        if (!Visible)
        {
            return;
        }
        Feedback = text;
        Announce(text);
    }
    protected void Announce(string text)
    {
        if (Visible)
        {
            AnnouncementRequested?.Invoke(text);
        }
    }
    public async Task EnterAsync()
    {
        // Leave runs first, so a repeated EnterAsync tears down the previous client and its
        // listeners before a new lifetime starts.
        Leave();
        var lifetime = _lifetime = new CancellationTokenSource();
        // Subscribed before initialization, so account or server changes during the awaits still
        // reach ApplyAuthorityChange.
        Services.Changed += Dispatch;
        try
        {
            await Services.InitializeAsync();
            // A Leave or a newer EnterAsync during initialization replaces or cancels the
            // lifetime, and this stale call then stops.
            if (!ReferenceEquals(_lifetime, lifetime) || lifetime.IsCancellationRequested)
            {
                return;
            }
            // A different player or server from the previous visit means the old snapshot and
            // pending command belong to someone else.
            if (ActorId != Services.Player?.PlayerId
                || _server != Services.Server)
            {
                ClearActorState();
            }
            ActorId = Services.Player?.PlayerId;
            _server = Services.Server;
            ShowAccount = ActorId is null || Services.LoginExpired;
            if (ShowAccount)
            {
                ClearActorState();
                Connection = L.Social_SignIn;
                return;
            }
            var client = _client = Services.GetSocialClient();
            // ActorId is non-null here because ShowAccount was false. The stored command is read
            // before the first snapshot so a pending request shows immediately.
            var pending = await _communityStore.ReadAsync(_server!, ActorId!.Value);
            if (!OwnsClient(client, lifetime))
            {
                return;
            }
            PendingCommunity = pending;
            Raise(nameof(PendingCommunity));
            Raise(nameof(CanAct));
            // The first read is awaited. Listening and polling are then left running; each one
            // checks ownership before touching state.
            await ReadFromConnectionAsync(client, lifetime);
            _ = AuthenticateAndListenAsync(client, lifetime);
            _ = PollAsync(client, lifetime);
        }
        catch (Exception ex)
        {
            // Errors are shown only if this call still owns the current, visible lifetime.
            if (ReferenceEquals(_lifetime, lifetime) && Visible)
            {
                ReportError(ex);
            }
        }
        finally
        {
            Raise(nameof(CanAct));
        }
    }
    /// <summary>
    /// Increments the version first, so an in-flight discard sees the visit end. Push flags reset
    /// here because a PushAsync from the old lifetime no longer clears them in its finally block.
    /// </summary>
    public void Leave()
    {
        LifecycleVersion++;
        Services.Changed -= Dispatch;
        if (_platform is not null && _socialChanged is not null)
        {
            _platform.SocialChanged -= _socialChanged;
        }
        if (_platform is not null)
        {
            _platform.PublicIdentityChanged -= HandlePublicIdentityChanged;
        }
        _platform = null;
        _socialChanged = null;
        _pushReading = false;
        _pushAgain = false;
        _lifetime?.Cancel();
        // Cancel comes before Dispose, so awaiting work sees cancellation rather than a disposed
        // client.
        _client?.Dispose();
        _client = null;
        _busy = false;
        Raise(nameof(CanAct));
    }
    private void Dispatch() => _dispatch(ApplyAuthorityChange);
    /// <summary>
    /// Clears everything tied to the previous actor. OnReset lets subclasses drop their derived
    /// state before observers hear that Snapshot changed.
    /// </summary>
    private void ClearActorState()
    {
        PendingCommunity = null;
        Raise(nameof(PendingCommunity));
        _snapshot = null;
        Feedback = "";
        OnReset();
        Raise(nameof(Snapshot));
    }
    /// <summary>
    /// Gets the platform, subscribes to its social and identity events, connects, then pulls once.
    /// On any failure it unsubscribes and sets _platform to null, which makes PollAsync retry on
    /// its next tick.
    /// </summary>
    private async Task AuthenticateAndListenAsync(SocialClient client, CancellationTokenSource lifetime)
    {
        try
        {
            var platform = await Services.GetPlatformAsync();
            if (!OwnsClient(client, lifetime))
            {
                return;
            }
            _platform = platform;
            // The handler captures this client and lifetime, so a SocialChanged event arriving
            // after Leave or a new visit does nothing.
            _socialChanged = () => _dispatch(() =>
            {
                if (OwnsClient(client, lifetime))
                {
                    _ = PushAsync(client, lifetime);
                }
            });
            platform.SocialChanged += _socialChanged;
            platform.PublicIdentityChanged += HandlePublicIdentityChanged;
            await platform.ConnectAsync(lifetime.Token);
            if (OwnsClient(client, lifetime))
            {
                await PushAsync(client, lifetime);
            }
        }
        catch (Exception)
        {
            if (OwnsClient(client, lifetime))
            {
                if (_platform is not null && _socialChanged is not null)
                {
                    _platform.SocialChanged -= _socialChanged;
                }
                if (_platform is not null)
                {
                    _platform.PublicIdentityChanged -= HandlePublicIdentityChanged;
                }
                _platform = null;
                _socialChanged = null;
                Connection = L.Social_Reconnecting;
            }
        }
    }
    /// <summary>
    /// A public identity change triggers a refresh only if the player appears in the current
    /// snapshot: community people, friends, any request list, blocked players, table hosts or table
    /// members. _socialChanged is null when not listening, so nothing happens then.
    /// </summary>
    private void HandlePublicIdentityChanged(Guid player)
    {
        _dispatch(() =>
        {
            if (Visible && Snapshot is { } snapshot && (
                snapshot.Community?.People.Any(item => item.PlayerId == player) == true
                || snapshot.Friends.Concat(snapshot.IncomingRequests).Concat(snapshot.OutgoingRequests)
                    .Concat(snapshot.BlockedPlayers).Any(profile => profile.PlayerId == player)
                || snapshot.Tables.Any(table => table.Host.PlayerId == player
                    || table.Members.Any(member => member.Player.PlayerId == player))))
            {
                _socialChanged?.Invoke();
            }
        });
    }
    /// <summary>
    /// On each tick it reconnects if the platform was dropped, then pulls. Cancelling the lifetime
    /// ends the loop through OperationCanceledException; the other calls catch their own errors.
    /// </summary>
    private async Task PollAsync(SocialClient client, CancellationTokenSource lifetime)
    {
        try
        {
            using var timer = new PeriodicTimer(_pollInterval);
            while (await timer.WaitForNextTickAsync(lifetime.Token))
            {
                if (_platform is null)
                {
                    await AuthenticateAndListenAsync(client, lifetime);
                }
                await PushAsync(client, lifetime);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
    /// <summary>
    /// Waits on the shared request gate so it never overlaps an action. The acquired flag releases
    /// the gate only if the wait succeeded, because a cancelled wait throws without taking it.
    /// </summary>
    private async Task ReadFromConnectionAsync(SocialClient client, CancellationTokenSource lifetime)
    {
        var acquired = false;
        try
        {
            await _requests.WaitAsync(lifetime.Token);
            acquired = true;
            var snapshot = await client.ReadAsync(lifetime.Token);
            if (OwnsClient(client, lifetime))
            {
                Apply(snapshot);
            }
        }
        catch (Exception ex)
        {
            if (OwnsClient(client, lifetime))
            {
                // With no snapshot yet, only the error is shown. Otherwise the text marks the
                // existing data as stale.
                Connection = Snapshot is null
                    ? OnlineText.Error(ex)
                    : L.Social_Stale(OnlineText.Error(ex));
            }
        }
        finally
        {
            if (acquired)
            {
                _requests.Release();
            }
        }
    }
    /// <summary>
    /// Merges overlapping pushes. A call that arrives during a read only sets _pushAgain, and the
    /// running loop reads once more. Three pushes during one read therefore cause one extra read,
    /// not three.
    /// </summary>
    private async Task PushAsync(SocialClient client, CancellationTokenSource lifetime)
    {
        if (_pushReading)
        {
            _pushAgain = true;
            return;
        }
        _pushReading = true;
        try
        {
            do
            {
                _pushAgain = false;
                await ReadFromConnectionAsync(client, lifetime);
            }
            while (_pushAgain && OwnsClient(client, lifetime));
        }
        finally
        {
            // Only the current lifetime clears the flag, so a loop that finishes late cannot reset
            // a newer visit's push state.
            if (ReferenceEquals(_lifetime, lifetime))
            {
                _pushReading = false;
            }
        }
    }
    /// <summary>
    /// Runs one user action on the client. It sets busy to disable commands, takes the request
    /// gate, applies the returned snapshot, then announces success or only sets Feedback. Failures
    /// ask the user to verify before retrying, because the server may have applied the action.
    /// </summary>
    protected async Task PerformAsync(
        Func<SocialClient, CancellationToken, Task<SocialSnapshot>> action,
        string success,
        Action<SocialSnapshot>? after = null,
        bool announce = true)
    {
        if (!CanAct || _client is not { } client || _lifetime is not { } lifetime)
        {
            return;
        }
        _busy = true;
        Raise(nameof(CanAct));
        Feedback = L.Social_Working;
        var acquired = false;
        try
        {
            await _requests.WaitAsync(lifetime.Token);
            acquired = true;
            var snapshot = await action(client, lifetime.Token);
            if (!OwnsClient(client, lifetime))
            {
                return;
            }
            // The callback runs before Apply, so it sees the new snapshot before OnSnapshot and
            // observers do.
            after?.Invoke(snapshot);
            Apply(snapshot);
            if (announce)
            {
                Say(success);
            }
            else
            {
                Feedback = success;
            }
        }
        catch (Exception ex)
        {
            if (OwnsClient(client, lifetime))
            {
                Say(L.Social_VerifyBeforeRetry(OnlineText.Error(ex)));
            }
        }
        finally
        {
            if (acquired)
            {
                _requests.Release();
            }
            // Busy is cleared only for the current lifetime; if the visit changed, Leave has
            // already reset it.
            if (ReferenceEquals(_lifetime, lifetime))
            {
                _busy = false;
                Raise(nameof(CanAct));
            }
        }
    }
    /// <summary>
    /// Resends the stored command with its original RequestId. It passes the pending check because
    /// the stored and sent ids match.
    /// </summary>
    public Task RetryCommunityAsync()
    {
        return PendingCommunity is not { } command
            ? Task.CompletedTask
            : PerformCommunityAsync(command, announce: true);
    }
    public async Task DiscardCommunityAsync()
    {
        if (!CanAct
            || ActorId is not { } actor
            || _server is not { } server)
        {
            return;
        }
        // The version and pending command are saved before the dialog, because the user may take
        // any amount of time to answer.
        var epoch = LifecycleVersion;
        var pending = PendingCommunity;
        if (!await Dialogs.ConfirmAsync(L.Social_DiscardPending, L.Social_DiscardHint,
                L.Common_Remove, L.Common_Back)
            || !Visible
            || epoch != LifecycleVersion)
        {
            return;
        }
        var gate = CommunityGates.GetOrAdd(
            server.AbsoluteUri + "\n" + actor,
            _ => new SemaphoreSlim(1, 1));
        await gate.WaitAsync();
        try
        {
            if (!CanAct || epoch != LifecycleVersion)
            {
                return;
            }
            var current = await _communityStore.ReadAsync(server, actor);
            // Clears the store only if it still holds the request the user agreed to discard. A
            // command confirmed or replaced in the meantime is left alone.
            if (!CanAct || epoch != LifecycleVersion
                || current?.RequestId != pending?.RequestId)
            {
                return;
            }
            await _communityStore.WriteAsync(server, actor, null);
            if (Visible && epoch == LifecycleVersion)
            {
                PendingCommunity = null;
                Raise(nameof(PendingCommunity));
            }
        }
        finally
        {
            gate.Release();
        }
    }
    /// <summary>
    /// The actor and server are captured at call time. The inner action saves the command before
    /// sending, so a failed or interrupted send leaves it pending for retry or discard. A
    /// successful send clears the store and PendingCommunity.
    /// </summary>
    public Task PerformCommunityAsync(
        CommunityCommand command,
        Action<SocialSnapshot>? after = null,
        bool announce = true)
    {
        if (ActorId is not { } actor || _server is not { } server)
        {
            return Task.CompletedTask;
        }
        async Task<SocialSnapshot> Action(SocialClient client, CancellationToken token)
        {
            var gate = CommunityGates.GetOrAdd(
                server.AbsoluteUri + "\n" + actor,
                _ => new SemaphoreSlim(1, 1));
            await gate.WaitAsync(token);
            try
            {
                var pending = await _communityStore.ReadAsync(server, actor);
                token.ThrowIfCancellationRequested();
                // A different stored request must be resolved first. It is shown to the user, and
                // the thrown error reaches PerformAsync's catch.
                if (pending is not null && pending.RequestId != command.RequestId)
                {
                    PendingCommunity = pending;
                    Raise(nameof(PendingCommunity));
                    throw UserFacingError.Create(L.Social_PendingFirst);
                }
                await _communityStore.WriteAsync(server, actor, command);
                // The cancellation checks between steps stop a visit that has ended from updating
                // PendingCommunity.
                token.ThrowIfCancellationRequested();
                PendingCommunity = command;
                Raise(nameof(PendingCommunity));
                var result = await client.CommunityAsync(
                    command,
                    token);
                token.ThrowIfCancellationRequested();
                await _communityStore.WriteAsync(server, actor, null);
                token.ThrowIfCancellationRequested();
                PendingCommunity = null;
                Raise(nameof(PendingCommunity));
                return result;
            }
            finally
            {
                gate.Release();
            }
        }
        return PerformAsync(
            Action,
            command.Action switch
            {
                CommunityAction.Report => L.Social_ReportSaved,
                CommunityAction.Gift =>
                    L.Social_GiftConfirmed,
                _ => L.Social_RequestConfirmed,
            },
            snapshot =>
            {
                after?.Invoke(snapshot);
                OnCommunityConfirmed(command);
                // Sound plays once per request id. When adding an id makes the count 257, the set
                // is cleared and keeps only that id, so an older id could sound again.
                if (_soundedCommunity.Add(command.RequestId))
                {
                    if (_soundedCommunity.Count > 256)
                    {
                        _soundedCommunity.Clear();
                        _soundedCommunity.Add(command.RequestId);
                    }
                    if (command.Action is CommunityAction.InviteCouncil
                        or CommunityAction.InviteCouncilMany)
                    {
                        SocialSound(GameSound.SocialRequestSent);
                    }
                    else if (command.Action is CommunityAction.Gift
                        or CommunityAction.ProfileGift)
                    {
                        SocialSound(GameSound.SocialGiftSent);
                    }
                }
            },
            announce);
    }
    protected virtual void OnCommunityConfirmed(CommunityCommand command)
    {
    }
    /// <summary>
    /// Runs a read-only query under the request gate without setting busy or applying a snapshot.
    /// It returns null when not visible, on error, or when ownership was lost during the await.
    /// </summary>
    protected async Task<T?> QueryAsync<T>(
        Func<SocialClient, CancellationToken, Task<T>> query)
        where T : class
    {
        if (_client is not { } client || _lifetime is not { } lifetime || !Visible)
        {
            return null;
        }
        var acquired = false;
        try
        {
            await _requests.WaitAsync(lifetime.Token);
            acquired = true;
            var result = await query(client, lifetime.Token);
            return OwnsClient(client, lifetime) ? result : null;
        }
        catch (Exception ex)
        {
            if (OwnsClient(client, lifetime))
            {
                Say(OnlineText.Error(ex));
            }
            return null;
        }
        finally
        {
            if (acquired)
            {
                _requests.Release();
            }
        }
    }
    /// <summary>
    /// Results count only while this exact client and lifetime are current, the lifetime is not
    /// cancelled, and the services still report the same player and server.
    /// </summary>
    private bool OwnsClient(SocialClient client, CancellationTokenSource lifetime) =>
        ReferenceEquals(_client, client)
        && ReferenceEquals(_lifetime, lifetime)
        && !lifetime.IsCancellationRequested
        && ActorId == Services.Player?.PlayerId
        && _server == Services.Server;
    /// <summary>
    /// Lets a subject decide what the server snapshot means for its local state.
    /// It runs before observers refresh.
    /// </summary>
    protected abstract void OnSnapshot(SocialSnapshot snapshot);
    /// <summary>
    /// Any successful snapshot also marks the connection as connected, which clears an earlier
    /// stale or error text.
    /// </summary>
    protected void Apply(SocialSnapshot snapshot)
    {
        _snapshot = snapshot;
        Connection = L.Social_Connected;
        OnSnapshot(snapshot);
        Raise(nameof(Snapshot));
    }
    protected abstract void OnReset();
    /// <summary>
    /// If the player, server or login validity changes during a visit, the visit ends and the
    /// account prompt is shown. Leave removes the Changed handler, so a new EnterAsync is needed to
    /// resume.
    /// </summary>
    private void ApplyAuthorityChange()
    {
        if (Visible && (ActorId != Services.Player?.PlayerId
            || _server != Services.Server || Services.LoginExpired))
        {
            Leave();
            ClearActorState();
            ShowAccount = true;
            Connection = L.Social_AccountChanged;
            Raise(nameof(CanAct));
        }
    }
}
