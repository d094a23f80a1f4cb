/*
 * Builds a card with a header row (art, level heading and XP count), a gold progress track, a
 * next-title line, an optional XP-boost row and optional actions supplied by the caller. The
 * constructor only lays these parts out. Update fills every text and the track from a ProgressView
 * and shows or hides the card and the boost row.
 */
using Microsoft.Maui.Controls.Shapes;
using L = Alsatix.Localization.L;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Shows the player's level, the progress bar toward the next level, the XP count,
/// the next title and any active XP boost.</summary>
public sealed class LevelProgressCard : ContentView
{
    private readonly View _boostRow;
    private readonly Label _level = GameStyle.Label(string.Empty, 20, bold: true);
    private readonly Label _xp = GameStyle.Label(string.Empty, 13, GameStyle.Muted, false);
    private readonly Label _next = GameStyle.Label(string.Empty, 13, GameStyle.Muted, false);
    private readonly Label _boost = GameStyle.Label(string.Empty, 13, bold: true);
    private readonly GrowthTrack _track = new(true, 12);

    /// <summary>Optional actions are added below the card's content.</summary>
    public LevelProgressCard(View? actions = null)
    {
        // Making the level label a level-2 heading lets screen-reader users navigate to the card
        // by headings.
        SemanticProperties.SetHeadingLevel(_level, SemanticHeadingLevel.Level2);
        _xp.HorizontalTextAlignment = TextAlignment.End;
        _xp.VerticalTextAlignment = TextAlignment.End;
        // The header has three columns: a fixed 46-wide art cell, the level text taking the
        // remaining space, and the XP count sized to its text at the right edge.
        var header = new Grid { ColumnSpacing = 10, ColumnDefinitions = { new(new GridLength(46)), new(GridLength.Star), new(GridLength.Auto) } };
        header.Add(GrowthVisual.Art("pixel_growth.png", 46));
        _level.VerticalOptions = LayoutOptions.Center;
        header.Add(_level, 1, 0);
        header.Add(_xp, 2, 0);
        _boost.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb(GameTheme.GoldInkHex), GameStyle.Gold);
        var boostRow = new Grid
        {
            ColumnSpacing = 6,
            ColumnDefinitions = { new(new GridLength(24)), new(GridLength.Star) }
        };
        boostRow.Add(GrowthVisual.Art("pixel_xp_boost.png", 24));
        _boost.VerticalOptions = LayoutOptions.Center;
        boostRow.Add(_boost, 1, 0);
        _boostRow = new Border
        {
            Content = boostRow,
            Padding = new Thickness(8, 6),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 12 }
        };
        _boostRow.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb(GameTheme.GoldTintHex), Color.FromArgb(GameTheme.GoldSoftHex));
        var body = new VerticalStackLayout { Spacing = 8, Children = { header, _track, _next, _boostRow } };
        if (actions is not null)
        {
            body.Add(actions);
        }

        Content = GrowthVisual.Card(body, 14);
    }

    /// <summary>Refreshes the card, including the next-title line; hides it when there is no progress.</summary>
    public void Update(ProgressView? progress, XpBoostView? boost)
    {
        // A null progress hides the whole card and leaves every label as it was.
        IsVisible = progress is not null;
        if (progress is null)
        {
            return;
        }
        // A NextLevelXp of zero marks the top level, so the card shows the maximum text and a full
        // bar instead of dividing by zero. Otherwise, 30 of 120 XP fills a quarter of the track.
        var max = progress.NextLevelXp == 0;
        _level.Text = L.Profile_Header_Level(GrowthVisual.FormatWhole(progress.Level));
        _xp.Text = max ? L.Growth_Controls_Maximum : L.Growth_Controls_Progress(GrowthVisual.FormatWhole(progress.LevelXp), GrowthVisual.FormatWhole(progress.NextLevelXp));
        _track.Progress = max ? 1 : (double)progress.LevelXp / progress.NextLevelXp;
        _next.Text = GrowthProgressText.NextTitleBrief(progress.Level);
        // With no boost, the row is hidden and its previous text is kept.
        _boostRow.IsVisible = boost is not null;
        if (boost is not null)
        {
            _boost.Text = GrowthProgressText.Boost(boost);
        }
    }
}
