/*
 * Shows a leaderboard: a period line, a card with the viewer's own rank, one tappable row per
 * player, and an empty-state message. The constructor builds the layout once, and Render refills
 * it from Model.Leaderboard each time it runs. Rows are created through Row, refreshed through
 * PlayerRow.Set, and opened through Open, which sends the viewer to their own profile or to
 * another player's public page.
 */
namespace Alsatix.AccessibilityLab.Pages;

using System.ComponentModel;
using Microsoft.Maui.Controls.Shapes;
using Alsatix.AccessibilityLab.Controls;
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Localization;

/// <summary>
/// The weekly leaderboard with the viewer's own rank.
/// </summary>
public sealed class LeaderboardPage : GrowthPage
{
    private readonly Label _period = GameStyle.Label(Fmt.List, 14, GameStyle.OnFelt, false);
    private readonly Label _own = GameStyle.Label(Fmt.List, 17, null, true);
    private readonly View _ownCard;
    private readonly GrowthList<GrowthLeaderboardEntry> _players;
    private readonly View _empty = GrowthVisual.EmptyState(L.Leaderboard_Empty);

    public LeaderboardPage()
        : base(L.Leaderboard_Title)
    {
        // Sets the model to include leaderboard data, so that Render has a Leaderboard to read.
        this.Model.IncludeLeaderboard = true;
        this.Body.Add(GrowthVisual.Header(L.Leaderboard_Heading, L.Leaderboard_Subtitle, UiAutomationIds.GrowthLeaderboardHeader));
        this._ownCard = GrowthVisual.Card(this._own, 16);
        // Stays hidden until Render has a board to show.
        this._ownCard.IsVisible = false;
        this.Body.Add(this._period);
        this.Body.Add(this._ownCard);
        // Rows are keyed by PlayerId in "N" format (32 hex digits, no hyphens). Row creates a view
        // for an entry, and the third argument pushes the entry into an existing PlayerRow.
        this._players = new(c => c.PlayerId.ToString("N"), Row, (row, c) => ((PlayerRow)row).Set(c))
        {
            Spacing = 8
        };
        this.Body.Add(this._players);
        this.Body.Add(this._empty);
        this._period.AutomationId = UiAutomationIds.GrowthLeaderboardPeriod;
        this._own.AutomationId = UiAutomationIds.GrowthOwnRank;
        ScreenReaderFocus.FocusIntent(this._period, 600);
    }

    protected override void Render()
    {
        GrowthLeaderboard? board = this.Model.Leaderboard;
        // A null board means nothing has loaded yet, so the period shows the Fmt.List placeholder.
        // Otherwise both bounds are moved to a fixed +03:00 offset and printed in the culture's
        // "g" short date-time format.
        this._period.Text = board is null
            ? Fmt.List
            : L.Leaderboard_Period(
                board.StartsAt.ToOffset(TimeSpan.FromHours(3)).ToString("g", UiText.Culture),
                board.EndsAt.ToOffset(TimeSpan.FromHours(3)).ToString("g", UiText.Culture));
        this._ownCard.IsVisible = board is not null;
        // There are three cases: a viewer entry shows rank and weekly XP, a board without a viewer
        // shows the no-XP text, and no board shows the placeholder.
        this._own.Text = board?.Viewer is { } viewer
            ? L.Leaderboard_OwnRank(viewer.Rank, viewer.WeeklyXp.ToString(Fmt.DecimalDefinition, UiText.Culture))
            : board is null ? Fmt.List : L.Leaderboard_NoOwnXp;
        this._players.Sync(board?.Entries ?? []);
        // The empty message needs a loaded board with zero entries, so it stays hidden while the
        // board is null.
        this._empty.IsVisible = board is not null && board.Entries.Count == 0;
    }

    private void Open(GrowthLeaderboardEntry player)
    {
        // If no player is signed in, the Guid? comparison is false and the public page opens.
        Page page = player.PlayerId == OnlineServices.Current.Player?.PlayerId
            ? new ProfilePage()
            : new PublicPlayerPage(player.PlayerId, player.DisplayName);
        this.Open(page);
    }

    private View Row(GrowthLeaderboardEntry entry) => new PlayerRow(entry.PlayerId, this.Open);

    private sealed class PlayerRow : ContentView
    {
        private readonly Label _rank = GameStyle.Label(Fmt.List, 22, bold: true);
        private readonly Label _name = GameStyle.Label(Fmt.List, 17, bold: true);
        private readonly Label _detail = GameStyle.Label(Fmt.List, 14, GameStyle.Muted);
        private readonly Image _avatar = new() { WidthRequest = 48, HeightRequest = 48, Aspect = Aspect.AspectFit };
        private readonly CardButton _card;
        private GrowthLeaderboardEntry? _player;

        public PlayerRow(Guid player, Action<GrowthLeaderboardEntry> open)
        {
            Grid row = new() { ColumnSpacing = 10 };
            row.ColumnDefinitions.Add(new(new GridLength(36)));
            row.ColumnDefinitions.Add(new(new GridLength(48)));
            row.ColumnDefinitions.Add(new(GridLength.Star));
            this._rank.VerticalTextAlignment = TextAlignment.Center;
            this._rank.HorizontalTextAlignment = TextAlignment.Center;
            row.Add(this._rank);
            row.Add(this._avatar, 1);
            row.Add(new VerticalStackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { this._name, this._detail } }, 2);
            // The automation id is Fmt.VisualName plus the "N" form of the player id. The tap
            // handler reads _player when clicked, so a tap before the first Set does nothing, and
            // later taps open whichever entry was set last.
            this._card = new(row, Fmt.VisualName + player.ToString("N"), () =>
            {
                if (this._player is { } current)
                {
                    open(current);
                }
            }, 12);
            this.Content = this._card;
        }

        public void Set(GrowthLeaderboardEntry c)
        {
            this._player = c;
            this._rank.Text = c.Rank.ToString(UiText.Culture);
            this._name.Text = c.DisplayName;
            this._detail.Text = L.Leaderboard_Detail(c.Level, c.WeeklyXp.ToString(Fmt.DecimalDefinition, UiText.Culture));
            this._avatar.Source = GrowthVisual.AvatarArt(c.AvatarId);
            // The screen-reader description joins rank, name and the detail text set just above,
            // using the localized list separator.
            this._card.Describe(string.Join(L.Common_ListSeparator,
            [
                L.Leaderboard_Rank(c.Rank),
                c.DisplayName,
                this._detail.Text
            ]));
            // Highlights the row only when it belongs to the signed-in player.
            this._card.SetHighlighted(c.PlayerId == OnlineServices.Current.Player?.PlayerId);
        }
    }
}
