/*
 * Runs the room page's voice start-up and its two exits from the room. StartVoiceAsync needs a
 * window or a voice host with a handler and the listen intent's approval, creates the voice
 * service once, joins the room's channel and can schedule a retry three seconds later.
 * ConfirmLeaveAsync works through sheet closing, an action menu, the unconfirmed-move prompt and a
 * server leave call, and any of these can end the flow. Both exits then run the same teardown in
 * the same order, and the _leaving flag they set stops later voice retries.
 */
using CommunityToolkit.Mvvm.Input;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.RaceGames;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Starts the room's voice session when the listening intent allows it, then joins the room's
    /// voice channel and schedules one delayed retry after a retryable failure.
    /// </summary>
    private async Task StartVoiceAsync(bool entry, bool carried)
    {
        var window = Window;
        if (window is null && _voice?.Host.Handler is null)
        {
            return;
        }

        // When entry is true, voice counts as available even without a snapshot; otherwise a null
        // snapshot counts as unavailable.
        var voiceAvailable = entry || (_model.Snapshot?.VoiceAvailable ?? false);
        if (!_listenIntent.TryStart(voiceAvailable, entry || _model.Present, _visible || carried,
            _voice?.Joined ?? false, _voice?.Connecting ?? false))
        {
            return;
        }

        // The service is created on the first call only and reused after that, so its presence
        // callback is wired only once.
        _voice ??= new CouncilVoiceService(OnlineServices.Current, false)
        {
            RestorePresenceAsync = RestoreVoicePresenceAsync,
        };

        try
        {
            if (window is not null)
            {
                _voice.AttachToWindow(window);
            }

            // The entry ticket is cleared after it is offered, so a later call or retry never
            // offers it again.
            if (_entryVoice is { } entryVoice)
            {
                _voice.OfferTicket(_id, entryVoice.Item1, entryVoice.Item2);
                _entryVoice = null;
            }

            // Removing the handler before adding it keeps repeated starts from stacking duplicate
            // Changed handlers.
            _voice.Changed -= OnVoiceChanged;
            _voice.Changed += OnVoiceChanged;

            await _voice.JoinAsync(_id);
            // Refreshes once after the join even if the service raised no Changed event.
            OnVoiceChanged();
            if (_voice.Joined && _visible)
            {
                _ = BatteryAdvice.MaybeShow(this);
            }
            else if (!_voice.Joined && _voice.JoinFailureRetryable && _visible && !_leaving && !_sessionStopped
                && _listenIntent.RetryAfterFailure())
            {
                DeviceDiagnostics.Record(ada.ctq.Qa(), ada.ctq.Ub(), _id.ToString(ada.ctq.Bj()));
                // A retry is scheduled only while the page is visible, not leaving, the session is
                // still running and the listen intent allows another attempt.
                Dispatcher.DispatchDelayed(TimeSpan.FromSeconds(3), RetryVoiceIfOpen);
            }
        }
        catch (Exception ex)
        {
            // Start-up exceptions are logged and shown as a status message rather than thrown to
            // the caller.
            AppFaultLog.Record(ada.ctq.UC(), ex);
            _status.Text = L.LoungeRoom_AudioFailed;
            _status.IsVisible = true;
        }
    }

    /// <summary>
    /// The leave flow: closes an open sheet, otherwise offers keep playing, leave and (for the owner)
    /// pause, confirms dropping an unconfirmed move, tells the server and leaves the room.
    /// </summary>
    private async Task ConfirmLeaveAsync()
    {
        // Blocks re-entry while a leave or lifecycle step is already running.
        if (_leaving || _lifecycleWorking)
        {
            return;
        }

        // With a sheet open, the back action only closes the sheet.
        if (_sheet is not null)
        {
            CloseSheet(true);
            return;
        }

        if (_model.Present && _model.Pending is null)
        {
            var leave = L.LoungeRoom_Leave;
            var pause = L.LoungeRoom_Pause;
            string choice;
            if (_model.Snapshot?.IsOwner ?? false)
            {
                choice = await DisplayActionSheetAsync(L.LoungeDisplay_Title, L.Common_Cancel, null,
                    L.LoungeRoom_KeepAndPlay, leave, pause);
            }
            else
            {
                choice = await DisplayActionSheetAsync(L.LoungeDisplay_Title, L.Common_Cancel, null,
                    L.LoungeRoom_KeepAndPlay, leave);
            }

            // Choices are matched by their localized text; cancelling gives a value that matches
            // none of them and returns at the check below.
            if (choice == L.LoungeRoom_KeepAndPlay)
            {
                await ReturnToLoungeAsync();
                return;
            }

            if (choice == pause)
            {
                await PauseRoomAsync();
                return;
            }

            if (choice != leave)
            {
                return;
            }
        }

        if (_model.Pending is not null)
        {
            // Only a present player is asked about an unconfirmed move; otherwise the move is
            // dropped without a prompt.
            if (_model.Present && !await DisplayAlertAsync(L.LoungeRoom_Unconfirmed, L.LoungeRoom_UnconfirmedExit,
                L.LoungeRoom_Exit, L.LoungeRoom_Stay))
            {
                return;
            }

            _model.Deactivate();
        }

        if (_model.Present)
        {
            var result = await PerformAsync(CouncilAction.Leave, null, null, null, null, null, 1, null);
            // If the server leave fails or returns nothing, the flow stops and the page stays
            // open.
            if (result is null || !result.Success)
            {
                return;
            }
        }

        // Set before teardown so that pending voice retries and repeated leave requests stop.
        _leaving = true;
        _carry.Release();
        CloseSheet(false);
        _backgroundSession.Dispose();
        await LeaveRoomCoreAsync();
        await StopSessionAsync();
        await Navigation.PopAsync();
    }

    /// <summary>Leaves the room without asking.</summary>
    private async Task LeaveNowAsync()
    {
        // Runs the same teardown as the end of ConfirmLeaveAsync but skips the prompts and the
        // server leave call.
        _leaving = true;
        _carry.Release();
        CloseSheet(false);
        _backgroundSession.Dispose();
        await LeaveRoomCoreAsync();
        await StopSessionAsync();
        await Navigation.PopAsync();
    }
}
