/*
 * Provides the app's shared look as palette colours, text sizes, font aliases and factory methods
 * that build labels, buttons, badges and card surfaces already bound to the light and dark app
 * themes. Most themed colours go through BindColor, which pairs a light colour with the dark twin
 * that Dark looks up; a colour with no twin stays the same in both themes. Button builds the
 * standard buttons and installs their visual states. A private attached property, set per theme,
 * reruns ApplyVisualStates when the theme flips, and QuietDisabled sets a second attached flag
 * before rebuilding those states. The background helpers turn colour pairs into radial gradients,
 * darkening the per-game pairs from GameColours with Shade for the dark theme.
 */
namespace Alsatix.AccessibilityLab.Controls;

public static class GameStyle
{
    /// <summary>
    /// Private attached flag that tells ApplyVisualStates which palette the disabled state should
    /// use. Button binds it to false in the light theme and true in the dark theme. The callback
    /// rebuilds the visual states only for Button targets; any other bindable ignores it. The
    /// callback runs only when the value actually changes, so a first light-theme value of false,
    /// equal to the default, does not trigger it.
    /// </summary>
    private static readonly Microsoft.Maui.Controls.BindableProperty DarkButtonPaletteProperty
        = Microsoft.Maui.Controls.BindableProperty.CreateAttached(
            "DarkButtonPalette",
            typeof(bool),
            typeof(GameStyle),
            false,
            Microsoft.Maui.Controls.BindingMode.OneWay,
            propertyChanged: static (bindable, _, value) =>
            {
                if (bindable is Microsoft.Maui.Controls.Button button) ApplyVisualStates(button, (bool)value);
            });

    /// <summary>
    /// Attached flag that ApplyVisualStates reads to choose the opacity-only disabled look. It has
    /// no change callback, so setting it alone changes nothing until the states are rebuilt, which
    /// is why QuietDisabled rebuilds them right after setting it.
    /// </summary>
    private static readonly Microsoft.Maui.Controls.BindableProperty QuietDisabledProperty
        = Microsoft.Maui.Controls.BindableProperty.CreateAttached(
            "QuietDisabled",
            typeof(bool),
            typeof(GameStyle),
            false,
            Microsoft.Maui.Controls.BindingMode.OneWay);

    /// <summary>
    /// Light colours that have a Dark twin mapped by Dark (Paper, Panel, Ink, Muted, Teal, Mint,
    /// Line and Danger) switch automatically through BindColor and BindBrush. The rest, such as
    /// Gold or the chess and tile colours, stay the same in both themes unless a caller pairs them
    /// by hand.
    /// </summary>
    public readonly static Microsoft.Maui.Graphics.Color Paper
        = Microsoft.Maui.Graphics.Color.FromArgb("#F6F1E8");

    public readonly static Microsoft.Maui.Graphics.Color DarkPaper
        = Microsoft.Maui.Graphics.Color.FromArgb("#10120F");

    public readonly static Microsoft.Maui.Graphics.Color Panel
        = Microsoft.Maui.Graphics.Color.FromArgb("#FFFDF8");

    public readonly static Microsoft.Maui.Graphics.Color DarkPanel
        = Microsoft.Maui.Graphics.Color.FromArgb("#1B1D18");

    public readonly static Microsoft.Maui.Graphics.Color Ink
        = Microsoft.Maui.Graphics.Color.FromArgb("#20231F");

    public readonly static Microsoft.Maui.Graphics.Color DarkInk
        = Microsoft.Maui.Graphics.Color.FromArgb("#F2EFE8");

    public readonly static Microsoft.Maui.Graphics.Color Muted
        = Microsoft.Maui.Graphics.Color.FromArgb("#61665E");

    public readonly static Microsoft.Maui.Graphics.Color DarkMuted
        = Microsoft.Maui.Graphics.Color.FromArgb("#ADB0A7");

    public readonly static Microsoft.Maui.Graphics.Color Teal
        = Microsoft.Maui.Graphics.Color.FromArgb("#27272A");

    public readonly static Microsoft.Maui.Graphics.Color DarkTeal
        = Microsoft.Maui.Graphics.Color.FromArgb("#E6E2DA");

    /// <summary>
    /// Dark never returns DarkAction. Button uses it directly as the dark-theme partner of Teal for
    /// primary buttons, in place of DarkTeal.
    /// </summary>
    public readonly static Microsoft.Maui.Graphics.Color DarkAction
        = Microsoft.Maui.Graphics.Color.FromArgb("#F2EFE8");

    public readonly static Microsoft.Maui.Graphics.Color FeltDeep
        = Microsoft.Maui.Graphics.Color.FromArgb("#214F46");

    public readonly static Microsoft.Maui.Graphics.Color OnFelt
        = Microsoft.Maui.Graphics.Color.FromArgb("#FFFFFF");

    public readonly static Microsoft.Maui.Graphics.Color Mint
        = Microsoft.Maui.Graphics.Color.FromArgb("#DDECE6");

    public readonly static Microsoft.Maui.Graphics.Color DarkMint
        = Microsoft.Maui.Graphics.Color.FromArgb("#1C2B27");

    public readonly static Microsoft.Maui.Graphics.Color Line
        = Microsoft.Maui.Graphics.Color.FromArgb("#D9D1C3");

    public readonly static Microsoft.Maui.Graphics.Color DarkLine
        = Microsoft.Maui.Graphics.Color.FromArgb("#343832");

    public readonly static Microsoft.Maui.Graphics.Color Gold
        = Microsoft.Maui.Graphics.Color.FromArgb("#F7C948");

    public readonly static Microsoft.Maui.Graphics.Color Danger
        = Microsoft.Maui.Graphics.Color.FromArgb("#A9403D");

    public readonly static Microsoft.Maui.Graphics.Color DarkDanger
        = Microsoft.Maui.Graphics.Color.FromArgb("#F47C78");

    /// <summary>
    /// The disabled colours are set as fixed values inside a visual state, not through app-theme
    /// binding, so ApplyVisualStates picks the light or dark one itself from its darkPalette
    /// argument.
    /// </summary>
    public readonly static Microsoft.Maui.Graphics.Color DisabledSurface
        = Microsoft.Maui.Graphics.Color.FromArgb("#E5DDD2");

    public readonly static Microsoft.Maui.Graphics.Color DarkDisabledSurface
        = Microsoft.Maui.Graphics.Color.FromArgb("#26292A");
    public readonly static Microsoft.Maui.Graphics.Color DisabledInk
        = Microsoft.Maui.Graphics.Color.FromArgb("#5F6259");

    public readonly static Microsoft.Maui.Graphics.Color DarkDisabledInk
        = Microsoft.Maui.Graphics.Color.FromArgb("#ADB0A7");

    public readonly static Microsoft.Maui.Graphics.Color TileFace
        = Microsoft.Maui.Graphics.Color.FromArgb("#FFF6E8");

    public readonly static Microsoft.Maui.Graphics.Color ChessLight
        = Microsoft.Maui.Graphics.Color.FromArgb("#F8E7BC");

    public readonly static Microsoft.Maui.Graphics.Color ChessDark
        = Microsoft.Maui.Graphics.Color.FromArgb("#DDB88C");

    public readonly static Microsoft.Maui.Graphics.Color ChessMove
        = Microsoft.Maui.Graphics.Color.FromArgb("#7BCFC4");

    public readonly static Microsoft.Maui.Graphics.Color GameTitle
        = Microsoft.Maui.Graphics.Color.FromArgb("#FFF7E3");

    public static class Type
    {
        public const double Caption = 13;
        public const double Body = 15;
        public const double Lead = 17;
        public const double Heading = 20;
        public const double Title = 22;
    }

    /// <summary>
    /// A FontFamily string resolves only if the app registers a font under the same alias. Label
    /// uses Text or Heavy, and Title and SectionTitle switch to Display.
    /// </summary>
    public static class Fonts
    {
        public const string Text = "RyvoText";
        public const string Bold = "RyvoBold";
        public const string Heavy = "RyvoHeavy";
        public const string Display = "RyvoDisplay";
    }

    /// <summary>
    /// Minimum touch target. IconButton sets its width, height and both minimums to this value,
    /// giving a 48 by 48 square.
    /// </summary>
    public const double Touch = 48;

    /// <summary>
    /// Replaces the palette-coloured disabled look for one button with a 0.40 opacity. The flag is
    /// set before the rebuild because ApplyVisualStates reads it. The current palette flag is read
    /// back with "is true", so an unset value counts as light. A later theme change reruns
    /// ApplyVisualStates through the palette callback, which still finds the quiet flag set.
    /// </summary>
    public static void QuietDisabled(Microsoft.Maui.Controls.Button button)
    {
        button.SetValue(QuietDisabledProperty, true);
        ApplyVisualStates(button, button.GetValue(DarkButtonPaletteProperty) is true);
    }

    // SetAppThemeColor is the reliable cross-platform theme lookup:
    // Light/Dark keys on Color-valued properties get resolved natively per
    // platform. Theme-keyed resources (SolidColorBrush in particular) do NOT
    // resolve here - they silently keep one value, leaving dark UI visible in
    // light mode - so every themed brush is composed from two Color keys.
    public static void BindColor(Microsoft.Maui.Controls.BindableObject target,
        Microsoft.Maui.Controls.BindableProperty property, Microsoft.Maui.Graphics.Color color)
        => target.SetAppThemeColor(property, color, Dark(color));

    /// <summary>
    /// The cast on the first brush fixes SetAppTheme's type argument as Brush. Dark(color) gives
    /// the dark twin for palette colours and the same colour otherwise, so Line, for example,
    /// becomes DarkLine in the dark theme.
    /// </summary>
    public static void BindBrush(Microsoft.Maui.Controls.BindableObject target,
        Microsoft.Maui.Controls.BindableProperty property, Microsoft.Maui.Graphics.Color color)
        => target.SetAppTheme(property, (Microsoft.Maui.Controls.Brush)new Microsoft.Maui.Controls.SolidColorBrush(color),
            new Microsoft.Maui.Controls.SolidColorBrush(Dark(color)));

    /// <summary>
    /// Paints a radial gradient background that follows the theme. For each theme, race picks one
    /// of two fixed pairs of colour strings, and the string overload of Brush parses each pair. The
    /// light theme gets the first Brush call and the dark theme the second.
    /// </summary>
    public static void BindTableBackground(Microsoft.Maui.Controls.VisualElement target, bool race = false)
        => target.SetAppTheme(Microsoft.Maui.Controls.VisualElement.BackgroundProperty,
            Brush(race ? Alsatix.Hidden.Domino.L.Domino_Title : Alsatix.Hidden.Farkle.L.Farkle_Title,
                race ? Alsatix.Hidden.Domino.L.Domino_LobbyPlaying : Alsatix.Hidden.Farkle.L.Farkle_LobbyPlaying),
            Brush(race ? Alsatix.Hidden.NinetyNine.L.NinetyNine_Title : Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Title,
                race ? Alsatix.Hidden.NinetyNine.L.NinetyNine_LobbyPlaying : Alsatix.Hidden.RaceGames.Shared.L.RaceGames_LobbyPlaying));

    /// <summary>
    /// When quiet is set, each theme gets a flat SolidColorBrush from one colour string. Otherwise
    /// both themes get a radial gradient built from two strings.
    /// </summary>
    public static void BindLobbyBackground(Microsoft.Maui.Controls.VisualElement target, bool quiet = false)
        => target.SetAppTheme(Microsoft.Maui.Controls.VisualElement.BackgroundProperty,
            quiet ? new Microsoft.Maui.Controls.SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Splendor.L.Splendor_Lobby))
                : Brush(Alsatix.Hidden.Farkle.L.Farkle_Lobby, Alsatix.Hidden.Splendor.L.Splendor_App),
            quiet ? new Microsoft.Maui.Controls.SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Domino.L.Domino_Playing))
                : Brush(Alsatix.Hidden.Domino.L.Domino_Lobby, Alsatix.Hidden.Scopa.L.Scopa_Title));

    /// <summary>
    /// Maps a game id to its two gradient colours, top stop first. Ids are matched against exact,
    /// case-sensitive constant strings. Any id not listed, including null, falls to the final
    /// default pair instead of throwing.
    /// </summary>
    public static (Microsoft.Maui.Graphics.Color Top, Microsoft.Maui.Graphics.Color Bottom) GameColours(string game) => game switch
    {
        Alsatix.Presentation.GameIds.Ludo => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Top), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Bottom)),
        Alsatix.Presentation.GameIds.Domino39 => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Domino.L.Domino_Subtitle), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Domino.L.Domino_Victory)),
        Alsatix.Presentation.GameIds.Chess => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Chess.L.Chess_Title), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Chess.L.Chess_Happy)),
        Alsatix.Presentation.GameIds.NinetyNine => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.NinetyNine.L.NinetyNine_Heading), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.NinetyNine.L.NinetyNine_Subtitle)),
        Alsatix.Hidden.Splendor.L.Game_ID_Starter => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Splendor.L.Splendor_Starter), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Splendor.L.Splendor_Starter2)),
        Alsatix.Presentation.GameIds.Snakes => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Top2), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.RaceGames.Shared.L.RaceGames_Bottom2)),
        Alsatix.Presentation.GameIds.ScopaFifteen => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Scopa.L.Scopa_Starter), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Scopa.L.Scopa_Starter2)),
        Alsatix.Presentation.GameIds.Splendor => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Splendor.L.Splendor_Lead), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Splendor.L.Splendor_Lead2)),
        Alsatix.Presentation.GameIds.Farkle => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Farkle.L.Farkle_Heading), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Farkle.L.Farkle_Farkled)),
        Alsatix.Presentation.GameIds.DominoFives => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Domino.L.Domino_Starter), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Domino.L.Domino_Starter2)),
        Alsatix.Presentation.GameIds.Scopa => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Scopa.L.Scopa_Reveal), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Scopa.L.Scopa_TheScopa)),
        Alsatix.Presentation.GameIds.Estimation => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Estimation.L.Estimation_Title), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Estimation.L.Estimation_HandFormation)),
        _ => (Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Chess.L.Chess_ArtHaveFirstChoice), Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Chess.L.Chess_ArtHaveFirstChoice2))
    };

    /// <summary>
    /// Returns an image source for the game. The eight ids in the first arm share one template that
    /// places the id between two constant strings, so their art names follow the id itself. Three
    /// ids have their own constants, and anything else, including null, falls to the default.
    /// </summary>
    public static string GameArt(string game) => game switch
    {
        Alsatix.Presentation.GameIds.Chess or Alsatix.Presentation.GameIds.Domino39 or Alsatix.Presentation.GameIds.Estimation or Alsatix.Presentation.GameIds.Farkle or Alsatix.Presentation.GameIds.Scopa or Alsatix.Presentation.GameIds.NinetyNine or Alsatix.Presentation.GameIds.Splendor or Alsatix.Presentation.GameIds.Snakes
            => Alsatix.Hidden.Chess.L.Chess_ArtHaveFirstChoice3 + game + Alsatix.Hidden.Chess.L.Chess_ArtHaveFirstChoice4,
        Alsatix.Presentation.GameIds.DominoFives => Alsatix.Hidden.Chess.L.Chess_Art,
        Alsatix.Presentation.GameIds.ScopaFifteen => Alsatix.Hidden.Chess.L.Chess_Art2,
        Alsatix.Hidden.Splendor.L.Game_ID_Starter => Alsatix.Hidden.Chess.L.Chess_Art3,
        _ => Alsatix.Hidden.Chess.L.Chess_Happy2
    };

    /// <summary>
    /// The light theme uses the game's colours as they are. The dark theme scales them towards
    /// black with Shade, the bottom more than the top. A top red channel of 0.8 becomes 0.8 × 0.62
    /// = 0.496, while a bottom red of 0.8 becomes 0.44.
    /// </summary>
    public static void BindGameBackground(Microsoft.Maui.Controls.VisualElement target, string game)
    {
        var (top, bottom) = GameColours(game);
        target.SetAppTheme(Microsoft.Maui.Controls.VisualElement.BackgroundProperty, Brush(top, bottom),
            Brush(Shade(top, 0.62f), Shade(bottom, 0.55f)));
    }

    /// <summary>
    /// Multiplies each channel by factor, so 0 gives black and 1 keeps the colour. Alpha is not
    /// carried over, because the three-channel Color constructor sets it to 1.
    /// </summary>
    public static Microsoft.Maui.Graphics.Color Shade(Microsoft.Maui.Graphics.Color color, float factor)
        => new(color.Red * factor, color.Green * factor, color.Blue * factor);

    // Lift one colour towards white while keeping its hue.
    public static Microsoft.Maui.Graphics.Color Tint(Microsoft.Maui.Graphics.Color color, float amount)
        => new(color.Red + (1 - color.Red) * amount, color.Green + (1 - color.Green) * amount, color.Blue + (1 - color.Blue) * amount);

    /// <summary>
    /// Parses both strings with Color.FromArgb before building the radial brush. The table and
    /// lobby backgrounds use this overload.
    /// </summary>
    private static Microsoft.Maui.Controls.Brush Brush(string a, string b)
        => Brush(Microsoft.Maui.Graphics.Color.FromArgb(a), Microsoft.Maui.Graphics.Color.FromArgb(b));

    /// <summary>
    /// Radial gradient in relative coordinates. The centre sits just above the middle at (0.5,
    /// 0.44) with colour a and fades to b at radius 0.82. The farthest corners are only about 0.75
    /// from the centre, so even they stop short of pure b.
    /// </summary>
    private static Microsoft.Maui.Controls.Brush Brush(Microsoft.Maui.Graphics.Color a, Microsoft.Maui.Graphics.Color b)
    {
        var brush = new Microsoft.Maui.Controls.RadialGradientBrush
        {
            Center = new Microsoft.Maui.Graphics.Point(0.5, 0.44),
            Radius = 0.82
        };
        brush.GradientStops.Add(new(a, 0));
        brush.GradientStops.Add(new(b, 1));
        return brush;
    }

    /// <summary>
    /// Passes the raw strings to FromArgb, so they must be in a format it accepts.
    /// </summary>
    public static Microsoft.Maui.Controls.LinearGradientBrush Gradient(string top, string bottom)
        => Gradient(Microsoft.Maui.Graphics.Color.FromArgb(top), Microsoft.Maui.Graphics.Color.FromArgb(bottom));

    /// <summary>
    /// Near-vertical linear gradient from the top-left corner (0,0) to (0.15,1), tilting slightly
    /// right as it descends. The top colour is at the start and the bottom colour at the end.
    /// </summary>
    public static Microsoft.Maui.Controls.LinearGradientBrush Gradient(
        Microsoft.Maui.Graphics.Color top, Microsoft.Maui.Graphics.Color bottom)
    {
        var brush = new Microsoft.Maui.Controls.LinearGradientBrush
        {
            StartPoint = new Microsoft.Maui.Graphics.Point(0, 0),
            EndPoint = new Microsoft.Maui.Graphics.Point(0.15, 1)
        };
        brush.GradientStops.Add(new(top, 0));
        brush.GradientStops.Add(new(bottom, 1));
        return brush;
    }

    // Flat navigation: depth comes from the surface/background boundary and
    // interaction feedback, not from decorative shadows. Keeping this helper
    // avoids enumerating every call site again.
    public static Microsoft.Maui.Controls.Shadow Lift(
        Microsoft.Maui.Controls.Brush brush, float opacity, float radius, Microsoft.Maui.Graphics.Point offset)
        => null;

    /// <summary>
    /// Builds a square icon button on top of Button. Setting gold selects the highlighted palette;
    /// otherwise the button starts as secondary and then gets a fixed light/dark background pair.
    /// The text is a placeholder constant and the image carries the content, so screen readers
    /// announce the description set at the end.
    /// </summary>
    public static Microsoft.Maui.Controls.Button IconButton(
        string image, string description, string id, Action action, bool gold = false)
    {
        var button = Button(Alsatix.Localization.L.Ui_Generic_DotDotDot, id, action, secondary: !gold, highlighted: gold);
        // This runs after Button, so it replaces the Panel background binding that Button set for
        // secondary buttons.
        if (!gold)
            button.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty,
                Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Domino.L.Domino_OfflineOpponentStatusConn),
                Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Domino.L.Domino_MultiplayerPlaying));
        button.ImageSource = image;
        button.Padding = 8;
        // The chained assignment sets all four sizes to Touch.
        button.WidthRequest = button.HeightRequest = button.MinimumHeightRequest = button.MinimumWidthRequest = Touch;
        button.CornerRadius = 15;
        button.Shadow = Lift(new Microsoft.Maui.Controls.SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb(Alsatix.Hidden.Estimation.L.Estimation_Plays1Card)),
            0.24f, 1, new Microsoft.Maui.Graphics.Point(0, 3));
        Microsoft.Maui.Controls.SemanticProperties.SetDescription(button, description);
        return button;
    }

    /// <summary>
    /// Returns the dark twin of a palette colour by checking eight colours in order. Any other
    /// colour, including Gold, comes back unchanged, so BindColor on it gives the same colour in
    /// both themes.
    /// </summary>
    private static Microsoft.Maui.Graphics.Color Dark(Microsoft.Maui.Graphics.Color a)
    {
        if (a.Equals(Paper)) return DarkPaper;
        if (a.Equals(Panel)) return DarkPanel;
        if (a.Equals(Ink)) return DarkInk;
        if (a.Equals(Muted)) return DarkMuted;
        if (a.Equals(Teal)) return DarkTeal;
        if (a.Equals(Mint)) return DarkMint;
        if (a.Equals(Line)) return DarkLine;
        if (a.Equals(Danger)) return DarkDanger;
        return a;
    }

    /// <summary>
    /// Builds a word-wrapping label. A null colour falls back to Ink, and bold picks the Heavy
    /// family rather than setting a weight. The text colour goes through BindColor, so palette
    /// colours get their dark twin.
    /// </summary>
    public static Microsoft.Maui.Controls.Label Label(string text, double size = 17, Microsoft.Maui.Graphics.Color color = null, bool bold = false)
    {
        var label = new Microsoft.Maui.Controls.Label
        {
            Text = text, FontSize = size, FontFamily = bold ? Fonts.Heavy : Fonts.Text, LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap
        };
        BindColor(label, Microsoft.Maui.Controls.Label.TextColorProperty, color ?? Ink);
        return label;
    }

    public static Microsoft.Maui.Controls.Label Title(string text, double size = 28)
    {
        // Label picks Heavy for bold, and the family is then replaced with Display. Heading level
        // 1 lets screen readers jump to it as a top heading.
        var label = Label(text, size, null, true);
        label.FontFamily = Fonts.Display;
        Microsoft.Maui.Controls.SemanticProperties.SetHeadingLevel(label, Microsoft.Maui.SemanticHeadingLevel.Level1);
        return label;
    }

    /// <summary>
    /// Same construction as Title but at heading level 2, with a default size of 22.
    /// </summary>
    public static Microsoft.Maui.Controls.Label SectionTitle(string text, double size = 22)
    {
        var label = Label(text, size, null, true);
        label.FontFamily = Fonts.Display;
        Microsoft.Maui.Controls.SemanticProperties.SetHeadingLevel(label, Microsoft.Maui.SemanticHeadingLevel.Level2);
        return label;
    }

    /// <summary>
    /// Can be called again on the same button to toggle it, and the text and spoken description
    /// change together. Gold has no dark twin, so a selected button stays gold in the dark theme;
    /// that is why its dark text colour is Ink instead of DarkInk. The light-theme text is Ink in
    /// both states.
    /// </summary>
    public static void SelectChoice(Microsoft.Maui.Controls.Button button, string label, bool selected)
    {
        button.Text = selected ? Alsatix.Localization.L.GameEntry_ChoiceSelected(label) : label;
        BindColor(button, Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, selected ? Gold : Panel);
        button.SetAppThemeColor(Microsoft.Maui.Controls.Button.TextColorProperty, Ink, selected ? Ink : DarkInk);
        Microsoft.Maui.Controls.SemanticProperties.SetDescription(
            button, selected ? Alsatix.Localization.L.Common_SelectedSpeech(label) : label);
    }

    // Shown to sight only: the control that carries the same words speaks them.
    public static T SeenOnly<T>(T view) where T : Microsoft.Maui.Controls.View
    {
        Microsoft.Maui.Controls.AutomationProperties.SetIsInAccessibleTree(view, false);
        return view;
    }

    /// <summary>
    /// Small, bold, muted heading at level 3, below SectionTitle (level 2) and Title (level 1). The
    /// top margin of 8 separates it from the content above.
    /// </summary>
    public static Microsoft.Maui.Controls.Label GroupTitle(string text)
    {
        var label = Label(text, 13, Muted, true);
        label.Margin = new Microsoft.Maui.Thickness(2, 8, 2, 0);
        Microsoft.Maui.Controls.SemanticProperties.SetHeadingLevel(label, Microsoft.Maui.SemanticHeadingLevel.Level3);
        return label;
    }

    /// <summary>
    /// Builds a card with a level-2 title and a muted Lead-size description. Surface wraps it with
    /// padding 20 instead of its default 24.
    /// </summary>
    public static Microsoft.Maui.Controls.Border UnavailableState(string title, string description)
    {
        var stack = new Microsoft.Maui.Controls.VerticalStackLayout { Spacing = 12 };
        stack.Add(SectionTitle(title));
        stack.Add(Label(description, Type.Lead, Muted));
        return Surface(stack, padding: 20);
    }

    /// <summary>
    /// Builds a pill-shaped label with a transparent, zero-width border. The background goes
    /// through BindColor, so only palette colours change with the theme, while the foreground
    /// follows Label's rules. automationId is set only when one is given.
    /// </summary>
    public static Microsoft.Maui.Controls.Border Badge(string text, Microsoft.Maui.Graphics.Color background,
        Microsoft.Maui.Graphics.Color foreground, string automationId = null)
    {
        var label = Label(text, 14, foreground, true);
        label.HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center;
        label.VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center;
        var badge = new Microsoft.Maui.Controls.Border
        {
            Content = label, Stroke = Microsoft.Maui.Graphics.Colors.Transparent, StrokeThickness = 0,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 18 },
            Padding = new Microsoft.Maui.Thickness(12, 7)
        };
        BindColor(badge, Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, background);
        if (automationId is not null) badge.AutomationId = automationId;
        return badge;
    }

    /// <summary>
    /// Builds the standard buttons. The flags are checked in the order highlighted, danger,
    /// secondary, then primary, so highlighted wins when several are true. The highlighted and
    /// primary styles call SetAppThemeColor directly because Dark would give the wrong pairs: Gold
    /// has no twin, and Teal maps to DarkTeal, not DarkAction.
    /// </summary>
    public static Microsoft.Maui.Controls.Button Button(string text, string id, Action action, bool secondary = false, bool highlighted = false, bool danger = false)
    {
        var button = new Microsoft.Maui.Controls.Button
        {
            Text = text, AutomationId = id, FontSize = 17, FontFamily = Fonts.Heavy,
            MinimumHeightRequest = 50, Padding = new Microsoft.Maui.Thickness(20, 12), CornerRadius = 12, BorderWidth = 1,
            LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap
        };
        if (highlighted)
        {
            button.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Gold, Gold);
            button.SetAppThemeColor(Microsoft.Maui.Controls.Button.TextColorProperty, Ink, Ink);
            button.SetAppThemeColor(Microsoft.Maui.Controls.Button.BorderColorProperty, Gold, Gold);
        }
        else if (danger)
        {
            BindColor(button, Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Panel);
            BindColor(button, Microsoft.Maui.Controls.Button.TextColorProperty, Danger);
            BindColor(button, Microsoft.Maui.Controls.Button.BorderColorProperty, Danger);
            // Only the danger style gets the thicker border.
            button.BorderWidth = 1.5;
        }
        else if (secondary)
        {
            BindColor(button, Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Panel);
            BindColor(button, Microsoft.Maui.Controls.Button.TextColorProperty, Ink);
            BindColor(button, Microsoft.Maui.Controls.Button.BorderColorProperty, Line);
        }
        else
        {
            button.SetAppThemeColor(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Teal, DarkAction);
            button.SetAppThemeColor(Microsoft.Maui.Controls.Button.TextColorProperty, Microsoft.Maui.Graphics.Colors.White, Ink);
            button.SetAppThemeColor(Microsoft.Maui.Controls.Button.BorderColorProperty, Teal, DarkAction);
        }
        // action is called on every click with no null check, so callers must pass a non-null
        // delegate.
        button.Clicked += (_, _) => action();
        // Installs the light-palette states now. The palette binding below starts at the default
        // false in the light theme, which raises no change, so without this call a light-theme
        // button would have no visual states.
        ApplyVisualStates(button, false);
        // In the dark theme this sets true, a change from the default, so the property callback
        // rebuilds the states with the dark disabled colours. Later theme switches repeat that
        // rebuild.
        button.SetAppTheme(DarkButtonPaletteProperty, false, true);
        return button;
    }

    /// <summary>
    /// Replaces the button's whole CommonStates group on each call, so repeated calls do not pile
    /// up states. Normal, PointerOver, Pressed and Focused have no setters; they exist so that
    /// leaving Disabled has a state to move to, which removes the disabled setters. Only Disabled
    /// changes the look.
    /// </summary>
    private static void ApplyVisualStates(Microsoft.Maui.Controls.Button button, bool darkPalette)
    {
        var groups = new Microsoft.Maui.Controls.VisualStateGroup { Name = nameof(Microsoft.Maui.Controls.VisualStateManager.CommonStates) };
        groups.States.Add(new Microsoft.Maui.Controls.VisualState { Name = Microsoft.Maui.Controls.VisualStateManager.CommonStates.Normal });
        groups.States.Add(new Microsoft.Maui.Controls.VisualState { Name = Microsoft.Maui.Controls.VisualStateManager.CommonStates.PointerOver });
        groups.States.Add(new Microsoft.Maui.Controls.VisualState { Name = "Pressed" });
        groups.States.Add(new Microsoft.Maui.Controls.VisualState { Name = Microsoft.Maui.Controls.VisualStateManager.CommonStates.Focused });
        var disabled = new Microsoft.Maui.Controls.VisualState { Name = Microsoft.Maui.Controls.VisualStateManager.CommonStates.Disabled };
        // In the quiet branch the disabled state only dims the button to 40% opacity and keeps its
        // own colours, so darkPalette goes unused. The early return means the colour setters below
        // are never added.
        if ((bool)button.GetValue(QuietDisabledProperty))
        {
            disabled.Setters.Add(new Microsoft.Maui.Controls.Setter { Property = Microsoft.Maui.Controls.VisualElement.OpacityProperty, Value = 0.40 });
            groups.States.Add(disabled);
            Microsoft.Maui.Controls.VisualStateManager.SetVisualStateGroups(button, new Microsoft.Maui.Controls.VisualStateGroupList { groups });
            return;
        }

        // The background and the border share one surface colour, so a disabled button shows no
        // separate outline.
        var disabledSurface = darkPalette ? DarkDisabledSurface : DisabledSurface;
        disabled.Setters.Add(new Microsoft.Maui.Controls.Setter { Property = Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = disabledSurface });
        disabled.Setters.Add(new Microsoft.Maui.Controls.Setter { Property = Microsoft.Maui.Controls.Button.TextColorProperty, Value = darkPalette ? DarkDisabledInk : DisabledInk });
        disabled.Setters.Add(new Microsoft.Maui.Controls.Setter { Property = Microsoft.Maui.Controls.Button.BorderColorProperty, Value = disabledSurface });
        groups.States.Add(disabled);
        Microsoft.Maui.Controls.VisualStateManager.SetVisualStateGroups(button, new Microsoft.Maui.Controls.VisualStateGroupList { groups });
    }

    /// <summary>
    /// Builds a rounded card whose fill and stroke both follow the theme. A null colour falls back
    /// to Panel for the fill through BindColor. BindBrush builds the stroke from Line, giving
    /// DarkLine in the dark theme.
    /// </summary>
    public static Microsoft.Maui.Controls.Border Surface(Microsoft.Maui.Controls.View content,
        Microsoft.Maui.Graphics.Color color = null, double padding = 24)
    {
        var card = new Microsoft.Maui.Controls.Border
        {
            Content = content, StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 20 },
            Padding = padding,
            StrokeThickness = 1
        };
        BindColor(card, Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, color ?? Panel);
        BindBrush(card, Microsoft.Maui.Controls.Border.StrokeProperty, Line);
        return card;
    }

    // The backgammon board's flat paint, used where no supplied art is loaded.
    public const string BoardWalnutRgb = "#5C3A21";
    public const string BoardWalnutDarkRgb = "#3B2416";
    public const string BoardMapleRgb = "#E4C18E";
    public const string BoardMapleShadeRgb = "#C9A26A";
    public const string BoardPointDarkRgb = "#6B2E1F";
    public const string BoardPointLightRgb = "#F3E3C3";
    public const string BoardBrassRgb = "#B8913A";
    public const string BoardWhiteCheckerRgb = "#F4EFE4";
    public const string BoardBlackCheckerRgb = "#2A211B";
    public const string BoardTargetRgb = "#7BCFC4";
    public const string BoardTrayFaceRgb = "#2E1D12";
    public const string BoardCheckerLockStrokeRgb = "#A9403D";
    public const string CheckerRimLightRgb = "#CFC6B5";
    public const string CheckerRimWhiteRgb = "#0F0C0A";
    public const string BoardCheckerDepthWhiteTieRgb = "#D8CFBF";
    public const string BoardCheckerDepthWalnutRgb = "#120D09";
    public const string BoardCheckerTrayBearRgb = "#4A3A30";
    public const string BoardCheckerTrayFeltRgb = "#D8CFBF";
    public const string BoardCheckerTrayWhiteRgb = "#918170";
    public const string BoardCheckerTrayBlackRgb = "#000000";
    /// <summary>
    /// Holds the same value as BoardBlackCheckerRgb as a ready Color, for code that needs a Color
    /// rather than a string.
    /// </summary>
    public readonly static Microsoft.Maui.Graphics.Color BoardCheckerBlack
        = Microsoft.Maui.Graphics.Color.FromArgb("#2A211B");
}
