/*
 * Ties an automatic exit from a finished table to its page's Appearing and Disappearing events.
 * Each of these events bumps a visit counter, so delayed callbacks from earlier visits are
 * ignored. Check arms at most one 7-second timer per visit. When the timer fires, Leave rechecks
 * the state and retries every 2 seconds while busy reports true before running the leave action.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Client;

namespace Alsatix.AccessibilityLab.Services;

// A finished table shows its result for a while, then leaves once no handoff is busy.
// Members of a persistent private table stay and get a replay that reopens table management.
internal sealed class TableFinishExit
{
    private static readonly TimeSpan ResultTime = TimeSpan.FromSeconds(7);
    private static readonly TimeSpan Retry = TimeSpan.FromSeconds(2);

    private readonly Page _page;
    private readonly Func<bool> _finished;
    private readonly Func<bool> _busy;
    private readonly Action _leave;
    private readonly TableTopBar? _top;
    private bool _visible, _scheduled;
    private int _visit;

    public TableFinishExit(Page page, Func<bool> finished, Func<bool> busy, Action leave, TableTopBar? top = null)
    {
        _page = page;
        _finished = finished;
        _busy = busy;
        _leave = leave;
        _top = top;
        page.Appearing += OnAppearing;
        page.Disappearing += OnDisappearing;
    }

    // Called by games when status or result arrives, not only from page lifecycle events.
    public void Check()
    {
        // The replay action is refreshed on every check while visible and cleared to null unless
        // the table is finished and the user is a persistent private member.
        if (_visible)
            _top?.SetReplay(_finished() && PersistentPrivateMember ? RecontinueAsync : null);
        if (!_visible || _scheduled || !_finished() || PersistentPrivateMember) return;
        _scheduled = true;
        // The captured visit lets Leave tell whether the page has hidden or reappeared since
        // scheduling.
        var scheduledVisit = _visit;
        _page.Dispatcher.DispatchDelayed(ResultTime, () => Leave(scheduledVisit));
    }

    private async Task RecontinueAsync()
    {
        // The replay can be pressed after the page hides or the state changes, so both conditions
        // are checked again.
        if (!_visible || !_finished()) return;
        var privateId = OnlineServices.Current.Platform is { IsSpectating: false } platform
            ? platform.CurrentPrivateTableId
            : null;
        if (privateId is not { } id) return;
        TableVoiceService.PrepareHandoff(id);
        await _page.Navigation.PushAsync(new PrivateTablePage(id, managementFocus: true));
    }

    private void Leave(int visit)
    {
        if (!_visible || visit != _visit || !_finished() || PersistentPrivateMember)
        {
            // A stale callback does not touch _scheduled. A timer from visit 3 firing during visit
            // 5 leaves visit 5's timer flag alone.
            if (visit == _visit) _scheduled = false;
            return;
        }
        if (_busy()) { _page.Dispatcher.DispatchDelayed(Retry, () => Leave(visit)); return; }
        try { _leave(); } catch (Exception ex) { AppFaultLog.Record("table.finish_leave", ex); }
    }

    /// <summary>
    /// This is read fresh on every use and is true only for a non-spectator with a current private
    /// table id.
    /// </summary>
    private static bool PersistentPrivateMember => OnlineServices.Current.Platform is
        { IsSpectating: false } platform && platform.CurrentPrivateTableId is not null;

    private void OnAppearing(object? sender, EventArgs e)
    {
        _visible = true;
        _visit++;
        _scheduled = false;
        Check();
    }

    private void OnDisappearing(object? sender, EventArgs e)
    {
        _visible = false;
        _visit++;
        _scheduled = false;
    }
}
