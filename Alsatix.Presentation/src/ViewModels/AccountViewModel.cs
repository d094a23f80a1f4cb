/*
 * Runs an account screen that signs in, registers, renews an expired login, signs out, and links,
 * unlinks or signs in with external providers through IOnlineServices, asking IUserDialogs for
 * confirmations. Each async operation snapshots the generation counter, the player id and the
 * server, and drops its result if any of them changed before it finished. Operations set the busy
 * flag, await the service, then update the message and reload the account methods. RaiseAll
 * republishes every derived property and command state after each change. EnterAsync must run
 * first, because most guards require the visible flag.
 */
using System.ComponentModel;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class AccountViewModel : ObservableViewModel
{
    private readonly IOnlineServices _services;
    private readonly IUserDialogs _dialogs;
    /// <summary>
    /// Used only to marshal service change notifications; the default runs the action inline on the
    /// calling thread.
    /// </summary>
    private readonly Action<Action> _dispatch;
    private bool _visible;
    private bool _busy;
    private bool _registering;
    private bool _loadingMethods;
    private bool _methodsFailed;
    /// <summary>
    /// Non-null only while an external flow is running; ExternalPending and CancelExternalCommand
    /// depend on that.
    /// </summary>
    private CancellationTokenSource? _externalCancellation;
    /// <summary>
    /// Player id whose methods were last stored; OnServicesChanged compares it with the current
    /// player to decide whether to reload.
    /// </summary>
    private Guid? _methodsActor;
    /// <summary>
    /// Incremented only by Leave, so any operation started before a Leave or re-entry sees a
    /// mismatch in Current and discards its result.
    /// </summary>
    private long _generation;
    /// <summary>
    /// Placeholder with no providers, used before loading and again after a failed load.
    /// </summary>
    private ExternalAccountMethods _methods = new(true, []);
    private string _userName = string.Empty;
    private string _password = string.Empty;
    private string _message = string.Empty;

    public event Action<string>? AnnouncementRequested;
    public event Action? Authenticated;

    public AccountViewModel(IOnlineServices services, IUserDialogs dialogs, Action<Action>? dispatch = null)
    {
        _services = services;
        _dialogs = dialogs;
        _dispatch = dispatch ?? (action => action());
        LoginCommand = new(() => AuthenticateAsync(false), () => CanAuthenticate);
        // Registration is refused while the login is expired, so an expired session can only be
        // renewed by signing in again.
        RegisterCommand = new(() => AuthenticateAsync(true), () => CanAuthenticate && !_services.LoginExpired);
        LogoutCommand = new(LogoutAsync, () => CanLogout);
        SubmitCommand = new(() => AuthenticateAsync(IsRegistering), () => CanAuthenticate);
        // Toggling mode clears the password so it is not carried between the sign-in and register
        // forms.
        SwitchModeCommand = new(() => { _registering = !_registering; Set(ref _password, string.Empty, nameof(Password)); RaiseAll(); return Task.CompletedTask; }, () => CanEdit && ShowForm && !_services.LoginExpired);
        RetryMethodsCommand = new(LoadMethodsAsync, () => CanEdit && !_loadingMethods);
        CancelExternalCommand = new(() => { _externalCancellation?.Cancel(); return Task.CompletedTask; }, () => ExternalPending);
    }

    public AsyncCommand LoginCommand { get; }
    public AsyncCommand RegisterCommand { get; }
    public AsyncCommand LogoutCommand { get; }
    public AsyncCommand SubmitCommand { get; }
    public AsyncCommand SwitchModeCommand { get; }
    public AsyncCommand RetryMethodsCommand { get; }
    public AsyncCommand CancelExternalCommand { get; }
    /// <summary>
    /// Writes are silently ignored when editing is not allowed; the name is also locked during an
    /// expired login because NotifyChanged fills it from the profile.
    /// </summary>
    public string UserName { get => _userName; set { if (CanEditName) Set(ref _userName, value, nameof(UserName)); } }
    public string Password { get => _password; set { if (CanEdit) Set(ref _password, value, nameof(Password)); } }
    public string Message => _message;
    /// <summary>
    /// With a player whose login expired, both ShowForm and ShowLogout are true, so the renew form
    /// and sign-out show together.
    /// </summary>
    public bool ShowForm => _services.Player is null || _services.LoginExpired;
    public bool ShowLogout => _services.Player is not null;
    public bool ShowPasswordRecovery => ShowForm && !IsRegistering;
    public bool CanEdit => _visible && !_busy;
    public bool CanOpenServer => false;
    public bool IsBusy => _busy;
    public bool IsRegistering => _registering && !_services.LoginExpired;
    public bool CanSwitchMode => ShowForm && !_services.LoginExpired;
    public string SubmitText => IsRegistering ? L.Account_Register : _services.LoginExpired ? L.Account_Renew : L.Account_SignIn;
    public string LoginText => _services.LoginExpired ? L.Account_Renew : L.Account_SignIn;
    public string SwitchModeText => IsRegistering ? L.Account_SwitchToSignIn : L.Account_SwitchToRegister;
    public bool CanEditName => CanEdit && !_services.LoginExpired;
    public bool ExternalPending => _externalCancellation is not null;
    public ExternalAccountMethods Methods => _methods;
    public bool ShowManagementPassword => !ShowForm && _methods.HasPassword && _methods.Providers.Count > 0;
    public bool MethodsFailed => _methodsFailed;
    public bool CanAuthenticate => CanEdit && ShowForm && _services.Server is not null;
    public bool CanLogout => CanEdit && ShowLogout;

    public async Task EnterAsync()
    {
        // Calling Leave first removes any earlier subscription and bumps the generation, so a
        // previous EnterAsync still awaiting initialization becomes stale.
        Leave();
        _visible = true;
        var generation = _generation;
        _services.Changed += OnServicesChanged;
        try {
            await _services.InitializeAsync();
            if (!Current(generation)) return;
            // Announces the welcome text only when no operation is running, so it does not
            // overwrite a progress message.
            NotifyChanged(!_busy);
            if (Current(generation)) await LoadMethodsAsync();
        } catch (Exception ex) { if (Current(generation)) SetMessage(OnlineText.Error(ex)); }
    }

    /// <summary>
    /// Leaving cancels a running external flow and wipes the password, so nothing sensitive stays
    /// in the view model while hidden.
    /// </summary>
    public void Leave() { _visible = false; _generation++; _services.Changed -= OnServicesChanged; _externalCancellation?.Cancel(); Set(ref _password, string.Empty, nameof(Password)); RaiseAll(); }
    private bool Current(long generation) => _visible && generation == _generation;
    /// <summary>
    /// When the signed-in player differs from the one whose methods are stored, the old methods are
    /// cleared before the reload so the previous player's providers never show.
    /// </summary>
    private void OnServicesChanged() => _dispatch(() => { if (_visible) { NotifyChanged(!_busy); if (_methodsActor != _services.Player?.PlayerId) { _methods = new(true, []); Raise(nameof(Methods)); _ = LoadMethodsAsync(); } } });

    private async Task AuthenticateAsync(bool register)
    {
        if (!CanAuthenticate || register && _services.LoginExpired) return;
        // These snapshots are compared after each await; a change of generation or server means
        // the result belongs to a context that no longer exists.
        var generation = _generation; var server = _services.Server;
        var name = UserName; var password = Password;
        _busy = true; RaiseAll();
        SetMessage(register ? L.Account_Creating : L.Account_SigningIn, false);
        // The password is cleared on success even if the result is stale. Authenticated fires only
        // if the screen is still current after the methods finish loading.
        try { await _services.SignInAsync(name, password, register); Set(ref _password, string.Empty, nameof(Password)); if (Current(generation) && server == _services.Server) { NotifyChanged(); Announce(); await LoadMethodsAsync(); if (Current(generation)) Authenticated?.Invoke(); } }
        catch (Exception ex) { if (Current(generation) && server == _services.Server) SetMessage(OnlineText.Error(ex)); }
        finally { _busy = false; if (_visible && generation != _generation) NotifyChanged(); else RaiseAll(); }
    }

    private async Task LogoutAsync()
    {
        if (!CanLogout) return;
        var generation = _generation; var actor = _services.Player?.PlayerId; var server = _services.Server;
        _busy = true; RaiseAll();
        // Checks the context again after the dialog closes, since the player or server may have
        // changed while the user was deciding.
        try { if (await _dialogs.ConfirmAsync(L.Account_SignOutTitle, L.Account_SignOutDescription, L.Account_SignOutConfirm, L.Account_Stay) && Current(generation) && actor == _services.Player?.PlayerId && server == _services.Server) { var message = await _services.SignOutAsync(); if (!Current(generation) || server != _services.Server) return; NotifyChanged(false); SetMessage(message); await LoadMethodsAsync(); } }
        catch (Exception ex) { if (Current(generation)) SetMessage(OnlineText.Error(ex)); }
        finally { _busy = false; RaiseAll(); }
    }

    private void NotifyChanged(bool announce = true)
    {
        // During an expired login, the name comes from the stored profile, so renewal uses the
        // same account.
        if (_services.LoginExpired && _services.Player is { } profile) Set(ref _userName, profile.UserName, nameof(UserName));
        RaiseAll();
        if (!announce) return;
        // Picks the status text in priority order: an expired login, then a signed-in player, then
        // the sign-in prompt.
        var message = _services.LoginExpired ? L.Account_Expired : _services.Player is not null ? L.Account_Welcome : L.Account_SignInPrompt;
        // Any storage notice is appended, for example "welcome text" plus " " plus the notice.
        if (_services.StorageNotice is { } notice) message += " " + notice;
        SetMessage(message, false);
    }

    public async Task ExternalAsync(string provider, bool unlink = false)
    {
        // Unlinking needs a provider that is linked and a signed-in user (form hidden); signing in
        // or linking needs a provider marked available. An unknown provider id returns without
        // doing anything.
        if (!CanEdit || _methods.Providers.FirstOrDefault(item => item.Id == provider) is not { } selected || (unlink ? !selected.Linked || ShowForm : !selected.Available)) return;
        var generation = _generation; var actor = _services.Player?.PlayerId; var server = _services.Server;
        // Signed-in users link the provider to their account; otherwise the flow signs in. The
        // password is captured before the field is cleared.
        var link = !ShowForm; var password = Password;
        _busy = true; RaiseAll();
        try {
            if (unlink && (!await _dialogs.ConfirmAsync(L.Account_UnlinkTitle(selected.DisplayName), L.Account_UnlinkDescription, L.Account_UnlinkConfirm, L.Account_Stay) || !Current(generation) || actor != _services.Player?.PlayerId || server != _services.Server)) return;
            // The cancellation source is created only after any confirmation, and RaiseAll then
            // enables CancelExternalCommand.
            _externalCancellation = new(); RaiseAll(); Set(ref _password, string.Empty, nameof(Password));
            SetMessage(unlink ? L.Account_Unlinking : link ? L.Account_BrowserLink : L.Account_BrowserSignIn, false);
            if (unlink) await _services.UnlinkExternalAsync(provider, password, _externalCancellation.Token);
            else await _services.SignInExternalAsync(provider, link, password, _externalCancellation.Token);
            if (Current(generation) && server == _services.Server)
            {
                NotifyChanged(true);
                await LoadMethodsAsync();
                // For a plain external sign-in, passing Message keeps the text NotifyChanged just
                // set but announces it again.
                SetMessage(unlink ? L.Account_Unlinked : link ? L.Account_Linked : Message);
                if (!unlink && !link && Current(generation)) Authenticated?.Invoke();
            }
        } catch (OperationCanceledException) { if (Current(generation)) SetMessage(L.Account_Incomplete); } catch (Exception ex) { if (Current(generation)) SetMessage(OnlineText.Error(ex)); }
        finally
        {
            // Clears both the local copy and the field, whatever the outcome, including
            // cancellation.
            password = string.Empty; Set(ref _password, string.Empty, nameof(Password));
            _externalCancellation?.Dispose(); _externalCancellation = null; _busy = false;
            // If the user re-entered the screen during the flow, NotifyChanged refreshes the
            // message for the new visit instead of leaving the stale progress text.
            if (_visible && generation != _generation) NotifyChanged(); else RaiseAll();
        }
    }

    private async Task LoadMethodsAsync()
    {
        // At most one load runs at a time; calls that arrive during a load return at once and are
        // covered by the recheck in finally.
        if (!_visible || _loadingMethods) return;
        var generation = _generation; var actor = _services.Player?.PlayerId; var server = _services.Server;
        _loadingMethods = true; _methodsFailed = false;
        try
        {
            var result = await _services.GetAccountMethodsAsync();
            // A result is stored only if the generation, player and server all still match, so it
            // is never attributed to the wrong account.
            if (Current(generation) && actor == _services.Player?.PlayerId && server == _services.Server)
            {
                _methods = result;
                _methodsActor = actor;
                Raise(nameof(Methods));
            }
        }
        catch (Exception)
        {
            if (Current(generation) && actor == _services.Player?.PlayerId && server == _services.Server)
            {
                // On failure the placeholder is restored and MethodsFailed lets the view offer
                // RetryMethodsCommand.
                _methods = new(true, []);
                _methodsFailed = true;
                Raise(nameof(Methods));
            }
        }
        finally
        {
            _loadingMethods = false;
            if (_visible)
            {
                RaiseAll();
                // If the context changed during the load, calls made meanwhile were skipped by the
                // guard above, so another load runs for the current context.
                if (!Current(generation) || actor != _services.Player?.PlayerId || server != _services.Server) await LoadMethodsAsync();
            }
        }
    }

    private void SetMessage(string value, bool announce = true)
    {
        Set(ref _message, value, nameof(Message));
        if (announce) Announce();
    }

    private void Announce()
    {
        // Screen-reader style announcements are suppressed while the screen is hidden.
        if (_visible) AnnouncementRequested?.Invoke(Message);
    }

    /// <summary>
    /// Raises every derived property instead of tracking dependencies, because most of them read
    /// busy, visible, or service state that changes together.
    /// </summary>
    private void RaiseAll()
    {
        Raise(nameof(ShowForm));
        Raise(nameof(ShowLogout));
        Raise(nameof(ShowPasswordRecovery));
        Raise(nameof(CanAuthenticate));
        Raise(nameof(CanLogout));
        Raise(nameof(CanEdit));
        Raise(nameof(CanOpenServer));
        Raise(nameof(IsBusy));
        Raise(nameof(IsRegistering));
        Raise(nameof(CanSwitchMode));
        Raise(nameof(SubmitText));
        Raise(nameof(LoginText));
        Raise(nameof(SwitchModeText));
        Raise(nameof(CanEditName));
        Raise(nameof(ExternalPending));
        Raise(nameof(ShowManagementPassword));
        Raise(nameof(MethodsFailed));
        LoginCommand.NotifyCanExecuteChanged(); RegisterCommand.NotifyCanExecuteChanged(); LogoutCommand.NotifyCanExecuteChanged(); SubmitCommand.NotifyCanExecuteChanged(); SwitchModeCommand.NotifyCanExecuteChanged();
        RetryMethodsCommand.NotifyCanExecuteChanged();
        CancelExternalCommand.NotifyCanExecuteChanged();
    }
}
