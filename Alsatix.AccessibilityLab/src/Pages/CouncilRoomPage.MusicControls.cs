/*
 * Turns the page's music controls into media edits on the shared model. The prompting handlers
 * read the current snapshot, ask the user through an alert, prompt or action sheet, and then check
 * that the snapshot's ViewerId is unchanged before calling _model.EditMediaAsync with the media
 * revision read before the dialog. MusicButton adds each button it creates to _musicManageButtons.
 * Listening toggles a separate media player service and then refreshes the music panel.
 */
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private async Task RemovePictureAsync(CouncilSnapshot s)
    {
        // If the viewer changed while the dialog was open, the removal is skipped.
        if (!await DisplayAlertAsync(
            L.LoungeMedia_RemovePictureTitle,
            L.LoungeMedia_RemovePictureConfirmation,
            L.LoungePeople_Remove,
            L.Common_Back)
            || _model.Snapshot?.ViewerId != s.ViewerId)
            return;
        await _model.EditMediaAsync(new(SecureText.RemovePictureAction(), null, 0, s.Media.Revision, null));
    }

    private async Task ChangePositionAsync()
    {
        var snapshot = _model.Snapshot;
        if (snapshot?.Media is not { } media || media.CurrentId is not { } current)
            return;
        // The duration is in whole seconds, and First throws if the current id is missing from the
        // playlist. For example, 185500 ms gives 185, so the prompt offers up to 184 and only
        // values 0 to 184 are accepted.
        var duration = media.Playlist.First(item => item.Id == current).DurationMs / 1000;
        var response = await DisplayPromptAsync(L.LoungeMedia_Position,
            L.LoungeMedia_SeekPrompt(duration - 1), L.LoungeMedia_Go, L.Common_Back,
            maxLength: -1, keyboard: Keyboard.Numeric, initialValue: SecureText.SeekInitialValue());
        if (!long.TryParse(response, out var value) || value < 0 || value >= duration
            || _model.Snapshot?.ViewerId != snapshot.ViewerId)
            return;
        // The seconds are converted back to milliseconds, so 90 becomes 90000.
        await _model.EditMediaAsync(new(SecureText.SeekAction(), current, value * 1000, snapshot.Media.Revision, null));
    }

    private Button MusicButton(string text, string help, Func<Task> action)
    {
        var button = CouncilVisual.Button(text, help, action, false, false);
        _musicManageButtons.Add(button);
        return button;
    }

    private Task PlayMusicAsync() => RunMediaAsync(SecureText.PlayAction());
    /// <summary>
    /// Pause is sent only when Playing is true; a null snapshot, null media or a stopped player
    /// sends resume.
    /// </summary>
    private Task PauseMusicAsync() => RunMediaAsync(_model.Snapshot?.Media?.Playing == true ? SecureText.PauseAction() : SecureText.ResumeAction(), null);
    private Task StopMusicAsync() => RunMediaAsync(SecureText.StopAction(), null);
    private Task NextTrackAsync() => RunMediaAsync(SecureText.NextAction(), null);
    private Task PreviousTrackAsync() => RunMediaAsync(SecureText.PreviousAction(), null);

    private async Task ListenMusicAsync()
    {
        var service = MediaPlayer();
        if (service.Listening)
            await service.StopAsync();
        else
        {
            // Refreshing first means the media and MediaSampleAgeMs are current, and listening
            // starts only when the model reports Present.
            await _model.RefreshAsync();
            if (_model.Present && _model.Snapshot?.Media is { } media) await service.ListenAsync(_id, media, _model.MediaSampleAgeMs);
        }
        // This runs after both starting and stopping, so the panel reflects the new listening
        // state.
        RefreshMusicPanel();
    }

    private async Task MusicModeAsync()
    {
        if (_model.Snapshot is not { } snapshot || snapshot.Media is not { } media)
            return;
        var choices = CouncilMediaText.RepeatChoices;
        var response = await DisplayActionSheetAsync(L.LoungeMedia_RepeatTitle, L.Common_Back, null,
            choices.Select(choice => choice.Label).ToArray());
        if (CouncilMediaText.SelectedCode(choices, response) is not { } code
            || _model.Snapshot?.ViewerId != snapshot.ViewerId)
            return;
        await _model.EditMediaAsync(new(SecureText.RepeatAction(), null, 0, media.Revision, code));
    }

    private Task TrackAsync(CouncilMediaItem item)
    {
        // Viewers without the Music permission get no action sheet at all.
        if (_model.Snapshot is not { } snapshot || snapshot.Media is not { } media
            || !May(snapshot, CouncilPermission.Music))
            return Task.CompletedTask;
        return TrackActionsAsync();

        async Task TrackActionsAsync()
        {
            var choices = CouncilMediaText.TrackChoices;
            var title = L.Common_Back;
            var response = await DisplayActionSheetAsync(item.Name, title, null,
                choices.Select(choice => choice.Label).ToArray());
            if (CouncilMediaText.SelectedCode(choices, response) is not { } code
                || _model.Snapshot?.ViewerId != snapshot.ViewerId)
                return;
            // Only the Remove action needs this extra confirmation.
            if (code == CouncilMediaTrackActions.Remove && !await DisplayAlertAsync(L.LoungeMedia_DeleteTrack,
                L.LoungeMedia_DeleteConfirmation(item.Name), L.LoungeMedia_Delete, L.Common_Back))
                return;
            // The check is repeated because the confirmation dialog is another await during which
            // the viewer can change.
            if (_model.Snapshot?.ViewerId != snapshot.ViewerId)
                return;
            // The chosen code is sent as the action, together with the track id.
            await _model.EditMediaAsync(new(code, item.Id, 0, media.Revision, null));
        }
    }

}
