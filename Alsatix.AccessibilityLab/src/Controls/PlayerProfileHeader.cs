/*
 * Builds a MAUI card that shows a player's profile. It has an optional wallpaper, an avatar with a
 * frame, a name on a styled card, tournament and rocket awards, level, country and gender chips, a
 * public number with a copy button, a bio and featured badges. The constructor builds the view
 * tree once and then calls Update(null), which hides the card until a profile arrives. Update
 * fills every element from a PlayerProfileView and keeps it in _profile, which Copy reads when the
 * button is pressed. Several elements get screen-reader descriptions that differ from their
 * visible text.
 */
using Alsatix.Localization;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using System.Linq;
using static Alsatix.Localization.L;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

namespace Alsatix.AccessibilityLab.Controls;

/// <summary>Accessible full profile card.</summary>
public sealed class PlayerProfileHeader : ContentView
{
    /// <summary>
    /// Visibility is fixed by the constructor's allowCopy; Update only toggles IsEnabled.
    /// </summary>
    readonly Button _copy;
    /// <summary>
    /// Shown only when the profile's cosmetics include a wallpaper item.
    /// </summary>
    private readonly Image _wall = new() { HeightRequest = 145, Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Fill };
    private readonly Image _avatar = Pages.GrowthVisual.Art(AvatarCatalog.DefaultArt, 100);
    private readonly Image _frame = Pages.GrowthVisual.Art(AlsatixAssets.Growth.ProfileFrameArt, 112);
    /// <summary>
    /// Update replaces this card's background and stroke from the name-colour cosmetic.
    /// </summary>
    private readonly Border _identityCard = new() { Padding = 12, StrokeThickness = 0,
        StrokeShape = new RoundRectangle { CornerRadius = 18 } };
    private readonly Label _name = Pages.GrowthVisual.Text(AppText.Empty, 24, null, true);
    private readonly Image _rocketCard = Pages.GrowthVisual.Art(GrowthArt.RocketCard, 200);
    private readonly Label _rocketTitle = Pages.GrowthVisual.Text(AppText.Empty, 17, GameStyle.Gold);
    private readonly Label _title = Pages.GrowthVisual.Text(AppText.Empty, 17, null, true);
    private readonly Label _tournament = Pages.GrowthVisual.Text(AppText.Empty, 17, GameStyle.Gold, true);
    private readonly Label _level = Pages.GrowthVisual.Text(AppText.Empty, 16);
    private readonly Label _country = Pages.GrowthVisual.Text(AppText.Empty, 15, GameStyle.Muted);
    private readonly Label _gender = Pages.GrowthVisual.Text(AppText.Empty, 15, GameStyle.Muted);
    private readonly Label _bio = Pages.GrowthVisual.Text(AppText.Empty, 15, GameStyle.Muted);
    private readonly Label _number = Pages.GrowthVisual.Text(AppText.Empty, 15, GameStyle.Muted);
    private readonly Label _featured = Pages.GrowthVisual.Text(AppText.Empty, 16);
    /// <summary>
    /// Kept as fields so Update can hide the whole row or chip, not just the label inside it.
    /// </summary>
    readonly View _numberRow;
    readonly Border _countryChip;
    readonly Border _genderChip;
    /// <summary>
    /// The profile last passed to Update, or null; Copy reads it.
    /// </summary>
    PlayerProfileView? _profile;

    public PlayerProfileHeader(bool allowCopy = true)
    {
        _rocketCard.HeightRequest = 85;
        var layout = new VerticalStackLayout { Spacing = 7 };
        // The wallpaper is decorative, so screen readers skip it.
        AutomationProperties.SetIsInAccessibleTree(_wall, false);
        layout.Add(_wall);
        // Avatar and frame share one grid cell, so the frame, added second, draws over the avatar.
        var avatar = new Grid { HeightRequest = 112, WidthRequest = 112,
            HorizontalOptions = LayoutOptions.Center };
        avatar.Add(_avatar);
        avatar.Add(_frame);
        var identity = new VerticalStackLayout { Spacing = 8 };
        identity.Add(avatar);
        identity.Add(_name);
        _identityCard.Content = identity;
        layout.Add(_identityCard);
        layout.Add(_title);
        layout.Add(_tournament);
        layout.Add(_rocketTitle);
        layout.Add(_rocketCard);
        var chips = new FlexLayout { Direction = FlexDirection.Row, Wrap = FlexWrap.Wrap,
            JustifyContent = FlexJustify.Center, AlignItems = FlexAlignItems.Center };
        // Only the country and gender chips can be hidden; the level chip is always in the layout.
        _countryChip = Chip(_country);
        _genderChip = Chip(_gender);
        chips.Children.Add(Chip(_level));
        chips.Children.Add(_countryChip);
        chips.Children.Add(_genderChip);
        layout.Add(chips);
        // Keeps the digits of the player number in order under right-to-left cultures.
        _number.FlowDirection = FlowDirection.LeftToRight;
        _copy = GameStyle.Button(Profile_Header_Copy, GrowthArt.Id, Copy); _copy.IsVisible = allowCopy;
        var numberRow = new FlexLayout { Direction = FlexDirection.Row, Wrap = FlexWrap.Wrap,
            JustifyContent = FlexJustify.Center, AlignItems = FlexAlignItems.Center };
        _number.Margin = _copy.Margin = new Thickness(8, 4);
        numberRow.Children.Add(_number);
        numberRow.Children.Add(_copy ); _numberRow = numberRow;
        layout.Add( numberRow );
        layout.Add(_bio );layout.Add(_featured);
        _gender.AutomationId = "Profile.Gender";
        Content = Pages.GrowthVisual.Card(layout, 16);
        // Starts hidden with copy disabled until a real profile is supplied.
        Update(null);
    }

    /// <summary>
    /// Overrides the font size, font family and colour that GrowthVisual.Text gave the label, then
    /// wraps it in a rounded mint pill.
    /// </summary>
    private static Border Chip(Label label)
    {
        label.FontSize = 15;
        label.FontFamily = GameStyle.Fonts.Text;
        GameStyle.BindColor( label, Label.TextColorProperty, GameStyle.Ink );
        var chip = new Border { Content = label, Padding = new Thickness(12, 5),
            Margin = new Thickness(4, 3), StrokeThickness = 0 };
        chip.StrokeShape = new RoundRectangle { CornerRadius = 14 };
        GameStyle.BindColor(chip, BackgroundColorProperty, GameStyle.Mint);
        return chip;
    }

    public void Update(PlayerProfileView? profile)
    {
        _profile = profile;
        IsVisible = profile is not null;
        // Enabled only for a non-null profile whose PublicNumber is above zero.
        _copy.IsEnabled = profile is { PublicNumber: > 0 };
        // On null, the other elements keep the previous profile's content, but the whole header is
        // hidden.
        if (profile is null) return;
        // Finds the first cosmetic whose catalog entry is a wallpaper. Unknown ids that Find maps
        // to null fail the comparison and are skipped. If Cosmetics is null, catalog is null and
        // the wallpaper hides.
        var catalog = profile.Cosmetics?.Select(CosmeticCatalog.Find)
            .FirstOrDefault(style => style?.Category == GrowthArt.Wallpaper);
        _wall.IsVisible = catalog != null; _wall.Source = catalog == null ? null :
            AlsatixAssets.Growth.AssetPrefix + catalog.Id + AlsatixAssets.Growth.ArtExtension;
        _avatar.Source = Pages.GrowthVisual.AvatarArt(profile.AvatarId);
        _frame.IsVisible = !string.IsNullOrEmpty(profile.FrameId);
        if (_frame.IsVisible) _frame.Source = Pages.GrowthVisual.PurchaseArt(profile.FrameId!, GrowthArt.Gold);
        _name.Text = profile.DisplayName;
        // Uses the first award that is both selected and not yet expired.
        var tournament = profile.TournamentAwards?.FirstOrDefault(title => title.Selected &&
            title.ExpiresAt > DateTimeOffset.UtcNow);
        _tournament.Text = tournament?.Title; _tournament.IsVisible = tournament != null;
        SemanticProperties.SetDescription(_tournament, tournament is not null
            ? Profile_Header_Tournament(tournament.Title, tournament.ExpiresAt.ToLocalTime()) : AppText.Empty);
        var style = profile.Cosmetics?.Select(CosmeticCatalog.Find)
            .FirstOrDefault(candidate => candidate?.Category == GrowthArt.NameColor);
        _identityCard.Background = style is null ? Brush.Transparent : GameStyle.Gradient(style.Primary, style.Secondary);
        // No style or tier 1 gives no border, tier 2 a 2-px border, and tier 3 or more a gold one.
        // With a null style, style?.Tier >= 3 is false, so the stroke brush is pink but has zero
        // thickness.
        _identityCard.StrokeThickness = style?.Tier >= 2 ? 2 : 0;
        _identityCard.Stroke = new SolidColorBrush(Color.FromArgb(style?.Tier >= 3 ?
            GrowthArt.GoldColor : GrowthArt.PinkColor));
        // Without a style the name follows the theme Ink colour; a style uses its own Ink for both
        // light and dark themes.
        if (style is null) GameStyle.BindColor(_name, Label.TextColorProperty, GameStyle.Ink);
        else _name.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb(style.Ink), Color.FromArgb(style.Ink));
        _rocketTitle.Text = Profile_Header_RocketTitle;
        // Lifted comparisons are false when Rocket or the date is null, so a missing rocket hides
        // both elements.
        _rocketTitle.IsVisible = profile.Rocket?.TitleUntil > DateTimeOffset.UtcNow;
        _rocketCard.IsVisible = profile.Rocket?.CardUntil > DateTimeOffset.UtcNow;
        // The description is set whenever CardUntil has a value, even a past one; the card is
        // hidden then anyway.
        SemanticProperties.SetDescription(_rocketCard, profile.Rocket?.CardUntil is { } until
            ? Profile_Header_RocketCard(until.ToLocalTime()) : AppText.Empty);
        AutomationProperties.SetIsInAccessibleTree(_rocketCard, true);
        _title.Text = GrowthProgressText.LevelTitle(profile.LevelTitle);
        _title.IsVisible = !string.IsNullOrWhiteSpace(profile.LevelTitle);
        _level.Text = Profile_Header_Level((profile.Level).ToString(UiText.Culture));
        _country.Text = TablePlayerIdentity.CountryName(profile.CountryCode);
        // Hides the chip when CountryName yields null, empty or whitespace.
        _countryChip.IsVisible = !string.IsNullOrWhiteSpace(_country.Text);
        _gender.Text = LocalizedProfileGender.Description(profile.Gender);
        // Visibility is decided from the plain description. If ShowGender is false, the chip stays
        // visible, and its text is wrapped by Profile_Header_HiddenGender.
        _genderChip.IsVisible = !string.IsNullOrEmpty(_gender.Text);
        if (_genderChip.IsVisible && !profile.ShowGender)
            _gender.Text = Profile_Header_HiddenGender(_gender.Text);
        SemanticProperties.SetDescription(_gender, _gender.Text ?? AppText.Empty);
        _bio.Text = profile.Bio;
        _bio.IsVisible = !string.IsNullOrWhiteSpace(profile.Bio);
        // For a zero or negative number the row hides, but its text and descriptions are still
        // set.
        _numberRow.IsVisible = profile.PublicNumber > 0;
        _number.Text = PublicPlayerNumber.Format(profile.PublicNumber);
        SemanticProperties.SetDescription(_number, Profile_Header_Number(PublicPlayerNumber.Spoken(profile.PublicNumber)));
        SemanticProperties.SetDescription(_copy, Profile_Header_CopyPlayer(profile.DisplayName));
        // Joins the localized names of the featured badges; an empty list yields an empty string,
        // which hides the label.
        _featured.Text = string.Join(Common_ListSeparator, ProfileCustomization.Featured(profile).Select(badge => ProfileBadgeText.Localize(badge).Name));
        _featured.IsVisible = !string.IsNullOrWhiteSpace(_featured.Text);
    }

    /// <summary>
    /// An async void click handler; the catch keeps clipboard or announcer exceptions inside the
    /// handler.
    /// </summary>
    async void Copy()
    {
        try
        {
            // Captures the current profile as copied so the checks after the await compare against
            // it.
            if (_profile is not { PublicNumber: > 0 } copied) return;
            await Clipboard.Default.SetTextAsync(PublicPlayerNumber.Format(copied.PublicNumber));
            // Announces success only if Update has not switched to another player during the await
            // and the view is still visible and attached to a window.
            if (_profile?.PlayerId == copied.PlayerId && IsVisible && Window is not null)
                SemanticScreenReader.Default.Announce(Profile_Header_Copied);
        }
        catch
        {
            // A failure is announced under the same visibility checks and is not rethrown.
            if (IsVisible && Window is not null) SemanticScreenReader.Default.Announce(Profile_Header_CopyFailed);
        }
    }
}
