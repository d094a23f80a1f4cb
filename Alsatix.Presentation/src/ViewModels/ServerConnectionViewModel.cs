/*
 * Lets a user load, edit and save an online server address. EnterAsync initializes the services
 * and fills Address from the current server URI, SaveAsync sends the edited address, and Leave
 * hides the view. Each Leave, including the one inside EnterAsync, bumps a generation counter, so
 * an awaited call that finishes after leaving or re-entering drops its result. CanEdit gates both
 * the Address setter and SaveCommand.
 */
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.Presentation.ViewModels;

public sealed class ServerConnectionViewModel : ObservableViewModel
{
    private readonly IOnlineServices _services;
    private bool _visible;
    private bool _busy;
    private long _generation;
    private string _address = string.Empty;
    private string _message = string.Empty;

    public event Action<string>? AnnouncementRequested;

    public AsyncCommand SaveCommand { get; }

    public string Address
    {
        get => _address;
        set { if (CanEdit) Set(ref _address, value); }
    }

    public string Message => _message;

    public bool CanEdit => _visible && !_busy;

    public ServerConnectionViewModel(IOnlineServices services)
    {
        _services = services;
        SaveCommand = new(SaveAsync, () => CanEdit);
    }

    public async Task EnterAsync()
    {
        // Bumping the generation first makes any Enter or Save still running from an earlier visit
        // ignore its result when it resumes.
        Leave();
        _visible = true;
        var generation = _generation;
        try
        {
            await _services.InitializeAsync();
            if (_visible && generation == _generation)
                Set(ref _address, _services.Server?.AbsoluteUri ?? string.Empty, nameof(Address));
        }
        catch (Exception e) { if (_visible && generation == _generation) Announce(OnlineText.Error(e)); }
        finally { Refresh(); }
    }

    public void Leave()
    {
        _visible = false;
        _generation++;
        Refresh();
    }

    private async Task SaveAsync()
    {
        if (!CanEdit) return;
        var generation = _generation;
        // Snapshot taken before _busy is set, after which the Address setter rejects edits until
        // finally clears it.
        var address = Address;
        _busy = true;
        Refresh();
        try
        {
            await _services.SetServerAsync(address);
            if (_visible && generation == _generation)
                Announce(L.Developer_Server_Saved);
        }
        catch (Exception e) { if (_visible && generation == _generation) Announce(OnlineText.Error(e)); }
        finally { _busy = false; Refresh(); }
    }

    private void Announce(string message)
    {
        Set(ref _message, message, nameof(Message));
        // The message is stored even while hidden, but listeners are only told while visible.
        if (_visible) AnnouncementRequested?.Invoke(message);
    }

    private void Refresh()
    {
        Raise(nameof(CanEdit));
        SaveCommand.NotifyCanExecuteChanged();
    }
}
