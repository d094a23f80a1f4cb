/*
 * Shows the council room's rocket celebration and handles a few lounge, chat and media actions.
 * PlayRocketAsync plays sound, fades the rocket in, grows its flame, launches it with a confetti
 * trail and ends with bursts. After every await it checks the epoch it captured at the start and
 * whether the page is visible. Its finally block hides the shared rocket image and clears the
 * animating flag. The other methods call the page model and scroll the chat to messages by
 * sequence.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using Microsoft.AspNetCore.SignalR.Client;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
    private async Task PlayRocketAsync()
    {
        _rocketAnimating = true;
        int epoch = _rocketEpoch;
        // True only while _rocketEpoch still equals the value captured at entry and the page is
        // visible. Any other result ends the sequence at the next check.
        bool Animate() => epoch == _rocketEpoch && _visible;
        try
        {
            await _rewardAudio.Sounds.PrepareAsync();
            if (!Animate()) return;

            _rewardAudio.Play([new GameSoundStep(GameSound.RocketLaunch, 900, 1d)]);

            // The image is built once and reused on later runs. It is input-transparent and kept
            // out of the accessibility tree, so it never takes taps or screen-reader focus.
            _rocketFlight ??= new Image
            {
                Source = AccessibilityUi.CouncilRocketImage(),
                WidthRequest = 100,
                HeightRequest = 140,
                InputTransparent = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(_rocketFlight, false);
            if (!_root.Contains(_rocketFlight)) _root.Add(_rocketFlight);

            // These are reset here because a previous run can end with scale or opacity changed,
            // and the finally block restores only rotation and visibility.
            _rocketFlight.Rotation = 0;
            _rocketFlight.Scale = 1;
            _rocketFlight.Opacity = 0;
            _rocketFlight.IsVisible = true;
            // With reduced motion the rocket fades in and out in place with no flight, flame or
            // particles.
            if (CelebrationMotion.Reduced)
            {
                _rocketFlight.TranslationY = 0;

                // FadeToAsync returns true when the fade was cancelled, which also ends the
                // sequence.
                if (await _rocketFlight.FadeToAsync(1, 180) || !Animate()) return;
                await Task.Delay(700);
                if (!Animate()) return;
                if (await _rocketFlight.FadeToAsync(0, 220) || !Animate()) return;
                _rewardAudio.Play([new GameSoundStep(GameSound.Rejected, 900, 1d)]);
                return;
            }

            // For a page 600 high, visibleHeight is min(180, 150) = 150 and takeoffY is -min(300,
            // 300) = -300, so the rocket starts 150 below centre and flies to 300 above it.
            double visibleHeight = Math.Min(180, Height / 4);
            double takeoffY = -Math.Min(300, Height / 2);
            _rocketFlight.TranslationY = visibleHeight;

            if (await _rocketFlight.FadeToAsync(1, 180) || !Animate()) return;

            var flame = new Animation(
                value => _rocketFlight.Scale = value,
                0,
                1,
                null);
            // The flame scales the rocket from 0 to 1 over 300 ms, and the delay below waits out
            // that length.
            flame.Commit(_rocketFlight, AccessibilityUi.CouncilMotionKey(), rate: 16, length: 300);
            await Task.Delay(300);
            if (!Animate()) return;
            Color[] flame2 =
            [
                Color.FromArgb(AccessibilityUi.CouncilFireDeep()),
                Color.FromArgb(AccessibilityUi.CouncilFireWarm()),
                Color.FromArgb(AccessibilityUi.CouncilFireHot()),
                Color.FromArgb(AccessibilityUi.CouncilFireBright())
            ];

            var launch = _rocketFlight.TranslateToAsync(0, takeoffY, 1150, Easing.CubicIn);
            // Confetti is emitted about every 40 ms while the launch runs, at 0.42 of the rocket's
            // height below its centre and drifting down. The cap of 80 iterations bounds the loop
            // even if the launch never completes.
            for (int i = 0; !launch.IsCompleted && i < 80; i++)
            {
                if (!Animate()) return;
                PointF point = CelebrationMotion.Centre(_rocketFlight, _root);
                Sparkles().Confetti(
                    new PointF(point.X, point.Y + (float)_rocketFlight.Height * 0.42f),
                    new PointF(0, 120),
                    flame2, 3, epoch * 97 + i);
                await Task.Delay(40);
            }
            if (await launch || !Animate()) return;

            var peak = CelebrationMotion.Centre(_rocketFlight, _root);
            Color[] colors =
            [
                Color.FromArgb(AccessibilityUi.ResultCardGradientStart()),
                Color.FromArgb(AccessibilityUi.CouncilRocketPalette4()),
                Color.FromArgb(AccessibilityUi.ResultCardGradientEnd()),
                Color.FromArgb(AccessibilityUi.CouncilRocketPalette5())
            ];
            // The burst is centred where the rocket actually reached, which is measured after the
            // launch.
            Sparkles().Burst(peak, colors, 40, epoch * 31 + 5,
                320, 220, 1.4);

            _rewardAudio.Play([new GameSoundStep(GameSound.RocketBurst, 900, 1d)]);

            if (await _rocketFlight.FadeToAsync(0, 200) || !Animate()) return;

            await Task.Delay(260);
            if (!Animate()) return;
            // Two smaller bursts sit 60 units to either side of the peak, and each gets its own
            // seed.
            Sparkles().Burst(new PointF(peak.X - 60, peak.Y + 40), colors, 22, epoch * 31 + 9,
                240, 220, 1.2);
            Sparkles().Burst(new PointF(peak.X + 60, peak.Y + 30), colors, 22, epoch * 31 + 13,
                240, 220, 1.2);
            _rewardAudio.Play([new GameSoundStep(GameSound.Rejected, 900, 1d)]);
        }
        catch (Exception ex)
        {
            // The fault is logged and not rethrown, so the returned task still completes normally.
            AppFaultLog.Record(AccessibilityUi.CouncilRocketFault(), ex);
        }
        finally
        {
            // The finally block also runs after every early return, so cancelled runs stop the
            // rocket's animations and hide it as well.
            if (_rocketFlight != null)
            {
                _rocketFlight.CancelAnimations();
                _rocketFlight.IsVisible = false;
                _rocketFlight.Rotation = 0;
            }
            _rocketAnimating = false;
        }
    }

    private async Task InviteLoungeMemberAsync(CouncilMember member, int? seat)
    {
        if (!await WaitUntilReadyAsync()) return;
        // The refresh is started without being awaited, and the announcement is queued only when
        // the command reports success.
        var result = await _model.PerformAsync(new CouncilCommand(Guid.NewGuid(), CouncilAction.InviteSeat, _id, member.PlayerId, seat), false, true, true);
        if (result?.Success == true)
        {
            _ = RefreshAsync();
            _announcements.Enqueue(L.LoungeInvite_Sent(member.Name));
        }
    }

    private async Task JumpToMessageAsync(long sequence)
    {
        // A sequence with no rendered view is ignored. If scrolling throws
        // InvalidOperationException, the two-step fade that flashes the message is skipped.
        if (!_messageViews.TryGetValue(sequence, out var view)) return;
        _nearBottom = false;
        try { await _chat.ScrollToAsync(view, ScrollToPosition.Center, true); }
        catch (InvalidOperationException) { return; }
        await view.FadeToAsync(0.45, 140);
        await view.FadeToAsync(1, 260);
    }

    private async Task LoadOlderMessagesAsync()
    {
        if (_model.Snapshot is not { } anchored) return;
        // The anchor is the first message shown now. With 120 messages and a window of 50, that is
        // Messages[70].
        long? anchorSequence = (anchored.Messages.Length > _messageWindow ? anchored.Messages[^_messageWindow..] : anchored.Messages).FirstOrDefault()?.Sequence;
        _nearBottom = false;
        bool hasHidden = anchored.Messages.Length > _messageWindow;
        _messageWindow += MessageStep;
        // If loaded messages are hidden, widening the window and re-rendering is enough; otherwise
        // more are fetched. The scroll back to the anchor is dispatched so it runs after the
        // current UI work.
        if (hasHidden) Render();
        else await _model.LoadOlderAsync();
        if (anchorSequence is long anchor && _messageViews.TryGetValue(anchor, out var view)) Dispatcher.Dispatch(() => _chat.ScrollToAsync(view, ScrollToPosition.Start, false));
    }

    private async Task SubmitMediaEditAsync(string operation, Guid? id)
    {
        // The edit carries the snapshot's current revision. Without media no edit is sent, but the
        // panel is still refreshed.
        if (_model.Snapshot?.Media is { } latest)
            await _model.EditMediaAsync(new CouncilMediaEdit(operation, id, 0, latest.Revision, null));
        RefreshMusicPanel();
    }
}
