using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using WinInputKeyboardSource = Microsoft.UI.Input.InputKeyboardSource;
using WinSystemVirtualKey = Windows.System.VirtualKey;
using MauiLayoutOptions = Microsoft.Maui.Controls.LayoutOptions;
#if WINDOWS
using Microsoft.Maui.Platform;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Windows.System;
#endif

namespace Alsatix.AccessibilityLab.Pages;
public sealed partial class CouncilRoomPage : ContentPage {
	void RenderVoice() {
		using var operation = UiOperationTracker.Current.Begin(O.CouncilVoiceAudioDevices.VoiceSelected); Render(); if (!_visible) return;
		_listen.BackgroundColor = _voice is { Joined: true, ListeningMuted: false } ? GameStyle.Teal : Colors.Transparent;
		if (_voice is { Status: { Length: > 0 } voiceStatus } && voiceStatus != _lastVoiceStatus) { _lastVoiceStatus = voiceStatus; if (_visible) _announcements.Enqueue(_lastVoiceStatus); }
		SemanticProperties.SetDescription(_listen, _voice?.Connecting == true ? L.LoungeRoom_Connecting : _voice is { Joined: true, ListeningMuted: false } ? L.LoungeRoom_MuteLounge : L.LoungeRoom_UnmuteLounge);
		SemanticProperties.SetDescription(_microphone, _voice?.MicrophoneEnabled == true ? L.LoungeRoom_MicOnAction : L.LoungeRoom_MicOffAction); _microphone.BackgroundColor = _voice?.MicrophoneEnabled == true ? GameStyle.Teal : Colors.Transparent;
		if (_voice is { Status: { Length: > 0 } roomStatus }) { _economyUpdate?.Invoke(); _status.Text = _model.Status.Length > 0 ? _model.Status : _voice.Status; _status.IsVisible = true; }
		if (_voiceJoinedShown != (_voice?.Joined == true)) Render(); else UpdateSpeakingSeats();
	}
	bool Mine(CouncilMember member) => member.PlayerId == _model.Snapshot.ViewerId;
	void OnVoiceStateChanged(object? sender, EventArgs e) => OnVoiceChanged();
	bool RewardGiftShouldAnimate() => _visible && _rewardForeground;
	void AnnounceFirstOffer() { if (_invite is not null && _inviteAccept is { IsVisible: true }) ModalAccessibilityScope.Announce(_inviteAccept); }
	Task RefreshAfterCommandAsync() => RefreshAsync();
	Task RefreshAfterVisibleListenAsync() => RefreshAsync();
	Task RefreshAfterBackgroundReceiveAsync() => RefreshAsync();
	void LeaveTapped(object? sender, TappedEventArgs e) => _ = ConfirmLeaveAsync();
	void OnEntered() => MainThread.BeginInvokeOnMainThread(() => _model.RefreshAsync());
	void StartGiftAnimation() { Render(); DrawCounts(); }
	void Grow(double value) => _giftArt.Scale = value;
	void Turn(double value) => _giftArt.Rotation = value;
	void Glow(double value) { _giftGlow.Opacity = value; _giftGlow.Scale = 0.7 + 0.55 * value; }
	void GlowScale(double value) { _giftGlow.Opacity = 1 - 0.55 * value; _giftGlow.Scale = 1.25 - 0.2 * value; }
	Task FinishGiftAnimation() { StopGiftEffects(); return Task.CompletedTask; }
	void RetryVoiceIfOpen() { if (_visible && !_leaving && !_sessionStopped) _ = StartVoiceAsync(false, false); }
	void RestartVoiceIfOpen() { if (_visible && !_leaving && !_sessionStopped) _ = StartVoiceAsync(false, false); }
	async Task ToggleFollowAsync() => await PerformAsync(CouncilAction.Follow, null, null, _model.Snapshot?.Room.Followed != true, null, null, 1, null);
	async Task ToggleFollowFromMenuAsync() => await PerformAsync(CouncilAction.Follow, null, null, _model.Snapshot?.Room.Followed != true, null, null, 1, null);
	async void SecondaryTapped(object? sender, TappedEventArgs e) => await ShowOptions();
#if WINDOWS
	async void OnKeyDown(object? sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e) { if (e.Key != WinSystemVirtualKey.Enter || (WinInputKeyboardSource.GetKeyStateForCurrentThread(WinSystemVirtualKey.Shift) & Windows.UI.Core.CoreVirtualKeyStates.Down) != 0) return; e.Handled = true; await SendChatAsync(); }
	async Task RunVoiceStateAsync(bool interrupted) { if (_voice is not null) await _voice.SetAudioInterruptedAsync(interrupted); if (_media is not null) await _media.SetInterruptedAsync(interrupted); }
	async Task<bool> CurrentRoomStillOpenAsync(CancellationToken token) { if (_leaving || _sessionStopped || !_listenIntent.Wanted || _model.SessionEnded) return false; await _model.RefreshAsync().WaitAsync(token); token.ThrowIfCancellationRequested(); if (_leaving || _sessionStopped || _model.SessionEnded || !_listenIntent.Wanted) return false; if (_model.IsReconnecting || _model.HasConnectionProblem) throw new HttpRequestException(L.LoungeHome_ErrorReconnecting); return _model.Present && _model.Snapshot?.VoiceAvailable == true; }
	async void StartOrRetryShare() { try { if (_voice is not null && await _voice.StartShareAsync()) _shareRetried = false; } finally { _shareStarting = false; } }
#endif
	async void LeaveQuietly() => await LeaveNowAsync();
	async void StartRewardGift() => await RefreshGifts(null, true);
	sealed class CooperativeGoalCard : ContentView { readonly Label _label = GameStyle.Label(string.Empty, 17, null, true); public CooperativeGoalCard() => Content = GrowthVisual.Card(_label, 12); public void Render(CouncilCooperativeGoal goal) => _label.Text = L.LoungeCooperation_Goal(CouncilProgressText.Trophy(goal.Tier, goal.Name), goal.Target, goal.Reached ? L.LoungeCooperation_Earned : L.LoungeCooperation_Upcoming); }
	sealed class SalonDice : IDrawable { public double Turn; public void Draw(ICanvas canvas, RectF rect) { if (Values.Length == 0) return; var diameter = Math.Min(rect.Height * .86f, (rect.Width - 16) / Values.Length * .8f) * Scale; var step = diameter * 1.25f * (UiText.IsRightToLeft ? -1 : 1); for (var i = 0; i < Values.Length; i++) DiceArt.Draw(canvas, new PointF(rect.Center.X + (i - (Values.Length - 1) / 2f) * step, rect.Center.Y), diameter, Values[i], Style, 0, 0, Turn + (i - 1) * .16, lift: 0, tumble: -1); } public int[] Values = []; public float Scale = 1; public DiceStyle Style = DiceStyle.Photo; }
}
