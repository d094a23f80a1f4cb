/*
 * Surfaces tournament alerts for the signed-in player inside an attached window, from two sources:
 * push data passed to Receive and a server pulse polled every 30 seconds while the window is in
 * the foreground. Both feed Show, which drops repeats of the same tournament and kind for ten
 * minutes, plays a sound, and then either raises an accept-or-later dialog or announces the text
 * to the screen reader. Dialog kinds that arrive while a table top bar exists, or while another
 * dialog is open, wait in a queue that a two-second timer drains one entry at a time. Separately,
 * Add records one tournament to open, and OpenPendingAsync later reads it and pushes its details
 * page.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;
using Alsatix.Localization;

namespace Alsatix.AccessibilityLab.Services;

internal static class TournamentNotificationSession
{
    /// <summary>
    /// Starts true; Stopped clears it and Resumed sets it, and Receive and TickAsync do nothing
    /// while it is false.
    /// </summary>
    static bool _foreground = true;
    /// <summary>
    /// Time each (tournament, kind) pair was last shown; Show purges entries older than Repeat and
    /// ignores pairs still present.
    /// </summary>
    static readonly Dictionary<(Guid tournamentId, string kind), DateTimeOffset> Shown = [];
    static readonly Queue<(Guid actor, string kind, Guid tournament, string name, Guid? fixture)> Waiting = [];
    /// <summary>
    /// At most one tournament to open, replaced by each Add and cleared once opened, on a player
    /// mismatch, or on failure.
    /// </summary>
    static (Guid actor, Guid tournamentId)? _pending;
    static bool _opening;
    /// <summary>
    /// Keeps a poll from starting while another is still awaiting the server, since both Resumed
    /// and the timer call TickAsync.
    /// </summary>
    static bool _reading;
    /// <summary>
    /// Allows only one tournament dialog at a time; PromptAsync requeues alerts while it is set.
    /// </summary>
    static bool _prompting;
    static Window? _window;
    static readonly TimeSpan Pulse = TimeSpan.FromSeconds(30);
    static readonly TimeSpan Repeat = TimeSpan.FromMinutes(10);

    internal static int Badge { get; private set; }
    internal static TournamentChampion? Champion { get; private set; }
    internal static event Action? BadgeChanged;

    internal static void Attach(Window window)
    {
        _window = window;
        window.Resumed += (_, _) => { _foreground = true; _ = TickAsync(); };
        window.Stopped += (_, _) => _foreground = false;
        window.Destroying += (_, _) => _window = null;
        // Each timer repeats while its callback returns true, so both stop once Destroying clears
        // _window.
        window.Dispatcher.StartTimer(Pulse, () => { _ = TickAsync(); return _window is not null; });
        window.Dispatcher.StartTimer(TimeSpan.FromSeconds(2), () => { _ = ShowWaitingAsync(); return _window is not null; });
    }

    /// <summary>
    /// Returns true when the push is taken over for in-app display: only in the foreground, with a
    /// window, for the current player, and with a parseable tournament id. A missing kind counts as
    /// new, and Show runs on the main thread.
    /// </summary>
    internal static bool Receive(Guid actor, IReadOnlyDictionary<string, string> data)
    {
        if (!_foreground || _window is null || OnlineServices.Current.Player?.PlayerId != actor)
            return false;
        if (!Guid.TryParse(data.GetValueOrDefault("tournament"), out var id))
            return false;
        var kind = data.GetValueOrDefault("kind") ?? "new";
        var name = data.GetValueOrDefault("name") ?? string.Empty;
        MainThread.BeginInvokeOnMainThread(() => Show(actor, kind, id, name, null));
        return true;
    }

    static async Task TickAsync()
    {
        var online = OnlineServices.Current;
        if (_reading || !_foreground || _window?.Page is not LabShell ||
            !online.Initialized || online.LoginExpired || online.Player?.PlayerId is not Guid actor ||
            online.Server is not { } server)
            return;
        _reading = true;
        try
            {
            // The token callback returns null instead of a token once the player or server
            // captured here has changed or the login has expired.
            using var client = new TournamentClient(server, async () =>
            {
                if (online.Player?.PlayerId != actor ||
                    online.Server != server || online.LoginExpired)
                    return null;
                return await online.AccessTokenAsync();
            });
            var pulse = await client.Pulse();
            // Drops the result if a different player or server became current during the await.
            if (online.Player?.PlayerId != actor || online.Server != server) return;
            Badge = pulse.Open; Champion = pulse.Champion;
            BadgeChanged?.Invoke();
            // The last announced newest tournament is stored per player; on the first pulse the
            // stored value is empty, so the newest is shown as new.
            var key = "tournament.newest." + actor.ToString("N");
            if (pulse.Newest is Guid newest && Preferences.Default.Get(key, "") != newest.ToString())
            {
                Preferences.Default.Set(key, newest.ToString());
                Show(actor, "new", newest, pulse.NewestName ?? "", null);
            }
            if (pulse.Call is TournamentCall call)
            {
                // A Play call the player isn't present for becomes a turn alert; a Ready call
                // becomes a match alert only when no table top bar exists.
                if (call.Status == "Play" && !call.Present)
                    Show(actor, "turn", call.TournamentId, call.TournamentName, call.FixtureId);
                else if (call.Status == "Ready" && TableTopBar.Current is null)
                    Show(actor, "match", call.TournamentId, call.TournamentName, call.FixtureId);
            }
        }
        catch (Exception x) when (x is not OperationCanceledException) { }
        finally { _reading = false; }
    }

    static void Show(Guid actor, string kind, Guid tournament, string name, Guid? fixture)
    {
        // Example: a turn alert for one tournament at minute 0 blocks another at minute 4; at
        // minute 11 the entry is older than ten minutes, is purged, and the alert shows again.
        var now = DateTimeOffset.UtcNow; foreach (var k in Shown.Where(x => now - x.Value > Repeat).Select(x => x.Key).ToArray()) Shown.Remove(k);
        if (Shown.ContainsKey((tournament, kind))) return;
        // Recorded before any deferral, which is why ShowWaitingAsync removes the entry before
        // replaying it.
        Shown[(tournament, kind)] = now;
        // Kinds in this list get a dialog and are held back while a table top bar exists; other
        // kinds only play a sound and are announced when no bar exists.
        var waiting = kind == "new" || kind == "turn" || kind == "match" || kind == "checkin" || kind == "lastcall" || kind == "final";
        if (waiting && TableTopBar.Current is not null)
        {
            Waiting.Enqueue((actor, kind, tournament, name, fixture));
            return;
        }
        SocialSoundSession.Play(Sound(kind));
        var text = PushContentText.Tournament(new Dictionary<string, string>
        {
            [PushPayload.TypeKey] = PushPayload.TypeTournament,
            ["name"] = name,
            ["kind"] = kind,
        }).Body;
        if (waiting)
        {
            _ = PromptAsync(actor, kind, tournament, name, fixture, text);
            return;
        }
        if (TableTopBar.Current is null)
            SemanticScreenReader.Default.Announce(text);
    }

    /// <summary>
    /// Kinds without a case, such as lastcall, fall back to the news sound.
    /// </summary>
    internal static GameSound Sound(string kind) => kind switch
    {
        "new" => GameSound.TournamentNews,
        "turn" => GameSound.TournamentTurn,
        "match" => GameSound.TournamentMatch,
        "promote" => GameSound.TournamentAdvance,
        "eliminate" => GameSound.TournamentOut,
        "checkin" => GameSound.TournamentReminder,
        "won" => GameSound.TournamentChampion,
        "final" => GameSound.TournamentFinal,
        _ => GameSound.TournamentNews,
    };

    static async Task ShowWaitingAsync()
    {
        // Takes one queued alert per two-second tick, only when no dialog is open and no table top
        // bar exists.
        if (_prompting || TableTopBar.Current is not null || Waiting.TryDequeue(out var waiting) is false) return;
        // If nobody is signed in or the queued alert belongs to another player, the whole queue is
        // discarded.
        if (OnlineServices.Current.Player?.PlayerId is not Guid current || current != waiting.actor) { Waiting.Clear(); return; }
        Shown.Remove((waiting.tournament, waiting.kind));
        Show(waiting.actor, waiting.kind, waiting.tournament, waiting.name, waiting.fixture);
        await Task.CompletedTask;
    }

    static async Task PromptAsync(Guid actor, string kind, Guid tournament, string name, Guid? fixture, string text)
    {
        // Requeued rather than stacked over the open dialog; ShowWaitingAsync replays it later,
        // sound included.
        if (_prompting)
        {
            Waiting.Enqueue((actor, kind, tournament, name, fixture));
            return;
        }
        if (_window?.Page is not LabShell shell || Shell.Current?.CurrentPage is not { } page)
            return;
        // When this tournament's details page is already showing, it is refreshed instead of
        // prompting.
        if (page is TournamentDetailsPage details && details.Id == tournament)
        {
            _ = details.RefreshAsync();
            return;
        }
        _prompting = true;
        try
        {
            var (title, open) = kind switch
            {
                "new" => (Alsatix.Localization.L.TournamentAlert_NewTitle, Alsatix.Localization.L.TournamentAlert_View),
                "turn" => (Alsatix.Localization.L.TournamentAlert_TurnTitle, Alsatix.Localization.L.TournamentAlert_Attend),
                "match" => (Alsatix.Localization.L.TournamentAlert_MatchTitle, Alsatix.Localization.L.TournamentAlert_Enter),
                "lastcall" => (Alsatix.Localization.L.TournamentAlert_LastCallTitle, Alsatix.Localization.L.TournamentAlert_View),
                "final" => (Alsatix.Localization.L.TournamentAlert_FinalTitle, Alsatix.Localization.L.TournamentAlert_Watch),
                _ => (Alsatix.Localization.L.TournamentMy_Champion, Alsatix.Localization.L.TournamentAlert_View),
            };
            var body = kind switch
            {
                "turn" => Alsatix.Localization.L.TournamentAlert_TurnBody(name),
                "match" => Alsatix.Localization.L.TournamentAlert_MatchBody(name),
                _ => text,
            };
            // Choosing Later makes DisplayAlertAsync return false and ends here; accepting opens
            // details only if the same player is still signed in.
            if (!await page.DisplayAlertAsync(title, body, open, Alsatix.Localization.L.TournamentAlert_Later))
                return;
            if (OnlineServices.Current.Player?.PlayerId != actor)
                return;
            await shell.Navigation.PushAsync(new TournamentDetailsPage(tournament, kind is "turn" or "match" or "final"));
        }
        catch (Exception x) { AppFaultLog.Report("Tournament prompt", new InvalidOperationException(x.GetType().Name)); }
        finally
        {
            _prompting = false;
        }
    }

    /// <summary>
    /// Replaces any earlier pending tournament, so only the latest Add is opened.
    /// </summary>
    internal static void Add(Guid actor, Guid tournamentId) => _pending = (actor, tournamentId);

    internal static async Task OpenPendingAsync(Window window)
    {
        // Returns without clearing _pending while a modal or call page is showing, so a later call
        // can still open it.
        if (_opening || _pending is not (var actor, var id) ||
            window.Page is not LabShell shell ||
            shell.Navigation.ModalStack.Count > 0 || PrivateCallSession.Current?.CallPageVisible == true) return;
        var online = OnlineServices.Current;
        if (!online.Initialized || online.Player is null || online.Server is null || online.LoginExpired) return;
        if (online.Player.PlayerId != actor) { _pending = null; return; }
        _opening = true;
        try
        {
            var server = online.Server;
            using var client = new TournamentClient(server, async () =>
            {
                if (online.Player?.PlayerId != actor || online.Server != server || online.LoginExpired)
                    return null;
                var token = await online.AccessTokenAsync();
                // Checked again after the await, since the session can change while the token is
                // fetched.
                return online.Player?.PlayerId == actor && online.Server == server && !online.LoginExpired ? token : null;
            });
            await client.Read(id);
            // Add may have replaced the pending tournament, or the session or screen may have
            // changed, during Read; then nothing is opened and any newer pending entry is kept.
            if (_pending != (actor, id) ||
                online.Player?.PlayerId != actor ||
                online.Server != server ||
                online.LoginExpired ||
                shell.Navigation.ModalStack.Count > 0 || PrivateCallSession.Current?.CallPageVisible == true) return;
            _pending = null;
            await shell.Navigation.PushAsync(new TournamentDetailsPage(id, waiting: true));
        }
        catch (Exception x)
        {
            // Clears the entry only if it is still the one that failed, keeping a newer Add.
            if (_pending == (actor, id)) _pending = null;
            AppFaultLog.Report("Tournament reminder", new InvalidOperationException(x.GetType().Name));
        }
        finally { _opening = false; }
    }
}
