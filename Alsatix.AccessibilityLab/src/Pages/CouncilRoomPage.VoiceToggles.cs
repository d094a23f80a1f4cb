/*
 * Handles the council room's voice, picture, spy-vote and invite actions, all reading shared page
 * state: `_voice`, the `_model` snapshot and the sheet fields. Voice actions branch on whether
 * `_voice` is joined or connecting. The picture loader caches by media id. The spy vote and invite
 * withdrawal send edits or commands through `_model` only after rechecking state that an await may
 * have changed.
 */
using System.Collections.Concurrent;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
using L = Alsatix.Localization.L;
namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// Joined flips listening mute; connecting records a mute intent and leaves the room; anything
    /// else records a retry intent and starts voice.
    /// </summary>
    private async Task ToggleListeningAsync()
    {
        // Copying the field to a local keeps the checks and the call on one instance even if
        // `_voice` is replaced meanwhile.
        CouncilVoiceService? voice = _voice;
        if (voice is { Joined: true })
        {
            await voice.SetListeningMutedAsync(!voice.ListeningMuted);
            return;
        }
        if (voice is { Connecting: true })
        {
            _listenIntent.Mute();
            await LeaveRoomCoreAsync();
            return;
        }
        _listenIntent.Retry();
        await StartVoiceAsync(false, false);
    }

    private async Task ToggleMicrophoneAsync()
    {
        // An enabled microphone is always switched off, with no presence or speaking check.
        if (_voice?.MicrophoneEnabled ?? false)
        {
            await _voice.SetMicrophoneAsync(false);
            return;
        }
        if (!_model.Present || !_carry.CanSpeak)
        {
            return;
        }
        if (_voice?.Joined != true)
        {
            // Starting voice awaits, so presence, speaking rights and the joined state are checked
            // again before enabling.
            await StartVoiceAsync(false, false);
        }
        try
        {
            if (_model.Present && _carry.CanSpeak && (_voice?.Joined ?? false))
            {
                await _voice.SetMicrophoneAsync(true);
            }
        }
        catch (InvalidOperationException ex)
        {
            AppFaultLog.Record(ada.ctq.ue(), ex);
            _status.Text = L.LoungeRoom_MicBusy;
            _status.IsVisible = true;
            Microsoft.Maui.Accessibility.SemanticScreenReader.Default.Announce(_status.Text);
        }
    }

    private async Task LoadRoomPictureAsync()
    {
        CouncilSnapshot? snapshot = _model.Snapshot;
        CouncilMediaItem? picture = snapshot?.Media?.Picture;
        if (picture is null)
        {
            _pictureId = null;
            _pictureBytes = null;
            _roomPicture.Source = null;
            _roomPicture.IsVisible = false;
            return;
        }
        // An equal id means this picture is already shown or loading, so it is not read again.
        if (_pictureId == picture.Id)
        {
            return;
        }
        // The id is set before the await, so a second call for the same picture returns early
        // instead of reading twice.
        _pictureId = picture.Id;
        _pictureBytes = null;
        _roomPicture.Source = null;
        _roomPicture.IsVisible = false;
        try
        {
            byte[]? bytes = await _model.ReadMediaAsync(picture.Id);
            // The read is dropped if it returned nothing or the viewer or picture changed while it
            // ran.
            if (bytes is null
                || _model.Snapshot?.ViewerId != snapshot!.ViewerId
                || _model.Snapshot?.Media?.Picture?.Id != picture.Id)
            {
                return;
            }
            _pictureBytes = bytes;
            // The factory makes a fresh stream over the same bytes each time the image asks for
            // one.
            _roomPicture.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            _roomPicture.IsVisible = true;
            SemanticProperties.SetDescription(_roomPicture, L.LoungeMedia_PictureSpeech(picture.Name));
        }
        catch (Exception ex)
        {
            // The id is cleared only if it still names this picture, so a later call can retry
            // without wiping a newer picture's id.
            if (_pictureId == picture.Id)
            {
                _pictureId = null;
            }
            AppFaultLog.Record(ada.ctq.uF(), ex);
        }
    }

    private async Task VoteSpyPlayerAsync(int index)
    {
        CouncilSpy? spy = _model.Snapshot?.Activities?.Spy;
        if (spy is null)
        {
            return;
        }
        CouncilSpyPlayer? player = spy.Players.ElementAtOrDefault(index);
        if (player is null)
        {
            return;
        }
        Guid viewer = _model.Snapshot!.ViewerId;
        bool canVote = spy.Phase == ada.ctq.tR()
            && spy.Selected is null
            && player.PlayerId != viewer
            && spy.VoteTargets.Contains(player.PlayerId)
            && spy.Players.Any(candidate => candidate.PlayerId == viewer)
            && !(spy.EndsAt <= EstimatedServerNow(_model.Snapshot.Activities))
            && _model.CanAct;
        if (!canVote)
        {
            Microsoft.Maui.Accessibility.SemanticScreenReader.Default.Announce(player.Name + ada.ctq.IJ() + CouncilSpyText.Status(spy, viewer));
            return;
        }
        // The generation is captured before the dialog; a changed generation, hidden page or new
        // viewer afterwards cancels the vote.
        int generation = _sheetGeneration;
        bool confirmed = await DisplayAlertAsync(L.LoungeSpyPanel_ConfirmVote, L.LoungeSpyPanel_VoteConfirm(player.Name), L.LoungeSpyPanel_Vote, L.Common_Back);
        if (!confirmed || !_visible || _sheetGeneration != generation || _model.Snapshot?.ViewerId != viewer)
        {
            return;
        }
        await ApplyActivityEditAsync(new CouncilActivityEdit(ada.ctq.dp(), ada.ctq.uf(), spy.Id, null, null, null, new[] { player.PlayerId }, 180, false, 0, null, null, null, null, spy.Step, null), null);
    }

    private async Task<bool> WaitUntilReadyAsync()
    {
        // Polls at most 100 times, 100 ms apart, so about ten seconds, then reports ready only
        // when idle with a snapshot.
        for (int attempt = 0; attempt < 100 && _model.IsBusy; attempt++)
        {
            await Task.Delay(100);
        }
        return !_model.IsBusy && _model.Snapshot is not null;
    }

    private async Task WithdrawInviteAsync(CouncilMember member)
    {
        if (!await WaitUntilReadyAsync())
        {
            return;
        }
        CouncilResult? result = await _model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.CancelSeatInvite, _id, member.PlayerId, null, null, null, null, 1), false, true, true);
        // Only a successful result closes the sheet and queues the withdrawal announcement.
        if (result is { Success: true })
        {
            CloseSheet(true);
            _announcements.Enqueue(L.LoungeInvite_Withdrawn(member.Name));
        }
    }
}
