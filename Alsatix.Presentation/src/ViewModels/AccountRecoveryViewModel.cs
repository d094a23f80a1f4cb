/*
 * Drives a stepped account flow on the online services: email, code, new password, then complete,
 * or, with bindingEmail, email and code to save an email on the signed-in account. EnterAsync
 * opens a lifetime, snapshots the player and server, subscribes to service changes and loads
 * availability through ReloadAsync. Every server call goes through Run, which allows one request
 * at a time, builds a fresh client per call and drops results once the epoch, player, server or
 * login state has moved on. Service changes are dispatched to Invalidate, which resets the flow
 * and blocks edits until the next EnterAsync. Leave ends the session, and Tick must be polled to
 * refresh CanResend.
 */
namespace Alsatix.Presentation.ViewModels;

using System.Net.Http;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

/// <summary>Owns password-reset or email-binding state.</summary>
public sealed class AccountRecoveryViewModel : ObservableViewModel
{
    private readonly IOnlineServices _services;
    /// <summary>
    /// Builds a client from the server address and an access-token callback; the constructor lets
    /// callers substitute it.
    /// </summary>
    private readonly Func<Uri, Func<Task<string?>>, AccountRecoveryClient> _factory;
    private readonly Action<Action> _dispatch;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Non-null only between EnterAsync and Leave; its token cancels in-flight requests, and null
    /// disables editing and actions.
    /// </summary>
    private CancellationTokenSource? _life;
    /// <summary>
    /// The player and server captured at entry; Valid compares them with the current ones, so
    /// switching account or server invalidates pending work.
    /// </summary>
    private Guid? _actor;
    private Uri? _server;
    /// <summary>
    /// Incremented by Leave and Invalidate; each request captures it, and a mismatch marks a result
    /// as belonging to an older session.
    /// </summary>
    private long _epoch;
    private bool _busy;
    private bool _available;
    /// <summary>
    /// Set by Invalidate and cleared only by EnterAsync; while true, every edit and action is
    /// refused.
    /// </summary>
    private bool _invalidated;
    /// <summary>
    /// The value Tick last reported, so a change notification fires only when CanResend flips.
    /// </summary>
    private bool _lastCanResend;
    private string _email = "";
    private string _password = "";
    private string _confirmation = "";
    private string _currentPassword = "";
    private string _code = "";
    /// <summary>
    /// Holds the verified reset token between VerifyAsync and CompleteAsync; Clear drops it.
    /// </summary>
    private string? _resetToken;
    private Guid? _challenge;
    /// <summary>
    /// Earliest time another code may be requested; the default value lets the first request go
    /// through at once.
    /// </summary>
    private DateTimeOffset _nextRequest;
    private string _status = "";

    /// <summary>Gets whether the active live session can set an email.</summary>
    public bool BindingEmail { get; }

    /// <summary>Gets whether the bound account has a password.</summary>
    public bool HasPassword { get; private set; }

    /// <summary>Gets the masked saved email address.</summary>
    public string? MaskedEmail { get; private set; }

    /// <summary>Gets the current recovery step.</summary>
    public AccountRecoveryStep Step { get; private set; } = AccountRecoveryStep.Email;

    /// <summary>Gets or sets the email field.</summary>
    public string Email
    {
        get => _email;
        // Editable only on the Email step, so the address stays fixed once a code has been
        // requested.
        set { if (CanEdit && Step == AccountRecoveryStep.Email) Set(ref _email, value); }
    }

    /// <summary>Gets or sets the current-password field.</summary>
    public string CurrentPassword { get => _currentPassword; set { if (CanEdit) Set(ref _currentPassword, value); } }

    /// <summary>Gets or sets the verification code.</summary>
    public string Code { get => _code; set { if (CanEdit) Set(ref _code, value); } }

    /// <summary>Gets or sets the new password.</summary>
    public string Password { get => _password; set { if (CanEdit) Set(ref _password, value); } }

    /// <summary>Gets or sets password confirmation.</summary>
    public string Confirmation { get => _confirmation; set { if (CanEdit) Set(ref _confirmation, value); } }

    /// <summary>Gets the live status announcement.</summary>
    public string Status => _busy ? L.Recovery_Working : _status;

    /// <summary>Gets whether the request is busy.</summary>
    public bool IsBusy => _busy;

    /// <summary>Gets whether email recovery exists.</summary>
    public bool Available => _available;

    /// <summary>Gets whether edits are allowed.</summary>
    public bool CanEdit => _life is not null && !_busy && !_invalidated;

    /// <summary>Gets whether actions are allowed.</summary>
    public bool CanAct => CanEdit && Available;

    /// <summary>Gets whether the current request allows resend.</summary>
    public bool CanResend => CanAct && Step == AccountRecoveryStep.Code && _clock.GetUtcNow() >= _nextRequest;

    public bool ShowEmail => Step == AccountRecoveryStep.Email;
    public bool ShowCode => Step == AccountRecoveryStep.Code;
    public bool ShowPassword => Step == AccountRecoveryStep.Password;
    public bool Completed => Step == AccountRecoveryStep.Complete;
    public bool ShowCurrentPassword => BindingEmail && HasPassword && ShowEmail;

    public string Progress => Step switch
    {
        AccountRecoveryStep.Email => BindingEmail ? L.Recovery_ProgressSetupEmail : L.Recovery_ProgressEmail,
        AccountRecoveryStep.Code => BindingEmail ? L.Recovery_ProgressSetupCode : L.Recovery_ProgressCode,
        AccountRecoveryStep.Password => L.Recovery_ProgressPassword,
        _ => L.Recovery_ProgressDone,
    };

    /// <summary>Announcement raised on major recovery changes.</summary>
    public event Action<string>? AnnouncementRequested;

    /// <summary>Focus requested after a successful step change.</summary>
    public event Action<AccountRecoveryStep>? FocusRequested;

    public AccountRecoveryViewModel(IOnlineServices services, bool bindingEmail = false,
        Action<Action>? dispatch = null,
        Func<Uri, Func<Task<string?>>, AccountRecoveryClient>? factory = null, TimeProvider? clock = null)
    {
        _services = services;
        BindingEmail = bindingEmail;
        // Without a dispatcher, Changed handlers run inline on the raising thread.
        _dispatch = dispatch ?? (action => action());
        _factory = factory ?? ((uri, token) => new AccountRecoveryClient(uri, token));
        _clock = clock ?? TimeProvider.System;
    }

    public async Task EnterAsync()
    {
        // Leaving first drops any earlier subscription and lifetime, and its epoch increment is
        // the value captured below.
        Leave();
        _life = new CancellationTokenSource();
        _invalidated = false;
        _available = false;
        Step = AccountRecoveryStep.Email;
        long epoch = _epoch;
        _status = L.Recovery_Loading;
        Raise();
        try
        {
            await _services.InitializeAsync();
            // InitializeAsync can finish after Leave or a newer EnterAsync; a stale completion
            // returns before subscribing or snapshotting.
            if (_life is null || epoch != _epoch) return;
            _actor = _services.Player?.PlayerId;
            _server = _services.Server;
            _services.Changed += OnOnlineChanged;
            // Binding an email needs a live login, so an expired one stops here with Available
            // still false.
            if (BindingEmail && _services.LoginExpired)
            {
                _status = L.Recovery_SignInRequired;
                Raise();
                return;
            }
            // Run reports its own failures, so the catch below mostly covers InitializeAsync.
            await ReloadAsync();
        }
        catch (Exception)
        {
            if (_life is not null && epoch == _epoch)
            {
                _status = L.Recovery_RequestFailed;
                Raise();
            }
        }
    }

    public void Leave()
    {
        // Bumping the epoch first makes every pending continuation fail Valid and leave the reset
        // state alone.
        _epoch++;
        _services.Changed -= OnOnlineChanged;
        _life?.Cancel();
        _life?.Dispose();
        _life = null;
        _busy = false;
        Clear();
        _challenge = null;
        _email = "";
        MaskedEmail = null;
        HasPassword = false;
        _nextRequest = default;
        Raise();
    }

    private bool Valid(long epoch)
    {
        if (_life is null || _invalidated || epoch != _epoch) return false;
        if (_actor != _services.Player?.PlayerId || _server != _services.Server) return false;
        return !BindingEmail || !_services.LoginExpired;
    }

    /// <summary>
    /// Invalidate checks Valid itself, so a change that keeps the same player, server and login
    /// does nothing.
    /// </summary>
    private void OnOnlineChanged() => _dispatch(Invalidate);

    /// <summary>
    /// The token callback captures the actor and epoch, so it yields null once the session has
    /// changed; a missing server throws inside Run's try and is announced there.
    /// </summary>
    private AccountRecoveryClient Client()
    {
        Guid? actor = _actor;
        Uri server = _server ?? throw UserFacingError.Create(L.Recovery_RequestFailed);
        long epoch = _epoch;
        return _factory(server, async () =>
        {
            if (actor is null || !Valid(epoch)) return null;
            string? token = await _services.AccessTokenAsync();
            // Checked again after the await because fetching the token can span a session change.
            return Valid(epoch) && actor == _services.Player?.PlayerId ? token : null;
        });
    }

    public Task ReloadAsync()
        => Run((client, ct, epoch) => ReloadAsync(client, ct, epoch));

    private async Task ReloadAsync(AccountRecoveryClient client, CancellationToken ct, long epoch)
    {
        if (BindingEmail)
        {
            if (_actor is null || _services.LoginExpired)
                throw UserFacingError.Create(L.Recovery_SignInRequired);
            AccountRecoveryEmail email = await client.EmailAsync(ct);
            // A response that arrives after a session change is discarded without touching state.
            if (!Valid(epoch)) return;
            _available = email.Available;
            HasPassword = email.HasPassword;
            MaskedEmail = email.MaskedEmail;
            // Available with a mask shows the verified-email text, available without one shows the
            // no-recovery-email text, and unavailable shows the unavailable text.
            _status = _available
                ? (email.MaskedEmail is { } mask ? L.Recovery_VerifiedEmail(mask) : L.Recovery_NoRecoveryEmail)
                : L.Recovery_Unavailable;
            return;
        }
        AccountRecoveryAvailability availability = await client.AvailabilityAsync(ct);
        if (!Valid(epoch)) return;
        _available = availability.Available;
        _status = availability.Available ? "" : L.Recovery_Unavailable;
    }

    public Task SendAsync()
    {
        // The Code step is allowed here so the same method serves as resend.
        if (!CanAct || Step is not (AccountRecoveryStep.Email or AccountRecoveryStep.Code))
            return Task.CompletedTask;
        // The cooldown is enforced here too, not only through CanResend.
        if (_clock.GetUtcNow() < _nextRequest)
        {
            Announce(L.Recovery_ResendWait);
            return Task.CompletedTask;
        }
        string? email = AccountRecoveryInput.Email(Email);
        // The checked value, not the raw field, is what gets sent.
        if (email is null) { Announce(L.Recovery_InvalidEmail); FocusRequested?.Invoke(AccountRecoveryStep.Email); return Task.CompletedTask; }
        if (BindingEmail && HasPassword && !AccountRecoveryInput.ValidPassword(CurrentPassword))
        {
            Announce(L.Recovery_PasswordRequired);
            return Task.CompletedTask;
        }
        // Captured before Run so the request uses the value present when sending began.
        string currentPassword = CurrentPassword;
        return Run(async (client, ct, epoch) =>
        {
            AccountRecoveryChallenge challenge = BindingEmail
                ? await client.RequestEmailAsync(email, currentPassword, ct)
                : await client.RequestAsync(email, ct);
            if (!Valid(epoch)) return;
            // An empty challenge id or an expiry outside 1 to 600 seconds is thrown into Run's
            // catch, and the step stays unchanged.
            if (challenge.ChallengeId == Guid.Empty || challenge.ExpiresInSeconds is < 1 or > 600)
                throw new HttpRequestException(L.Recovery_Generic);
            _challenge = challenge.ChallengeId;
            _code = "";
            // The server's retry hint is clamped, so 0 gives a 60-second wait and 5000 gives 3600.
            _nextRequest = _clock.GetUtcNow().AddSeconds(Math.Clamp(challenge.RetryAfterSeconds, 60, 3600));
            Step = AccountRecoveryStep.Code;
            Announce(BindingEmail ? L.Recovery_EmailCodeSent : L.Recovery_RequestAccepted);
            FocusRequested?.Invoke(Step);
        });
    }

    public Task VerifyAsync()
    {
        // The pattern copies the challenge id into a local for the request.
        if (!CanAct || !ShowCode || _challenge is not { } challenge)
            return Task.CompletedTask;
        string? code = AccountRecoveryInput.Code(Code);
        if (code is null) { Announce(L.Recovery_InvalidCode); FocusRequested?.Invoke(Step); return Task.CompletedTask; }
        return Run(async (client, ct, epoch) =>
        {
            if (BindingEmail)
            {
                await client.VerifyEmailAsync(challenge, code, ct);
                if (!Valid(epoch)) return;
                // Binding has no password step; Clear wipes the current password and the code
                // before completion.
                Clear();
                Step = AccountRecoveryStep.Complete;
                Announce(L.Recovery_EmailSaved);
            }
            else
            {
                AccountRecoveryGrant grant = await client.VerifyAsync(challenge, code, ct);
                if (!Valid(epoch)) return;
                // The token must be exactly 64 hex characters, otherwise the step stays on Code
                // and a failure is announced.
                if (grant.ResetToken is not { Length: 64 } token
                    || !token.All(Uri.IsHexDigit))
                    throw new HttpRequestException(L.Recovery_Generic);
                _resetToken = grant.ResetToken;
                _code = "";
                _status = "";
                Step = AccountRecoveryStep.Password;
            }
            FocusRequested?.Invoke(Step);
        });
    }

    public Task CompleteAsync()
    {
        if (!CanAct || !ShowPassword || _resetToken is not { } token)
            return Task.CompletedTask;
        string password = Password;
        // Strength is checked before the match, so a weak password is reported even when both
        // fields agree.
        if (!AccountRecoveryInput.ValidPassword(password))
        {
            Announce(L.Recovery_InvalidPassword);
            return Task.CompletedTask;
        }
        if (password != Confirmation)
        {
            Announce(L.Recovery_PasswordMismatch);
            return Task.CompletedTask;
        }
        return Run(async (client, ct, epoch) =>
        {
            PasswordRecoveryCompleted done = await client.CompleteAsync(token, password, ct);
            if (!Valid(epoch)) return;
            // Clear drops the reset token, so it cannot be submitted twice from this instance.
            Clear();
            Step = AccountRecoveryStep.Complete;
            Announce(L.Recovery_PasswordSaved(done.UserName));
            FocusRequested?.Invoke(Step);
        });
    }

    /// <summary>
    /// The typed email is kept, but the challenge is discarded; _nextRequest is not reset, so the
    /// cooldown still applies.
    /// </summary>
    public void StartAgain()
    {
        if (!CanEdit) return;
        Clear();
        _challenge = null;
        Step = AccountRecoveryStep.Email;
        _status = "";
        Raise();
        FocusRequested?.Invoke(Step);
    }

    public void Tick()
    {
        if (_lastCanResend == CanResend) return;
        _lastCanResend = CanResend;
        Raise(nameof(CanResend));
    }

    private async Task Run(Func<AccountRecoveryClient, CancellationToken, long, Task> action)
    {
        // One request at a time: calls are ignored before EnterAsync, while busy or after
        // invalidation.
        if (_life is null || _busy || _invalidated) return;
        if (BindingEmail && (_actor is null || _services.LoginExpired))
        {
            Announce(L.Recovery_SignInRequired);
            return;
        }
        // A session found stale here triggers Invalidate instead of sending anything.
        if (!Valid(_epoch)) { Invalidate(); return; }
        long epoch = _epoch;
        // Leave and Invalidate cancel this token, aborting the awaited client call.
        CancellationToken ct = _life.Token;
        _busy = true;
        Raise();
        try
        {
            // Each action gets its own client, disposed when the action ends.
            using var client = Client();
            await action(client, ct, epoch);
        }
        catch (OperationCanceledException) when (!Valid(epoch)) { }
        catch (Exception ex)
        {
            // Cancellation from a stale session is swallowed; other errors are announced only
            // while the session is still valid.
            if (Valid(epoch))
                Announce(UserFacingError.IsKnown(ex) ? ex.Message : L.Recovery_RequestFailed);
        }
        finally
        {
            // Leave and Invalidate already clear _busy themselves, so a stale request must not
            // raise changes over their newer state.
            if (Valid(epoch))
            {
                _busy = false;
                Raise();
            }
        }
    }

    private void Clear()
    {
        _resetToken = null;
        // The email, challenge and step are left for the callers to reset as needed.
        _password = _confirmation = _currentPassword = _code = "";
    }

    private void Announce(string message)
    {
        _status = message;
        Raise();
        AnnouncementRequested?.Invoke(message);
    }
    private void Raise() => Raise(null);

    private void Invalidate()
    {
        // Returns early while the session still matches, and also before EnterAsync.
        if (_life is null || Valid(_epoch)) return;
        _invalidated = true;
        // The new epoch makes in-flight continuations discard their results; _life is cancelled
        // but kept, so only _invalidated blocks edits.
        _epoch++;
        _life.Cancel();
        _busy = false;
        _available = false;
        Clear();
        _email = "";
        MaskedEmail = null;
        _challenge = null;
        Step = AccountRecoveryStep.Email;
        Announce(L.Recovery_SessionChanged);
        Raise();
    }
}
