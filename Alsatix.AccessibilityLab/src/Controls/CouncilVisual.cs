/*
 * Builds the council screen's small visual pieces: flag, avatar and marker text, background file
 * names, decorative images and themed buttons and borders. Every button is routed through
 * GameStyle.Button with its action wrapped in SafeAction, so a failing action is logged and
 * reported instead of escaping the click handler. The colour helpers set separate light and dark
 * values with SetAppThemeColor, so they follow the app theme. Accent can be called again on an
 * existing button to switch its selected look.
 */
using Alsatix.AccessibilityLab.Services;
using Alsatix.Contracts;
using Alsatix.Presentation.Services;
using Alsatix.Presentation.ViewModels;
using L = Alsatix.Localization.L;

namespace Alsatix.AccessibilityLab.Controls;

internal static class CouncilVisual
{
    /// <summary>
    /// Only these country codes get the flag form in Flag. The lookup is case-sensitive, so "ad"
    /// falls through to the fallback.
    /// </summary>
    private static readonly string[] FlagCodes = ["AD", "AE", "AF", "AG", "AI", "AL", "AM", "AO", "AQ", "AR", "AS", "AT", "AU", "AW", "AX", "AZ", "BA", "BB"];

    internal static Color Cream => Color.FromArgb(AppColorPalette.Cream);

    internal const string RobotPath = "council_robot.png";
    internal const string EmptyPath = "council_seat.png";
    internal const string QuestionMarkPath = "council_question.png";
    internal const string RolePrefix = "council_role_";
    internal const string MutedMicrophonePath = "muted";
    internal const string DeputyPath = "deputy";
    internal const string IconExtension = ".png";
    internal const string CouncilButtonIdPrefix = "CouncilSeat_";
    internal const string Plus = "+";
    internal const string SymbolFont = GameStyle.Fonts.Heavy;
    internal static string Dash => Alsatix.Localization.UiText.Dash;

    internal static string Country(string code)
        => TablePlayerIdentity.CountryName(code);

    /// <summary>
    /// For a code in FlagCodes, the lower-cased code is wrapped in a fixed prefix and suffix. Any
    /// other code, including a lower-case one, returns the single fallback string.
    /// </summary>
    internal static string Flag(string code)
        => FlagCodes.AsSpan().Contains(code) ? "\U0001F3F3" + code.ToLowerInvariant() + "\u2B1C" : "\U0001F310";

    /// <summary>
    /// A catalog hit uses GrowthCatalogText with the item's own title. Otherwise Garden and Ocean
    /// get their own labels, and every other id, unknown ones included, gets the Moon label.
    /// </summary>
    internal static string Title(string cosmetic)
    {
        var item = Alsatix.Contracts.CosmeticCatalog.Find(cosmetic);
        return item is not null
            ? Alsatix.Presentation.Services.GrowthCatalogText.Title(cosmetic, item.Title)
            : cosmetic == CosmeticCatalog.Garden ? L.LoungeDisplay_Garden : cosmetic == CosmeticCatalog.Ocean ? L.LoungeDisplay_Ocean : L.LoungeDisplay_Moon;
    }

    /// <summary>
    /// For example, theme "ocean" gives "council_ocean" followed by Brand.PngSuffix.
    /// </summary>
    internal static string Background(string theme) => $"council_{theme}{Brand.PngSuffix}";

    /// <summary>
    /// Ids starting with "url:" get a different leading string from other ids. The id itself is
    /// kept whole, prefix included, between the markers.
    /// </summary>
    internal static string Avatar(string cosmetic) => cosmetic.StartsWith("url:") ? "\U0001F464" + cosmetic + "\u2B1C" : "\u2B1B" + cosmetic + "\u2B1C";
    /// <summary>
    /// The three lounge display ids get their own suffix. Any other id is formatted exactly as
    /// Avatar does it.
    /// </summary>
    internal static string Marker(string cosmetic) => cosmetic is CosmeticCatalog.Garden or CosmeticCatalog.Ocean or CosmeticCatalog.Moon ? "\u2B1B" + cosmetic + "\U00002753" : Avatar(cosmetic);

    /// <summary>
    /// The image only decorates: it passes taps through and is hidden from screen readers, so the
    /// surrounding control must carry the spoken description.
    /// </summary>
    internal static Image Picture(string cosmetic, double size = 40)
    {
        var image = new Image
        {
            Source = cosmetic,
            WidthRequest = size,
            HeightRequest = size,
            Aspect = Aspect.AspectFit,
            InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(image, false);
        return image;
    }

    /// <summary>
    /// The compact flag does not change the result. primary is passed on as GameStyle's highlighted
    /// option.
    /// </summary>
    internal static Button Button(string text, string description, Func<Task> action, bool primary = false, bool compact = false)
        => GameStyle.Button(text, description, async () => await SafeAction(action), highlighted: primary);

    internal static Button DarkButton(Button button)
    {
        // SetAppThemeColor takes the light-theme value first and the dark-theme value second. Only
        // the background differs between themes here.
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb(AppColorPalette.Window), Color.FromArgb(AppColorPalette.Charcoal));
        button.SetAppThemeColor(Microsoft.Maui.Controls.Button.BorderColorProperty, Color.FromArgb(AppColorPalette.Border), Color.FromArgb(AppColorPalette.Border));
        button.SetAppThemeColor(Microsoft.Maui.Controls.Button.TextColorProperty, Cream, Cream);
        return button;
    }

    /// <summary>
    /// color must be a string Color.FromArgb accepts. Excluding the border with its children also
    /// hides the wrapped control from screen readers.
    /// </summary>
    internal static Border RowCosmetic(View control, string color)
    {
        var border = new Border
        {
            Content = control,
            Padding = new Thickness(8, 3),
            Margin = new Thickness(6),
            StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 10 },
            BackgroundColor = Color.FromArgb(color),
            InputTransparent = true
        };
        AutomationProperties.SetIsInAccessibleTree(border, false);
        AutomationProperties.SetExcludedWithChildren(border, true);
        return border;
    }

    /// <summary>
    /// text is used as the image source, not as a caption, so the button is built with empty text.
    /// speech then becomes its semantic description.
    /// </summary>
    internal static Button ActionButton(string text, string speech, string description, Func<Task> action, double size = 46)
    {
        var button = Button(string.Empty, description, action);
        button.ImageSource = text;
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.Transparent, Colors.Transparent);
        button.SetAppThemeColor(Microsoft.Maui.Controls.Button.BorderColorProperty, Colors.Transparent, Colors.Transparent);
        button.WidthRequest = size;
        button.HeightRequest = size;
        // The 44 minimum keeps the touch target usable when a smaller size is passed.
        button.MinimumWidthRequest = 44;
        button.MinimumHeightRequest = 44;
        button.Padding = 5;
        // Half the size gives a round button. The cast truncates, so size 45 gives radius 22.
        button.CornerRadius = (int)(size / 2);
        SemanticProperties.SetDescription(button, speech);
        GameStyle.QuietDisabled(button);
        return button;
    }

    internal static Border PanelBorder(View content, int radius = 18, double padding = 10)
    {
        var border = new Border
        {
            Content = content,
            Padding = padding,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = radius },
            Stroke = Color.FromArgb(AppColorPalette.Border),
            StrokeThickness = 1
        };
        border.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromArgb(AppColorPalette.Window), Color.FromArgb(AppColorPalette.Charcoal));
        return border;
    }

    internal static Button AccentButton(string text, string description, Func<Task> action, bool selected)
    {
        var button = Button(text, description, action);
        button.FontSize = 17;
        button.Padding = new Thickness(4, 12);
        button.CornerRadius = 4;
        Accent(button, selected);
        return button;
    }

    /// <summary>
    /// The spoken description is read from button.Text when this runs, so the text must be set
    /// first. Calling it again with a new selected value recolours the button and updates its
    /// description.
    /// </summary>
    internal static void Accent(Button button, bool selected)
    {
        button.SetAppThemeColor(VisualElement.BackgroundColorProperty, selected ? Color.FromArgb(AppColorPalette.AccentFill) : Colors.Transparent, selected ? Color.FromArgb(AppColorPalette.AccentDarkFill) : Colors.Transparent);
        button.SetAppThemeColor(Microsoft.Maui.Controls.Button.BorderColorProperty, selected ? Color.FromArgb(AppColorPalette.AccentBorder) : Colors.Transparent, selected ? Color.FromArgb(AppColorPalette.AccentDarkBorder) : Colors.Transparent);
        button.SetAppThemeColor(Microsoft.Maui.Controls.Button.TextColorProperty, selected ? Cream : Color.FromArgb(AppColorPalette.ControlTextLight), selected ? Cream : Color.FromArgb(AppColorPalette.ControlTextLight));
        SemanticProperties.SetDescription(button, selected ? L.Common_SelectedSpeech(button.Text) : button.Text);
    }

    /// <summary>
    /// Any exception from the action is recorded under "Council control". The alert is shown only
    /// when a Shell is current, so without one the failure is only logged.
    /// </summary>
    private static async Task SafeAction(Func<Task> action)
    {
        try { await action(); }
        catch (Exception error)
        {
            AppFaultLog.Record("Council control", error);
            if (Shell.Current is not null) await Shell.Current.DisplayAlertAsync(L.LoungeDisplay_Title, L.LoungeDisplay_ActionFailed, L.Common_Ok);
        }
    }
}
