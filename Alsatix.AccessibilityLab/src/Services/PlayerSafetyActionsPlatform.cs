/*
 * Runs block and report actions against another player, each routed through Submit, which rejects
 * the call when another action is running, the page is hidden, the login has expired, there is no
 * player or server, or the target is the player themself. The action lambdas receive a current()
 * check and skip feedback once the visit, visibility, login, player or server has changed,
 * returning false in that case. A report that matches the unfinished previous one reuses its
 * RequestId. PrivateCallPlatform supplies a voice service and hooks that do nothing.
 */
using System.Net.Http;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Services;

/// <summary>Blokkeer- en meldacties voor een andere speler.</summary>
public sealed class PlayerSafetyActions
{
    private readonly Page _page;
    private readonly Func<bool> _visible;
    private readonly Action<string> _feedback;
    private bool _busy;
    /// <summary>
    /// Cancel increments this; Submit captures it, so anything finishing after a Cancel counts as
    /// stale.
    /// </summary>
    private long _visit;
    /// <summary>
    /// Last report not confirmed while current; _pendingActor and _pendingServer tie it to one
    /// player and server.
    /// </summary>
    private ContentReportRequest? _pending;
    private Guid? _pendingActor;
    private Uri? _pendingServer;

    /// <summary>Maakt een uitvoerder van veiligheidsacties voor één pagina.</summary>
    public PlayerSafetyActions(Page page, Func<bool> visible, Action<string> feedback)
    {
        _page = page;
        _visible = visible;
        _feedback = feedback;
    }

    /// <summary>Vervalt het laatste antwoord na verbreken of opnieuw laden.</summary>
    public void Cancel() => _visit++;

    /// <summary>Vraagt om bevestiging en blokkeert daarna de speler.</summary>
    public async Task<bool> BlockAsync(Guid target, string name)
    {
        return await Submit(target, async (client, current) =>
        {
            // A declined confirmation or a stale page returns false before the server is called.
            if (!await _page.DisplayAlertAsync(L.Friends_Block, L.Friends_BlockConfirm(name), L.Friends_Block, L.Common_Cancel)
                || !current())
            {
                return false;
            }
            await client.FriendActionAsync(target, "block");
            if (current())
            {
                _feedback(L.Friends_Blocked);
            }
            // True only if the result still belongs to the same visit, player and server.
            return current();
        });
    }

    /// <summary>Vraagt een reden en een urgentie en dient daarna de melding in.</summary>
    public async Task<bool> ReportAsync(Guid target, string name, string kind = "player", Guid? council = null,
        long? content = null, long? post = null)
    {
        return await Submit(target, async (client, current) =>
        {
        var reason = await _page.DisplayPromptAsync(L.Friends_ReportPerson(name), L.Friends_ReportHelp, L.Friends_SendReport,
            L.Friends_Back, maxLength: 1000);
        if (reason is null || !current())
        {
            return false;
        }

        var choice = await _page.DisplayActionSheetAsync(L.Safety_Urgency, L.Common_Cancel, null, L.Safety_Normal, L.Safety_Urgent);
        if (!current() || choice is null || choice == L.Common_Cancel)
        {
            return false;
        }

        var request = new ContentReportRequest(Guid.NewGuid(), target, reason.Trim(), kind, council, content, post, choice == L.Safety_Urgent);
        // Record equality with RequestId swapped in: an identical retry is sent with the earlier
        // RequestId.
        if (_pending is not null && request with { RequestId = _pending.RequestId } == _pending)
        {
            request = _pending;
        }
        // Stored before the call, so a throw or a stale completion leaves it pending for the next
        // attempt.
        _pending = request;
        await client.ReportContentAsync(request);
        if (current())
        {
            // Cleared only when still current; a stale completion keeps it.
            _pending = null;
            _feedback(L.Safety_ReportSubmitted);
        }
        return current();
        });
    }

    private async Task<bool> Submit(Guid target, Func<SocialClient, Func<bool>, Task<bool>> action)
    {
        // Captured before any await so a later Cancel can be detected.
        var visit = _visit;
        var services = OnlineServices.Current;
        if (_busy || !_visible() || services.LoginExpired || services.Player is not { } player || player.PlayerId == target
            || services.Server is not { } server)
        {
            return false;
        }
        // Compares against the values captured at entry; any change makes the action stale.
        bool Current() => visit == _visit && _visible() && !services.LoginExpired
            && services.Player?.PlayerId == player.PlayerId && services.Server == server;
        // Returns null when stale, checked both before and after awaiting the token.
        async Task<string?> Token()
        {
            if (!Current())
            {
                return null;
            }
            var token = await services.AccessTokenAsync();
            return Current() ? token : null;
        }
        // A pending report from another player or server is discarded rather than reused.
        if (_pendingActor != player.PlayerId || _pendingServer != server)
        {
            _pending = null;
        }
        _pendingActor = player.PlayerId;
        _pendingServer = server;
        // Blocks overlapping actions; the finally resets it even on failure.
        _busy = true;
        try
        {
            using var client = new SocialClient(server, Token);
            return await action(client, Current);
        }
        catch (Exception ex)
        {
            // Errors are shown only while the action is still current.
            if (Current())
            {
                _feedback(OnlineText.Error(ex));
            }
            return false;
        }
        finally
        {
            _busy = false;
        }
    }
}

internal static class PrivateCallPlatform
{
    internal static IPrivateCallVoice Create(OnlineServices services) => new CouncilVoiceService(services, true);

    /// <summary>
    /// These call hooks do nothing, the tasks complete at once and SpeakerEnabled is always false.
    /// </summary>
    internal static void Attach(PrivateCall call, Guid device) { }

    internal static void Publish(PrivateCall call, Guid device) { }
    internal static void Play(string playbackKey) { }
    internal static void StopPlayback() { }

    internal static Task Begin(string peer) => Task.CompletedTask;
    internal static void MarkConnected() { }
    internal static Task Cancel(Guid call) => Task.CompletedTask;
    internal static bool SpeakerEnabled => false;

    /// <summary>Toont een melding over het uitvoerapparaat.</summary>
    internal static Task OpenOutputSettings(Page page) => page.DisplayAlertAsync(L.PrivateCall_Output, L.PrivateCall_DeviceOutput, L.Common_Ok);
}
