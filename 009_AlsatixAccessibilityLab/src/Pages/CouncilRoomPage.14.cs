namespace Alsatix.AccessibilityLab.Pages;

using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation.Services;

public sealed partial class CouncilRoomPage : ContentPage
{
	void ObserveGift(CouncilSnapshot snapshot)
	{
		if (snapshot is null)
		{
			ResetGiftEffects();
			return;
		}
		var newest = snapshot.Messages.LastOrDefault(message => message.Gift is not null);
		var previous = _lastGift;
		_lastGift = Math.Max(previous ?? 0, newest?.Sequence ?? 0);
		if (snapshot.Governance?.GiftEffects == false)
		{
			if (_giftBanner is not null)
				_giftBanner.IsVisible = false;
			_giftArt.CancelAnimations();
			_sparkles?.Clear();
			_giftLane?.Clear();
			return;
		}
		if (previous is null || newest is null || newest.Sequence <= previous.Value || !_visible || !_rewardForeground)
			return;
		var fresh = snapshot.Messages.Where(message => message.Gift is not null && message.Item is not null && message.Sequence > previous).ToArray();
		if (fresh.Length > 0)
			HapticPreferences.Shake(fresh.Any(message => message.Item!.Tier == 2) ? 320 : 110);
		// Only one spectacle owns the stage, but every gift fans across the ribbon.
		foreach (var message in snapshot.Messages.Where(message => message.Gift is not null && message.Sequence > previous).OrderBy(message => message.Sequence))
		{
			if (message.Item is not { } item)
				continue;
			var arrival = GiftArrival(snapshot, message.PlayerId, message.Name, item, message.Target, message.Quantity);
			if (arrival is null)
				continue;
			EnsureGiftLane().Launch(arrival);
			if (arrival.Tier == 2)
			{
				var gift = snapshot.Gifts.FirstOrDefault(candidate => candidate.Id == item.GiftId);
				if (gift is not null)
					ShowGift(message.Name, gift, message.Quantity, message.Sequence);
			}
		}
	}

	void ShowGift(string sender, CouncilGift gift, long quantity, long seed)
	{
		if (_giftBanner is null)
		{
			var artFrame = new Grid { WidthRequest = 150, HeightRequest = 150 };
			artFrame.Add(_giftGlow);
			artFrame.Add(_giftArt);
			_giftArt.HorizontalOptions = _giftArt.VerticalOptions = LayoutOptions.Center;
			var row = new Grid { ColumnSpacing = 10 };
			row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
			row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			row.Add(artFrame);
			row.Add(_giftText, 1);
			_giftText.VerticalOptions = LayoutOptions.Center;
			_giftBanner = Controls.CouncilVisual.Card(row, 18, 12);
			_giftBanner.InputTransparent = true;
			_giftBanner.Background = Controls.GameStyle.Gradient(Controls.GameStyle.Cyan, Controls.GameStyle.Gold);
			_giftBanner.HorizontalOptions = LayoutOptions.Fill;
			_giftBanner.VerticalOptions = LayoutOptions.Center;
			_giftBanner.Margin = new Thickness(16);
			_giftBanner.MaximumWidthRequest = 560;
			_giftBanner.ZIndex = 50;
			AutomationProperties.SetExcludedWithChildren(_giftBanner, true);
			_root.Add(_giftBanner);
		}
		var epoch = ++_giftEpoch;
		var tier = GiftTier(gift, quantity);
		_giftArt.CancelAnimations();
		_giftGlow.CancelAnimations();
		_giftBanner.VerticalOptions = _sheet is null ? LayoutOptions.Center : LayoutOptions.Start;
		_giftBanner.Margin = _sheet is null ? new Thickness(16) : new Thickness(16, 72, 16, 16);
		_giftArt.Source = gift.Asset + ".svg";
		_giftText.Text = $"{sender} sent {gift.Name} x{quantity}";
		_ = AnimateGift(epoch, tier, seed);
	}

	// Tier chooses minimal motion, confetti, or a short full-screen spectacle.
	async Task AnimateGift(int epoch, int tier, long seed)
	{
		if (_giftBanner is null || epoch != _giftEpoch || !_visible || _giftBanner.Parent is null)
			return;
		var compact = tier == 0;
		var louder = tier >= 2;
		var scale = compact ? 1.06 : louder ? 1.2 : 1.12;
		_giftArt.RotationY = 0;
		_giftArt.RotationX = 0;
		_giftArt.Rotation = 0;
		_giftArt.Scale = 1;
		_giftGlow.Scale = 0.86;
		_giftGlow.Opacity = 0;
		_giftBanner.Scale = compact ? 0.78 : louder ? 0.58 : 0.7;
		_giftBanner.Opacity = 0;
		await Task.WhenAll(_giftBanner.FadeToAsync(1, compact ? 140u : 220u), _giftBanner.ScaleToAsync(scale, compact ? 150u : 300u, Easing.CubicOut));
		var glow = _giftGlow.FadeToAsync(louder ? 0.48 : compact ? 0.24 : 0.34, louder ? 420u : 320u);
		if (compact)
		{
			// Small and first-time gifts stay calm: a small bounce, no flying spectacle.
			await _giftArt.RelAnimate("gift-burst", progress => _giftArt.Scale = 1 + Math.Sin(progress * Math.PI) * 0.1, length: 360);
			await glow;
		}
		else if (tier == 1)
		{
			// Mid-range gifts: a quick turn and a short sparkle shower.
			_ = (_sparkles?.BurstAsync(14L, longer: true));
			var spin = _giftArt.RelRotateTo(360, 1100, Easing.CubicOut);
			var lift = _giftArt.RelAnimate("gift-lift", progress => _giftArt.Scale = 1.12 + Math.Sin(progress * Math.PI) * 0.12, length: 1100);
			await Task.WhenAll(spin, lift, glow);
		}
		else
		{
			// Legendary gifts: coin, card or watch flips into a long firework opening.
			var horizontal = seed % 2 == 0;
			_sparkles?.SetFireworkWarning(true);
			await _giftArt.RelAnimate("gift-flip-warn", progress => { if (horizontal) _giftArt.RotationY = Math.Sin(progress * Math.PI) * 18; else _giftArt.RotationX = Math.Sin(progress * Math.PI) * 18; }, length: 520, easing: Easing.CubicInOut);
			_ = (_sparkles?.FireworksAsync(seed, 2));
			var flip = _giftArt.RelRotateTo(horizontal ? 720 : 0, 1500, Easing.CubicOut);
			var flipY = _giftArt.RelRotateYTo(horizontal ? 0 : 720, 1500, Easing.CubicOut);
			var lift = _giftArt.RelAnimate("gift-lift", progress => _giftArt.Scale = 1.2 + Math.Sin(progress * Math.PI) * 0.18, length: 1500);
			await Task.WhenAll(flip, flipY, lift, glow);
		}
		if (epoch != _giftEpoch || _giftBanner.Parent is null)
			return;
		// Once the effect has been seen, stop spending animation on it.
		await Task.WhenAll(_giftArt.RelAnimate("gift-rest", _ => { }, length: compact ? 2400 : louder ? 4600 : 4200), _giftGlow.RelAnimate("gift-glow", _ => { }, length: compact ? 2400 : louder ? 4600 : 4200));
		_giftArt.CancelAnimations();
		_giftGlow.CancelAnimations();
		var ending = Task.WhenAll(_giftBanner.FadeToAsync(0, 180), _giftBanner.ScaleToAsync(0.92, 180));
		if (!compact)
			_ = _sparkles?.FadeAsync();
		await ending;
		if (epoch == _giftEpoch && _giftBanner is not null)
			_giftBanner.IsVisible = false;
	}

	void ObserveMembership(CouncilSnapshot snapshot)
	{
		if (snapshot is null)
		{
			_previousClubMembers = null;
			_entryArt.CancelAnimations();
			_entryEpoch++;
			if (_entryBanner is not null)
				_entryBanner.IsVisible = false;
			return;
		}
		// A muted room keeps the silhouette without the banner spectacle.
		if (snapshot.Governance?.GiftEffects == false)
		{
			_entryArt.CancelAnimations();
			if (_entryBanner is not null)
				_entryBanner.IsVisible = false;
		}
		var previous = _previousClubMembers;
		_previousClubMembers = snapshot.Members.Select(member => member.PlayerId).ToHashSet();
		if (!_visible || !_rewardForeground || snapshot.Governance?.GiftEffects == false)
			return;
		var own = previous is null;
		if (own && _ownEntranceShown)
			return;
		if (own)
			_ownEntranceShown = true;
		var arrival = snapshot.Members.Where(member => previous is null ? member.Self : !member.Self && !previous.Contains(member.PlayerId)).OrderByDescending(member => member.Club.Level).FirstOrDefault();
		if (arrival is null)
			return;
		if (_entryBanner is null)
		{
			_entryLight = new BoxView { WidthRequest = 90, InputTransparent = true, Opacity = 0, HorizontalOptions = LayoutOptions.Start, Background = new LinearGradientBrush { StartPoint = new Microsoft.Maui.Graphics.Point(0, 0), EndPoint = new Microsoft.Maui.Graphics.Point(1, 0), GradientStops = { new GradientStop(Colors.Transparent, 0), new GradientStop(Microsoft.Maui.Graphics.Color.FromArgb("#FFF1C2"), 0.5f), new GradientStop(Colors.Transparent, 1) } } };
			var row = new Grid { ColumnSpacing = 8 };
			row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
			row.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			row.Add(_entryArt);
			row.Add(_entryText, 1);
			_entryText.VerticalOptions = LayoutOptions.Center;
			_entrySweep = new Grid();
			_entrySweep.Add(row);
			_entrySweep.Add(_entryLight);
			_entryBanner = Controls.CouncilVisual.Card(_entrySweep, 20, 6);
			_entryBanner.Padding = new Thickness(8, 4, 14, 4);
			_entryBanner.InputTransparent = true;
			_entryBanner.VerticalOptions = LayoutOptions.Start;
			_entryBanner.HorizontalOptions = LayoutOptions.Center;
			_entryBanner.Margin = new Thickness(16, 64, 16, 0);
			_entryBanner.MaximumWidthRequest = 380;
			_entryBanner.ZIndex = 50;
			AutomationProperties.SetExcludedWithChildren(_entryBanner, true);
		}
		if (!_root.Contains(_entryBanner))
			_root.Add(_entryBanner);
		var style = (arrival.Cosmetics ?? []).Select(CosmeticCatalog.Find).OrderByDescending(item => item is not null).FirstOrDefault();
		_entryArt.IsVisible = style is not null;
		_entryArt.Source = style is null ? null : "https://assets.example/gameassets/" + style.Id + ".svg";
		_entryText.Text = style is null ? L.LoungeEntrance_Club(arrival.Name, arrival.Club.Level >= 30 ? L.LoungeEntrance_Royal : arrival.Club.Level >= 20 ? L.LoungeEntrance_Advanced : L.LoungeEntrance_Special, arrival.Club.Level) : $"{arrival.Name} entered {GrowthCatalogText.Title(style.Id, style.Title)}";
		var accent = style is null ? Microsoft.Maui.Graphics.Color.FromArgb("#F5B942") : Microsoft.Maui.Graphics.Color.FromArgb(style.Secondary);
		_entryBanner.Background = new LinearGradientBrush { StartPoint = new Microsoft.Maui.Graphics.Point(0, 0), EndPoint = new Microsoft.Maui.Graphics.Point(.15, 1), GradientStops = { new GradientStop(accent.WithAlpha(.94f), 0), new GradientStop(accent.WithLuminosity(Math.Min(accent.GetLuminosity(), .16f)).WithAlpha(.94f), 1) } };
		var epoch = ++_entryEpoch;
		// Short, cheerful entrance for free-form room effects and the club level.
		var palette = style is null ? new Microsoft.Maui.Graphics.Color[] { Microsoft.Maui.Graphics.Color.FromArgb("#8F7AE3"), Microsoft.Maui.Graphics.Color.FromArgb("#F5B942"), Microsoft.Maui.Graphics.Color.FromArgb("#D96A2B") } : new Microsoft.Maui.Graphics.Color[] { Microsoft.Maui.Graphics.Color.FromArgb(style.Primary), Microsoft.Maui.Graphics.Color.FromArgb(style.Ink), Microsoft.Maui.Graphics.Color.FromArgb("#F5B942") };
		_ = AnimateEntry(epoch, style, palette, arrival.PlayerId.GetHashCode(), GiftSoundCatalog.ForEntrance(style?.Id, arrival.Club?.Level ?? 0));
	}

	async Task AnimateEntry(int epoch, CosmeticStyle? style, Microsoft.Maui.Graphics.Color[] palette, int seed, GameSound? sound)
	{
		if (_entryBanner is null || epoch != _entryEpoch || !_visible)
			return;
		_entryArt.RotationY = _entryArt.RotationX = _entryArt.Rotation = 0;
		_entryBanner.Scale = .68;
		_entryBanner.Opacity = 0;
		await _entryBanner.FadeToAsync(1, 220);
		await Task.WhenAll(_entryBanner.RelRotateTo(0, 380), _entryBanner.RelScaleTo(1.16, 430));
		if (_sparkles is not null)
		{
			// First-entry and milestone effects lean on the token colours so each reads unique.
			if (style is null || style.Id.Contains("debut", StringComparison.Ordinal) || style.Id.Contains("arrival", StringComparison.Ordinal))
				_ = _sparkles.ConfettiAsync([Microsoft.Maui.Graphics.Color.FromArgb("#F5B942"), Microsoft.Maui.Graphics.Color.FromArgb("#E85D8E"), Microsoft.Maui.Graphics.Color.FromArgb("#FFF1C2")], seed, 32);
			else
				await _sparkles.BurstAsync(40, palette);
		}
		var sweep = _entrySweep is null ? Task.CompletedTask : Task.WhenAll(_entrySweep.RelScaleXTo(.95, 520, Easing.CubicInOut), _entrySweep.RelScaleYTo(1.04, 520, Easing.CubicInOut), _entryLight?.RelFadeTo(.8, 120) ?? Task.CompletedTask);
		var sweepDone = (Task)await Task.WhenAny(sweep, Task.Delay(560));
		if (sweepDone != sweep)
			_entrySweep?.CancelAnimations();
		if (epoch != _entryEpoch || _entryBanner.Parent is null)
			return;
		if (sound is not null || style is not null)
			_rewardAudio.Play([new GameSoundStep(sound ?? GameSound.RareDing, 900, 1)]);
		await Task.WhenAll(_entryArt.RelAnimate("entry-rest", _ => { }, length: 2600), _entryBanner.RelAnimate("entry-rest", _ => { }, length: 2600));
		_entryArt.CancelAnimations();
		await _entryBanner.FadeToAsync(0, 180);
		if (epoch == _entryEpoch && _entryBanner is not null)
			_entryBanner.IsVisible = false;
	}

	void ObserveRewards(CouncilResult? result, string formatted)
	{
		if (result?.Outcome == "win" && _visible && _rewardForeground)
			_rewardAudio.Play([new GameSoundStep(formatted.StartsWith(L.RewardStatus_Coins, StringComparison.Ordinal) ? GameSound.Coins : GameSound.RareDing, 900, 1)]);
	}

	View CreateReplyBar()
	{
		var accent = new BoxView { Color = GameStyle.Gold, CornerRadius = 2, WidthRequest = 3 };
		AutomationProperties.SetIsInAccessibleTree(accent, false);
		_replyText.HorizontalTextAlignment = TextAlignment.Start;
		_replyText.MaxLines = 2;
		_replyText.LineBreakMode = LineBreakMode.TailTruncation;
		_replyText.VerticalTextAlignment = TextAlignment.Center;
		var close = Controls.CouncilVisual.Action("✕", L.Chat_CancelReply, GameStyle.ActedGreen, ClearReply, 48);
		close.Padding = 14;
		_replyBar.Add(accent);
		_replyBar.Add(_replyText, 1);
		_replyBar.Add(close, 2);
		return _replyBar;
	}

	void SetReply(CouncilMessage? message)
	{
		_replyingTo = message;
		_replyBar.IsVisible = message is not null;
		_replyText.Text = message is null ? "" : L.Chat_Reply(message.Name, Excerpt(message.Text));
		if (message is null)
			return;
		SetMenu(false);
		_compose.Focus();
		SemanticScreenReader.Default.Announce(_replyText.Text);
	}

	static string Excerpt(string text)
	{
		var clean = text.ReplaceLineEndings(" ").Trim();
		return clean.Length <= 140 ? clean : clean[..140].TrimEnd() + "…";
	}

	CouncilMessageQuote? VisibleReply(CouncilMessage message)
	{
		var quote = message.Reply;
		return quote is not null && !_blockedPeers.Contains(quote.PlayerId) ? quote : null;
	}

	string RenderedText(CouncilMessage message)
	{
		var quote = VisibleReply(message);
		return quote is null ? message.Text : L.Chat_Reply(quote.Name, message.Text);
	}

	View? RenderQuote(CouncilMessage message)
	{
		var quote = VisibleReply(message);
		if (quote is null)
			return null;
		var name = GameStyle.Label(quote.Name, 13, GameStyle.Gold, true);
		name.MaxLines = 1;
		name.LineBreakMode = LineBreakMode.TailTruncation;
		var text = GameStyle.Label(Excerpt(quote.Text), 13, Microsoft.Maui.Graphics.Color.FromArgb("#C8C4DC"));
		text.MaxLines = 2;
		text.LineBreakMode = LineBreakMode.TailTruncation;
		var content = new VerticalStackLayout { Spacing = 1, Children = { name, text } };
		var body = new Border
		{
			Content = content,
			Padding = new Thickness(8, 4),
			StrokeThickness = 0,
			StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 8 },
			BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("#2E2A4A"),
			HorizontalOptions = LayoutOptions.Start
		};
		var tap = new TapGestureRecognizer();
		tap.Tapped += (_, _) => _ = PulseQuote(quote.Sequence);
		body.GestureRecognizers.Add(tap);
		AutomationProperties.SetIsInAccessibleTree(body, false);
		return body;
	}

	bool ShareOffered => _model.Snapshot?.Activities?.SupportedKinds?.Contains("share") ?? false;

	bool VoicePressRecognized(CouncilSnapshot snapshot)
	{
		if (!snapshot.VoiceAvailable)
			return false;
		var self = snapshot.Members.FirstOrDefault(member => member.Self);
		return self is not null && self.Seat is int seat && !self.Muted && !self.VoiceMuted && seat < snapshot.LockedSeats.Length && !snapshot.LockedSeats[seat];
	}
}
