/*
 * Turns each council snapshot into gift, entrance and reward effects, and builds the reply bar and
 * quoted-reply views for chat messages. ObserveGift records the highest gift sequence seen in
 * _lastGift. For gifts newer than that, it shakes the device, fans arrivals across the gift lane
 * and passes tier 2 gifts to ShowGift, which builds its banner once and starts an epoch-tagged
 * animation. ObserveMembership keeps the previous set of member ids, so the first snapshot shows
 * the player's own entrance once and later snapshots show the highest-level newcomer. A null
 * snapshot resets both flows, and governance with GiftEffects false hides the banners.
 */
namespace Alsatix.AccessibilityLab.Pages;

using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;
using Alsatix.Presentation;
using Alsatix.Presentation.Services;

public sealed partial class CouncilRoomPage : ContentPage
{
	void ObserveGift(CouncilSnapshot snapshot)
	{
		// A null snapshot stops every gift effect and leaves _lastGift as it is.
		if (snapshot is null)
		{
			StopGiftEffects();
			return;
		}
		var newest = snapshot.Messages.LastOrDefault(message => message.Kind == CouncilMessageKinds.Gift);
		var previous = _lastGift;
		// _lastGift advances even when effects are muted or the page is hidden, so gifts that
		// arrive then are never replayed later. For example, previous 7 and newest 12 give 12. A
		// first snapshot with no gifts gives 0, so any later gift above 0 counts as fresh.
		_lastGift = Math.Max(previous ?? 0, newest?.Sequence ?? 0);
		// Comparing with false means a null Governance or a null GiftEffects keeps effects on.
		if (snapshot.Governance?.GiftEffects == false)
		{
			if (_giftBanner is not null)
				_giftBanner.IsVisible = false;
			_giftArt.CancelAnimations();
			_sparkles?.Clear();
			_giftLane?.Wipe();
			return;
		}
		// A null previous marks the first snapshot, whose gifts are treated as history and only
		// recorded. Nothing plays unless the page is visible and rewards are in the foreground.
		if (previous is null || newest is null || newest.Sequence <= previous.Value || !_visible || !_rewardForeground)
			return;
		// Only gifts with an item count here. The shake lasts 320 if any of them reaches tier 2
		// for its quantity, otherwise 110.
		var fresh = snapshot.Messages.Where(message => message.Kind == CouncilMessageKinds.Gift && message.Item is not null && message.Sequence > previous).ToArray();
		if (fresh.Length > 0)
			HapticPreferences.Shake(fresh.Any(message => snapshot.Gifts.FirstOrDefault(gift => gift.Id == message.Item) is { } gift && Tier(gift, message.Quantity) == 2) ? 320 : 110);
		// Only one spectacle owns the stage, but every gift fans across the ribbon.
		foreach (var message in snapshot.Messages.Where(message => message.Kind == CouncilMessageKinds.Gift && message.Sequence > previous).OrderBy(message => message.Sequence))
		{
			if (message.Item is not { } item)
				continue;
			var arrival = Arrival(snapshot, message.PlayerId, message.Name, item, message.Target, message.Quantity);
			// A gift that Arrival cannot build is skipped without stopping the loop.
			if (arrival is null)
				continue;
			GiftLane().Show(arrival);
			// Each tier 2 message calls ShowGift, and each call raises _giftEpoch, so the last
			// tier 2 gift in sequence order holds the newest epoch.
			if (arrival.Tier == 2)
			{
				var gift = snapshot.Gifts.FirstOrDefault(candidate => candidate.Id == item);
				if (gift is not null)
					ShowGift(message.Name, gift, message.Quantity, message.Sequence);
			}
		}
	}

	void ShowGift(string sender, CouncilGift gift, long quantity, long seed)
	{
		if (_giftBanner is null)
		{
			// The banner is built on the first call and reused afterwards, with glow and art
			// stacked in a 150 by 150 frame.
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
			_giftBanner = Controls.CouncilVisual.PanelBorder(row, 18, 12);
			// The banner ignores input and is hidden from accessibility, so taps and screen
			// readers reach the page beneath it.
			_giftBanner.InputTransparent = true;
			_giftBanner.Background = Controls.GameStyle.Gradient(Controls.GameStyle.Teal, Controls.GameStyle.Gold);
			_giftBanner.HorizontalOptions = LayoutOptions.Fill;
			_giftBanner.VerticalOptions = LayoutOptions.Center;
			_giftBanner.Margin = new Thickness(16);
			_giftBanner.MaximumWidthRequest = 560;
			_giftBanner.ZIndex = 50;
			AutomationProperties.SetExcludedWithChildren(_giftBanner, true);
			_root.Add(_giftBanner);
		}
		// The epoch is raised before the animation starts, so this play is the newest one that
		// PlayGiftBannerAsync receives.
		var epoch = ++_giftEpoch;
		var tier = Tier(gift, quantity);
		_giftArt.CancelAnimations();
		_giftGlow.CancelAnimations();
		// While a sheet is open, the banner moves to the top with a 72 top margin instead of
		// sitting centred.
		_giftBanner.VerticalOptions = _sheet is null ? LayoutOptions.Center : LayoutOptions.Start;
		_giftBanner.Margin = _sheet is null ? new Thickness(16) : new Thickness(16, 72, 16, 16);
		_giftArt.Source = gift.Asset + ".svg";
		_giftText.Text = $"{sender} sent {gift.Name} x{quantity}";
		// The task is discarded on purpose, so ShowGift returns without waiting for the animation.
		_ = PlayGiftBannerAsync(epoch, tier, seed);
	}

	void ObserveMembership(CouncilSnapshot snapshot)
	{
		if (snapshot is null)
		{
			// Clearing the set makes the next snapshot look like a first one. _ownEntranceShown
			// stays true, so the own entrance is not shown again.
			_previousClubMembers = null;
			_entryArt.CancelAnimations();
			// Raising _entryEpoch leaves any entry animation started earlier holding an older
			// epoch.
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
		// The baseline is updated before the visibility checks, so members who join while the page
		// is hidden are never announced later.
		_previousClubMembers = snapshot.Members.Select(member => member.PlayerId).ToHashSet();
		if (!_visible || !_rewardForeground || snapshot.Governance?.GiftEffects == false)
			return;
		// The first snapshot after a reset looks for the player's own member, and only the first
		// such snapshot does.
		var own = previous is null;
		if (own && _ownEntranceShown)
			return;
		if (own)
			_ownEntranceShown = true;
		// On the first snapshot only the own member qualifies; later, only other players missing
		// from the previous set do. The highest club level wins, and a null club counts as 0, so
		// newcomers at levels 12 and 25 yield the level 25 one.
		var arrival = snapshot.Members.Where(member => previous is null ? Mine(member) : !Mine(member) && !previous.Contains(member.PlayerId)).OrderByDescending(member => member.Club?.Level ?? 0).FirstOrDefault();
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
			_entryBanner = Controls.CouncilVisual.PanelBorder(_entrySweep, 20, 6);
			_entryBanner.Padding = new Thickness(8, 4, 14, 4);
			_entryBanner.InputTransparent = true;
			_entryBanner.VerticalOptions = LayoutOptions.Start;
			_entryBanner.HorizontalOptions = LayoutOptions.Center;
			_entryBanner.Margin = new Thickness(16, 64, 16, 0);
			_entryBanner.MaximumWidthRequest = 380;
			_entryBanner.ZIndex = 50;
			AutomationProperties.SetExcludedWithChildren(_entryBanner, true);
		}
		// The banner is added to _root again if it is no longer there.
		if (!_root.Contains(_entryBanner))
			_root.Add(_entryBanner);
		// Cosmetics are looked up in the catalog and catalog matches sort first, so the first
		// match is used. Style is null when the list is empty or nothing matches.
		var style = (arrival.Cosmetics ?? []).Select(CosmeticCatalog.Find).OrderByDescending(item => item is not null).FirstOrDefault();
		_entryArt.IsVisible = style is not null;
		_entryArt.Source = style is null ? null : "https://assets.example/gameassets/" + style.Id + ".svg";
		// Without a style, the text names the club tier: level 30 and up is royal, 20 to 29 is
		// advanced and anything lower is special.
		_entryText.Text = style is null ? L.LoungeEntrance_Club(arrival.Name, arrival.Club.Level >= 30 ? L.LoungeEntrance_Royal : arrival.Club.Level >= 20 ? L.LoungeEntrance_Advanced : L.LoungeEntrance_Special, arrival.Club.Level) : $"{arrival.Name} entered {GrowthCatalogText.Title(style.Id, style.Title)}";
		var accent = style is null ? Microsoft.Maui.Graphics.Color.FromArgb("#F5B942") : Microsoft.Maui.Graphics.Color.FromArgb(style.Secondary);
		// The gradient runs from the accent to a copy with its luminosity capped at .16, both at
		// .94 alpha.
		_entryBanner.Background = new LinearGradientBrush { StartPoint = new Microsoft.Maui.Graphics.Point(0, 0), EndPoint = new Microsoft.Maui.Graphics.Point(.15, 1), GradientStops = { new GradientStop(accent.WithAlpha(.94f), 0), new GradientStop(accent.WithLuminosity(Math.Min(accent.GetLuminosity(), .16f)).WithAlpha(.94f), 1) } };
		var epoch = ++_entryEpoch;
		// Short, cheerful entrance for free-form room effects and the club level.
		var palette = style is null ? new Microsoft.Maui.Graphics.Color[] { Microsoft.Maui.Graphics.Color.FromArgb("#8F7AE3"), Microsoft.Maui.Graphics.Color.FromArgb("#F5B942"), Microsoft.Maui.Graphics.Color.FromArgb("#D96A2B") } : new Microsoft.Maui.Graphics.Color[] { Microsoft.Maui.Graphics.Color.FromArgb(style.Primary), Microsoft.Maui.Graphics.Color.FromArgb(style.Ink), Microsoft.Maui.Graphics.Color.FromArgb("#F5B942") };
		// The player id's hash is passed as the seed along with the entrance sound chosen from
		// style and club level.
		_ = PlayEntryBannerAsync(epoch, style, palette, arrival.PlayerId.GetHashCode(), GiftSoundCatalog.ForEntrance(style?.Id, arrival.Club?.Level ?? 0));
	}

	void ObserveRewards(CouncilResult? result, string formatted)
	{
		// Sound plays only for a win while visible and in the foreground, and the daily-reward
		// prefix selects the claim sound over the level sound.
		if (result?.Outcome == "win" && _visible && _rewardForeground)
			_rewardAudio.Play([new GameSoundStep(formatted.StartsWith(CouncilProgressCatalog.DailyRewardPrefix, StringComparison.Ordinal) ? GameSound.RewardClaim : GameSound.RewardLevel, 900, 1)]);
	}

	View CreateReplyBar()
	{
		var accent = new BoxView { Color = GameStyle.Gold, CornerRadius = 2, WidthRequest = 3 };
		AutomationProperties.SetIsInAccessibleTree(accent, false);
		_replyText.HorizontalTextAlignment = TextAlignment.Start;
		_replyText.MaxLines = 2;
		_replyText.LineBreakMode = LineBreakMode.TailTruncation;
		_replyText.VerticalTextAlignment = TextAlignment.Center;
		// The close button clears the reply through SetReply(null) and finishes at once.
		var close = Controls.CouncilVisual.Button("✕", L.Chat_CancelReply, () => { SetReply(null); return Task.CompletedTask; });
		close.Padding = 14;
		_replyBar.Add(accent);
		_replyBar.Add(_replyText, 1);
		_replyBar.Add(close, 2);
		return _replyBar;
	}

	void SetReply(CouncilMessage? message)
	{
		// A null message hides the bar and empties its text.
		_replyingTo = message;
		_replyBar.IsVisible = message is not null;
		_replyText.Text = message is null ? "" : L.Chat_Reply(message.Name, Excerpt(message.Text));
		if (message is null)
			return;
		// Setting a reply moves focus to the compose box and announces the reply text to screen
		// readers.
		_compose.Focus();
		SemanticScreenReader.Default.Announce(_replyText.Text);
	}

	static string Excerpt(string text)
	{
		// Line breaks become spaces first, so the excerpt reads as a single run of text.
		var clean = text.ReplaceLineEndings(" ").Trim();
		// Text longer than QuoteLength is cut to that length, trailing spaces are trimmed and an
		// ellipsis is added; shorter text is returned whole.
		return clean.Length <= CouncilCatalog.QuoteLength ? clean : clean[..CouncilCatalog.QuoteLength].TrimEnd() + "…";
	}

	CouncilMessageQuote? VisibleReply(CouncilMessage message)
	{
		var quote = message.Reply;
		// A quote from a blocked peer is treated as absent, so both the rendered text and the
		// quote view drop it.
		return quote is not null && !_blockedPeers.Contains(quote.PlayerId) ? quote : null;
	}

	string RenderedText(CouncilMessage message)
	{
		var quote = VisibleReply(message);
		// With a visible quote, the text is wrapped in the reply format under the quoted author's
		// name.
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
		// Tapping the quote jumps to the quoted message's sequence without waiting.
		tap.Tapped += (_, _) => _ = JumpToMessageAsync(quote.Sequence);
		body.GestureRecognizers.Add(tap);
		AutomationProperties.SetIsInAccessibleTree(body, false);
		return body;
	}

	/// <summary>
	/// False whenever the snapshot, its activities or their kinds are null.
	/// </summary>
	bool ShareOffered => _model.Snapshot?.Activities?.SupportedKinds?.Contains("share") ?? false;

	bool VoicePressRecognized(CouncilSnapshot snapshot)
	{
		if (!snapshot.VoiceAvailable)
			return false;
		var self = snapshot.Members.FirstOrDefault(Mine);
		// Voice needs an own member with a seat that is unmuted in both ways, within LockedSeats
		// and not locked. With 8 locked-seat entries, seat 8 returns false.
		return self is not null && self.Seat is int seat && !self.Muted && !self.VoiceMuted && seat < snapshot.LockedSeats.Length && !snapshot.LockedSeats[seat];
	}
}
