using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>
/// The home link to the official inbox. It shows only to a signed-in player whose inbox could be
/// read, and carries the unread count.
/// </summary>
internal sealed class OfficialInboxShortcut : ContentView
{
    private readonly Button _button;
    private CancellationTokenSource? _life;

    public OfficialInboxShortcut(Action open)
    {
        _button = GameStyle.Button(L.Home_OfficialInbox, "home.officialInbox", open, true);
        Content = _button;
        IsVisible = false;
    }

    public async void Activate()
    {
        Deactivate();
        var services = OnlineServices.Current;
        if (services.Player is null || services.LoginExpired) return;
        var life = _life = new CancellationTokenSource();
        try
        {
            using var client = new OfficialInboxClient(services.Server, services.AccessTokenAsync);
            var inbox = await client.Read(ct: life.Token);
            if (life.IsCancellationRequested) return;
            _button.Text = inbox.Unread > 0 ? L.Home_OfficialUnread(inbox.Unread) : L.Home_OfficialInbox;
            IsVisible = true;
        }
        catch (Exception exception)
        {
            if (!life.IsCancellationRequested) AppFaultLog.Record("home.official-inbox", exception);
        }
    }

    public void Deactivate()
    {
        _life?.Cancel();
        _life = null;
    }
}
