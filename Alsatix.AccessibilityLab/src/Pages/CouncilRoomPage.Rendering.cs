/*
 * Turns view-model property changes into one main-thread pass that updates voice state, status
 * controls and the rendered council room. Changed may run on any thread. Under _changeGate it
 * records which kinds of work are needed and schedules FinishChange only when no pass is already
 * waiting. FinishChange reads and clears those flags, switches the microphone off and makes
 * screen-reader announcements when seat or mute state changes, and calls Render for snapshot or
 * text changes. Render either resets every control when there is no snapshot, or fills in the room
 * details and updates the message list by sequence number.
 */
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Client;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;
using Alsatix.Presentation;
using Alsatix.Presentation.ViewModels;

namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
	private void Changed(object? sender, PropertyChangedEventArgs e)
	{
		lock (_changeGate)
		{
			// A Snapshot change queues both a render and a media sync, "Text" queues only a
			// render, and "Effects" queues only a sample update; any other property name still
			// schedules a pass without setting a flag.
			if (e.PropertyName == nameof(CouncilViewModel.Snapshot)) _renderQueued = _mediaQueued = true;
			else if (e.PropertyName == "Text") _renderQueued = true;
			else if (e.PropertyName == "Effects") _sampleQueued = true;
			// While a pass is already waiting, new flags are merged into it, so a burst of changes
			// produces one FinishChange call.
			if (_changeQueued) return;
			_changeQueued = true;
		}
		MainThread.BeginInvokeOnMainThread(FinishChange);
	}

	void FinishChange()
	{
		using var operation = UiOperationTracker.Current.Begin("council room change");
		bool render, media, sample;
		lock (_changeGate)
		{
			render = _renderQueued;
			media = _mediaQueued;
			sample = _sampleQueued;
			// All flags, including _changeQueued, are read and cleared under the same lock, so a
			// change that arrives after this point schedules a fresh pass instead of being lost.
			_renderQueued = _mediaQueued = _sampleQueued = _changeQueued = false;
		}
		UpdateActivities();
		if (_model.Snapshot is null) _carry.Release();
		if (_model.Snapshot is null) { OnChatSizeChanged(this, EventArgs.Empty); SetReply(null); }
		// A media sync takes the place of the sample and carry updates for this pass; its task is
		// started and not awaited.
		if (media) _ = SyncMediaPlayerAsync();
		else
		{
			if (sample) _economyUpdate?.Invoke();
			UpdateCarry();
		}
		Dock(_model.Snapshot);
		var mine = _model.Snapshot?.Members.FirstOrDefault(Mine);
		var speaking = !_model.IsReconnecting && mine is { Seat: not null, Muted: false, VoiceMuted: false };
		// _voiceSeat and _voiceCanSpeak still hold the previous pass's values, so the microphone
		// is turned off when the seat changed or the viewer could speak before and can no longer.
		if (_voiceSeat != mine?.Seat || (_voiceCanSpeak && !speaking)) _voice?.SetMicrophoneAsync(false);
		if (_visible && _voiceSeat is not null && mine is not null)
		{
			// The announcement is chosen against the previous state. No seat gives "off seat".
			// Having been able to speak and now being voice-muted gives the management-muted
			// message. Being unable to speak before, able now, and on the same seat gives "mic
			// available".
			var speech = mine.Seat is null ? L.LoungeRoom_OffSeat
				: _voiceCanSpeak && mine.VoiceMuted ? L.LoungeRoom_ManagementMuted
				: !_voiceCanSpeak && speaking && mine.Seat == _voiceSeat ? L.LoungeRoom_MicAvailable
				: null;
			if (speech is not null) Microsoft.Maui.Accessibility.SemanticScreenReader.Default.Announce(speech);
		}
		_voiceSeat = mine?.Seat;
		_voiceCanSpeak = speaking;

		// A hidden page still keeps the voice bookkeeping above current, but skips all control
		// updates.
		if (!_visible) return;
		_economyUpdate?.Invoke();
		// A non-empty model status takes precedence over the voice service's status.
		_status.Text = _model.Status.Length > 0 ? _model.Status : _voice?.Status ?? string.Empty;
		_status.IsVisible = _status.Text.Length > 0;
		_retry.Text = _model.SessionEnded ? L.LoungeRoom_Back : L.LoungeRoom_Check;
		_retry.IsVisible = _model.SessionEnded || _model.Pending is not null;
		_retry.IsEnabled = !_model.IsBusy;
		if (render) Render();
		if (media) RefreshMusicPanel();
	}

	void Render()
	{
		using var operation = UiOperationTracker.Current.Begin("render council room");
		_voiceJoinedShown = _voice?.Joined == true;
		CouncilSnapshot? snapshot = _model.Snapshot;
		if (snapshot is not null) ArrangeSeats(snapshot);
		Dock(snapshot);
		UpdatePresence(snapshot);
		// The snapshot is read again after the seat, dock and presence updates, so the branch
		// below works on the model's current value.
		snapshot = _model.Snapshot;
		if (snapshot is null)
		{
			_messages.Clear();
			_messageViews.Clear();
			_chatPlaced = false;
			_latest.IsVisible = false;
			OnChatSizeChanged(this, EventArgs.Empty);
			// Each message action object is disposed before the dictionary is cleared.
			foreach (var actions in _messageActions.Values) actions.Item1.Dispose();
			_messageActions.Clear();
			_name.Text = L.LoungeDisplay_Title;
			_number.Text = string.Empty;
			_members.Text = _ranking.Text = "—";
			SemanticProperties.SetDescription(_members, L.LoungeRoom_PeopleUnavailable);
			SemanticProperties.SetDescription(_ranking, L.LoungeRoom_RankingUnavailable);
			_joining.IsEnabled = _dock.IsEnabled = false;
			_older.IsVisible = false;
			_notice.Text = L.LoungeRoom_ReturnToList;
			_follow.IsEnabled = _members.IsEnabled = _ranking.IsEnabled = _join.IsEnabled =
				_listen.IsEnabled = _microphone.IsEnabled = _compose.IsEnabled = false;
			for (var index = 0; index < _seats.Length; index++)
			{
				_seats[index].SetSeat(index, null, false, false);
				_seats[index].Actions(string.Empty, [], null);
				_seats[index].IsEnabled = false;
			}
			return;
		}
		_follow.IsEnabled = _join.IsEnabled = _dock.IsEnabled = _joining.IsEnabled =
			_members.IsEnabled = _ranking.IsEnabled = true;
		foreach (var seat in _seats) seat.IsEnabled = true;
		_name.Text = snapshot.Room.Name;
		_number.Text = $"C{snapshot.Room.Number}";
		_background.Source =
			CouncilVisual.Background(snapshot.Room.Theme);
		_background.IsVisible = snapshot.Governance?.EyeComfort != true;
		_root.BackgroundColor = Color.FromArgb("#F2F6FF");
		_gifts.IsEnabled = snapshot.Governance?.AllowGifts != false;
		// Pending seat requests are counted only for the owner, so other viewers never see the
		// request suffix.
		var pending = snapshot.IsOwner ? snapshot.Members.Count(member => member.RequestedSeat) : 0;
		_members.Text = snapshot.Room.Online.ToString(UiText.Culture) + (pending > 0 ? L.LoungeRoom_PendingRequests(pending) : string.Empty);
		SemanticProperties.SetDescription(_members, L.LoungeRoom_PeopleSpeech(snapshot.Room.Online,
			pending > 0 ? L.LoungeRoom_ReviewRequests(pending) : L.LoungeRoom_ViewPeople));
		_ranking.Text = snapshot.Room.Points.ToString("N0", UiText.Culture);
		SemanticProperties.SetDescription(_ranking, L.LoungeRoom_RankingSpeech(snapshot.Room.Points) +
			(snapshot.Ranking.Length > 0
				? UiText.SentenceSeparator + L.LoungeRoom_TopSupporters(string.Join(L.Common_ListSeparator,
					snapshot.Ranking.Take(3).Select(item => $"{item.Name} {item.Points.ToString("N0", UiText.Culture)}")))
				: string.Empty));
		_economyUpdate?.Invoke();
		SemanticProperties.SetDescription(_follow,
			snapshot.Room.Followed ? L.LoungeRoom_Unfollow : L.LoungeRoom_Follow);
		_follow.Opacity = snapshot.Room.Followed ? 1 : 0.75;
		_welcome.Text = snapshot.Governance?.Welcome ?? string.Empty;
		_welcome.IsVisible = _welcome.Text.Length > 0;
		_notice.Text = string.IsNullOrWhiteSpace(snapshot.Room.Notice)
			? L.LoungeRoom_Welcome : L.LoungeRoom_Notice(snapshot.Room.Notice);
		_join.Text = snapshot.Room.Joined
			? L.LoungeRoom_Joined
			: snapshot.MembershipFee == 0
				? L.LoungeRoom_FreeMembership
				: L.LoungeRoom_JoinPrice(GrowthAmountText.Amount(
					GrowthCatalog.Diamonds, snapshot.MembershipFee));
		SemanticProperties.SetDescription(_join,
			snapshot.Room.Joined ? L.LoungeRoom_YourMembership
			: snapshot.MembershipFee == 0 ? L.LoungeRoom_JoinFree
			: L.LoungeRoom_JoinPriceSpeech(GrowthAmountText.Amount(
				GrowthCatalog.Diamonds, snapshot.MembershipFee)));
		// Only the last _messageWindow messages are kept. With 80 messages and a window of 50,
		// indices 30 to 79 are rendered.
		var rendered = snapshot.Messages.Length > _messageWindow
			? snapshot.Messages[^_messageWindow..] : snapshot.Messages;
		// This filter keeps every message when the page is visible and none when it is hidden.
		var messages = rendered.Where(message => _visible)
			.ToArray();
		// The older-messages control shows when the server reports older history or when the
		// window dropped some messages.
		_older.IsVisible = snapshot.OlderMessages != null || messages.Length < snapshot.Messages.Length;
		var mine = snapshot.Members.FirstOrDefault(Mine);
		var ownerPresent = snapshot.Members.Any(member => member.Role == CouncilRole.Owner);
		// A change in owner presence is announced only to non-owners, and only after a previous
		// value exists, so the first render stays silent.
		if (!snapshot.IsOwner && _ownerPresent is { } previousOwnerPresent && ownerPresent != previousOwnerPresent && _visible)
			_announcements.Enqueue(ownerPresent ? L.LoungeRoom_OwnerReturned : L.LoungeRoom_OwnerOffline);
		_ownerPresent = ownerPresent;
		_microphone.IsEnabled = !_model.IsReconnecting && mine is { Seat: not null, Muted: false, VoiceMuted: false }
			&& snapshot.VoiceAvailable;
		_listen.IsEnabled = snapshot.VoiceAvailable;
		_compose.IsEnabled = mine?.Muted != true && _model.CanGift;
		if ((mine is null || mine.Seat is null || mine.Muted || mine.VoiceMuted)
			&& (_voice?.MicrophoneEnabled ?? false)) _voice.SetMicrophoneAsync(false);
		var wanted = messages.Select(message => message.Sequence).ToHashSet();
		foreach (var sequence in _messageViews.Keys.Where(item => !wanted.Contains(item)).ToArray()) RemoveMessage(sequence);
		// The frontier is the highest sequence shown before this render. Only messages above it
		// count as new, so older messages filled in below do not trigger scrolling.
		var frontier = _messageViews.Count == 0 ? long.MinValue : _messageViews.Keys.Max();
		var added = false;
		var mineAdded = false;
		var plans = new Dictionary<Guid, PersonActionItem[]>();
		var allowWhenOnMute = _voice?.Joined == true;
		for (var index = 0; index < messages.Length; index++)
		{
			var item = messages[index];
			if (!_messageViews.ContainsKey(item.Sequence))
			{
				var content = BuildMessageRow(item, Bubble(item));
				// The index is clamped to the current row count, so an insert never goes out of
				// range.
				_messages.Insert(Math.Min(index, _messages.Count), content);
				_messageViews.Add(item.Sequence, content);
				if (item.Sequence > frontier)
				{
					added = true;
					mineAdded |= item.PlayerId == snapshot.ViewerId;
				}
			}
			if (!_messageActions.TryGetValue(item.Sequence, out var actions)) continue;
			// Action plans are cached per player for this render, so each sender's plan is
			// computed once however many messages they have.
			if (!plans.TryGetValue(item.PlayerId, out var plan))
				plans[item.PlayerId] = plan = PersonActionPlan.CouncilMessage(snapshot, item,
					allowWhenOnMute, SafetyMuted(item.PlayerId));
			actions.Item1.Set(item.Name, MessageActions(plan, item, actions.Item2), null);
		}
		if (!added) return;
		// The list scrolls on its first placement, when the user is near the bottom, or when the
		// viewer posted. Otherwise only the jump-to-latest control is shown.
		if ((!_chatPlaced || _nearBottom) || mineAdded)
		{
			_chatPlaced = true;
			ScrollToLatest();
		}
		else _latest.IsVisible = true;
	}

	/// <summary>
	/// The scroll is queued on the dispatcher rather than run inline.
	/// </summary>
	void ScrollToLatest() => Dispatcher.Dispatch(() => _ = ScrollToLatestAsync(false));

	void ResizeKeyboard()
	{
		// The seat grid collapses only while composing and when the page is more than 120 units
		// shorter than its full height. For example, a full height of 800 and a current height of
		// 650 shrinks it.
		var shrink = _compose.IsFocused && _fullHeight > 0 && Height > 0 && Height < _fullHeight - 120;
		// The method returns early when the grid's visibility already matches the wanted state.
		if (_seatGrid.IsVisible != shrink) return;
		_seatGrid.IsVisible = !shrink;
		if (shrink) ScrollToLatest();
	}

	IReadOnlyList<WindowsKeyboardRegions.LoggedMessage> RecentMessages()
	{
		var snapshot = _model.Snapshot;
		if (snapshot is null) return [];
		// Returns at most ten logged messages, newest first, or an empty list when there is no
		// snapshot.
		return snapshot.Messages
			.Where(message => IsLogged(snapshot, message))
			.OrderByDescending(message => message.Sequence)
			.Take(10)
			.Select(message => ToLoggedMessage(snapshot, message))
			.ToArray();
	}
}
