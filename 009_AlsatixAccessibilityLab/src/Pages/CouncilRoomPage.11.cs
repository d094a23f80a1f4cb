namespace Alsatix.AccessibilityLab.Pages;

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Controls;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Alsatix.RaceGames;
using Alsatix.AccessibilityLab.Services;
using Alsatix.RaceGames.ViewModels;
using Grid = Microsoft.Maui.Controls.Grid;
using GridLength = Microsoft.Maui.GridLength;

using GridUnitType = Microsoft.Maui.GridUnitType;

public sealed partial class CouncilRoomPage : ContentPage
{
    Task GuessActivity()
    {
        if (_model.Snapshot?.Activities?.SupportedKinds?.Contains(Alsatix.Contracts.CouncilActivityKinds.Guess) != true) return Task.CompletedTask;
        var panel = new VerticalStackLayout { Spacing = 12 };
        var before = new List<Action<CouncilActivitiesSnapshot>>();
        var header = new Grid { RowSpacing = 6, ColumnSpacing = 12 };
        header.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        header.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        Label status = GameStyle.Label(L.Common_Loading, 19, bold: true), timer = GameStyle.Label(L.Common_Loading, 15, GameStyle.Teal, true);
        header.Add(status); Grid.SetColumnSpan(status, 2); header.Add(timer, 0, 1);
        Guid? shownGame = null;
        long shownStep = -1;
        bool reveal = false;
        Label clues = GameStyle.Label(L.Common_Loading, 17), word = GameStyle.Label(L.Common_Loading, 24, GameStyle.Teal, true);
        var ending = GuessEnding(L.LoungeGuess_Complete, out Label endingText);
        panel.Add(ending);
        Editor input = new() { MaxLength = 120, AutoSize = EditorAutoSizeOption.TextChanges, MinimumHeightRequest = 85, AutomationId = ElementIds.GuessInput,
            FlowDirection = UiText.IsRightToLeft ? Microsoft.Maui.FlowDirection.RightToLeft : Microsoft.Maui.FlowDirection.LeftToRight };
        Button showWord = null!, submit = null!, openMic = null!;
        Label hint = null!;
        showWord = CouncilVisual.Button(L.LoungeGuessPanel_ShowWord, ElementIds.GuessShowWord, async () => await TapGuessWordAsync());
        word.IsVisible = false;
        panel.Add(showWord);
        panel.Add(word);
        GameStyle.BindColor(input, Editor.TextColorProperty, GameStyle.Ink);
        GameStyle.BindColor(input, VisualElement.BackgroundColorProperty, GameStyle.Mint);
        panel.Add(input);
        submit = CouncilVisual.Button(L.LoungeGuessPanel_Send, ElementIds.GuessSubmit, async () => await SendGuessAsync(), true);
        panel.Add(submit);
        Label feedback = GameStyle.Label(L.Common_Loading, 16, GameStyle.Teal, true);
        panel.Add(feedback);
        hint = GameStyle.Label(L.Common_Loading, 14, GameStyle.Muted);
        panel.Add(hint);
        openMic = CouncilVisual.Button(L.LoungeGuessPanel_OpenMic, ElementIds.GuessMicrophone, MicrophoneAsync);
        panel.Add(openMic);
        Button done = CouncilVisual.Button(L.LoungeGuessPanel_EndNow, ElementIds.GuessEnd, async () =>
        {
            panel.IsEnabled = false;
            try { if (await _model.EndGuessRoundAsync() == true) CloseActivitySheets(); }
            finally { panel.IsEnabled = true; }
        });
        panel.Add(done);
        panel.Add(GameStyle.Surface(clues, padding: 12));
        var rows = new Label[10];
        panel.Add(GameStyle.Label(L.LoungeGuessPanel_Players, 18, bold: true));
        for (int i = 0; i < rows.Length; i++) { rows[i] = GameStyle.Label(L.Common_Loading, 16); panel.Add(rows[i]); }
        bool autoJoin = false;
        var join = CouncilVisual.Button(L.LoungeGame_Join, ElementIds.GuessJoin, async () => await Action(() => _model.JoinGuessAsync(), L.LoungeGame_Joined), true);
        panel.Add(join);
        var seatHint = GameStyle.Label(L.LoungeGuessPanel_SeatHint, 14, GameStyle.Muted);
        panel.Add(seatHint);
        var leave = CouncilVisual.Button(L.LoungeGuessPanel_CancelRegistration, ElementIds.GuessLeave, async () => await Action(() => _model.LeaveGuessAsync(), L.LoungeGuessPanel_Left));
        panel.Add(leave);
        var begin = CouncilVisual.Button(L.LoungeGame_Begin, ElementIds.GuessBegin, async () => await Action(() => _model.StartGuessAsync(), L.LoungeGame_Left), true);
        panel.Add(begin);
        var start = CouncilVisual.Button(L.LoungeGame_Open, ElementIds.GuessStart, async () => await StartGuessAsync(), true);
        panel.Add(start);
        var stop = CouncilVisual.Button(L.LoungeGuessPanel_StopAll, ElementIds.GuessStop, async () => await Action(() => _model.StopGuessAsync(), L.LoungeGuessPanel_Ended));
        panel.Add(stop);
        panel.Add(ActivityFooter(CouncilVisual.Button(L.LoungeGame_Rules, ElementIds.GuessRules, async () => await RulesAsync())));
        before.Add(Refresh);
        input.TextChanged += async (_, __) => { await SpokenPreviewAsync(false); NotifyInput(); };
        Open(L.LoungeGuessPanel_Title, panel, before, header);
        _activityGameSheet = true;
        var generation = _sheetGeneration;
        _arrangeActivityGame = Arrange;
        RefreshActivitySheet();
        return Task.CompletedTask;

        async Task TapGuessWordAsync()
        {
            if (shownStep >= 0 && DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - shownStep > 2000) Arrange();
            else { reveal = !reveal; Arrange(); }
        }
        Task<bool?> StartGuessAsync() => Action(async () =>
        {
            bool? result = await _model.StartGuessAsync();
            if (result == true)
            {
                if (_visible) input.Focus();
                else _announcements.Enqueue(L.LoungeGuessPanel_Ready);
            }
            return result;
        }, L.LoungeGame_Open);
        async Task SpokenPreviewAsync(bool now)
        {
            if (_model.GuessTurnUserId is not null || !_model.GuessTurnIsYours ||
                !Preferences.Default.Get(SettingKeys.GuessLiveSpeech, false) ||
                ((now || _model.GuessSpeechProgressDue()) &&
                 await _model.PreviewGuessAsync() is not { } speech))
                return;
            var success = await _model.TrySelectGuessInputDevice();
            if (success)
                _announcements.Enqueue(L.LoungeGuessPanel_Speaking);
        }
        async Task SendGuessAsync()
        {
            var text = input.Text?.Trim() ?? "";
            Func<DateTimeOffset, string> result = now => _model.WordKind == "speech"
                ? L.Common_Language(_model.SpeechLanguage, now)
                : L.LoungeGuessPanel_Received;
            var spoken = _model.GuessTurnUserId is null && _model.GuessTurnIsYours && !_model.GuessListening;
            try
            {
                if (string.IsNullOrWhiteSpace(text) && !spoken) return;
                submit.IsEnabled = input.IsEnabled = false;
                GameInteractionSession.Current?.StopReading();
                var submitting = _model.SubmitGuessAsync(spoken
                    ? Presentation.ViewModels.CouncilGuessInputMode.Speech
                    : Presentation.ViewModels.CouncilGuessInputMode.Text);
                if (spoken) GameInteractionSession.Current?.Speak(L.LoungeGuessPanel_Recording);
                var ok = await submitting;
                if (ok is null) return;
                if (ok == true)
                {
                    input.Text = "";
                    if ((_model.GuessListening || _model.GuessTurnIsYours) &&
                        await _model.ReadGuessAsync() is { } turn)
                    {
                        _announcements.Enqueue(result(turn.Now));
                        if (!_visible && _model.WordKind == "speech" &&
                            !(_model.GuessTurnIsYours && !_model.GuessListening))
                            _announcements.Enqueue(L.Common_Listen);
                    }
                    _announcements.Enqueue(L.LoungeGuessPanel_Sent);
                }
                else _announcements.Enqueue(await _model.GuessRejectionAsync(ok == false) switch
                {
                    "not_authorized" => L.LoungeGuessPanel_NotAuthorized,
                    "audio_required" => L.LoungeGuessPanel_AudioRequired,
                    _ => L.LoungeGuessPanel_Rejected,
                });
            }
            finally
            {
                submit.IsEnabled = input.IsEnabled = true;
                NotifyInput();
            }
        }

        async Task RulesAsync()
        {
            if (!_model.GuessRuleFostered) await _growth.FosterAsync(() => _model.FosterGuessRuleAsync());
            if (_model.GuessGrowth == 2) await _growth.FosterAsync(() => _model.AdvanceGuessRuleAsync());
            var list = new Grid { RowSpacing = 10 };
            for (int i = 0; i < 5; i++) list.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            for (int i = 0; i < 9; i++)
            {
                var text = GameStyle.Label(string.Format(L.LoungeGuessPanel_RuleItemFormat, i + 1, GuessRule(i)), 15);
                text.AutomationId = ElementIds.GuessRulesText;
                GameStyle.Dock(list, text, i / 2, i % 2, 1, 2);
            }
            Open(L.LoungeGuessPanel_Rules, new Button {AutomationId=ElementIds.GuessRulesBack,Text=L.Common_Back,Style=(Microsoft.Maui.Controls.Style)Application.Current.Resources["SecondaryButton"],Command=Sheet.CloseCommand}, [], list);
        }

        void Arrange()
        {
            var game = _model.ActiveGuessGameId; var step = _model.GuessStep; bool turn = false;
            if (_model.Snapshot is not { GuessWord: { } assignment } || game == Guid.Empty) word.Text = L.LoungeGuess_NoWord;
            else { word.Text = reveal && _model.GuessTurnIsYours ? _model.WordText : L.LoungeGuess_Object; shownGame = game; shownStep = step; turn = true; }
            if (!turn) shownGame = null;
            showWord.Text = reveal && _model.GuessTurnIsYours ? L.LoungeGuessPanel_HideWord : L.LoungeGuessPanel_ShowWord;
        }
        void NotifyInput(bool announce = false)
        {
            bool mine = _model.GuessTurnIsYours && !_model.GuessListening;
            input.IsVisible = submit.IsVisible = openMic.IsVisible = mine;
            input.Placeholder = L.LoungeGuessPanel_Placeholder(_model.SpeechLanguage);
            submit.Text = L.LoungeGuessPanel_Send;
            if (_model.GuessListening)
                hint.Text = L.LoungeGuessPanel_Speaking;
            else if (mine)
                hint.Text = L.LoungeGuessPanel_YourTurn(_model.SpeechLanguage);
            else if (_model.GuessTurnUserId is { } current)
            {
                var name = _model.Snapshot?.Participants.FirstOrDefault(x => x.UserId == current)?.DisplayName ?? L.Common_Player;
                hint.Text = _model.WordKind == "speech" && _model.GuessListening
                    ? L.LoungeGuessPanel_TurnWithMicFormat(name)
                    : L.LoungeGuessPanel_TurnFormat(name);
            }
            else if (_model.GuessJoined && _model.GuessCanBegin)
                hint.Text = L.LoungeGuessPanel_WaitingHost;
            else if (_model.GuessPlaying)
                hint.Text = _model.GuessJoined
                    ? L.LoungeGuessPanel_Starting
                    : L.LoungeGuessPanel_SpectatingOnly;
            else
                hint.Text = L.LoungeGuessPanel_Waiting;
            _ = announce;
        }
        void Refresh(CouncilActivitiesSnapshot activities)
        {
            if (activities is not { Guess: { } guess } || ActivitySheetsActive) { CloseActivitySheets(); return; }
            if (guess.SetupAbandonedAt is { } abandoned && DateTimeOffset.UtcNow - abandoned >= TimeSpan.FromSeconds(3))
            {
                CloseActivitySheets();
                var reason = guess.CloseReason is "host_left" ? L.LoungeGuessPanel_HostLeft : L.LoungeGuessPanel_InactiveAbandoned;
                if (_visible) { _ = ActivityAlert(L.LoungeGuessPanel_Title, reason); WindowsLiveRegion.Announce(reason); }
                else _announcements.Enqueue(reason);
                return;
            }
            status.Text = GuessStatus.Primary(guess, out bool fosterWord);
            timer.Text = _model.GuessTimeoutText(); SemanticProperties.SetDescription(hint, hint.Text);
            if (shownStep >= 0 && shownGame != guess.GameId) Arrange();
            clues.Text = string.Join(Environment.NewLine + Environment.NewLine, guess.Clues.Take(guess.ClueCount));
            word.IsVisible = _model.GuessTurnIsYours && !_model.GuessListening && reveal; showWord.IsVisible = _model.GuessTurnIsYours && !_model.GuessListening;
            var english = (_model.Profile?.Language ?? SpeechLanguages.Default)
                    .StartsWith("en", StringComparison.OrdinalIgnoreCase);
            var textInputAllowed = english || Preferences.Default.Get(SettingKeys.GuessNonEnglishText, false);
            var joinActive = _carry is not { SnapshotReceived: true } || (guess.SetupPhase && !_carry.IsActiveHost);
            input.IsEnabled = submit.IsEnabled = textInputAllowed;
            submit.IsVisible = textInputAllowed && !_model.GuessListening;
            NotifyInput();
            join.IsVisible = joinActive && _model.GuessJoined == false && _model.CanJoinGuess;
            join.IsEnabled = join.IsVisible && (_model.Snapshot?.GuessWord is not null || _model.GuessKind != "din");
            seatHint.IsVisible = joinActive && _model.CanJoinGuess && _model.GuessJoined != true;
            seatHint.Text = _model.GuessRecoveredSeatTaken == true ? L.LoungeGuessPanel_SeatTaken
                : !textInputAllowed && guess.HighestAvailableRuleVersion >= _model.GuessRuleVersion + 1 ? L.LoungeGuessPanel_RuleUpgradeRequired
                : _model.GuessBlocked ? L.LoungeGuessPanel_NoWord
                : L.LoungeGuessPanel_SeatHint;
            leave.IsVisible = joinActive && guess.SetupPhase && _model.GuessJoined == true;
            begin.IsVisible = joinActive && guess.SetupPhase && _model.GuessJoined == true && _model.GuessCanBegin;
            start.IsVisible = joinActive && guess.SetupPhase && _model.GuessCanStart == true &&
                guess.OpenableKinds.Length > 0 && guess.ClueCount == 0;
            stop.IsVisible = _model.GuessCanRound || (guess.EnabledSeats >= 2 && _model.GuessCanHost);
            done.IsVisible = _model.GuessCanRound;
            for (int i = 0; i < rows.Length; i++)
            {
                if (i >= guess.Participants.Count) { rows[i].IsVisible = false; continue; }
                var person = guess.Participants[i]; bool self = person.UserId == _model.UserId;
                var voice = L.LoungeVoice(_voice.IsActiveDevice(person.DeviceCode));
                rows[i].Text = $"{GuessStatus.Participant(guess, person)}  {voice}" + (self && person.GuessReady ? " ✓" : "");
                rows[i].TextColor = person.GuessScore < 0 || guess.GameScores.GetValueOrDefault(person.UserId) < 0 ? GameStyle.Coral : person.UserId == guess.GuessTurnUserId ? GameStyle.Teal : GameStyle.Ink;
                rows[i].IsVisible = true;
            }
        }
        string GuessRule(int i) => _model.WordKind == "speech" ? new[]{L.LoungeGuessPanel_Rule1,L.LoungeGuessPanel_Rule2,L.LoungeGuessPanel_Rule3,L.LoungeGuessPanel_Rule4,L.LoungeGuessPanel_Rule5,L.LoungeGuessPanel_Rule6,L.LoungeGuessPanel_Rule7,L.LoungeGuessPanel_Rule8,L.LoungeGuessPanel_Rule9}[i] : _model.GuessKind == "din" ? new[]{L.LoungeGuessPanel_Standard1,L.LoungeGuessPanel_Standard2,L.LoungeGuessPanel_Standard3,L.LoungeGuessPanel_Standard4,L.LoungeGuessPanel_Standard5,L.LoungeGuessPanel_Standard6,L.LoungeGuessPanel_Standard7,L.LoungeGuessPanel_DinStandard8,L.LoungeGuessPanel_DinStandard9}[i] : _model.GuessExact ? new[]{L.LoungeGuessPanel_ExactRule1,L.LoungeGuessPanel_ExactRule2,L.LoungeGuessPanel_ExactRule3,L.LoungeGuessPanel_ExactRule4,L.LoungeGuessPanel_ExactRule5,L.LoungeGuessPanel_ExactRule6,L.LoungeGuessPanel_ExactRule7,L.LoungeGuessPanel_ExactRule8,L.LoungeGuessPanel_ExactRule9}[i] : _model.GuessCeremony ? new[]{L.LoungeGuessPanel_AppraisalRule1,L.LoungeGuessPanel_AppraisalRule2,L.LoungeGuessPanel_AppraisalRule3,L.LoungeGuessPanel_AppraisalRule4,L.LoungeGuessPanel_AppraisalRule5,L.LoungeGuessPanel_AppraisalRule6,L.LoungeGuessPanel_AppraisalRule7,L.LoungeGuessPanel_AppraisalRule8,L.LoungeGuessPanel_AppraisalRule9}[i] : new[]{L.LoungeGuessPanel_Rule1,L.LoungeGuessPanel_Rule2,L.LoungeGuessPanel_Rule3,L.LoungeGuessPanel_Rule4,L.LoungeGuessPanel_Rule5,L.LoungeGuessPanel_Rule6,L.LoungeGuessPanel_Rule7,L.LoungeGuessPanel_Rule8,L.LoungeGuessPanel_Rule9}[i];
    }

    static string GuessKey(CouncilSeatInvite invite)
        => invite.InviterId + ":" + invite.ExpiresAt.UtcTicks;

    void Invite(CouncilSeatInvite? invite, bool cleared)
    {
        if (invite is not null)
        {
            ShowCouncilSeatInvitation(invite, true);
            return;
        }

        if (!cleared || _invite is null) return;
        HideInvite();
        if (_visible && _rewardForeground)
            _announcements.Enqueue(L.LoungeInvite_Ended);
    }

    void EnsureInvite(CouncilSnapshot snapshot)
    {
        var pending = snapshot.MyInvite;
        if (pending is null)
        {
            if (_invite is not null) HideInvite();
            return;
        }

        if (GuessKey(pending) == _answeredInvite) return;

        bool changed = _invite is null || GuessKey(_invite) != GuessKey(pending);
        if (changed)
            ShowCouncilSeatInvitation(pending, false);
    }

    void ShowCouncilSeatInvitation(
        CouncilSeatInvite invite,
        bool announceArrival)
    {
        if (GuessKey(invite) == _answeredInvite)
            return;

        bool changed = _invite is null || GuessKey(_invite) != GuessKey(invite);
        _invite = invite;

        if (changed)
        {
            _inviteShownAt = DateTimeOffset.UtcNow;
            var remaining = invite.ExpiresAt - _inviteShownAt;
            _inviteDeadline = _inviteShownAt + (
                remaining < TimeSpan.FromSeconds(5) ||
                remaining > TimeSpan.FromSeconds(60)
                    ? TimeSpan.FromSeconds(60)
                    : remaining);
        }

        var card = Invitation();
        _inviteTitle.Text = CouncilInvites.Heading(invite);
        _inviteFace.Source = GrowthVisual.AvatarSource(invite.InviterAvatar);
        Accepting();
        card.IsVisible = true;
        ReserveRoomForInviteCard();

        _inviteClock ??= Dispatcher.CreateTimer();
        _inviteClock.Interval = TimeSpan.FromSeconds(1);
        _inviteClock.Tick -= Tick;
        _inviteClock.Tick += Tick;
        _inviteClock.Start();

        if (!changed || !announceArrival)
            return;

        if (!CelebrationMotion.Reduced)
        {
            card.Opacity = 0;
            card.TranslationY = 26;
            card.Scale = 0.96;
            _ = card.FadeToAsync(1, 220, Easing.CubicOut);
            _ = card.TranslateToAsync(0, 0, 320, Easing.SpringOut);
            _ = card.ScaleToAsync(1, 320, Easing.SpringOut);
        }

        var heading = CouncilInvites.Heading(invite);
        if (_visible && _rewardForeground)
        {
            SocialSoundSession.Play(GameSound.PartnerInviteArrived);
            _announcements.Enqueue(L.LoungeInvite_Announcement(heading), important: true);
            Dispatcher.DispatchDelayed(TimeSpan.FromMilliseconds(450), FocusInviteCard);
        }
        else if (CouncilCarrySession.Current == _carry)
            GameInteractionSession.Current?.Speak(
                L.LoungeInvite_Announcement(heading));
    }

    Border Invitation()
    {
        if (_inviteCard is not null) return _inviteCard;
        var avatar = _inviteFace = new Image { WidthRequest = 50, HeightRequest = 50, Aspect = Aspect.AspectFill, InputTransparent = true,
            Clip = new EllipseGeometry { Center = new Microsoft.Maui.Graphics.Point(25, 25), RadiusX = 25, RadiusY = 25 } };
        var ring = new Border { WidthRequest = 56, HeightRequest = 56, StrokeThickness = 2.5,
            Stroke = new LinearGradientBrush(new GradientStopCollection { new(Microsoft.Maui.Graphics.Color.FromArgb("#2CC9A2"), 0), new(Microsoft.Maui.Graphics.Color.FromArgb("#E89AC4"), 1) }, new(0,0), new(1,1)), StrokeShape = new Ellipse(), BackgroundColor = Colors.Transparent, InputTransparent=true };
        var frame = new Grid { WidthRequest = 56, HeightRequest = 56, VerticalOptions = LayoutOptions.Center, Children = { ring, avatar } };
        avatar.HorizontalOptions = avatar.VerticalOptions = LayoutOptions.Center;
        foreach (var item in new View[] { frame, ring, avatar }) AutomationProperties.SetIsInAccessibleTree(item, false);
        _inviteTitle = GameStyle.Label(L.Common_Loading, 17, Microsoft.Maui.Graphics.Colors.White, true); _inviteTitle.MaxLines = 2; _inviteTitle.LineBreakMode = LineBreakMode.WordWrap; SemanticProperties.SetHeadingLevel(_inviteTitle, SemanticHeadingLevel.Level2);
        _inviteTime = GameStyle.Label(L.Common_Loading, 13, Microsoft.Maui.Graphics.Color.FromArgb("#D8F8F0"));
        AutomationProperties.SetIsInAccessibleTree(_inviteTime, false);
        _inviteTrack = new BoxView { HeightRequest=4, CornerRadius=2, Color=Microsoft.Maui.Graphics.Color.FromArgb("#FFF3D27A"), HorizontalOptions=LayoutOptions.Start, InputTransparent=true };
        AutomationProperties.SetIsInAccessibleTree(_inviteTrack, false);
        Grid bar = new() { HeightRequest = 4, Children = { new BoxView { HeightRequest=4, CornerRadius=2, Color=Microsoft.Maui.Graphics.Color.FromArgb("#40FFFFFF"), InputTransparent=true }, _inviteTrack } };
        AutomationProperties.SetIsInAccessibleTree(bar, false); AutomationProperties.SetExcludedWithChildren(bar, true);
        var text = new VerticalStackLayout { Spacing=4, VerticalOptions=LayoutOptions.Center, Children={_inviteTitle,_inviteTime,bar} };
        Grid row = new() { ColumnSpacing=12 }; row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto)); row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star)); row.Add(frame); row.Add(text, 1);
        _inviteAccept = CouncilVisual.Button(L.LoungeInvite_Accept, ElementIds.LoungeInviteAccept, AcceptInviteAsync, true);
        var decline = CouncilVisual.Secondary(CouncilVisual.Button(L.LoungeInvite_Decline, ElementIds.LoungeInviteDecline, DeclineInviteAsync));
        var later = CouncilVisual.Secondary(CouncilVisual.Button(L.LoungeInvite_NotToday, ElementIds.LoungeInviteLater, PostponeInviteAsync));
        foreach (var item in new[] { _inviteAccept, decline, later })
        {
            item.MinimumHeightRequest = 46;
            item.Padding = new Thickness(10, 6);
            item.CornerRadius = 23;
        }
        later.FontSize = 13;
        var actions = new Grid { ColumnSpacing=8 }; actions.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.25, GridUnitType.Star))); actions.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star)); actions.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.25, GridUnitType.Star))); actions.Add(_inviteAccept); actions.Add(decline, 1); actions.Add(later, 2);
        var content = new Grid { RowSpacing=12 }; content.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); content.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); content.Add(row); content.Add(actions,0,1);
        _inviteCard = new Border { Content=content, Padding=new Thickness(14,14,14,12), StrokeThickness=1.2,
            Stroke=new LinearGradientBrush(new GradientStopCollection { new(Microsoft.Maui.Graphics.Color.FromArgb("#4FE8FF"),0), new(Microsoft.Maui.Graphics.Color.FromArgb("#C9A0FF"),1) },new(0,0),new(1,1)),
            Background=new LinearGradientBrush(new GradientStopCollection { new(Microsoft.Maui.Graphics.Color.FromArgb("#27F7FA"),0), new(Microsoft.Maui.Graphics.Color.FromArgb("#8E61D9"),0.55f), new(Microsoft.Maui.Graphics.Color.FromArgb("#C9926E"),1) },new(0,0),new(1,1)),StrokeShape=new RoundRectangle{CornerRadius=24},Shadow=GameStyle.Lift(Microsoft.Maui.Graphics.Color.FromArgb("#A8D6F7"),0.55f,18,new(0,6)), HorizontalOptions=LayoutOptions.Fill, VerticalOptions=LayoutOptions.End, MaximumWidthRequest=440, ZIndex=MessageStep, IsVisible=false };
        _root.Add(_inviteCard);
        return _inviteCard;
    }
}
