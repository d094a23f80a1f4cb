/*
 * Shows the current tournament champion as a gold-to-red banner and opens that tournament's
 * details page when tapped. The champion comes from TournamentNotificationSession.Champion.
 * ApplyChampion re-reads it on load and on each BadgeChanged event, and the banner subscribes only
 * while loaded. A transparent button covers the trophy and text, and screen readers hear only that
 * button.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Alsatix.AccessibilityLab.Services;
using Alsatix.AccessibilityLab.Pages;
using Alsatix.Localization;
using System;

namespace Alsatix.AccessibilityLab.Controls;

internal sealed class TournamentChampionBanner : ContentView
{
    private readonly Button _open;
    /// <summary>
    /// Tournament id from the last ApplyChampion; null when there is no champion, which makes
    /// OpenAsync do nothing.
    /// </summary>
    private Guid? _tournament;
    private readonly Label _text = new()
    {
        FontSize = 15,
        FontFamily = GameStyle.Fonts.Text,
        TextColor = GameStyle.Ink,
        LineBreakMode = LineBreakMode.WordWrap,
        VerticalTextAlignment = TextAlignment.Center,
    };

    public TournamentChampionBanner()
    {
        var icon = new Microsoft.Maui.Controls.Image
        {
            Source = "trophy.png",
            WidthRequest = 34,
            HeightRequest = 34,
            VerticalOptions = LayoutOptions.Center,
        };
        // The icon and text are left out of the accessibility tree because the overlaid button
        // carries the same text as its description.
        AutomationProperties.SetIsInAccessibleTree(icon, false);
        AutomationProperties.SetIsInAccessibleTree(_text, false);
        var row = new Grid
        {
            ColumnSpacing = 10,
            ColumnDefinitions = { new ColumnDefinition(34), new ColumnDefinition(GridLength.Star) },
        };
        row.Add(icon);
        row.Add(_text, 1, 0);
        _open = GameStyle.Button(Alsatix.Localization.L.TournamentHonors_BannerAction, "TournamentChampionBanner", OpenAsync, false, false, false);
        // Transparent in both light and dark themes so the gradient border underneath stays
        // visible.
        _open.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        _open.BorderWidth = 0;
        _open.CornerRadius = 16;
        // Both children share the grid's single cell, so the button is drawn over the border and
        // takes taps across the whole banner.
        Content = new Grid
        {
            Children =
            {
                new Border
                {
                    Content = row,
                        Padding = new Thickness(12, 8), StrokeThickness = 0,
                    StrokeShape = new RoundRectangle { CornerRadius = 16 },
                        Background = GameStyle.Gradient(GameStyle.Gold, GameStyle.Danger),
                },
                _open,
            },
        };
        IsVisible = false;
        Loaded += OnBannerLoaded;
        Unloaded += OnBannerUnloaded;
    }

    private void ApplyChampion()
    {
        var champion = TournamentNotificationSession.Champion;
        // Set before the null check so losing the champion also clears the navigation target.
        _tournament = champion?.TournamentId;
        if (champion is null)
        {
            IsVisible = false;
            return;
        }
        var label = L.TournamentHonors_Banner(champion.PlayerName, champion.TournamentName);
        // The text and the button's description are written together, so they stay in step.
        if (_text.Text != label)
        {
            _text.Text = label;
            SemanticProperties.SetDescription(_open, label);
        }
        IsVisible = true;
    }

    /// <summary>
    /// Without a stored id or a current Shell, the tap is ignored.
    /// </summary>
    private async void OpenAsync()
    {
        if (_tournament is Guid id && Shell.Current is not null)
            await Shell.Current.Navigation.PushAsync(new TournamentDetailsPage(id));
    }

    private void OnBannerLoaded(object? sender, EventArgs e)
    {
        // Removing before adding leaves exactly one subscription even if Loaded fires twice
        // without Unloaded. The immediate call picks up a champion set while the banner was
        // detached.
        TournamentNotificationSession.BadgeChanged -= ApplyChampion;
        TournamentNotificationSession.BadgeChanged += ApplyChampion;
        ApplyChampion();
    }

    private void OnBannerUnloaded(object? sender, EventArgs e)
        => TournamentNotificationSession.BadgeChanged -= ApplyChampion;
}
