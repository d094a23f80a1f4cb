/*
 * Builds the council room's audio-settings, speech-mode and membership-fee sheets, plus the
 * message rows and the presence pill. Voice settings go through `_voice` when it exists. The
 * speech mode is read from preferences. The presence pill is fed by `UpdatePresence`, which
 * compares each member snapshot with the previous one and queues entry and exit notices. Message
 * rows register their action handle in `_messageActions` under the message sequence, and
 * `RemoveMessage` is the matching teardown that disposes it.
 */
using System.Globalization;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Presentation.ViewModels;
using Alsatix.Localization;
namespace Alsatix.AccessibilityLab.Pages;

public sealed partial class CouncilRoomPage : ContentPage
{
	Task ShowAudioSettings()
	{
		var content = new VerticalStackLayout { Spacing = 12 };
		var noise = new Switch
		{
			IsToggled = _voice?.NoiseSuppression ?? Preferences.Default.Get(ada.ctq.Gg(), true),
			AutomationId = ada.ctq.GH(),
		};
		SemanticProperties.SetDescription(noise, L.LoungeMedia_Noise);
		// Toggling only has an effect while `_voice` exists, and the call is not awaited.
		noise.Toggled += (_, _) =>
		{
			if (_voice != null)
				_ = _voice.SetNoiseSuppressionAsync(noise.IsToggled);
		};
		content.Add(GameStyle.Label(L.LoungeMedia_Noise, 17, bold: true));
		content.Add(noise);
		content.Add(GameStyle.Label(L.LoungeMedia_NoiseExplanation, 14));
		var diagnostics = GameStyle.Label(L.LoungeMedia_DiagnosticExplanation, 15);
		content.Add(diagnostics);
		content.Add(CouncilVisual.Button(L.LoungeMedia_Diagnose, ada.ctq.Gh(), async () =>
		{
			if (_voice != null)
				diagnostics.Text = await _voice.DiagnoseAsync();
		}));
		content.Add(CouncilVisual.Button(L.LoungeMedia_Reconnect, ada.ctq.GI(), async () =>
		{
			await RetryListenAsync();
		}));
		content.Add(GameStyle.Label(L.LoungeMedia_AudioHelp, 14));
		AddSpeechChoices(content);
		Sheet(L.LoungeRoom_AudioSettings, content, null, null, null);
		// The sheet is shown synchronously, so an already completed task is returned.
		return Task.CompletedTask;
	}

	static CouncilSpeech ReadSpeechMode()
	{
		try
		{
			var stored = Preferences.Default.Get(ada.ctq.Gi(), 0);
			// A stored number that is not a defined `CouncilSpeech` value, or a failing read,
			// falls back to `All`.
			return Enum.IsDefined(typeof(CouncilSpeech), stored) ? (CouncilSpeech)stored : CouncilSpeech.All;
		}
		catch
		{
			return CouncilSpeech.All;
		}
	}

	/// <summary>
	/// Any value not listed, `All` included, gets the `All` label.
	/// </summary>
	static string SpeechLabel(CouncilSpeech choice) => choice switch
	{
		CouncilSpeech.Grouped => L.LoungeSpeech_Grouped,
		CouncilSpeech.Important => L.LoungeSpeech_Important,
		_ => L.LoungeSpeech_All,
	};

	void AddSpeechChoices(VerticalStackLayout content)
	{
		var title = GameStyle.Label(L.LoungeSpeech_Title, 17, bold: true);
		SemanticProperties.SetHeadingLevel(title, SemanticHeadingLevel.Level2);
		content.Add(title);
		var choices = new List<(CouncilSpeech Choice, Button Button)>();
		// Adds one button per enum value; its automation id ends with the value's lowercase name.
		foreach (var choice in Enum.GetValues<CouncilSpeech>())
		{
			var button = CouncilVisual.Button(SpeechLabel(choice), ada.ctq.GJ() + choice.ToString().ToLowerInvariant(), async () => await SelectSpeechAsync(choice));
			choices.Add((choice, button));
			content.Add(button);
		}

		content.Add(GameStyle.Label(L.LoungeSpeech_Explanation, 14));
		// Prefixes a check mark to the button of the stored mode and resets the others to plain
		// labels; here it runs once, when the sheet is built.
		void UpdateCheck()
		{
			var current = ReadSpeechMode();
			foreach (var item in choices)
				item.Button.Text = item.Choice == current ? "✓ " + SpeechLabel(item.Choice) : SpeechLabel(item.Choice);
		}

		UpdateCheck();
	}

	Task ShowMembershipFee()
	{
		var snapshot = _model.Snapshot;
		// Only the owner can open the fee sheet; for anyone else, or with no snapshot, nothing is
		// shown.
		if (snapshot is not { IsOwner: true })
			return Task.CompletedTask;
		var content = new VerticalStackLayout { Spacing = 12 };
		content.Add(GameStyle.Label(L.LoungeMembership_FeeRules, 16));
		var fee = new Entry
		{
			Text = snapshot.MembershipFee.ToString(CultureInfo.InvariantCulture),
			Keyboard = Keyboard.Numeric,
			MaxLength = 4,
			AutomationId = ada.ctq.Gj(),
		};
		SemanticProperties.SetDescription(fee, L.LoungeMembership_FeeSpeech);
		content.Add(fee);
		content.Add(GameStyle.Label(L.LoungeMembership_VirtualCurrency, 14, GameStyle.Muted));
		var status = GameStyle.Label(ada.ctq.an(), 14, GameStyle.Muted);
		content.Add(status);
		// The form object carries the entry, status label, page and snapshot that its `SaveAsync`
		// handler uses.
		content.Add(CouncilVisual.Button(L.LoungeMembership_SaveFee, ada.ctq.GK(), new MembershipFeeForm { fee = fee, status = status, page = this, s = snapshot }.SaveAsync, true));
		Sheet(L.LoungeMembership_FeeTitle, content, null, null, null);
		return Task.CompletedTask;
	}

	View BuildMessageRow(CouncilMessage message, View body)
	{
		// Hides the body from screen readers, so the transparent button laid over it is the single
		// accessible element for the message.
		AutomationProperties.SetIsInAccessibleTree(body, false);
		AutomationProperties.SetExcludedWithChildren(body, true);
		var open = new Button
		{
			BackgroundColor = Colors.Transparent,
			BorderWidth = 0,
			Padding = 0,
			MinimumHeightRequest = 0,
			Text = ada.ctq.an(),
		};
		// The button's description is the sender name, a separator and the rendered text.
		SemanticProperties.SetDescription(open, message.Name + ada.ctq.Gk() + RenderedText(message));
		open.Clicked += async (_, _) => await ShowMessageActionsAsync(message);
		body.VerticalOptions = LayoutOptions.Start;
		var reply = GameStyle.Label(L.PersonAction_Reply, 13, Color.FromArgb(ada.ctq.EV()), true);
		reply.Padding = new Thickness(4, 5, 12, 5);
		reply.HorizontalOptions = LayoutOptions.Start;
		var tap = new TapGestureRecognizer();
		tap.Tapped += (_, _) => SetReply(message);
		reply.GestureRecognizers.Add(tap);
		// The reply label is hidden from screen readers, so replying goes through the message's
		// action menu, not the label.
		AutomationProperties.SetIsInAccessibleTree(reply, false);
		var row = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(43), new ColumnDefinition(GridLength.Star) },
			RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
		};
		var overlay = new Grid();
		overlay.Add(body);
		overlay.Add(open);
		row.Add(overlay);
		// The overlay spans both columns of row 0; the reply label sits in row 1, column 1,
		// indented by the fixed 43-unit first column.
		Grid.SetColumnSpan(overlay, 2);
		row.Add(reply, 1, 1);
		// A later row for the same sequence overwrites this entry without disposing the earlier
		// one.
		_messageActions[message.Sequence] = (new ItemActions(open), open);
		return row;
	}

	/// <summary>
	/// An unknown sequence changes nothing; otherwise it drops the view, the fold state and the
	/// disposed action handle.
	/// </summary>
	void RemoveMessage(long sequence)
	{
		if (_messageViews.Remove(sequence, out var view))
			_messages.Remove(view);
		_messageFolds.Remove(sequence);
		if (_messageActions.Remove(sequence, out var actions))
			actions.Item1.Dispose();
	}

	View BuildPresencePill()
	{
		_presenceText = GameStyle.Label(ada.ctq.an(), 13, Alsatix.AccessibilityLab.Controls.CouncilVisual.Cream, bold: true);
		_presenceText.MaxLines = 1;
		_presenceText.LineBreakMode = LineBreakMode.TailTruncation;
		_presencePill = new Border
		{
			Content = _presenceText,
			Padding = new Thickness(12, 5),
			StrokeThickness = 0,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 14 },
			BackgroundColor = Color.FromArgb(ada.ctq.Ey()),
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Start,
			Margin = new Thickness(0, 4, 0, 0),
			MaximumWidthRequest = 320,
			InputTransparent = true,
			IsVisible = false,
		};
		// The pill is decorative: hidden, not hit-testable and kept out of the accessibility tree.
		AutomationProperties.SetExcludedWithChildren(_presencePill, true);
		return _presencePill;
	}

	void UpdatePresence(CouncilSnapshot? snapshot)
	{
		// A missing or truncated member list clears the baseline, so the next full list sets a new
		// one without announcing differences.
		if (snapshot == null || snapshot.MembersTruncated)
		{
			_presenceBefore = null;
			return;
		}

		var before = _presenceBefore;
		_presenceBefore = snapshot.Members.ToDictionary(m => m.PlayerId, m => m.Name);
		// The first snapshot only sets the baseline. Notices are also skipped while the page is
		// not visible or not in the foreground, though the baseline is still updated.
		if (before == null || !_visible || !_rewardForeground)
			return;
		var arrivals = snapshot.Members.Where(m => !before.ContainsKey(m.PlayerId)).Select(m => m.Name).ToArray();
		// Example: before {1:A, 2:B}, now {2, 3, 4} gives two arrivals, queued as one "entered
		// many (2)" notice, and one departure, queued as "A left".
		var departures = before.Where(x => !snapshot.Members.Any(m => m.PlayerId == x.Key)).Select(x => x.Value).ToArray();
		// Bursts are grouped, and only the three most recent pending notices are kept.
		if (arrivals.Length > 1) _presenceLines.Enqueue(L.LoungeAnnouncement_EnteredMany(arrivals.Length));
		else if (arrivals.Length == 1) _presenceLines.Enqueue(L.LoungeAnnouncement_Entered(arrivals[0]));
		if (departures.Length > 1) _presenceLines.Enqueue(L.LoungeAnnouncement_LeftMany(departures.Length));
		else if (departures.Length == 1) _presenceLines.Enqueue(L.LoungeAnnouncement_Left(departures[0]));
		while (_presenceLines.Count > PresenceQueueLimit) _presenceLines.Dequeue();
		// The display loop starts only if it is not already running; a running loop picks up the
		// new lines.
		if (!_presenceRunning && _presenceLines.Count > 0) _ = ShowPresenceLinesAsync();
	}

	void RefreshProgress()
	{
		var progress = _model.Snapshot?.Progress;
		// Without progress data, neither the bindings nor the status text are refreshed.
		if (progress == null)
			return;
		foreach (var bind in _progressBindings)
			bind(progress);
		if (_progressStatus != null)
			_progressStatus.Text = _model.Status;
	}
}
