/*
 * Runs the council room's timed invite card, the picker of people to invite to a seat, the room
 * picture sheets and the shared music panel with its local player. A snapshot change flows through
 * OnSnapshotChanged, which feeds the current media state to the local player and then redraws the
 * music panel. The player is created on first need, and its background events are marshalled to
 * the main thread before the panel is redrawn. The invite clock shrinks a progress bar on each
 * tick until the deadline, then hides the card and records that invite as answered.
 */
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    /// <summary>
    /// RefreshMusicPanel matches this against each manage button's AutomationId, so Add music stays
    /// enabled while the playlist is empty.
    /// </summary>
    const string AddMusicId = "add-music";
    void FitInvite()
    {
        if (_inviteCard is null) { return; }
        // Uses the open sheet's measured height, then its requested height, then half the page, or
        // the dock height (52 if not yet measured), plus an 18 gap; e.g. an unmeasured sheet on an
        // 800-high page gives 418.
        var bottom = (_sheet is { } sheet ? (sheet.Height > 0 ? sheet.Height : sheet.HeightRequest > 0 ? sheet.HeightRequest : Height * .5) + 18 : (_dock.Height > 0 ? _dock.Height : 52) + 18);
        _inviteCard.Margin = new(12, 0, 12, bottom);
    }
    BoxView CouncilSheetScrim()
    {
        // Created once and reused for every sheet.
        if (_sheetScrim is not null) { return _sheetScrim; }
        _sheetScrim = new BoxView
        {
            Color = Color.FromArgb("000000"),
            ZIndex = 40
        };
        // Kept out of the accessibility tree so screen readers skip the dimming layer; a tap on it
        // closes the sheet.
        AutomationProperties.SetIsInAccessibleTree(_sheetScrim, false);
        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => CloseSheet();
        _sheetScrim.GestureRecognizers.Add(tap);
        return _sheetScrim;
    }
    void OnInviteTick(object? sender, EventArgs _) => UpdateInviteClock();
    void UpdateInviteClock()
    {
        // All three invite views must exist, so a late tick after HideInviteCard does nothing.
        if (_invite is null || _inviteTime is null || _inviteTrack is null) { return; }
        var now = DateTimeOffset.UtcNow;
        // Rounds up, so 0.2 s left still reads 1 and the card closes only at 0.
        var seconds = Math.Max(0, (int)Math.Ceiling((_inviteDeadline - now).TotalSeconds));
        _inviteTime.Text = L.LoungeInvite_Remaining(seconds);
        // At least one second, which avoids dividing by zero when the deadline equals the shown
        // time.
        var total = Math.Max(1, (_inviteDeadline - _inviteShownAt).TotalSeconds);
        // Only sized once the track is laid out; e.g. 12 of 30 seconds left on a 300-wide track
        // gives 120.
        if (_inviteTrack.Parent is VisualElement track && track.Width > 0)
        {
            _inviteTrack.WidthRequest = track.Width * Math.Clamp((_inviteDeadline - now).TotalSeconds / total, 0, 1);
        }
        if (seconds > 0) { return; }
        // The key must be taken before HideInviteCard clears _invite.
        _answeredInvite = InviteKey(_invite);
        HideInviteCard();
        // The end is spoken only when the page is visible and in the foreground.
        if (_visible && _rewardForeground) { _announcements.Enqueue(L.LoungeInvite_Ended); }
    }
    void HideInviteCard()
    {
        _invite = null;
        _inviteClock?.Stop();
        if (_inviteCard is not null) { _inviteCard.IsVisible = false; }
    }
    void OfferInviteCandidates(CouncilSnapshot s, int seat)
    {
        var choices = new VerticalStackLayout { Spacing = 8 };
        // An empty result still opens the sheet, showing the Nobody label.
        var candidates = CouncilRights.Invitable(s);
        if (candidates.Length == 0)
        {
            choices.Add(GameStyle.Label(L.LoungeInvite_Nobody, 15, GameStyle.Muted));
        }
        // At most 60 people are listed.
        foreach (var member in candidates.Take(60))
        {
            var button = CouncilVisual.Button(member.Name, L.Friends_PlayerId(member.PlayerId.ToString()), async () =>
            {
                try
                {
                    // A failed invite is shown as an alert and the sheet stays open.
                    await PerformAsync(CouncilAction.InviteSeat, member.PlayerId, seat);
                }
                catch (Exception ex) { await DisplayAlertAsync(L.Common_Error, ex.Message, L.Common_Ok); }
            }, false, false);
            button.ImageSource = GrowthVisual.AvatarArt(member.Avatar);
            button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 12);
            choices.Add(button);
        }
        // Seats are zero-based, so the title shows seat + 1.
        Sheet(L.LoungeInvite_ChoosePerson(seat + 1), choices);
    }
    Services.CouncilMediaService MediaPlayer()
    {
        // The player's host view is added to the root once, and its Changed and TrackEnded events
        // both go through SyncMediaFromBackground.
        if (_media is not null) { return _media; }
        _media = new Services.CouncilMediaService(Services.OnlineServices.Current);
        _root.Add(_media.Host);
        _media.Changed += SyncMediaFromBackground;
        _media.TrackEnded += SyncMediaFromBackground;
        return _media;
    }
    void SyncMediaFromBackground() => MainThread.BeginInvokeOnMainThread(RefreshMusicPanel);
    /// <summary>
    /// Does nothing if the player was never created.
    /// </summary>
    Task StopMediaAsync() => _media?.StopAsync() ?? Task.CompletedTask;
    void OnSnapshotChanged()
    {
        // Updates a listening player first, then starts or stops playback without waiting, then
        // redraws.
        SyncMusicLive();
        _ = SyncMediaPlayerAsync();
        RefreshMusicPanel();
    }
    void SyncMusicLive()
    {
        var media = _model.Snapshot?.Media;
        // Only a player that is listening gets live updates; this never creates one.
        if (media is not null && _media?.Listening == true)
        {
            _ = _media.UpdateAsync(media, _model.MediaSampleAgeMs);
        }
    }
    async Task SyncMediaPlayerAsync()
    {
        try
        {
            // Stops local playback when there is no media, an empty playlist or nothing playing;
            // otherwise the player is created on demand.
            if (_model.Snapshot?.Media is not { Playlist.Length: > 0, Playing: true } media) { await StopMediaAsync(); return; }
            var player = MediaPlayer();
            await player.UpdateAsync(media, _model.MediaSampleAgeMs);
        }
        catch (Exception ex) { DeviceDiagnostics.Record("council.media.sync", ex.Message); }
    }
    void ShowPicture()
    {
        // Copied to a local so the stream factory always reads the same bytes, with a new stream
        // on each call.
        var bytes = _pictureBytes;
        // Needs both downloaded bytes and a picture in the snapshot.
        if (bytes is null || _model.Snapshot?.Media?.Picture is not { } picture) { return; }
        var body = new VerticalStackLayout { Spacing = 12 };
        var image = new Image
        {
            Source = ImageSource.FromStream(() => new MemoryStream(bytes)),
            Aspect = Aspect.AspectFit,
            HeightRequest = 260
        };
        SemanticProperties.SetDescription(image, picture.Name);
        body.Add(image);
        body.Add(GameStyle.Label(picture.Name, 17));
        Sheet(L.LoungeRoom_Picture, body, _roomPicture);
    }
    Task ManagePictureAsync()
    {
        var s = _model.Snapshot;
        // Only the owner can manage the picture; for anyone else nothing opens.
        if (s is null || !s.IsOwner) { return Task.CompletedTask; }
        var body = new VerticalStackLayout { Spacing = 12 };
        body.Add(GameStyle.Label(L.LoungeMedia_PictureLimits, 15));
        body.Add(CouncilVisual.Button(L.LoungeMedia_PickPicture, L.LoungeMedia_PicturePicker, () => AddMediaAsync("picture"), true, false));
        // Remove is offered only while a picture is set.
        if (s.Media?.Picture is not null)
        {
            body.Add(CouncilVisual.Button(L.LoungeMedia_RemovePicture, L.LoungeMedia_RemovePicture, () => RemovePictureAsync(s), false, false));
        }
        Sheet(L.LoungeRoom_Picture, body);
        return Task.CompletedTask;
    }
    Task ManageMusicAsync()
    {
        if (_model.Snapshot?.Media is null)
        {
            return DisplayAlertAsync(L.LoungeRoom_Music, L.LoungeMedia_Unavailable, L.Common_Ok);
        }
        var body = new VerticalStackLayout { Spacing = 12 };
        // These fields are reassigned here so RefreshMusicPanel writes into the labels of the
        // sheet now open.
        _musicTitle = GameStyle.Label("", 18, null, true);
        _musicState = GameStyle.Label("", 14);
        _musicLocal = GameStyle.Label("", 14);
        body.Add(_musicTitle);
        body.Add(_musicState);
        body.Add(_musicLocal);
        _musicListen = CouncilVisual.Button("", "", () => ListenMusicAsync(), true, false);
        body.Add(_musicListen);
        // Volume is held from 0 to 1 and shown from 0 to 100; it comes from the player, else the
        // saved preference, else 1 (100).
        var volume = new Slider { Minimum = 0, Maximum = 100, Value = (_media?.Volume ?? Preferences.Default.Get(VoiceEngineScript.VolumePreference, 1d)) * 100, AutomationId = "music-volume" };
        SemanticProperties.SetDescription(volume, L.LoungeMedia_VolumeSpeech);
        var volumeText = GameStyle.Label(L.LoungeMedia_Volume(volume.Value), 14);
        body.Add(volumeText);
        body.Add(volume);
        volume.ValueChanged += (_, e) =>
        {
            // Rounded so the label and the spoken text show a whole number.
            var value = Math.Round(e.NewValue);
            var speech = L.LoungeMedia_Volume(value);
            volumeText.Text = speech;
            SemanticScreenReader.Default.Announce(speech);
        };
        // Cleared so that RefreshMusicPanel enables or disables only this sheet's buttons.
        _musicManageButtons.Clear();
        // Without the music permission no manage buttons are added and _musicPlay is null, so the
        // refresh skips it.
        if (May(_model.Snapshot, CouncilPermission.Music))
        {
            body.Add(ManageButton(L.LoungeMedia_AddMusic, AddMusicId, () => AddMediaAsync("audio")));
            body.Add(GameStyle.Label(L.LoungeMedia_AudioLimits, 14));
            // Play or pause is chosen from the snapshot when the button is pressed, not when it
            // was built.
            _musicPlay = ManageButton(L.LoungeMedia_PlayAll, "playback", () => RunMediaAsync(_model.Snapshot?.Media?.Playing == true ? SecureText.PauseAction() : SecureText.PlayAction()));
            body.Add(_musicPlay);
            var transport = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 8 };
            transport.Add(ManageButton(L.LoungeMedia_Previous, "previous", () => RunMediaAsync(SecureText.PreviousAction())), 0, 0);
            transport.Add(ManageButton(L.LoungeMedia_Next, "next", () => RunMediaAsync(SecureText.NextAction())), 1, 0);
            body.Add(transport);
            body.Add(ManageButton(L.LoungeMedia_Stop, "stop", () => RunMediaAsync(SecureText.StopAction())));
            body.Add(ManageButton(L.LoungeMedia_Seek, "seek", () => ChangePositionAsync()));
            body.Add(ManageButton(L.LoungeMedia_Repeat, "repeat", () => MusicModeAsync()));
        }
        else _musicPlay = null;
        _musicList = new VerticalStackLayout { Spacing = 10 };
        body.Add(_musicList);
        Sheet(L.LoungeRoom_Music, body);
        // Set after the sheet is built; RefreshMusicPanel returns early while this is null.
        _musicBody = body;
        RefreshMusicPanel();
        // Each second the position text is redrawn and the local player is re-synced with the
        // snapshot.
        _musicClock = Dispatcher.CreateTimer();
        _musicClock.Interval = TimeSpan.FromSeconds(1);
        _musicClock.Tick += async (_, _) =>
        {
            RefreshMusicPanel();
            await SyncMediaPlayerAsync();
        };
        _musicClock.Start();
        return Task.CompletedTask;
        // Every manage button passes through here so RefreshMusicPanel can toggle it.
        Button ManageButton(string text, string id, Func<Task> action)
        {
            var button = CouncilVisual.Button(text, id, action, false, false);
            _musicManageButtons.Add(button);
            return button;
        }
    }
    async Task RunMediaAsync(string operation, Guid? id = null)
    {
        try
        {
            // Stops and re-syncs local playback before the edit is sent.
            RefreshMusicPanel();
            await StopMediaAsync();
            await SyncMediaPlayerAsync();
            // Sends the snapshot's media revision, or 0 when there is no media.
            await _model.EditMediaAsync(new CouncilMediaEdit(operation, id, 0, _model.Snapshot?.Media?.Revision ?? 0));
        }
        catch (Exception ex) { await DisplayAlertAsync(L.Common_Error, L.LoungeMedia_Message(ex.Message), L.Common_Ok); }
    }
    void RefreshMusicPanel()
    {
        // Works only while the music sheet is open and the snapshot has media.
        if (_musicBody is null || _model.Snapshot is not { } snapshot || snapshot.Media is not { } media) { return; }
        var current = media.Playlist.FirstOrDefault(i => i.Id == media.CurrentId);
        _musicTitle!.Text = current?.Name ?? L.LoungeMedia_Empty;
        UpdateMusicPositionText();
        // Shows the model's status while it is busy, has a pending action or has a status;
        // otherwise the player's status, or listening-off if there is no player.
        _musicLocal!.Text = _model.IsBusy || _model.Pending is not null || _model.Status.Length > 0 ? _model.Status : _media?.Status ?? L.LoungeMedia_ListeningOff;
        _musicListen!.Text = _media?.Listening == true ? L.LoungeMedia_StopListening : L.LoungeMedia_Listen;
        if (_musicPlay is not null) { _musicPlay.Text = media.Playing ? L.LoungeMedia_PauseAll : L.LoungeMedia_PlayAll; }
        foreach (var button in _musicManageButtons)
        {
            // Needs an actionable model and the music permission; all but Add music also need at
            // least one track.
            button.IsEnabled = _model.CanAct && May(snapshot, CouncilPermission.Music)
                && (button.AutomationId == AddMusicId || media.Playlist.Length > 0);
        }
        // Rows whose track id is gone from the playlist are removed from the list and the map.
        var ids = media.Playlist.Select(i => i.Id).ToHashSet();
        foreach (var removed in _musicRows.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            _musicList!.Remove(_musicRows[removed]);
            _musicRows.Remove(removed);
        }
        for (var index = 0; index < media.Playlist.Length; index++)
        {
            var item = media.Playlist[index];
            // Rows are reused by track id, so existing buttons persist; new ones are appended here
            // and moved into place below.
            if (!_musicRows.TryGetValue(item.Id, out var row))
            {
                row = CouncilVisual.Button(CouncilMediaText.TrackLabel(item), "track-" + item.Id, () => RunMediaAsync(CouncilMediaTrackActions.Select, item.Id), false, false);
                _musicRows.Add(item.Id, row);
                _musicList!.Add(row);
            }
            row.IsEnabled = _model.CanAct && May(snapshot, CouncilPermission.Music);
            SemanticProperties.SetDescription(row, CouncilMediaText.TrackSpeech(item, item.Id == media.CurrentId));
            var position = Array.IndexOf(media.Playlist, item);
            var shown = _musicList!.IndexOf(row);
            // Moves a row only when it is out of place; e.g. playlist [B, A] with rows shown [A,
            // B] moves B from index 1 to index 0.
            if (shown == position) { continue; }
            _musicList.RemoveAt(shown);
            _musicList.Insert(position, row);
        }
    }
    void UpdateMusicPositionText()
    {
        if (_musicBody is null || _model.Snapshot?.Media is not { } media) { return; }
        var current = media.Playlist.FirstOrDefault(i => i.Id == media.CurrentId);
        if (current is null) { _musicState!.Text = L.LoungeMedia_WhoAdds; return; }
        // While playing, the position is moved forward by the age of the sample.
        var live = media.PositionMs + (media.Playing ? _model.MediaSampleAgeMs : 0d);
        // Repeat-one wraps around the track, otherwise the position is capped at its length; e.g.
        // 170000 + 15000 on a 180000 track gives 5000 with repeat one, else 180000.
        live = media.Repeat == "one" ? live % current.DurationMs : Math.Min(live, (double)current.DurationMs);
        _musicState!.Text = CouncilMediaText.Playback(media.Playing, live, current.DurationMs, media.Repeat);
    }
}
