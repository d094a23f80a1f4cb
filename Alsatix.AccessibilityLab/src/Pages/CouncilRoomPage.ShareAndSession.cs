/*
 * Lets the host share device audio into the room's voice channel and tears down the share and the
 * whole session. StartShareAsync checks the preconditions, makes sure voice is joined, prepares a
 * source, registers the share on the server through _model.PerformAsync, and only then hands the
 * source to voice. StopShareAsync is the single teardown path for a share; it sends a server clear
 * only when asked to and when the viewer is the current sharer. StopSessionAsync runs at most
 * once: it leaves the room, which stops any share locally, then disposes media and voice.
 */
using Alsatix.AccessibilityLab;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

/// <summary>
/// The Council full view; leaving the screen ends the Council session.
/// </summary>
public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>Host starts sharing device audio into the room's voice channel.</summary>
    private async Task StartShareAsync()
    {
        // Returns silently while a start is in flight, while a share is held, when no snapshot or
        // activities are loaded, or when the model disallows actions.
        if (_shareStarting || _shareSource is not null || _model.Snapshot is not { } session
            || session.Activities is not { } activities || !_model.CanAct)
            return;
        if (!AudioShareSources.Supported)
        {
            _announcements.Enqueue(L.LoungeShare_Unsupported);
            return;
        }
        // A missing member entry also lands here through the null-conditional, so the viewer must
        // hold a seat.
        if (session.Members.FirstOrDefault(Mine)?.Seat is null)
        {
            _announcements.Enqueue(L.LoungeShare_NeedSeat);
            return;
        }
        // Set before the first await so a second call returns at the guard; finally clears it.
        _shareStarting = true;
        _shareRetried = false;
        RefreshActivities();
        _announcements.Enqueue(L.LoungeShare_Starting);
        AudioShareSource? source = null;
        try
        {
            try
            {
                if (_voice?.Joined != true)
                {
                    _listenIntent.Retry();
                    await StartVoiceAsync(true, false);
                }
                // Catches a voice start that did not end in a join.
                if (_voice?.Joined != true)
                {
                    _announcements.Enqueue(L.LoungeShare_Failed);
                    return;
                }
                var preparation = await AudioShareSources.PrepareAsync();
                if ((source = preparation.Source) is null)
                {
                    // Denied picks the specific message; any other missing source is reported as a
                    // plain failure.
                    _announcements.Enqueue(preparation.Denied ? L.LoungeShare_Denied : L.LoungeShare_Failed);
                    return;
                }
                var result = await _model.PerformAsync(new CouncilCommand(
                    Guid.NewGuid(), CouncilAction.Activity, _id,
                    Activity: new CouncilActivityEdit(ada.ctq.dK(), ada.ctq.BQ(), null, null,
                        PolicyVersion: activities.PolicyVersion)), false, false, true);
                // On any non-success result the source is still local, so finally disposes it.
                if (result is not { Success: true })
                    return;
                // Ownership moves to the field and the local is cleared so finally skips disposal;
                // StopShareAsync owns teardown from here.
                _shareSource = source;
                source = null;
                _shareSource.Block += OnShareFrame;
                _shareSource.Ended += OnShareEnded;
                await _shareSource.ReadyAsync();
                if (_voice is null || !await _voice.StartShareAsync())
                {
                    // Passes true so the share just registered on the server is cleared there too.
                    await StopShareAsync(true);
                    _announcements.Enqueue(L.LoungeShare_Failed);
                }
            }
            catch (Exception ex)
            {
                AppFaultLog.Record(ada.ctq.ud(), ex);
                await StopShareAsync(true);
                _announcements.Enqueue(L.LoungeShare_Failed);
            }
        }
        finally
        {
            // Non-null only when a source was prepared but never handed to _shareSource.
            if (source is not null)
                await source.DisposeAsync();
            _shareStarting = false;
            RefreshActivities();
        }
    }

    /// <summary>Deactivates, stops interactive audio and disposes; never deletes.</summary>
    private async Task StopSessionAsync()
    {
        if (_sessionStopped)
            return;
        // Setting the flag first makes repeated calls return at the guard above.
        _sessionStopped = _leaving = true;
        _carry.Release();
        if (_sessionWindow is not null)
        {
            // Unhooked before the reference is dropped, so the window's event cannot call back
            // into a stopped session.
            _sessionWindow.Destroying -= OnSessionWindowDestroying;
            _sessionWindow = null;
        }
        _model.Deactivate();
        _backgroundSession.Dispose();
        // Runs while _voice still exists, because leaving stops the voice share and leaves the
        // channel; voice is disposed only afterwards.
        await LeaveRoomCoreAsync();
        await StopMediaAsync();
        if (_voice is not null)
        {
            _voice.Changed -= OnVoiceChanged;
            await _voice.DisposeAsync();
            _voice = null;
        }
        if (_media is not null)
        {
            _media.Changed -= SyncMediaFromBackground;
            await _media.DisposeAsync();
            _media = null;
        }
    }

    /// <summary>
    /// Gating reads the ViewModel's <c>Snapshot.Activities.Share</c> — no second copy of the share.
    /// </summary>
    private async Task ClearShareAsync()
    {
        // Does nothing unless the snapshot holds a share and the model can act; the share's Id and
        // Revision identify what is cleared.
        if (_model.Snapshot?.Activities is { Share: { } share } activities && _model.CanAct)
            await ApplyActivityEditAsync(new CouncilActivityEdit(
                ada.ctq.dK(),
                ada.ctq.gR(),
                share.Id,
                share.Revision,
                PolicyVersion: activities.PolicyVersion), null);
    }

    /// <summary>Any terminal sharing exit: no buttons, no flags, no racing "stop".</summary>
    private async Task StopShareAsync(bool serverStop)
    {
        // The field is cleared first, so a repeated call finds null and skips the disposal and the
        // voice stop.
        var source = _shareSource;
        _shareSource = null;
        if (source is not null)
        {
            source.Block -= OnShareFrame;
            source.Ended -= OnShareEnded;
            try { await source.DisposeAsync(); }
            catch (Exception ex) { AppFaultLog.Record(ada.ctq.uE(), ex); }
        }
        if (source is not null && _voice is not null)
            await _voice.StopShareAsync();
        // The server clear is skipped when serverStop is false or when another player is the
        // sharer; its result is ignored.
        if (serverStop && _model.Snapshot is { } session && session.Activities?.Share?.Sharer.PlayerId ==
            session.ViewerId)
        {
            await _model.PerformAsync(new CouncilCommand(
                Guid.NewGuid(), CouncilAction.Activity, _id,
                Activity: new CouncilActivityEdit(ada.ctq.dK(), ada.ctq.gR(), session.Activities.Share.Id,
                    session.Activities.Share.Revision,
                    PolicyVersion: session.Activities.PolicyVersion)), false, false, true);
        }
        RefreshActivities();
    }

    private async Task LeaveRoomCoreAsync()
    {
        // False keeps leaving local, so no server command is sent for the share.
        await StopShareAsync(false);

        if (_voice is not null)
            await _voice.LeaveAsync();
        _mutedPeers.Clear();
    }
}
