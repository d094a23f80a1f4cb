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
using Alsatix.Presentation.ViewModels;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    const string AddMusicId = "add-music";
    void FitInvite()
    {
        if (_inviteCard is null) { return; }
        var bottom = (_sheet is { } sheet ? (sheet.Height > 0 ? sheet.Height : sheet.HeightRequest > 0 ? sheet.HeightRequest : Height * .5) + 18 : (_dock.Height > 0 ? _dock.Height : 52) + 18);
        _inviteCard.Margin = new(12, 0, 12, bottom);
    }
    BoxView CouncilSheetScrim()
    {
        if (_sheetScrim is not null) { return _sheetScrim; }
        _sheetScrim = new BoxView
        {
            Color = Color.FromArgb("000000"),
            ZIndex = 40
        };
        AutomationProperties.SetIsInAccessibleTree(_sheetScrim, false);
        var tap = new TapGestureRecognizer();
        tap.Tapped += (_, _) => CloseSheet();
        _sheetScrim.GestureRecognizers.Add(tap);
        return _sheetScrim;
    }
    void OnInviteTick(object? sender, EventArgs _) => UpdateInviteClock();
    void UpdateInviteClock()
    {
        if (_invite is null || _inviteTime is null || _inviteTrack is null) { return; }
        var now = DateTimeOffset.UtcNow;
        var seconds = Math.Max(0, (int)Math.Ceiling((_inviteDeadline - now).TotalSeconds));
        _inviteTime.Text = L.LoungeInvite_Remaining(seconds);
        var total = Math.Max(1, (_inviteDeadline - _inviteShownAt).TotalSeconds);
        if (_inviteTrack.Parent is VisualElement track && track.Width > 0)
        {
            _inviteTrack.WidthRequest = track.Width * Math.Clamp((_inviteDeadline - now).TotalSeconds / total, 0, 1);
        }
        if (seconds > 0) { return; }
        _answeredInvite = InviteKey(_invite);
        HideInviteCard();
        if (_visible && _rewardForeground) { _announcements.Enqueue(L.LoungeInvite_Ended); }
    }
    void HideInviteCard()
    {
        _invite = null;
        _inviteClock?.Stop();
        if (_inviteCard is not null) { _inviteCard.IsVisible = false; }
    }
    async Task AnswerInviteAsync(bool accept, bool today = false)
    {
        try
        {
            HideInviteCard();
            await _model.AnswerInviteAsync(accept, today);
        }
        catch (Exception ex) { await DisplayAlertAsync(L.Common_Error, ex.Message, L.Common_Ok); }
    }
    void OfferInviteCandidates(CouncilSnapshot s, int seat)
    {
        var choices = new VerticalStackLayout { Spacing = 8 };
        var candidates = CouncilRights.Invitable(s);
        if (candidates.Length == 0)
        {
            choices.Add(GameStyle.Label(L.LoungeInvite_Nobody, 15, GameStyle.Muted));
        }
        foreach (var member in candidates.Take(MessageStep))
        {
            var button = CouncilVisual.CouncilButton(member.Name, L.Common_PlayerIdLabel + member.PlayerId, async () =>
            {
                try
                {
                    await _model.InviteMemberAsync(member.PlayerId, seat);
                }
                catch (Exception ex) { await DisplayAlertAsync(L.Common_Error, ex.Message, L.Common_Ok); }
            }, false, false);
            button.ImageSource = GrowthVisual.Avatar(member.Avatar);
            button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 12);
            choices.Add(button);
        }
        Open(L.LoungeInvite_ChoosePerson(seat + 1), choices);
    }
    async Task ChoosePersonAsync()
    {
        var s = _model.Snapshot;
        if (s is null || !_model.CanAct) { return; }
        if (s.IsAdminRole(s.PlayerId) && !s.MemberHasPermission(s.PlayerId, CouncilPermission.StructureGraph))
        {
            OfferInviteCandidates(s, 0);
            return;
        }
        var choices = new VerticalStackLayout { Spacing = 8 };
        foreach (var member in s.Members)
        {
            var manageable = CouncilRights.CanEdit(s, member);
            var canInvite = CouncilRights.CanInviteCandidates(s, member);
            if (!manageable && !canInvite) { continue; }
            var button = CouncilVisual.CouncilButton(member.Name, L.Common_PlayerIdLabel + member.PlayerId, () => ShowPersonAsync(member), false, false);
            button.ImageSource = GrowthVisual.Avatar(member.Avatar);
            button.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 12);
            choices.Add(button);
        }
        foreach (var invite in s.SeatInvitations.Values.OrderBy(i => i.SeatIndex).Where(_model.CanCancelSeatInvitation))
        {
            var button = CouncilVisual.CouncilButton(L.LoungeInvite_PendingRow(invite.SeatIndex + 1, invite.Name), L.LoungeInvite_Cancel, () => CancelInvitationAsync(invite), true);
            choices.Add(button);
        }
        Open(L.LoungeRoom_People, choices);
    }
    async Task ShowPersonAsync(CouncilMember member, int? seat = null)
    {
        try { await _model.RefreshCommunityReputationAsync(); }
        catch { }
        var s = _model.Snapshot;
        if (s is null) { return; }
        var body = new VerticalStackLayout { Spacing = 12 };
        body.Add(GrowthVisual.Badge("Common", "#5A554B"));
        if (member.Membership is { Stage: not CouncilMemberStage.Full } ms)
        {
            body.Add(GameStyle.Label($"Status: {L.CouncilMembershipState(ms.Stage)}", 15, GameStyle.Muted));
        }
        if (s.MemberHasPermission(s.PlayerId, CouncilPermission.CommunityReputations) && CouncilPublicMemberView.ShowsReputation(s, member))
        {
            var reputation = _model.Reputation(member);
            var value = reputation?.Reputation ?? 0;
            var tier = reputation is not null && reputation.PlayerId != 0 ? KnownCommunityMember.Tier(value, true) : PendingCouncilSpeech.UnknownCommunityTier;
            body.Add(GameStyle.Label(L.LoungeCommunity_MemberReputation(tier, value), 16, null, false));
        }
        body.Add(GameStyle.Label(
            $"{L.LoungePublic_Reputations}: {member.SeatsOwned}/{CouncilDefaults.MaxMemberSeatsPerPerson}\n{L.Common_PlayerIdLabel}{member.PlayerId}", 15, GameStyle.Muted));
        if (_model.CanAct && s.MemberHasPermission(s.PlayerId, CouncilPermission.MemberElections) && !member.PendingRemoval)
        {
            var candidate = s.Elections.FirstOrDefault(e => e.Candidates.Any(c => c.PlayerId == member.PlayerId));
            if (candidate is not null)
            {
                var counted = candidate.CandidateVotes(member.PlayerId).Sum(v => s.ElectionVoteWeight(member, v.Value));
                body.Add(GameStyle.Label(L.LoungeInternal_CandidateVoteRow(member.Name, Alsatix.Presentation.Services.CouncilInternalText.VoteTotal(s.VoteCountingMode, counted)), 15, GameStyle.Muted));
                if (candidate.Active)
                {
                    body.Add(CouncilVisual.CouncilButton(L.LoungeInternal_MarkVote(member.Name), Alsatix.Presentation.Services.CouncilInternalText.VoteMarking(s.VoteCountingMode), () => RunAction(() => _model.MarkVoteAsync(member.PlayerId, candidate.Topic), false), false));
                    body.Add(CouncilVisual.CouncilButton(L.LoungeInternal_WithdrawVote(member.Name), L.LoungeInternal_WithdrawVote(member.Name), () => RunAction(() => _model.WithdrawVoteAsync(member.PlayerId, candidate.Topic), false), false));
                }
            }
        }
        if (_model.CanAct && s.MemberHasPermission(s.PlayerId, CouncilPermission.StructureGraph) && member.Active)
        {
            body.Add(CouncilVisual.CouncilButton(L.LoungeMember_Graph, L.LoungeMember_GraphChange, () => RunSheetAction(() => _model.SetGraphMemberAsync(member.PlayerId)), false));
        }
        if (!_model.CanAct)
        {
            Open(member.Name, body);
            return;
        }
        if (CouncilRights.CanEdit(s, member))
        {
            body.Add(CouncilVisual.CouncilButton(L.LoungeMember_ChangeRole, member.Name, async () =>
            {
                var roleChoices = CouncilRights.AssignableRoles(s, member);
                var names = roleChoices.Select(role => s.Roles.TryGetValue(role, out var named) ? named.Name : role).ToArray();
                var option = await DisplayActionSheetAsync(L.LoungeMember_ChangeRole, L.Common_Cancel, null, names);
                var index = Array.IndexOf(names, option);
                if (index >= 0) { await RunActionAsync(() => _model.SetRoleAsync(member.PlayerId, roleChoices[index])); }
            }, false));
            if (member.Active)
            {
                body.Add(CouncilVisual.CouncilButton(L.LoungeMember_Remove, L.LoungeMember_Remove, () => ConfirmRemoveAsync(member), true));
            }
            else if (member.PendingRemoval)
            {
                body.Add(CouncilVisual.CouncilButton(L.LoungeMember_CancelRemoval, member.Name, () => RunActionAsync(() => _model.CancelRemovalAsync(member.PlayerId)), false));
            }
        }
        if (seat is not null && CouncilRights.CanInviteCandidates(s, member))
        {
            body.Add(CouncilVisual.CouncilButton(L.LoungeInvite_Button, L.LoungeInvite_Pick, () => RunSheetActionAsync(() => _model.InviteMemberAsync(member.PlayerId, seat)), false));
        }
        Open(member.Name, body);
    }
    async Task RefreshInvitationsAsync()
    {
        if (Navigation.ModalStack.LastOrDefault() is not null || Shell.Current?.Navigation.ModalStack.LastOrDefault() is not null || Application.Current?.Windows.Any(w => w.Page?.Navigation.ModalStack.LastOrDefault() is not null) == true)
        {
            _ = Task.Delay(3000).ContinueWith(_ => Dispatcher.Dispatch(() => _ = RefreshInvitationsAsync()));
            return;
        }
        try
        {
            await _model.ReceiveCouncilInvitationsAsync();
            var invite = _model.Snapshot?.SeatInvitations.Values.OrderByDescending(i => i.CreatedAt).Where(InvitePresenter.AnswerableInVisibleRoom).FirstOrDefault();
            if (invite is not null) { ShowInvite(invite); return; }
        }
        catch (Exception ex) { Alsatix.AccessibilityLab.Services.LauncherLog.Record("council.invite", ex.Message); }
        _invite = null;
        _inviteClock?.Stop();
        if (_inviteCard is not null) { _inviteCard.IsVisible = false; }
    }
    Services.CouncilMediaService MediaPlayer()
    {
        if (_media is not null) { return _media; }
        _media = new Services.CouncilMediaService(Services.OnlineServices.Current);
        _root.Add(_media.Host);
        _media.Changed += SyncMediaFromBackground;
        _media.TrackEnded += MediaTrackEnded;
        return _media;
    }
    void SyncMediaFromBackground() => MainThread.BeginInvokeOnMainThread(SyncLiveControls);
    Task StopMediaAsync() => _media?.StopAsync() ?? Task.CompletedTask;
    void OnSnapshotChanged()
    {
        SyncMusicLive();
        _ = SyncMediaPlayerAsync();
        RefreshMusicPanel();
    }
    void SyncMusicLive()
    {
        var media = _model.Snapshot?.Media;
        if (media is not null && _media?.Listening == true)
        {
            _ = _media.UpdateAsync(media, _model.MediaSampleAgeMs);
        }
    }
    async Task SyncMediaPlayerAsync()
    {
        try
        {
            if (_model.Snapshot?.Media is not { Playlist.Length: > 0, Playing: true } media) { await StopMediaAsync(); return; }
            var player = MediaPlayer();
            await player.UpdateAsync(media, _model.MediaSampleAgeMs);
        }
        catch (Exception ex) { Alsatix.AccessibilityLab.Services.LauncherLog.Record("council.media.sync", ex.Message); }
    }
    void ShowPicture()
    {
        var bytes = _pictureBytes;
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
        Open(L.LoungeRoom_Picture, body, _roomPicture);
    }
    Task ManagePictureAsync()
    {
        var s = _model.Snapshot;
        if (s is null || !s.IsOwner) { return Task.CompletedTask; }
        var body = new VerticalStackLayout { Spacing = 12 };
        body.Add(GameStyle.Label(L.LoungeMedia_PictureLimits, 15));
        body.Add(CouncilVisual.CouncilButton(L.LoungeMedia_PickPicture, CouncilMediaText.ChooseImageSpeech, () => BrowsePictureAsync(CouncilMediaText.PictureKind), true, false));
        if (s.Media?.Picture is not null)
        {
            body.Add(CouncilVisual.CouncilButton(L.LoungeMedia_RemovePicture, CouncilMediaText.RemoveImageSpeech, async () =>
            {
                try { await _model.RemovePictureAsync(); await DialogueAlertAsync(L.LoungeMedia_Removed); }
                catch (Exception ex) { await DialogueAlertAsync(L.Common_Error, L.LoungeMedia_Message(ex.Message)); }
            }, false, false));
        }
        Open(L.LoungeRoom_Picture, body);
        return Task.CompletedTask;
    }
    async Task BrowsePictureAsync(string kind)
    {
        if (Systems.ActiveScreenReader.Current.IsActive)
        {
            const string copyAndLink = "copy and link";
            var method = await DialogueChoiceAsync(L.LoungeMedia_PictureTitle, L.LoungeMedia_PictureMethodQuestion, L.Common_Cancel, L.LoungeMedia_ChooseFile, copyAndLink);
            if (method == L.Common_Cancel) { return; }
            if (method == copyAndLink)
            {
                var copied = await Clipboard.Default.GetTextAsync();
                if (string.IsNullOrWhiteSpace(copied))
                {
                    await DialogueAlertAsync(L.Common_Error, L.LoungeMedia_ClipboardEmpty);
                    return;
                }
                if (!System.Uri.TryCreate(copied.Trim(), UriKind.Absolute, out var link))
                {
                    await DialogueAlertAsync(L.Common_Error, L.LoungeMedia_ClipboardNeedsUrl);
                    return;
                }
                await ImportPictureAsync(async () => new CouncilDownloadedFile(
                    await new HttpClient().GetByteArrayAsync(link), Path.GetFileName(link.AbsolutePath)), kind);
                return;
            }
        }
        try
        {
            var file = await MediaPicker.Default.PickPhotoAsync();
            if (file is not null) { await ImportPictureAsync(async () => new CouncilDownloadedFile(await File.ReadAllBytesAsync(file.FullPath), file.FileName), kind); }
        }
        catch (Exception ex) { await DialogueAlertAsync(L.Common_Error, L.LoungeMedia_Message(ex.Message)); }
    }
    Task ManageMusicAsync()
    {
        if (_model.Snapshot?.Media is null)
        {
            return DisplayAlertAsync(L.LoungeRoom_Music, L.LoungeMedia_Unavailable, L.Common_Ok);
        }
        var body = new VerticalStackLayout { Spacing = 12 };
        _musicTitle = GameStyle.Label("", 18, null, true);
        _musicState = GameStyle.Label("", 14);
        _musicLocal = GameStyle.Label("", 14);
        body.Add(_musicTitle);
        body.Add(_musicState);
        body.Add(_musicLocal);
        _musicListen = CouncilVisual.CouncilButton("", "", () => ToggleListeningAsync(), true, false);
        body.Add(_musicListen);
        var volume = new Slider { Minimum = 0, Maximum = 100, Value = (_media?.Volume ?? Preferences.Default.Get(PreferenceKeys.CouncilMusicVolume, 1d)) * 100, AutomationId = "music-volume" };
        SemanticProperties.SetDescription(volume, L.LoungeMedia_VolumeSpeech);
        var volumeText = GameStyle.Label(L.LoungeMedia_Volume(volume.Value), 14);
        body.Add(volumeText);
        body.Add(volume);
        volume.ValueChanged += (_, e) =>
        {
            var value = Math.Round(e.NewValue / Systems.UserSettings.VolumeStep) * Systems.UserSettings.VolumeStep;
            var speech = L.LoungeMedia_Volume(value);
            volumeText.Text = speech;
            Services.OnlineServices.Current.TrySpeak(speech);
        };
        _musicManageButtons.Clear();
        if (HasPermission(_model.Snapshot, CouncilPermission.AddMedia))
        {
            body.Add(ManageButton(L.LoungeMedia_AddMusic, AddMusicId, () => AddMusicAsync()));
            body.Add(GameStyle.Label(L.LoungeMedia_AudioLimits, 14));
            _musicPlay = ManageButton(L.LoungeMedia_PlayAll, "playback", () => RunMediaAsync(_model.Snapshot?.Media?.Playing == true ? ClientCommand.CouncilMediaPause : ClientCommand.CouncilMediaPlay));
            body.Add(_musicPlay);
            var transport = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) }, ColumnSpacing = 8 };
            transport.Add(ManageButton(L.LoungeMedia_Previous, "previous", () => RunMediaAsync(ClientCommand.CouncilMediaPrevious)), 0, 0);
            transport.Add(ManageButton(L.LoungeMedia_Next, "next", () => RunMediaAsync(ClientCommand.CouncilMediaNext)), 1, 0);
            body.Add(transport);
            body.Add(ManageButton(L.LoungeMedia_Stop, "stop", () => RunMediaAsync(ClientCommand.CouncilMediaStop)));
            body.Add(ManageButton(L.LoungeMedia_Seek, "seek", () => EditMediaPositionAsync()));
            body.Add(ManageButton(L.LoungeMedia_Repeat, "repeat", () => ToggleLoopAsync()));
        }
        else _musicPlay = null;
        _musicList = new VerticalStackLayout { Spacing = 10 };
        body.Add(_musicList);
        Open(L.LoungeRoom_Music, body);
        _musicBody = body;
        RefreshMusicPanel();
        _musicClock = Dispatcher.CreateTimer();
        _musicClock.Interval = TimeSpan.FromSeconds(1);
        _musicClock.Tick += async (_, _) =>
        {
            RefreshMusicPanel();
            await SyncMediaPlayerAsync();
        };
        _musicClock.Start();
        return Task.CompletedTask;
        Button ManageButton(string text, string id, Func<Task> action)
        {
            var button = CouncilVisual.CouncilButton(text, id, action, false, false);
            _musicManageButtons.Add(button);
            return button;
        }
    }
    async Task RunMediaAsync(string operation, Guid? id = null)
    {
        try
        {
            RefreshMusicPanel();
            await StopMediaAsync();
            await SyncMediaPlayerAsync();
            await _model.ExecuteCouncilMediaCommandAsync(operation, id);
        }
        catch (Exception ex) { await DialogueAlertAsync(L.Common_Error, L.LoungeMedia_Message(ex.Message)); }
    }
    void RefreshMusicPanel()
    {
        if (_musicBody is null || _model.Snapshot is not { } snapshot || snapshot.Media is not { } media) { return; }
        var current = media.Playlist.FirstOrDefault(i => i.Id == media.CurrentId);
        _musicTitle!.Text = current?.Name ?? L.LoungeMedia_Empty;
        UpdateMusicPositionText();
        _musicLocal!.Text = _model.IsBusy || _model.Pending is not null || _model.Status.Length > 0 ? _model.Status : _media?.Status ?? L.LoungeMedia_ListeningOff;
        _musicListen!.Text = _media?.Listening == true ? L.LoungeMedia_StopListening : L.LoungeMedia_Listen;
        if (_musicPlay is not null) { _musicPlay.Text = media.Playing ? L.LoungeMedia_PauseAll : L.LoungeMedia_PlayAll; }
        foreach (var button in _musicManageButtons)
        {
            button.IsEnabled = _model.CanAct && HasPermission(snapshot, CouncilPermission.AddMedia)
                && (button.AutomationId == AddMusicId || media.Playlist.Length > 0);
        }
        var ids = media.Playlist.Select(i => i.Id).ToHashSet();
        foreach (var removed in _musicRows.Keys.Where(id => !ids.Contains(id)).ToArray())
        {
            _musicList!.Remove(_musicRows[removed]);
            _musicRows.Remove(removed);
        }
        for (var index = 0; index < media.Playlist.Length; index++)
        {
            var item = media.Playlist[index];
            if (!_musicRows.TryGetValue(item.Id, out var row))
            {
                row = CouncilVisual.CouncilButton(CouncilMediaText.TrackLabel(item), "track-" + item.Id, () => RunMediaAsync(ClientCommand.CouncilMediaPlayItem, item.Id), false, false);
                _musicRows.Add(item.Id, row);
                _musicList!.Add(row);
            }
            row.IsEnabled = _model.CanAct && HasPermission(snapshot, CouncilPermission.AddMedia);
            SemanticProperties.SetDescription(row, CouncilMediaText.TrackSpeech(item, item.Id == media.CurrentId));
            var position = Array.IndexOf(media.Playlist, item);
            var shown = _musicList!.IndexOf(row);
            if (shown == position) { continue; }
            _musicList.RemoveAt(shown);
            _musicList.Insert(position, row);
        }
        QueueMediaGains();
    }
    void UpdateMusicPositionText()
    {
        if (_musicBody is null || _model.Snapshot?.Media is not { } media) { return; }
        var current = media.Playlist.FirstOrDefault(i => i.Id == media.CurrentId);
        if (current is null) { _musicState!.Text = L.LoungeMedia_WhoAdds; return; }
        var live = media.PositionMs + (media.Playing ? _model.MediaSampleAgeMs : 0d);
        live = media.Repeat == "one" ? live % current.DurationMs : Math.Min(live, (double)current.DurationMs);
        _musicState!.Text = CouncilMediaText.Playback(media.Playing, live, current.DurationMs, media.Repeat);
    }
}
